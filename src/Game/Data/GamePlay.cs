/*
 * Holds the whole state of one game session: the scenario it came from, the calendar, the player's
 * kingdom and the lists of kingdoms, cities, generals and equipment. StartPlay builds a new
 * session from a GameScenario. It sets the calendar, the kingdom index, the status and two helper
 * objects, and leaves every entity list and PlayerKingdom null for the caller to assign. The class
 * is serializable, but status, battleFields and fightFields are marked NonSerialized. They are not
 * saved, and after loading they hold their default values.
 */
using System;
using System.Collections.Generic;
using Game.Logic;

namespace Game.Data
{
    [Serializable]
    public class GamePlay
    {
        private short scenarioId;
        private string scenarioName;
        private Kingdom myKingdom;
        private int commandCount;
        private short startYear;
        private short year;
        private short month;
        private int currentKingdomIndex;

        private List<Kingdom> kingdoms;
        private List<City> cities;
        private List<General> generals;
        private List<Equipment> equipments;
        /// <summary>
        /// Serialized with the game. StartPlay creates it with the argument 3, and the Attorney
        /// property exposes it.
        /// </summary>
        private Attorney attornery;

        /// <summary>
        /// City IDs stored as shorts. StartPlay starts it as an empty list, so a new game never
        /// sees null here unless the setter replaces it.
        /// </summary>
        private List<short> _currentMonthAttackCityIDs;

        /// <summary>
        /// This is not saved, so a loaded game has the enum's default value here instead of Running
        /// until Status is set again.
        /// </summary>
        [NonSerialized]
        private GamePlayStatus status;

        /// <summary>
        /// This is null both after loading and in a game created by StartPlay, so it must be
        /// assigned before anything is added to it.
        /// </summary>
        [NonSerialized]
        private List<BattleField> battleFields;
        [NonSerialized]
        private List<FightField> fightFields;

        /// <summary>
        /// Year starts equal to StartYear, at month 1, with kingdom index 0. A null scenario throws
        /// NullReferenceException on the first property read.
        /// </summary>
        public static GamePlay StartPlay(GameScenario scenario)
        {
            return new GamePlay()
            {
                ScenarioId = scenario.Id,
                ScenarioName = scenario.Name,
                StartYear = scenario.StartYear,
                Year = scenario.StartYear,
                Month = 1,
                CurrentKingdomIndex = 0,
                Status = GamePlayStatus.Running,
                attornery = new Attorney(3),
                _currentMonthAttackCityIDs = new List<short>()
            };
        }

        public string ScenarioName { get { return scenarioName; } set { scenarioName = value; } }
        public Kingdom PlayerKingdom { get { return myKingdom; } set { myKingdom = value; } }
        public int CommandCount { get { return commandCount; } set { commandCount = value; } }
        public short StartYear { get { return startYear; } set { startYear = value; } }
        public short Year { get { return year; } set { year = value; } }
        public short Month { get { return month; } set { month = value; } }
        public int CurrentKingdomIndex { get { return currentKingdomIndex; } set { currentKingdomIndex = value; } }
        public List<Kingdom> Kingdoms { get { return kingdoms; } set { kingdoms = value; } }
        public List<City> Cities { get { return cities; } set { cities = value; } }
        public List<General> Generals { get { return generals; } set { generals = value; } }
        public List<Equipment> Equipments { get { return equipments; } set { equipments = value; } }
        public GamePlayStatus Status { get { return status; } set { status = value; } }
        public short ScenarioId { get { return scenarioId; } set { scenarioId = value; } }

        public List<BattleField> BattleFields { get { return battleFields; } set { battleFields = value; } }
        public List<FightField> FightFields { get { return fightFields; } set { fightFields = value; } }

        public Attorney Attorney { get { return attornery; } set { attornery = value; } }

        public List<short> CurrentMonthAttackCityIDs { get { return _currentMonthAttackCityIDs; } set { _currentMonthAttackCityIDs = value; } }
    }
}
