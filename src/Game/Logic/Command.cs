/*
 * Tracks one order being carried out from a city: the acting general, the targets, the required
 * resources, and which of the order's steps is current. The step index starts at -1 and moves
 * through Order.CommandSteps until Completed turns true at the last index.
 */
using UnityEngine;
using Game.Data;

namespace Game.Logic {
	public class Command {
		public Command(City city, GameOrder order) {
			NeedGeneralFilter = GeneralFilter.All;
			Order = order;
			CurrentCity = city;

			// Minus one means no step has begun, so CurrentStep returns (CommandStep)-1 rather
			// than reading the array.
			CurrentStepIndex = -1;
            CurrentGeneral = city.GetLeader();

		}

		public GameOrder Order { get; set; }

		public short CurrentStepIndex { get; set; }

		public CommandStep CurrentStep {
			get { return (CommandStep)(CurrentStepIndex >= 0 ? Order.CommandSteps[CurrentStepIndex] : -1); }
		}

		public bool Completed {
			// With three steps this turns true at index 2; an empty step array makes it true at
			// the starting -1.
			get { return Order.CommandSteps.Length - 1 == CurrentStepIndex; }
		}

		public City CurrentCity { get; set; }

		public General CurrentGeneral { get; set; }

		public City TargetCity { get; set; }

		public General TargetGeneral { get; set; }

		public General[] TargetGenerals{ get; set; }

		public GeneralFilter NeedGeneralFilter { get; set; }

		public Kingdom TargetKingdom { get; set; }

		public Equipment TargetEquipment { get; set; }

		public EquipmentType TargetEquipmentType { get; set; }

		public int NeedGold { get; set; }

		public int NeedFood { get; set; }

		public int NeedTreasure { get; set; }

		public int NeedArmy { get; set; }

		public bool Performed { get; set; }

		public object Result { get; set; }

		public string Description { get; set; }

		public string ResultDescription { get; set; }
	}
}
