/*
 * Adds extension methods that resolve the id links between cities, kingdoms, generals, equipment
 * and orders through GameData lookups, plus a helper that reads an enum's Description attribute.
 * Queries are evaluated against the full lists from GameData on each call, so results always
 * reflect current ownership and status. A general belongs to a kingdom only indirectly: general to
 * city by CityId, then city to kingdom by KingdomId.
 */
using System;
using System.Linq;

namespace Game.Data
{
    /// <summary>
    /// データ拡張機能クラス
    /// </summary>
    public static class DataExtension
    {
        /// <summary>
        /// EnumからDescription属性を抜く
        /// </summary>
        public static string GetDescription(this Enum enu)
        {
            string enuName = null;
            System.Type type = enu.GetType();
            // Enum.GetName returns null for a value that matches no single named member, such as
            // an undefined integer cast to the enum. That case returns an empty string.
            enuName = Enum.GetName(type, enu);
            if (enuName == null)
                return "";
            System.Reflection.FieldInfo fieldInfo = type.GetField(enuName);
            var info = System.Attribute.GetCustomAttribute(fieldInfo,
                typeof(System.ComponentModel.DescriptionAttribute)) as System.ComponentModel.DescriptionAttribute;
            // A named member without a Description attribute also yields an empty string rather
            // than null.
            return info == null ? "" : info.Description;
        }
        /// <summary>
        /// 都市に所属する君主の取得
        /// </summary>
        public static Kingdom GetKingdom(this City city) { return GameData.GetKingdomById(city.KingdomId); }
        /// <summary>
        /// 都市に所属する武将の取得
        /// </summary>
        public static General[] GetGenerals(this City city)
        {
            // Only employed generals stationed in this city are kept, sorted by MilitaryScore
            // descending. The leader gets 9999 added to its score for sorting only. Example: a
            // leader with 80 sorts as 10079, ahead of another general with 150.
            return GameData.GetAllGenerals()
                .Where(p => p.CityId == city.Id && p.Status == GeneralStatus.Employed)
                .OrderByDescending(p => p.MilitaryScore + (p.Id == city.LeaderId ? 9999 : 0))
                .ToArray();
        }
        /// <summary>
        /// 都市に所属する領主の取得
        /// </summary>
        public static General GetLeader(this City city) { return GameData.GetGeneralById(city.LeaderId); }
        /// <summary>
        /// 都市に所属する隣接都市の取得
        /// </summary>
        public static City[] GetConnectedCities(this City city)
        {
            // Order follows ConnectedCityIds, and each id is resolved separately through
            // GameData.GetCityById.
            return city.ConnectedCityIds.Select(p => GameData.GetCityById(p)).ToArray();
        }
        /// <summary>
        /// 武将の君主の取得
        /// </summary>
        public static General GetKing(this Kingdom kingdom) { return GameData.GetGeneralById(kingdom.KingGeneralId); }
        /// <summary>
        /// 君主に所属する都市リストの取得
        /// </summary>
        public static City[] GetCities(this Kingdom kingdom)
        {
            // Matches on KingdomId alone, so a kingdom with no cities gets an empty array.
            return GameData.GetAllCities()
                .Where(p => p.KingdomId == kingdom.Id)
                .ToArray();
        }
        /// <summary>
        /// 君主に所属する武将リストの取得
        /// </summary>
        public static General[] GetGenerals(this Kingdom kingdom)
        {
            // cityIds is a deferred query: each Contains call in the filter below evaluates
            // GetCities again over all cities.
            var cityIds = GetCities(kingdom).Select(c => c.Id);
            return GameData.GetAllGenerals()
                .Where(p => cityIds.Contains(p.CityId) && p.Status == GeneralStatus.Employed)
                .ToArray();
        }
        /// <summary>
        /// 君主所轄城市判断
        /// </summary>
        public static bool HasCity(this Kingdom kingdom, City city) { return city.KingdomId == kingdom.Id; }
        /// <summary>
        /// 君主の主要都市を取得
        /// </summary>
        public static City GetMainCity(this Kingdom kingdom) { return kingdom.GetKing().GetCity(); }
        /// <summary>
        /// 武将に所属する都市を取得
        /// </summary>
        public static City GetCity(this General general) { return GameData.GetCityById(general.CityId); }
        /// <summary>
        /// 武将に所属する君主の取得
        /// </summary>
        public static Kingdom GetKingdom(this General general)
        {
            // Goes through the general's city, because GetKingdom on a City resolves its
            // KingdomId.
            City city = general.GetCity();
            // Returns null when the general has no city.
            return city != null ? city.GetKingdom() : null;
        }
        /// <summary>
        /// 取得武将に所属する武器の取得
        /// </summary>
        public static Equipment GetWeapon(this General general) { return GameData.GetEquipmentById(general.WeaponId); }
        /// <summary>
        /// 武将に所属する防具の取得
        /// </summary>
        public static Equipment GetArmor(this General general) { return GameData.GetEquipmentById(general.ArmorId); }
        /// <summary>
        /// 注文を下した都市から命令可能なサブ命令のリストを返す。
        /// </summary>
        public static GameOrder[] GetSubOrdersByCity(this GameOrder order, City city)
        {
            // Returns the children of this order. Ids 18 to 21 are kept only if the city has the
            // matching facility: 18 School, 19 Hospital, 20 Market, 21 WeaponHouse. Every other
            // child id is always kept. Example: a city with only a School keeps child 18 and drops
            // 19, 20 and 21.
            return GameData.GetAllOrders()
                .Where(p => p.ParentID == order.Id &&
                    ((city.HasMarket(CityMarket.WeaponHouse) && p.Id == 21) ||
                    (city.HasMarket(CityMarket.School) && p.Id == 18) ||
                    (city.HasMarket(CityMarket.Hospital) && p.Id == 19) ||
                    (city.HasMarket(CityMarket.Market) && p.Id == 20) ||
                    (p.Id < 18 || p.Id > 21))).ToArray();
        }
    }
}
