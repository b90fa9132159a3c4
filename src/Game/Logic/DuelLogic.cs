/*
 * Runs a one-on-one duel between two FightArmy leaders, using static fields as the shared state
 * for one duel at a time. MakeDuel sets the two sides, StartDuel seeds the action points and picks
 * who acts first, and NextTurn picks each later actor. MakeDamage lowers a leader's amount,
 * GetLoseSide checks for a beaten leader, and EndDuel clears the challenge strategy from both
 * sides.
 */
using Game.Core;
using Game.Data;

namespace Game.Logic
{
    class DuelLogic
    {
        public static FightArmy LeftGeneral;
        public static FightArmy RightGeneral;
        public static DuelSide LoseSide;
        static int _leftActionPoint;
        static int _rightActionPoint;
        public static DuelSide CurrentActionSide;

        public DuelLogic()
        {
        }

        public static DuelSide GetOpponentDuelSide(DuelSide side)
        {
            return side == DuelSide.Left ? DuelSide.Right : DuelSide.Left;
        }

        public static FightArmy GetFightArmyBySide(DuelSide side)
        {
            return side == DuelSide.Left ? LeftGeneral : RightGeneral;
        }

        /// <summary>
        /// 确定两个部队进行武将单挑战斗
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        public static void MakeDuel(FightArmy left, FightArmy right)
        {
            LeftGeneral = left;
            RightGeneral = right;
            LoseSide = DuelSide.None;
        }

        public static void StartDuel()
        {
            _leftActionPoint = CoreMethod.Duel_GetActionPoint(LeftGeneral);
            _rightActionPoint = CoreMethod.Duel_GetActionPoint(RightGeneral);
            // Ties go to the left side. Example: with 10 points for left and 7 for right, left
            // acts first.
            CurrentActionSide = _leftActionPoint >= _rightActionPoint ? DuelSide.Left : DuelSide.Right;
        }

        public static void MakeDamage(FightArmy army, int damage)
        {
            // Uses the absolute value, so a negative damage also reduces Amount; a leader at zero
            // or below is marked Dead.
            army.Leader.Amount -= GameMath.Abs(damage);
            if (army.Leader.Amount <= 0)
            {
                army.Leader.Status = FightUnitStatus.Dead;
            }
        }

        public static void NextTurn()
        {
            if (CurrentActionSide == DuelSide.Left)
            {
                // The side that did not just act gains points, then the higher total acts next.
                // Example: left 10 and right 7; right rises to 14 and acts; then left rises to 20
                // and acts.
                _rightActionPoint += CoreMethod.Duel_GetActionPoint(RightGeneral);
            }
            else
            {
                _leftActionPoint += CoreMethod.Duel_GetActionPoint(LeftGeneral);
            }
            CurrentActionSide = _leftActionPoint >= _rightActionPoint ? DuelSide.Left : DuelSide.Right;
        }

        public static bool GetLoseSide()
        {
            LoseSide = DuelSide.None;
            // Dead, Capture, Flee and Leave all count as a loss. Right is checked after left, so
            // its result stands if both leaders qualify.
            if (LeftGeneral.Leader.Status == FightUnitStatus.Dead ||
                LeftGeneral.Leader.Status == FightUnitStatus.Capture ||
                LeftGeneral.Leader.Status == FightUnitStatus.Flee ||
                LeftGeneral.Leader.Status == FightUnitStatus.Leave)
            {
                LoseSide = DuelSide.Left;
            }
            if (RightGeneral.Leader.Status == FightUnitStatus.Dead ||
                RightGeneral.Leader.Status == FightUnitStatus.Capture ||
                RightGeneral.Leader.Status == FightUnitStatus.Flee ||
                RightGeneral.Leader.Status == FightUnitStatus.Leave)
            {
                LoseSide = DuelSide.Right;
            }
            return LoseSide != DuelSide.None;
        }

        public static void EndDuel()
        {
            FightArmyLogic.RemoveStrategy(LeftGeneral, FightStrategy.Challenge);
            FightArmyLogic.RemoveStrategy(RightGeneral, FightStrategy.Challenge);
            int distance = Point.Distance(LeftGeneral.Leader.Location, RightGeneral.Leader.Location);
            if (LeftGeneral.Leader.Status == FightUnitStatus.Flee && distance > 1)//不在相邻位置启动战斗会造成下次战斗无法发现
            {
                LeftGeneral.Leader.Status = FightUnitStatus.Idle;
            }
            if (RightGeneral.Leader.Status == FightUnitStatus.Flee && distance > 1)
            {
                RightGeneral.Leader.Status = FightUnitStatus.Idle;
            }
        }
    }
}
