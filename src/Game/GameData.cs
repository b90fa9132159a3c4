/*
 * Loads the game's tab-separated text tables into static state and runs the lifecycle of one play
 * session. InitGame caches the scenario and order lists. StartGamePlay builds a new GamePlay and
 * fills it from the chosen scenario's folder, and the lookup methods then query that one shared
 * _gamePlay. SaveGamePlay writes a rich-text summary to a .idx file and the whole GamePlay to a
 * .dat file with BinaryFormatter. LoadGamePlay reads the session back through SaveBinder and then
 * applies the scenario tables on top of the loaded objects. Small parsers turn bracketed id lists,
 * parenthesised point lists and semicolon-separated properties into values.
 */
using Game.Data;
using Game.Logic;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.UI;

namespace Game
{
    public static class GameData
    {
        /// <summary>
        /// Relative path, so saves go under the process's working directory; it is public and
        /// writable, so callers can change it before saving or loading.
        /// </summary>
        public static string SAVE_PATH = @".\savedata";
        private static readonly char[] DATA_SEPARATOR = new char[] { '\t' };
        /// <summary>
        /// Splitting on both '\n' and '\r' with RemoveEmptyEntries gives one entry per non-empty
        /// line for both CRLF and LF files.
        /// </summary>
        private static readonly char[] LINE_SEPARATOR = new char[] { '\n', '\r' };
        /// <summary>
        /// Parsed table rows keyed by resource name; _getData returns an entry found here instead
        /// of reading the text again.
        /// </summary>
        private static Dictionary<string, List<string[]>> _dataCache = new Dictionary<string, List<string[]>>();

        /// <summary>
        /// Scenario and order lists are kept outside _gamePlay, so starting a new session does not
        /// clear them.
        /// </summary>
        private static GameScenario[] _gameScenarios;
        /// <summary>
        /// The one current session: null until StartGamePlay or LoadGamePlay runs, and set back to
        /// null by InitGame.
        /// </summary>
        private static GamePlay _gamePlay;
        private static GameOrder[] _gameOrders;

        /// <summary>
        /// A battlefield block opens with this marker followed directly by a city id, e.g.
        /// battlefieldstart12, and closes with the end marker.
        /// </summary>
        private const string BATTLEFIELD_DATA_START = "battlefieldstart";
        private const string BATTLEFIELD_DATA_END = "battlefieldend";

        /// <summary>
        /// Fight field blocks use the same layout, and the number after the start marker becomes
        /// the field's Id.
        /// </summary>
        private const string FIGHTFIELD_DATA_START = "fightfieldstart";
        private const string FIGHTFIELD_DATA_END = "fightfieldend";

        /// <summary>
        /// Drops any current session, then loads scenarios and orders only if they are still null,
        /// so a repeated call only does the reset.
        /// </summary>
        public static void InitGame()
        {
            _gamePlay = null;
            if (_gameScenarios == null)
            {
                _gameScenarios = _getData("Data/Scenario").Select(p => new GameScenario(p)).ToArray();
            }
            if (_gameOrders == null)
            {
                _gameOrders = _getData("Data/Orders").Select(p => new GameOrder(p)).ToArray();
            }
        }

        /// <summary>
        /// Does nothing while a session exists. GetKingdomById must run after StartGamePlay because
        /// it searches the kingdoms that StartGamePlay loads; an id not in that scenario leaves
        /// PlayerKingdom null.
        /// </summary>
        public static void StartDemoGamePlay(short demoKingdomId = 3, short demoScenarioId = 1)
        {
            if (_gamePlay == null)
            {
                // This guarantees _gameScenarios is loaded before GetScenarioById reads it.
                InitGame();

                //初始化测试场景
                //初始化测试势力

                StartGamePlay(GetScenarioById(demoScenarioId));
                _gamePlay.PlayerKingdom = GetKingdomById(demoKingdomId);
            }
        }

        /// <summary>
        /// For each city, writes its name and then one 'year name' line per general there who is
        /// neither employed nor dead, earliest StartYear first. GetAllGenerals is what leaves out
        /// the dead.
        /// </summary>
        private static void _exportGeneralList()
        {
            var writer = new StringWriter();
            var cities = GetAllCities();
            var generals = GetAllGenerals();
            foreach (var city in cities)
            {
                writer.WriteLine(city.Name);
                var genByCity = from g in generals
                                where g.Status != GeneralStatus.Employed && g.CityId == city.Id
                                orderby g.StartYear
                                select g;
                foreach (var gen in genByCity)
                {
                    writer.WriteLine(gen.StartYear + " " + gen.Name);
                }
            }

            // Written relative to the working directory, replacing any existing file.
            File.WriteAllText("武将出仕表.txt", writer.ToString());
            writer.Close();
        }

