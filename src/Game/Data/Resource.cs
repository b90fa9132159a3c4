using System.Collections.Generic;

namespace Game.Data
{
    /// <summary>
    /// What a search or a deal yields. Empty is the one shared "nothing found" result.
    /// </summary>
    public class Resource
    {
        public static readonly Resource Empty = new Resource();
    }

    /// <summary>
    /// Gold, food and treasure, shown as "N两金、N石米、N个宝" with the zero parts left out.
    /// </summary>
    public class CityResource : Resource
    {
        public int Gold { get; set; }

        public int Food { get; set; }

        public int Treasure { get; set; }

        public bool IsNothing()
        {
            return Gold == 0 && Food == 0 && Treasure == 0;
        }

        public static CityResource operator +(CityResource lhs, CityResource rhs)
        {
            return new CityResource { Gold = lhs.Gold + rhs.Gold, Food = lhs.Food + rhs.Food, Treasure = lhs.Treasure + rhs.Treasure };
        }

        public override string ToString()
        {
            List<string> parts = new List<string>();
            if (Gold != 0) parts.Add(Gold + "两金");
            if (Food != 0) parts.Add(Food + "石米");
            if (Treasure != 0) parts.Add(Treasure + "个宝");
            return string.Join("、", parts.ToArray());
        }
    }

    /// <summary>
    /// A general found by a search; RecruitmentFee 0 means he joins for free.
    /// </summary>
    public class GeneralResource : Resource
    {
        public General General { get; set; }

        public int RecruitmentFee { get; set; }

        public override string ToString()
        {
            return General.Name;
        }
    }
}
