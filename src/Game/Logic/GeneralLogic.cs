/*
 * Implements actions on a single general: filtering lists, moving, study and cure, loyalty tricks
 * against other generals, equipment handling, dismissal and death. Study and cure fees come from
 * the gold of the city the general is in. It also interprets the SpecialMark string. Its first
 * letter picks when the mark runs: S at start, M monthly, Y in December and F after a fight. The
 * remaining ';'-separated parts are '?' conditions and ':' stat changes, handled by
 * _checkSpecialCondition and _setSpecialAbility.
 */
using System;
using System.Linq;
using Game.Data;
using Game.Core;

namespace Game.Logic
{
    // 武将逻辑
    public static partial class GeneralLogic
    {
        // 武将选项过滤
        public static General[] FilterGenerals(this General[] generals, GeneralFilter filter)
        {
            // Any filter not listed below returns the input array itself, not a copy.
            General[] result = generals;

            switch (filter)
            {
                // 非城市领导
                case GeneralFilter.WithoutLeader:
                    // A general counts as a leader only of the city it is stationed in, found by
                    // CityId.
                    result = generals.Where(g => { return GameData.GetCityById(g.CityId).LeaderId != g.Id; }).ToArray();
                    break;
                // 受伤
                case GeneralFilter.Wounded:
                    result = generals.Where(g => { return g.CurrentStamina < g.Stamina; }).ToArray();
                    break;
                // 可恩惠武将
                case GeneralFilter.LoyalCanReward:
                    // Loyalty below 90 can be rewarded, and intelligence below 70 (next case) can
                    // be studied.
                    result = generals.Where(g => { return g.Loyal < 90; }).ToArray();
                    break;
                // 可学习武将
                case GeneralFilter.IntelligenceCanStudy:
                    result = generals.Where(g => { return g.Intelligence < 70; }).ToArray();
                    break;
            }

            return result;
        }

        
        // 武将移动城市
        public static void MoveToCity(this General general, City city)
        {
            general.CityId = city.Id;
            // Only a king's move triggers leader assignment, and only for the destination city.
            if (general.IsKing)
            {
                CityLogic.AutoAssignLeader(city);
            }
        }

        // 武将通知培养
        public static int Study(this General general)
        {
            City city = general.GetCity();
            // The fee is paid from the city the general is in now, and the gain that is returned
            // is added to Intelligence.
            city.Gold -= CoreMethod.General_StudyFee(general);
            int intelligenceGain = CoreMethod.General_AddIntelligence(general);
            general.Intelligence += intelligenceGain;
            return intelligenceGain;
        }

        // 武将治疗
        public static int Cure(this General general)
        {
            // cure is the missing stamina, and CurrentStamina always ends equal to Stamina. The
            // fee is charged only when cure is positive, so curing an unhurt general costs
            // nothing.
            int cure = general.Stamina - general.CurrentStamina;
            general.CurrentStamina += cure;
            if (cure > 0)
            {
                City city = general.GetCity();
                city.Gold -= CoreMethod.General_CureFee();
            }
            return cure;
        }

        // 武将挑拨
        public static int SowDiscord(this General general, General target)
        {
            // The returned amount is exactly what was taken from the target's loyalty.
            int discord = CoreMethod.General_Sow(general, target);
            target.Loyal -= discord;
            return discord;
        }

        // 武将离间
        public static bool InstigateDefection(this General general, General target)
        {
            bool success = CoreMethod.General_Defection(general, target);
            if(success)
            {
                // The old city is captured before CityId changes, so leader reassignment and
                // TryEmpty act on the city the target left.
                City city = target.GetCity();
                target.Army = 0;
                target.CityId = general.CityId;
                // The new loyalty falls as the old loyalty rises and as the king's morality drops.
                // Loyalty 40 under a king with morality 79 gives 75 - 40 - 10 = 25.
                target.Loyal = 75 - target.Loyal - (99 - general.GetKingdom().GetKing().Morality) / 2;
                if (city.LeaderId == target.Id)
                    CityLogic.AutoAssignLeader(city);
                CityLogic.TryEmpty(city);
            }
            return success;
        }

        #region 武将のアイテム関連
        // 相场により装备品を売買する
        public static void PurchaseEquipment(this General general, Equipment equipment)
        {
            City city = general.GetCity();
            // The price is PlayerPrice, paid from the buyer's city, and the item replaces whatever
            // is in the matching slot.
            city.Gold -= equipment.PlayerPrice;
            general.GainEquipment(equipment);
        }