        /// <summary>
        /// Same report, limited to generals whose StartMethod is not Normal, with each line ending
        /// in the method's description.
        /// </summary>
        private static void _exportSpecialGeneralList()
        {
            var writer = new StringWriter();
            var cities = GetAllCities();
            var generals = GetAllGenerals();
            foreach (var city in cities)
            {
                var genByCity = from g in generals
                                where g.StartMethod != GeneralStartMethod.Normal && g.CityId == city.Id
                                orderby g.StartYear
                                select g;
                // A city name is written only when the city has at least one such general, so
                // cities without any are left out.
                if (genByCity.Count() > 0)
                {
                    writer.WriteLine(city.Name);
                }
                foreach (var gen in genByCity)
                {
                    writer.WriteLine(gen.StartYear + " " + gen.Name + " " + gen.StartMethod.GetDescription());
                }
            }

            File.WriteAllText("特殊武将出仕表.txt", writer.ToString());
            writer.Close();
        }

        /// <summary>
        /// Builds a new session that replaces any earlier one. For scenario id 1 the tables are
        /// read from Data/Scenario1/City, Data/Scenario1/Kingdom and so on.
        /// </summary>
        public static void StartGamePlay(GameScenario scenario)
        {
            _gamePlay = GamePlay.StartPlay(scenario);

            var path = string.Format("Data/Scenario{0}/", scenario.Id);
            _gamePlay.Cities = _getData(path + "City").Select(p => new City(p)).ToList();
            _gamePlay.Kingdoms = _getData(path + "Kingdom").Select(p => new Kingdom(p)).ToList();
            _gamePlay.Equipments = _getData(path + "Equipment").Select(p => new Equipment(p)).ToList();
            _gamePlay.Generals = _getData(path + "General").Select(p => new General(p)).ToList();

            _gamePlay.BattleFields = _getBattleFieldData(path + "BattleField");
            _gamePlay.FightFields = _getFightFieldData(path + "FightField");
        }

        public static GamePlay GetGamePlay()
        {
            return _gamePlay;
        }

        /// <summary>
        /// Index 2 gives save2.dat inside SAVE_PATH, paired with save2.idx from
        /// GetSaveIndexFilePath.
        /// </summary>
        public static string GetSaveFilePath(int index)
        {
            return Path.Combine(SAVE_PATH, string.Format("save{0}.dat", index));
        }

        public static string GetSaveIndexFilePath(int index)
        {
            return Path.Combine(SAVE_PATH, string.Format("save{0}.idx", index));
        }

        /// <summary>
        /// Needs a session with PlayerKingdom set, since the summary reads that kingdom's name,
        /// cities and generals.
        /// </summary>
        public static void SaveGamePlay(int index)
        {
            if (!Directory.Exists(SAVE_PATH))
            {
                Directory.CreateDirectory(SAVE_PATH);
            }

            // Unity rich-text summary: the slot is shown as index+1, and month, city count and
            // general count are padded to two digits, so month 3 shows as 03. Slots 0 to 7 end
            // with the local time; higher indexes, such as auto-save slot 8, end with a fixed
            // label.
            var info = string.Format("{0}. <color=navy>{1}</color> <color=teal>{2}年{3}月</color> <color=purple>{4}</color> {5}城 {6}将 {7}",
                index + 1,
                _gamePlay.ScenarioName,
                _gamePlay.Year,
                _gamePlay.Month.ToString().PadLeft(2, '0'),
                _gamePlay.PlayerKingdom.Name,
                _gamePlay.PlayerKingdom.GetCities().Length.ToString().PadLeft(2, '0'),
                _gamePlay.PlayerKingdom.GetGenerals().Length.ToString().PadLeft(2, '0'),
                index < 8 ? DateTime.Now.ToString("yyyy-MM-dd HH:mm") : "自动存档");
            using (StreamWriter sw = new StreamWriter(GetSaveIndexFilePath(index)))
            {
                sw.Write(info);
            }

            // FileMode.Create truncates an existing slot file, and FileShare.None keeps other
            // handles off it while it is written.
            using (FileStream fs = new FileStream(GetSaveFilePath(index), FileMode.Create, FileAccess.Write, FileShare.None))
            {
                BinaryFormatter bf = new BinaryFormatter();
                bf.Serialize(fs, _gamePlay);
            }
        }

