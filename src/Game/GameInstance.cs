using System.IO;
using Game.Data;

namespace Game
{
    /// <summary>
    /// Global settings. The options of the setting panel are kept in a plain text file beside the
    /// saves (GameData.SAVE_PATH/setting.txt), one "Name=Value" line each.
    /// </summary>
    public static class GameInstance
    {
        private const string SETTING_FILE = "setting.txt";

        public static bool Music = true;
        public static bool MapLine = true;
        public static bool ArrowNeedGold = false;
        /// <summary>
        /// Index of the fight speed toggle; each step is 25% faster.
        /// </summary>
        public static int FightSpeed = 0;
        public static bool GeneralNeverDie = false;
        public static bool SpecialGeneral = true;

        /// <summary>
        /// Not saved: debug score texts, and whether the entry report was sent in this run.
        /// </summary>
        public static bool DebugMode = false;
        public static bool FirstEntry = false;

        /// <summary>
        /// AI and stratagem multiplier, 1 at the easiest. Follows the difficulty rating of the
        /// player's kingdom (1 to 4, and 5 for a random kingdom, as the Select screen shows it):
        /// 1 + 0.25 per step above 1. Without a game it is 1.
        /// </summary>
        public static float Difficulty
        {
            get
            {
                GamePlay play = GameData.GetGamePlay();
                if (play == null || play.PlayerKingdom == null) return 1f;
                int level = play.PlayerKingdom.IsRandom ? 5 : play.PlayerKingdom.Difficulty;
                return 1f + (level - 1) * 0.25f;
            }
        }

        private static string _settingPath
        {
            get { return Path.Combine(GameData.SAVE_PATH, SETTING_FILE); }
        }

        /// <summary>
        /// Reads the settings file; without one the current values stay.
        /// </summary>
        public static void LoadSetting()
        {
            if (!File.Exists(_settingPath)) return;
            foreach (string line in File.ReadAllLines(_settingPath))
            {
                string[] pair = line.Split('=');
                if (pair.Length != 2) continue;
                string value = pair[1].Trim();
                switch (pair[0].Trim())
                {
                    case "Music": Music = bool.Parse(value); break;
                    case "MapLine": MapLine = bool.Parse(value); break;
                    case "ArrowNeedGold": ArrowNeedGold = bool.Parse(value); break;
                    case "FightSpeed": FightSpeed = int.Parse(value); break;
                    case "GeneralNeverDie": GeneralNeverDie = bool.Parse(value); break;
                    case "SpecialGeneral": SpecialGeneral = bool.Parse(value); break;
                }
            }
        }

        public static void SaveSetting()
        {
            if (!Directory.Exists(GameData.SAVE_PATH))
            {
                Directory.CreateDirectory(GameData.SAVE_PATH);
            }
            File.WriteAllLines(_settingPath, new string[]
            {
                "Music=" + Music,
                "MapLine=" + MapLine,
                "ArrowNeedGold=" + ArrowNeedGold,
                "FightSpeed=" + FightSpeed,
                "GeneralNeverDie=" + GeneralNeverDie,
                "SpecialGeneral=" + SpecialGeneral
            });
        }
    }
}
