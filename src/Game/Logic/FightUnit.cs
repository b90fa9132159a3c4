/*
 * Holds one unit's battle state: army, position, type, troop count, status, facing, command and
 * target, plus derived attack range, actions per turn and sort priority. A new unit starts idle
 * and waiting, with both flags false.
 */
using Game.Data;
using System;

namespace Game.Logic
{
	public class FightUnit
	{
		private string _Id;
		private FightArmy _FightArmy;
		private Point _Location;
		private FightUnitType _Type;
		private int _Amount;
		private FightUnitStatus _Status;
		private FightUnitDirection _Direction;
		private FightCommand _Command;
		private FightUnit _TargetUnit;
		private bool _Hurting;
		private bool _Action;

		public FightUnit()
		{
			Status = FightUnitStatus.Idle;
			Command = FightCommand.Wait;
			Action = false;
			Hurting = false;
		}

		public string Id
		{
			get { return _Id; }
			set { _Id = value; }
		}
		public FightArmy FightArmy
		{
			get { return _FightArmy; }
			set { _FightArmy = value; }
		}
		public Point Location
		{
			get { return _Location; }
			set { _Location = value; }
		}
		public FightUnitType Type
		{
			get { return _Type; }
			set { _Type = value; }
		}
		public int Amount
		{
			get { return _Amount; }
			// Out-of-range counts are clamped into 0 to 99999 rather than rejected.
			set { _Amount = GameMath.Clamp(value, 0, 99999); }
		}
		public FightUnitStatus Status
		{
			get { return _Status; }
			set { _Status = value; }
		}
		public FightUnitDirection Direction
		{
			get { return _Direction; }
			set { _Direction = value; }
		}
		public FightCommand Command
		{
			get { return _Command; }
			set { _Command = value; }
		}

		//getter only
		public int AttackRange
		{
			get
			{
				int range = Type == FightUnitType.Archer ? 4 : 1;
				// The range > 1 check limits LongBow to archers, so an archer reaches 6 while
				// other types stay at 1.
				if(FightArmyLogic.HasStrategy(FightArmy, FightStrategy.LongBow) && range > 1)
				{
					range += 2;
				}
				return range;
			}
		}

		public FightUnit TargetUnit
		{
			get { return _TargetUnit; }
			set { _TargetUnit = value; }
		}

		//getter only - action times of a unit per turn
		public int ActionCount
		{
			get { return Type == FightUnitType.General || Type == FightUnitType.Cavary ? 2 : 1; }
		}

		//getter only - to sort to quickly get the most wanted target
		public int Priority
		{
			// FightArmy must be set before this is read. For example, type 1 on side 2 gives
			// 12000, which outranks type 0 on side 9 at 9000.
			get { return (int)FightArmy.Side * 1000 + (int)Type * 10000; }
		}

		public bool Hurting
		{
			get { return _Hurting; }
			set { _Hurting = value; }
		}

		public bool Action
		{
			get { return _Action; }
			set { _Action = value; }
		}
	}
}
