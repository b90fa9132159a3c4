/*
 * Chooses which equipment can be offered by reading feature keys on each item, and hands random
 * equipment to AI generals. checkEquipmentAvailable is the shared filter for both
 * GetAvailableEquipments and GenerateMysticalEquipment. The D and H extra properties give a bonus
 * as either a fixed value or a random range.
 */
using System;
using System.Linq;
using Game.Data;

namespace Game.Logic
{
    static class EquipmentLogic
    {
        public static Equipment[] GetAvailableEquipments(EquipmentGainMethod method, EquipmentType type, City city, General general = null)
        {
            return GameData.GetEquipmentsByType(method, type).Where(e => checkEquipmentAvailable(e, city, general)).ToArray();
        }

        static bool checkEquipmentAvailable(Equipment equipment, City city = null, General general = null)
        {
            bool result = equipment != null && equipment.Visible;
            int val = 0;
            if (result && equipment.Feature.GetSpecialProperty<int>("O", out val))
            {
                // The item stays available only while fewer than val generals hold it, as weapon
                // or armor.
                result &= GameData.GetAllGenerals().Count(g => g.WeaponId == equipment.Id || g.ArmorId == equipment.Id) < val;
            }
            if (result && equipment.Feature.GetSpecialProperty<int>("G", out val))
            {
                result &= general != null && general.Id == val;
            }
            if (result && equipment.Feature.GetSpecialProperty<int>("M", out val))
            {
                result &= general != null && general.Morality >= val;
            }
            if (result && equipment.Feature.GetSpecialProperty<int>("I", out val))
            {
                result &= general != null && general.Intelligence >= val;
            }
            if (result && equipment.Feature.GetSpecialProperty<int>("F", out val))
            {
                result &= general != null && general.Force >= val;
            }
            if (result && equipment.Feature.GetSpecialProperty<int>("C", out val))
            {
                result &= city != null && city.Id == val;
            }
            return result;
        }

        public static bool IsSpecial(this Equipment equipment)
        {
            int val = 0;
            return equipment != null && equipment.Feature.GetSpecialProperty<int>("T", out val);
        }

        public static void GetExtraProperties(this Equipment equipment, out int damage, out int hitRate)
        {
            damage = hitRate = 0;
            int[] val = new int[] { };
            // One value gives a fixed bonus, and two or more give a GameMath.Rand pick between the
            // first two; a missing key leaves the bonus at 0.
            if (equipment.ExtraProperties.GetSpecialProperty<int[]>("D", out val))
            {
                if (val.Length == 1)
                {
                    damage = val[0]; ;
                }
                else if (val.Length >= 2)
                {
                    damage = GameMath.Rand(val[0], val[1]);
                }
            }
            if (equipment.ExtraProperties.GetSpecialProperty<int[]>("H", out val))
            {
                if (val.Length == 1)
                {
                    hitRate = val[0]; ;
                }
                else if (val.Length >= 2)
                {
                    hitRate = GameMath.Rand(val[0], val[1]);
                }
            }
        }

        public static bool GenerateMysticalEquipment(out Equipment equipment, out General general)
        {
            equipment = null;
            general = null;
            bool result = false;
            int rate = 0;
            Equipment[] equipments = GameData.GetEquipmentsByType( EquipmentGainMethod.Rand, EquipmentType.All);
            foreach (Equipment item in equipments)
            {
                // An item with A is skipped when GameMath.Rate(rate, 100) returns false; an item
                // without A is always tried. The first item that finds a candidate is given, and
                // the loop ends.
                if (item.Feature.GetSpecialProperty<int>("A", out rate) && !GameMath.Rate(rate, 100))
                {
                    continue;
                }
                // Candidates are employed AI generals whose weapon and armor are not special.
                // IsSpecial returns false for null, so a missing weapon or armor does not exclude
                // a general. With a null city, an item with key C never qualifies.
                General[] candidates = GameData.GetAllEmployedGenerals().Where(g => KingdomLogic.IsAI(g.GetKingdom()) && !g.GetWeapon().IsSpecial() && !g.GetArmor().IsSpecial() && checkEquipmentAvailable(item,null,g)).ToArray();
                if (candidates.Length > 0)
                {
                    general = GameMath.RandomItem(candidates);
                    equipment = item;
                    GeneralLogic.GainEquipment(general, equipment);
                    result = true;
                    break;
                }
            }
            return result;
        }
    }
}