        /// <summary>
        /// Slot 8 is the first index whose summary shows the label instead of a timestamp.
        /// </summary>
        public static void AutoSaveGamePlay()
        {
            SaveGamePlay(8);
        }

        /// <summary>
        /// Restores a session, then applies the scenario tables to it. A row whose id matches an
        /// existing object goes to that object's Populate; a row with an unknown id becomes a new
        /// object appended to the list. A missing slot file throws.
        /// </summary>
        public static void LoadGamePlay(int index)
        {
            using (FileStream fs = new FileStream(GetSaveFilePath(index), FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                BinaryFormatter bf = new BinaryFormatter();
                // Limits which types the formatter may create from the file.
                bf.Binder = new SaveBinder();
                // Must be assigned before the loops below, because GetKingdomById and the other
                // lookups they use read _gamePlay.
                _gamePlay = (GamePlay)bf.Deserialize(fs);

                //加载数据
                var path = string.Format("Data/Scenario{0}/", _gamePlay.ScenarioId);

                //势力数据
                var kingdoms = _getData(path + "Kingdom");
                foreach (var k in kingdoms)
                {
                    // Column 0 of each row is the id; a non-numeric value throws and the load
                    // fails.
                    var id = short.Parse(k[0]);
                    var kingdom = GetKingdomById(id);
                    if (kingdom != null)
                    {
                        kingdom.Populate(k);
                    }
                    else
                    {
                        _gamePlay.Kingdoms.Add(new Kingdom(k));
                    }
                }
                //城池数据
                var cities = _getData(path + "City");
                foreach (var c in cities)
                {
                    var id = short.Parse(c[0]);
                    var city = GetCityById(id);
                    if (city != null)
                    {
                        city.Populate(c);
                    }
                    else
                    {
                        _gamePlay.Cities.Add(new City(c));
                    }
                }
                //武将数据
                var generals = _getData(path + "General");
                foreach (var g in generals)
                {
                    var id = short.Parse(g[0]);
                    var general = GetGeneralById(id);
                    if (general != null)
                    {
                        general.Populate(g);
                    }
                    else
                    {
                        _gamePlay.Generals.Add(new General(g));
                    }
                }
                //装备数据
                var equipments = _getData(path + "Equipment");
                foreach (var e in equipments)
                {
                    var id = short.Parse(e[0]);
                    var equipment = GetEquipmentById(id);
                    if (equipment != null)
                    {
                        equipment.Populate(e);
                    }
                    else
                    {
                        _gamePlay.Equipments.Add(new Equipment(e));
                    }
                }

                // The command total is worked out again from the player's kingdom on each load. An
                // existing Attorney keeps its other state, and a save without one gets a new
                // Attorney.
                var commandCount = KingdomLogic.GetCommandCount(_gamePlay.PlayerKingdom);
                if (_gamePlay.Attorney == null)
                {
                    _gamePlay.Attorney = new Attorney(commandCount);
                }
                else
                {
                    _gamePlay.Attorney.TotalCommand = commandCount;
                }

                // A null list from the save is replaced with an empty one, so a loaded session
                // always has one.
                if (_gamePlay.CurrentMonthAttackCityIDs == null)
                {
                    _gamePlay.CurrentMonthAttackCityIDs = new List<short>();
                }

                _gamePlay.Status = GamePlayStatus.LoadingGame;

                // Battle and fight fields are rebuilt from the scenario text, and the orders are
                // parsed again, replacing the static list.
                _gamePlay.BattleFields = _getBattleFieldData(path + "BattleField");
                _gamePlay.FightFields = _getFightFieldData(path + "FightField");

                _gameOrders = _getData("Data/Orders").Select(p => new GameOrder(p)).ToArray();
            }
        }

        /// <summary>
        /// A save brings back only the game's own types and the values and generic collections
        /// that they hold; any other type in the file is refused before it is made.
        /// </summary>
        private sealed class SaveBinder : SerializationBinder
        {
            /// <summary>
            /// Resolves the assembly-qualified name read from the stream. A name that does not
            /// resolve, or a type outside the allowed set, throws SerializationException and
            /// Deserialize fails.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                var type = Type.GetType(typeName + ", " + assemblyName);
                if (type == null || !_isSaveType(type))
                {
                    throw new SerializationException("存档中含有非游戏数据: " + typeName);
                }
                return type;
            }

            /// <summary>
            /// An array type passes when its element type does. A generic type passes only if it is
            /// declared in System.Collections.Generic in List&lt;&gt;'s assembly and every type
            /// argument passes, so List&lt;short&gt; is accepted because short is primitive.
            /// </summary>
            static bool _isSaveType(Type type)
            {
                if (type.IsArray)
                {
                    return _isSaveType(type.GetElementType());
                }
                return type.Assembly == typeof(GamePlay).Assembly || type.IsPrimitive || type == typeof(string)
                    || (type.IsGenericType && type.Namespace == "System.Collections.Generic" && type.Assembly == typeof(List<>).Assembly
                        && type.GetGenericArguments().All(_isSaveType));
            }
        }

