/*
 * Declares the value sets used by battle, duel and fight code: army and unit states, AI and player
 * commands, events, sides, stages, formations, strategies and directions. Most start at 1, so a
 * default value of 0 matches no member; the rest name 0 explicitly, mostly as None. Description
 * attributes carry the display text for player commands and strategies.
 */
using System.ComponentModel;

namespace Game.Logic
{
    /// <summary>
	/// 战斗状态
	/// </summary>
	public enum ArmyStatus 
    {
        /// <summary>
        /// 部队战斗状态
        /// </summary>
        Active = 1,
        /// <summary>
        /// Implicit values follow Active: Flee is 2, Captured 3, Dismiss 4 and Dead 5.
        /// </summary>
        Flee,
        Captured,
		Dismiss,
		Dead
    }

	/// <summary>
	/// 战斗AI命令
	/// </summary>
	public enum BattleAICommand
	{
		/// <summary>
		/// Declared out of numeric order; by value the order is Defence 1, Wait 2, Back 3, Forward
		/// 4, Strategy 5, Flee 6.
		/// </summary>
		Back = 3,
		Forward = 4,
		Defence = 1,
		Wait = 2,
		Strategy = 5,
		Flee = 6
	}

	/// <summary>
	/// 战斗AI状态
	/// </summary>
	public enum BattleAIStatus 
	{
		Stay = 1,
		March,
		Attack,
		Strategy,
		Flee
	}

    /// <summary>
    /// 战斗指令
    /// </summary>
    public enum BattleCommand : int
    {
        [Description("移动")]
        Move = 1,


        [Description("攻击")]
        Attack,

        [Description("策略")]
        Strategy,


        [Description("待机")]
        Wait,

        [Description("撤退")]
        Flee,

        /// <summary>
        /// Facility commands jump to 11 and leave 6–10 unused, so Hospital is 12 and School is 13.
        /// </summary>
        [Description("武器店")]
        Shop = 11,


        [Description("医院")]
        Hospital,

        [Description("学校")]
        School,
    }

	/// <summary>
	/// 战斗事件
	/// </summary>
	public enum BattleEvent { 
		ArmyFlee = 1,
		ArmyAttack,
		DayOut,
		FoodOut,
		GetWeapon,
		Study,
		Cure
	}

    /// <summary>
    /// 战斗攻防阶段
    /// </summary>
    public enum BattleSide : int
    { 
        None = 0,
        /// <summary>
        /// Defence and Attack carry the same numbers as FightSide's Defender and Attacker.
        /// </summary>
        Defence = 1,
        Attack = 2
    }

    /// <summary>
    /// 战斗阶段
    /// </summary>
    public enum BattleStage : int { 
        /// <summary>
        /// Stages run from Deployment 1 to End 5 in declaration order.
        /// </summary>
        Deployment = 1,
        AttackTurn,
        DefenceTurn,
        Finalize,
        End
    }
    /// <summary>
    /// 战斗策略
    /// </summary>
    public enum BattleStrategy : int
    {
        /// <summary>
        /// Every strategy has an explicit value from 0 to 16, so inserting a member does not shift
        /// the others.
        /// </summary>
        [Description("无")]
        None = 0,

        [Description("火计")]
        Fire = 1,

        [Description("陷阱")]
        Trap = 2,

        [Description("要击")]
        Hit = 3,

        [Description("虚兵")]
        False = 4,

        [Description("乱水")]
        Water = 5,

        [Description("火箭")]
        FireArrow = 6,

        [Description("伪击转杀")]
        TurnKill = 7,

        [Description("共杀")]
        Together = 8,

        [Description("笼络")]
        Befriend = 9,

        [Description("落石")]
        Rock = 10,

        [Description("连环")]
        Chain = 11,

        [Description("十面埋伏")]
        Ambush = 12,

        [Description("水攻")]
        Flood = 13,

        [Description("连弩")]
        CrossBow = 14,

        [Description("劫火")]
        Flame = 15,

         [Description("奇门遁甲")]
        Voodoo = 16
    }

    /// <summary>
    /// 单挑指令
    /// </summary>
    public enum DuelCommand
    {
        Attack = 1,
        Heavy,
        Ctritical,
        Induce,
        Flee
    }

    /// <summary>
    /// 单挑方向
    /// </summary>
    public enum DuelSide
    {
        None = 0,
        Left = 1,
        Right = 2
    }

    /// <summary>
    /// 战斗指令
    /// </summary>
    public enum FightCommand : int
    {
        None = 0,
        Wait = 1,
        Forward,
        Flee,
        Surround,
        Strategy,
        Defence,
        Charge
    }

    /// <summary>
    /// 战斗阵型
    /// </summary>
    public enum FightFormat : int {
        Snake = 1,
        Goose,
        Taper,
        Fish,
        Castle,
        /// <summary>
        /// ChangedYan shares 5 with Castle, so turning the value into text may give either name.
        /// </summary>
        ChangedYan = Castle // 玩家守城时自动采用的阵型,与 Castle 使用同一组站位
    }

    /// <summary>
    /// 战斗双方
    /// </summary>
    public enum FightSide : int {
        Attacker = 2,
        Defender = 1
    }

    /// <summary>
    /// 战斗状态
    /// </summary>
    public enum FightStatus : int {
        /// <summary>
        /// Prepare is 0, so a new FightStatus field starts as Prepare; End is 4.
        /// </summary>
        Prepare,        
        Pause,          
        Fight,
        Duel,
        End
    }

	/// <summary>
	/// 战斗策略
	/// </summary>
	public enum FightStrategy : int
	{
		None = 0,
		Stop = 1,
		Challenge = 2,
		LongBow = 3,
		Raise = 4,
		FireArrow = 5,
		Bomb = 6
	}

    /// <summary>
    /// 战斗单元方向
    /// </summary>
    public enum FightUnitDirection
    {
        /// <summary>
        /// Middle is 0 and is the default direction.
        /// </summary>
        Middle,
        Down,
        Left,
        Right,
        Up
    }

	/// <summary>
	/// 战斗单元状态
	/// </summary>
    public enum FightUnitStatus
    {
        /// <summary>
        /// Explicit values run from 1 to 8, and no member is 0.
        /// </summary>
        Idle = 1,
        Move = 2,
        Attack = 3,
        Cast = 4,
        Flee = 5,
        Dead = 6,
        Capture = 7,
        Leave = 8
    }

    /// <summary>
    /// 战斗单元类型
    /// </summary>
    public enum FightUnitType : int
    {
        /// <summary>
        /// General is 1, followed by Cavary 2 through Ladder 6.
        /// </summary>
        General = 1,
        Cavary,
        Archer,
        Infantry,
        Knife,
        Ladder
    }
}