        // 武将のアイテム装備
        public static void GainEquipment(this General general, Equipment equipment)
        {
            // Only the id is stored, so gaining an item overwrites the previous weapon or armor.
            if (equipment.isArmor)
                general.ArmorId = equipment.Id;
            else
                general.WeaponId = equipment.Id;
        }

        // 武将同士でアイテムをやり取りする
        public static void GiveEquipment(this General sender, General receiver, bool isArmor = false)
        {
            // 装備を渡す
            Equipment equip = isArmor ? sender.GetArmor() : sender.GetWeapon();
            // 特殊装備の場合のみやり取りするので
            if (EquipmentLogic.IsSpecial(equip))
            {
                // Only special items change hands. The sender then falls back to the lowest-id
                // city-obtainable item of the same type.
                receiver.GainEquipment(equip);
                // 送信者のアイテムを初期化する
                var initEquips = GameData.GetEquipmentsByType(EquipmentGainMethod.City, equip.Type);
                // 初期装備品欄中のうち、IDが最も低い物にしておく
                Equipment initEquip = initEquips.OrderBy(e => { return e.Id; }).First();
                sender.GainEquipment(initEquip);
            }
        }
        #endregion

        // 武将辞職
        public static void Dismiss(this General general)
        {
            general.Army = 0;
            // Loyalty is halved; for whole-number loyalty, 75 becomes 37.
            general.Loyal /= 2;
            general.Status = GeneralStatus.Dismissed;
        }

        // 武将死亡
        public static void Die(this General general)
        {
            // With GeneralNeverDie set, death becomes dismissal with 1 stamina left instead of the
            // Dead status.
            if (GameInstance.GeneralNeverDie)
            {
                general.CurrentStamina = 1;
                general.Dismiss();
            }
            else
            {
                general.Status = GeneralStatus.Dead;
            }
        }

        // 武将追随
        public static void Follow(this General general, General followedGeneral)
        {
            // Status is copied as well as the city, so following a general who is not Employed
            // does not employ the follower.
            general.Status = followedGeneral.Status;
            general.CityId = followedGeneral.CityId;
        }

        // 武将适应度
        public static bool AdaptFight(this General general, TerrainType terrain)
        {
            // Plain armies suit five terrains, and Mountain and Navy armies one each. Any other
            // ArmyType never adapts.
            if ((general.ArmyType == ArmyType.Plain
                    && (terrain == TerrainType.Plain || terrain == TerrainType.School
                    || terrain == TerrainType.Weapon || terrain == TerrainType.Hopital
                    || terrain == TerrainType.Forest))
                || (general.ArmyType == ArmyType.Mountain && terrain == TerrainType.Mounain)
                || (general.ArmyType == ArmyType.Navy && terrain == TerrainType.River))
            {
                return true;
            }

            return false;
        }

        #region 特殊属性处理


        public static void InitializeSpecial(this General general)
        {
            // Unlike the monthly and fight refreshes, this does not check
            // GameInstance.SpecialGeneral, and it ignores '?' conditions.
            if (string.IsNullOrEmpty(general.SpecialMark) || !general.SpecialMark.StartsWith("S")) return;

            string[] marks = general.SpecialMark.Substring(1).Split(';');

            foreach (string mark in marks)
            {
                if (mark.StartsWith(":"))
                {
                    _setSpecialAbility(general, mark);
                }
            }
        }

        public static void RefreshSpecialMonthly(this General general, int month)
        {
            if (!GameInstance.SpecialGeneral) return;

            // An M mark runs every month and a Y mark only when month is 12; any other mark is
            // skipped.
            if (string.IsNullOrEmpty(general.SpecialMark)
                   || (!general.SpecialMark.StartsWith("M") && !general.SpecialMark.StartsWith("Y"))
                   || (general.SpecialMark.StartsWith("Y") && month != 12))
                return;

            string[] marks = general.SpecialMark.Substring(1).Split(';');

            foreach (string mark in marks)
            {

                // Parts are processed in order, so a failing condition stops only the changes
                // after it. In M:F+1;?I>80;:I+2 the Force bonus is always applied, but the
                // Intelligence bonus only when Intelligence is above 80.
                if (mark.StartsWith("?") && !_checkSpecialCondition(general, mark))
                    return;

                if (mark.StartsWith(":"))
                {
                    _setSpecialAbility(general, mark);
                }
            }
        }