        public static GameScenario[] GetAllScenarios()
        {
            return _gameScenarios;
        }

        /// <summary>
        /// Returns null for an unknown id; throws before InitGame has run, because _gameScenarios
        /// is then null.
        /// </summary>
        public static GameScenario GetScenarioById(short id)
        {
            return _gameScenarios.Where(s => s.Id == id).FirstOrDefault();
        }

        public static Kingdom[] GetAllKingdoms()
        {
            return _gamePlay.Kingdoms.ToArray();
        }

        /// <summary>
        /// Only kingdoms still Running, highest Score first.
        /// </summary>
        public static Kingdom[] GetAllActiveKingdomsByScore()
        {
            return _gamePlay.Kingdoms.Where(k => k.Status == KingdomStatus.Running).OrderByDescending(k => k.Score).ToArray();
        }

        public static Kingdom GetKingdomById(short id)
        {
            return _gamePlay.Kingdoms.Where(k => k.Id == id).FirstOrDefault();
        }

        public static City[] GetAllCities()
        {
            return _gamePlay.Cities.ToArray();
        }

        public static City GetCityById(short id)
        {
            return _gamePlay.Cities.Where(c => c.Id == id).FirstOrDefault();
        }

        /// <summary>
        /// Dead generals are filtered out here, but GetGeneralById still finds them.
        /// </summary>
        public static General[] GetAllGenerals()
        {
            return _gamePlay.Generals.Where(g => g.Status != GeneralStatus.Dead).ToArray();
        }

        public static General[] GetAllEmployedGenerals()
        {
            return _gamePlay.Generals.Where(g => g.Status == GeneralStatus.Employed).ToArray();
        }

        public static General GetGeneralById(short id)
        {
            return _gamePlay.Generals.Where(g => g.Id == id).FirstOrDefault();
        }

        /// <summary>
        /// GainMethod is tested as bit flags: an item matches when it shares any bit with method,
        /// so a method of zero matches nothing. EquipmentType.All turns off the type filter.
        /// </summary>
        public static Equipment[] GetEquipmentsByType(EquipmentGainMethod method, EquipmentType type = EquipmentType.All)
        {
            return _gamePlay.Equipments.Where(e => (e.Type == type || type == EquipmentType.All) && (e.GainMethod & method) > 0).ToArray();
        }

        public static Equipment GetEquipmentById(short id)
        {
            return _gamePlay.Equipments.Where(e => e.Id == id).FirstOrDefault();
        }

        public static GameOrder[] GetAllOrders()
        {
            return _gameOrders.ToArray();
        }

        public static GameOrder[] GetTopOrders()
        {
            // Top-level orders are those whose ParentID is 0.
            return _gameOrders.Where(p => p.ParentID == 0).ToArray();
        }

        public static GameOrder GetOrderById(short id)
        {
            return _gameOrders.Where(p => p.Id == id).FirstOrDefault();
        }

        /// <summary>
        /// When the city has no field of its own, the field of city 3 is used; First throws if that
        /// one is also missing.
        /// </summary>
        public static BattleField GetBattleFieldByCityId(short cityId)
        {
            var field = GameData.GetGamePlay().BattleFields.Where(b => b.CityId == cityId).FirstOrDefault();
            if (field == null)
                field = GameData.GetGamePlay().BattleFields.Where(b => b.CityId == 3).First();
            return field;
        }

