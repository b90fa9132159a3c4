using System;

namespace Game.Logic{
    /// <summary>
    /// Command Step
    /// </summary>
    public enum CommandStep : short
    {
        /// <summary>
        /// None is -1, so default(CommandStep) is SelectOrder (0), not None.
        /// </summary>
        None = -1,

        /// <summary>
        /// 命令法令
        /// </summary>
        SelectOrder = 0,

        /// <summary>
        /// 选择己方城市
        /// </summary>
        SelectSelfCity = 10,

        /// <summary>
        /// 选择己方邻接城市
        /// </summary>
        SelectSelfConnectedCity,

        /// <summary>
        /// 选择己方除自己以外的城市
        /// </summary>
        SelectSelfCityWithoutSelf,

        /// <summary>
        /// 选择其它城市
        /// </summary>
        SelectOtherCity = 20,

        /// <summary>
        /// 选择可攻击城市
        /// </summary>
        SelectAttackableCity,

        /// <summary>
        /// 选择其他国家城市
        /// </summary>
        SelectOtherKingdomCity,

        /// <summary>
        /// 选择其他国家邻接城市
        /// </summary>
        SelectOtherKingdomConnectedCity,

        /// <summary>
        /// 选择己方武将
        /// </summary>
        SelectSelfGeneral = 30,


        /// <summary>
        /// Numbered 31; the two steps after it are 32 and 33.
        /// </summary>
        SelectSelfGenerals,

		/// <summary>
		/// 选择己方可带兵武将
		/// </summary>
		SelectSelfGeneralWithArmy,

		/// <summary>
		/// 选择己方带兵武将
		/// </summary>
		SelectSelfLeaderForArmy,

        /// <summary>
        /// 选择其他国家武将
        /// </summary>
        SelectOtherGeneral = 40,

        /// <summary>
        /// 选择金食
        /// </summary>
        SelectGoldFood = 50,
        SelectGold = 51,
        SelectFood = 52,
        SelectTreasure = 53,
        SelectGoldFoodTreasure = 54,

        /// <summary>
        /// 选择道具
        /// </summary>
        SelectEquipment = 60,

        /// <summary>
        /// 选择出征武将
        /// </summary>
        SelectRecruiment = 70,
        SelectKingdom = 71,
        SelectAttorney = 72,

		/// <summary>
		/// 选择结果
		/// </summary>
		SelectHandleResult = 80,
        /// <summary>
        /// Takes 81 by increment.
        /// </summary>
        SelectStartBattle,

        /// <summary>
        /// 最后确认命令
        /// </summary>
        Confirmation = 90,

        /// <summary>
        /// 执行命令
        /// </summary>
        Processing,

        /// <summary>
        /// 显示执行结果
        /// </summary>
        Result = 92,

		/// <summary>
		/// 保存
		/// </summary>
		Save = 98,

        /// <summary>
        /// 退出战斗
        /// </summary>
        Exit = 99,
    }

    /// <summary>
    /// Members without a value count on from the last explicit one: Riot = 7, AttackFail = 24,
    /// Instigate = 26, Lose = 41.
    /// </summary>
    public enum GameEventType : int { 
        GainGold = 1,
        GainFood,
        Flood,
        Drought,
        Locust,
        Snow,
        Riot,

        Employment = 8,
        MysticalGeneral = 9,
        MysticalEquipment = 10,

        AttackPlayerCity = 21,
        AttackOtherCity,
        AttackSuccess,
        AttackFail,

        Sow = 25,
        Instigate,

        Extinct = 30,

        Win = 40,
        Lose
    }

    /// <summary>
    /// Starts at 1, so default(GamePlayStatus) has no name.
    /// </summary>
    public enum GamePlayStatus
    {
        Running = 1,
        LoadingGame,
        BattleToMain
    }

    public enum GeneralFilter
    {
        All,
        WithoutLeader,
        Wounded,
        LoyalCanReward,
		IntelligenceCanStudy
    }

    public enum GeneralSelectMode
    {
        Single,
        Multiple,
        /// <summary>
        /// Multi is an alias of Multiple (1), so ArmyAdjust is 2, not 3.
        /// </summary>
        Multi = Multiple,
        ArmyAdjust
    }

    /// <summary>
    /// Seasons run 1 to 4, and 0 is not a season.
    /// </summary>
    public enum Season
    {
        Spring = 1,
        Summer,
        Fall,
        Winter
    }
}
