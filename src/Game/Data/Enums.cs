/*
 * Declares the value sets kept in game data: army kinds, where equipment comes from and its kinds,
 * diplomacy, how generals start and their status, city facilities, kingdom status and map terrain.
 * Description attributes hold the display text for some members.
 */
using System;
using System.ComponentModel;

namespace Game.Data {
    public enum ArmyType
    {
        [Description("平军")]
        Plain = 1,

        [Description("山军")]
        Mountain = 2,

        [Description("水军")]
        Navy = 3
    }

    /// <summary>
    /// Flags, so every value is a power of two and values combine: City | General is 5, and a
    /// combined value can be tested with HasFlag.
    /// </summary>
    [Flags]
    public enum EquipmentGainMethod
    {
        City = 1,
        BattleField = 2,
        General = 4,
        Rand = 8
    }

    public enum EquipmentType
    {
        All = 0,
        Blade,
        Sword,
        Spear,
        Armor
    }

    public enum KingdomDiplomacyType
    {
        Alliance = 1
    }

    public enum GeneralStartMethod
    {
        /// <summary>
        /// Any, None and Normal all share 0, so Folllow gets 1 and Special gets 4; turning 0 into
        /// text may give any of the three names.
        /// </summary>
        [Description("任意")]
        Any = 0,
        None = Any,
        Normal = Any,

        [Description("跟随")]
        Folllow,

        [Description("说服")]
        Persuade,

        [Description("加盟")]
        Join,

        [Description("特殊")]
        Special
    };

    public enum GeneralStatus
    {
        NotStart = 0,
        Employed = 1,
        NotEmployed,
        Dismissed,
        Dead = 9
    }

    public enum CityMarket : uint
    {
        WeaponHouse = 87,
        School = 90,
        Hospital = 89,
        Market = 83
    }

    public enum KingdomStatus
    {
        None = 0,
        Running = 1,
        Exile,
        Extinct
    }

    public enum TerrainType : ushort { 
        Plain = 45,
        Forest = 42,
        Mounain = 94,
        River = 61,
        School = 83,
        Hopital = 72,
        Weapon = 87,
        Castle = 67
    }
}