        /// <summary>
        /// Parses the text line by line: a start line opens a field, keyed lines fill it, and an
        /// end line appends it. Lines outside a block are ignored because thisField is null there.
        /// </summary>
        private static List<BattleField> _getBattleFieldData(string name)
        {
            var list = new List<BattleField>();
            var datas = AlleriaUnity.LoadText(name, false)
                .Split(LINE_SEPARATOR, StringSplitOptions.RemoveEmptyEntries);
            BattleField thisField = null;
            foreach (var str in datas)
            {
                if (str.StartsWith(BATTLEFIELD_DATA_START))
                {
                    thisField = new BattleField();
                    thisField.CityId = short.Parse(str.Substring(BATTLEFIELD_DATA_START.Length));
                }
                else if (str.StartsWith(BATTLEFIELD_DATA_END))
                {
                    list.Add(thisField);
                    thisField = null;
                }
                else if (thisField != null)
                {
                    var item = str.Split(DATA_SEPARATOR, StringSplitOptions.RemoveEmptyEntries);
                    // A line made only of tabs splits into nothing and is skipped.
                    if (item.Length == 0) continue;
                    //背景
                    if (item[0] == "terrain")
                    {
                        thisField.Terrain = item[1];
                    }
                    //守方座标
                    if (item[0] == "defence")
                    {
                        // The castle cell is the first point in the column. The defender cells are
                        // the points GetAroundPoints(2) returns around it, minus the castle cell.
                        thisField.CastleLocation = GetPointByData(item[1]);
                        var defendLocations = thisField.CastleLocation.GetAroundPoints(2).ToList();
                        defendLocations.Remove(thisField.CastleLocation);
                        thisField.DefendLocations = defendLocations.ToArray();
                    }
                    //攻方坐标
                    if (item[0] == "attack")
                    {
                        // Column 1 is a short key and column 2 a point list, so values 1 and
                        // (3,4)(5,6) map key 1 to two points.
                        thisField.AttackLocations.Add(short.Parse(item[1]), GetPointsByData(item[2]));
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// First field whose ApplyTerrain accepts the terrain, otherwise the first field loaded.
        /// </summary>
        public static FightField GetFightFieldByTerrain(TerrainType terrain)
        {
            var field = _gamePlay.FightFields.Where(f => f.ApplyTerrain(terrain)).FirstOrDefault();
            if (field == null)
                field = _gamePlay.FightFields.First();
            return field;
        }

        private static List<FightField> _getFightFieldData(string name)
        {
            var list = new List<FightField>();
            var datas = AlleriaUnity.LoadText(name, false)
                .Split(LINE_SEPARATOR, StringSplitOptions.RemoveEmptyEntries);
            FightField thisField = null;
            foreach (var str in datas)
            {
                if (str.StartsWith(FIGHTFIELD_DATA_START))
                {
                    thisField = new FightField();
                    thisField.Id = int.Parse(str.Substring(FIGHTFIELD_DATA_START.Length));
                }
                else if (str.StartsWith(FIGHTFIELD_DATA_END))
                {
                    list.Add(thisField);
                    thisField = null;
                }
                else if (thisField != null)
                {
                    var item = str.Split(DATA_SEPARATOR, StringSplitOptions.RemoveEmptyEntries);
                    if (item.Length == 0) continue;
                    //背景
                    if (item[0] == "terrain")
                    {
                        thisField.Terrains = item[1];
                    }
                    //禁止通行位置
                    if (item[0] == "nopass")
                    {
                        // A key with no value column gives an empty array, not the single (0,0)
                        // that GetPointsByData returns for empty input.
                        thisField.NoPassLocations = item.Length > 1 ? GetPointsByData(item[1]) : new Point[0];
                    }
                    //狭窄通行位置
                    if (item[0] == "fitpass")
                    {
                        thisField.FitPassLocations = item.Length > 1 ? GetPointsByData(item[1]) : new Point[0];
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Skips the first line as a header, trims each line, and drops blank lines and lines
        /// starting with '#'. Trimming also removes leading and trailing tabs, so empty first or
        /// last columns are lost. An empty name returns no rows.
        /// </summary>
        private static IEnumerable<string[]> _getData(string name)
        {
            if (string.IsNullOrEmpty(name)) return new List<string[]>();

            List<string[]> data;
            if (_dataCache.ContainsKey(name))
            {
                data = _dataCache[name];
            }
            else
            {
                data = new List<string[]>();
                var datas = AlleriaUnity.LoadText(name, false)
                    .Split(LINE_SEPARATOR, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 1; i < datas.Length; i++) //首行是标题，不载入
                {
                    var str = datas[i].Trim();
                    if (string.IsNullOrEmpty(str) || str.StartsWith("#")) continue;
                    // No RemoveEmptyEntries here, so empty inner columns stay as empty strings and
                    // column positions do not shift.
                    data.Add(str.Split(DATA_SEPARATOR));
                }
            }
            return data;
        }

        /// <summary>
        /// '[1,2,3]' gives {1, 2, 3}. Brackets and commas are all separators, so '1,2' parses the
        /// same way.
        /// </summary>
        public static short[] GetIdsByData(string idsStr)
        {
            if (string.IsNullOrEmpty(idsStr)) return new short[0];
            var strs = idsStr.Split(new char[] { '[', ',', ']' }, StringSplitOptions.RemoveEmptyEntries);
            return strs.Select(p => short.Parse(p)).ToArray();
        }

        public static Point GetPointByData(string pointStr)
        {
            return GetPointsByData(pointStr)[0];
        }

        /// <summary>
        /// '(1,2)(3,4)' splits into 1,2,3,4 and is read in pairs as (1,2) and (3,4). An odd count
        /// of values makes strs[i + 1] throw. Empty input gives one point at (0,0).
        /// </summary>
        public static Point[] GetPointsByData(string pointStrs)
        {
            if (string.IsNullOrEmpty(pointStrs)) return new Point[] { new Point(0, 0) };
            var strs = pointStrs.Split(new char[] { '(', ',', ')' }, StringSplitOptions.RemoveEmptyEntries);
            var list = new List<Point>();
            for (int i = 0; i < strs.Length; i += 2)
            {
                list.Add(new Point(int.Parse(strs[i]), int.Parse(strs[i + 1])));
            }
            return list.ToArray();
        }

        /// <summary>
        /// Finds the first ';'-separated entry that starts with name and converts the rest of it to
        /// T. With content 'atk10;def1,2', name 'def' and T int[] give {1, 2}. Types other than
        /// int, float, string and arrays return false at once.
        /// </summary>
        public static bool GetSpecialProperty<T>(this string content, string name, out T outValue)
        {
            var type = typeof(T);
            outValue = default(T);
            if (string.IsNullOrEmpty(content) || string.IsNullOrEmpty(name)) return false;
            if (type != typeof(int) && type != typeof(float) && type != typeof(string) && !type.IsArray) return false;

            var found = false;
            var infos = content.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var part in infos)
            {
                var info = part.Trim();
                if (info.StartsWith(name))
                {
                    var data = info.Substring(name.Length);
                    if (type.IsArray)
                    {
                        // Any other element type leaves outValue at default but still reports
                        // found.
                        var itemType = type.GetElementType();
                        if (itemType == typeof(float))
                        {
                            // An entry that is only the name, with nothing after it, gives an
                            // empty array.
                            outValue = (T)Convert.ChangeType(string.IsNullOrEmpty(data) ? new float[0] :
                                data.Split(new char[] { ',' }).Select(v => float.Parse(v)).ToArray(), type);
                        }
                        else if (itemType == typeof(int))
                        {
                            outValue = (T)Convert.ChangeType(string.IsNullOrEmpty(data) ? new int[0] :
                                data.Split(new char[] { ',' }).Select(v => int.Parse(v)).ToArray(), type);
                        }
                        else if (itemType == typeof(string))
                        {
                            outValue = (T)Convert.ChangeType(string.IsNullOrEmpty(data) ? new string[0] :
                                data.Split(new char[] { ',' }), type);
                        }
                    }
                    else
                    {
                        if (type == typeof(int))
                        {
                            outValue = (T)Convert.ChangeType(int.Parse(data), type);
                        }
                        else if (type == typeof(float))
                        {
                            outValue = (T)Convert.ChangeType(float.Parse(data), type);
                        }
                        else
                        {
                            outValue = (T)Convert.ChangeType(data, type);
                        }
                    }
                    found = true;
                    break;
                }
            }
            return found;
        }
    }
}