        public static void RefreshSpecialAfterFight(this General general, General opponent, bool win)
        {
            if (!GameInstance.SpecialGeneral) return;

            if (string.IsNullOrEmpty(general.SpecialMark) || !general.SpecialMark.StartsWith("F")) return;

            string[] marks = general.SpecialMark.Substring(1).Split(';');

            foreach (string mark in marks)
            {

				if (mark.StartsWith("?")) {
					string cond = mark.Substring(1);
					// WIN holds only when the fight was won and the general's Force did not exceed
					// the opponent's. LOSE needs a loss with Force at least equal to the
					// opponent's.
					if (cond.Contains("WIN") && (!win || general.Force > opponent.Force))
						break;
					if (cond.Contains("LOSE") && (win || general.Force < opponent.Force))
						break;
					// As in the monthly refresh, a failed condition skips all later changes, while
					// earlier changes stay applied.
					if (!_checkSpecialCondition(general, mark))
						break;
				}

                if (mark.StartsWith(":"))
                {
                    _setSpecialAbility(general, mark);
                }
            }
        }

        #endregion
        #region 特殊 キーワード
        // 特殊比较结果
        private static bool _compareSpecialNumber(char compareChar, int left, int right)
        {
            // Any character other than '>' or '<' counts as equality.
            if (compareChar == '>')
                return left > right;
            else if (compareChar == '<')
                return left < right;
            else
                return left == right;
        }

        // 特殊 条件判断
        private static bool _checkSpecialCondition(General general, string str)
        {
            // ?F>80: each field letter (S, F, I, M as in _setSpecialAbility) must compare true
            // against the number. A part without exactly one '>', '<' or '=', such as the WIN and
            // LOSE keywords that RefreshSpecialAfterFight checks itself, passes.
            str = str.Substring(1);
            string[] parts = str.Split('>', '<', '=');
            if (parts.Length != 2) return true;

            // The operator sits right after the first part. In F>80 the first part is F, of length
            // 1, so str[1] is '>'.
            char compareChar = str[parts[0].Length];
            int val = int.Parse(parts[1]);
            if (parts[0].Contains("S") && !_compareSpecialNumber(compareChar, general.Stamina, val)) return false;
            if (parts[0].Contains("F") && !_compareSpecialNumber(compareChar, general.Force, val)) return false;
            if (parts[0].Contains("I") && !_compareSpecialNumber(compareChar, general.Intelligence, val)) return false;
            if (parts[0].Contains("M") && !_compareSpecialNumber(compareChar, general.Morality, val)) return false;
            return true;
        }

        // 特殊 设置能力
        private static void _setSpecialAbility(General general, string str)
        {
            if (!str.StartsWith(":")) return;
            str = str.Substring(1);

            // :S+1
            string[] parts = str.Split('=', '+', '-');

            // A value containing another '=', '+' or '-' gives more than two parts and the whole
            // change is ignored, so a negative number cannot be written directly.
            if (parts.Length != 2) return;

            char operatorChar = str[parts[0].Length];

            // Field letters can be combined: :FI+5 adds 5 to both Force and Intelligence, and a
            // range value is drawn separately for each field.
            if (parts[0].Contains("S"))
                general.Stamina = _setSpecialNumber(operatorChar, general.Stamina, _getSpecialNumber(parts[1]));
            if (parts[0].Contains("F"))
                general.Force = _setSpecialNumber(operatorChar, general.Force, _getSpecialNumber(parts[1]));
            if (parts[0].Contains("I"))
                general.Intelligence = _setSpecialNumber(operatorChar, general.Intelligence, _getSpecialNumber(parts[1]));
            if (parts[0].Contains("M"))
                general.Morality = _setSpecialNumber(operatorChar, general.Morality, _getSpecialNumber(parts[1]));
        }

        private static int _setSpecialNumber(char operatorChar, int old, int val)
        {
            // '+' adds, '-' subtracts, and any other character, such as '=', replaces the stat
            // with val.
            if (operatorChar == '+')
                return old + val;
            else if (operatorChar == '-')
                return old - val;
            else
                return val;
        }

        private static int _getSpecialNumber(string numStr)
        {
            int val = 0;
            // A value like 3~7 is drawn with GameMath.Rand(3, 7); a plain number is parsed as it
            // is.
            if (numStr.Contains("~"))
            {
                string[] nums = numStr.Split('~');
                int from = int.Parse(nums[0]);
                int to = int.Parse(nums[1]);
                val = GameMath.Rand(from, to);
            }
            else
            {
                val = int.Parse(numStr);
            }

            return val;
        }
        #endregion
    }
}
