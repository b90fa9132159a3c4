/*
 * Builds the list of events for a game month and applies each event's effects to city data.
 * GetMonthEvents, GetSpecialEvents and GetBattleResultEvent only decide what happens. They store
 * the affected cities, battle or general in Result and write a formatted Description. Perform is
 * called separately and reads Type and Result to change city stats. Harvest events depend on the
 * month, and the disaster type depends on the season returned by GetSeason.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Data;
using Game.Core;

namespace Game.Logic
{
    // 游戏事件逻辑
    public static class GameEventLogic
    {
        // 获取当月发生的事件
        public static GameEvent[] GetMonthEvents(this GamePlay play)
        {
            // Events are added in a fixed order: harvest, then disaster, then riot. GainGold and
            // GainFood carry no Result, because Perform applies them to all cities.
            List<GameEvent> events = new List<GameEvent>();

            if (play.Month == 4)
            {
                GameEvent goldEvent = new GameEvent(GameEventType.GainGold, "4月收金");
                goldEvent.Description = "全国各地开始征收税金";
                events.Add(goldEvent);
            }

            if (play.Month == 10)
            {
                GameEvent foodEvent = new GameEvent(GameEventType.GainFood, "10月收米");
                foodEvent.Description = "全国各地开始收获粮食";
                events.Add(foodEvent);
            }

            // 天灾时间
            GameEvent disasterEvt = null;
            // GetSeason maps every month to one of the four seasons, so a disaster type is always
            // picked. For example, month 7 is Summer and gives Drought.
            switch (play.GetSeason())
            {
                case Season.Spring:
                    disasterEvt = new GameEvent(GameEventType.Flood, "洪灾");
                    break;
                case Season.Summer:
                    disasterEvt = new GameEvent(GameEventType.Drought, "旱灾");
                    break;
                case Season.Fall:
                    disasterEvt = new GameEvent(GameEventType.Locust, "蝗灾");
                    break;
                case Season.Winter:
                    disasterEvt = new GameEvent(GameEventType.Snow, "雪灾");
                    break;
            }
            List<City> disasterCities = new List<City>();
            // Each city is rolled separately, and the roll takes no city argument, so every city
            // has the same odds. The event is only added when at least one city is hit.
            foreach (City city in GameData.GetAllCities())
            {
                if (CoreMethod.Event_OccurDisaster())
                {
                    disasterCities.Add(city);
                }
            }

            // 动态生成描述文字
            if (disasterCities.Count > 0)
            {
                // Perform casts Result back to List<City>, so this must stay a list of cities.
                disasterEvt.Result = disasterCities;
                disasterEvt.Description = string.Format("全国各地发生{0},波及城市:{1}",
                    GameUI.FormatDanger(disasterEvt.Name),
                    GameUI.FormatWarning(string.Join(",", disasterCities.Select(c => { return c.Name; }).ToArray())));
                events.Add(disasterEvt);
            }

            List<City> riotCities = new List<City>();
            foreach (City city in GameData.GetAllCities())
            {
                // Unlike the disaster roll, the riot roll is given the city, so its odds can
                // depend on that city's state.
                if (CoreMethod.Event_OccurRiot(city))
                {
                    riotCities.Add(city);
                }
            }

            if (riotCities.Count > 0)
            {
                GameEvent riotEvt = new GameEvent(GameEventType.Riot, "居民暴动");
                riotEvt.Result = riotCities;
                riotEvt.Description = string.Format("全国各地城市发生{0},波及城市:{1}",
                    GameUI.FormatDanger(riotEvt.Name),
                    GameUI.FormatWarning(string.Join(",", riotCities.Select(c => { return c.Name; }).ToArray())));
                events.Add(riotEvt);
            }

            return events.ToArray();
        }

        #region 战斗事件
        public static GameEvent GetBattleResultEvent(this Battle battle)
        {
            GameEvent evt = null;

            // When WinSide is neither Attack nor Defence, no branch runs and null is returned. In
            // both branches Result holds the Battle itself.
            if (battle.WinSide == BattleSide.Attack)
            {
                evt = new GameEvent(GameEventType.AttackSuccess, "成功占领他方城市");
                evt.Result = battle;
                evt.Description = string.Format("{0}在与{1}的{2}战役中获胜!",
                    GameUI.FormatSuccess(battle.SourceKingdom.Name),
                    GameUI.FormatWarning(battle.TargetKingdom.Name),
                    GameUI.FormatWarning(battle.TargetCity.Name));
            }
            else if (battle.WinSide == BattleSide.Defence)
            {
                evt = new GameEvent(GameEventType.AttackFail, "进攻他方城市失败");
                evt.Result = battle;
                evt.Description = string.Format("{0}在与{1}的{2}战役中败北!",
                    GameUI.FormatDanger(battle.SourceKingdom.Name),
                    GameUI.FormatWarning(battle.TargetKingdom.Name),
                    GameUI.FormatWarning(battle.TargetCity.Name));
            }

            return evt;
        }
        #endregion

        // 事件执行
        public static void Perform(this GameEvent e)
        {
            City[] cities = GameData.GetAllCities();
            switch (e.Type)
            {
                case GameEventType.GainGold:
                    foreach (City city in cities)
                    {
                        // The gold and food amounts are computed per city at the moment the event
                        // is performed; the events themselves hold no amounts.
                        city.Gold += CoreMethod.Event_GainGold(city);
                    }
                    break;
                case GameEventType.GainFood:
                    foreach (City city in cities)
                    {
                        city.Food += CoreMethod.Event_GainFood(city);
                    }
                    break;
                case GameEventType.Flood:
                case GameEventType.Drought:
                case GameEventType.Locust:
                case GameEventType.Snow:
                    // All four disaster types share one loss formula, with a rate drawn for each
                    // affected city.
                    List<City> disasterCities = e.Result as List<City>;
                    foreach (City city in disasterCities)
                    {
                        float lossRate = CoreMethod.Event_DisasterLossRate(city);
                        city.Commerce -= (int)(city.Commerce * lossRate);
                        city.Farm -= (int)(city.Farm * lossRate);
                        // The loss is counted in whole hundreds. Population 12345 at rate 0.3
                        // gives 123 × 0.3 = 36.9, truncated to 36, so 3600 people are lost.
                        city.Population -= (int)(city.Population / 100 * lossRate) * 100;
                        city.Rule -= (int)(city.Rule * lossRate);
                        // Disaster protection loses an extra 10 percent. AntiDisaster 50 at rate
                        // 0.2 drops by (int)(50 × 0.3) = 15, to 35.
                        city.AntiDisaster -= (int)(city.AntiDisaster * (0.1f + lossRate));
                    }
                    break;
                case GameEventType.Riot:
                    List<City> riotCities = e.Result as List<City>;
                    foreach (City city in riotCities)
                    {
                        // The riot rate is one draw per city and does not depend on the city. Here
                        // Rule, rather than AntiDisaster, takes the extra 10 percent.
                        double lossRate = CoreMethod.Event_RiotLossRate();
                        city.Commerce -= (int)(city.Commerce * lossRate);
                        city.Farm -= (int)(city.Farm * lossRate);
                        city.Population -= (int)(city.Population / 100 * lossRate) * 100;
                        city.AntiDisaster -= (int)(city.AntiDisaster * lossRate);
                        city.Rule -= (int)(city.Rule * (0.1f + lossRate));
                    }
                    break;
            }
        }

        public static GameEvent[] GetSpecialEvents(GamePlay play)
        {
            List<GameEvent> events = new List<GameEvent>();

            // 处理特殊能力
            foreach (General general in GameData.GetAllEmployedGenerals())
            {
                // Special marks are refreshed before the equipment roll. A general with a yearly
                // mark only applies it when the month passed in is 12.
                general.RefreshSpecialMonthly(play.Month);
            }

            // 传奇装备
            Equipment equipment;
            General owner;
            // The generator decides whether legendary equipment appears this month. When it does,
            // it returns both the item and its new owner through the out parameters.
            if (EquipmentLogic.GenerateMysticalEquipment(out equipment, out owner))
            {
                string info = string.Format("传闻在经历了一场奇遇之后,{0}获取了传奇装备{1},声名大振!",
                    GameUI.FormatSuccess(owner.Name), GameUI.FormatWarning(equipment.Name));
                events.Add(new GameEvent(GameEventType.MysticalEquipment, "传奇装备") { Result = owner, Description = info });
            }
            return events.ToArray();
        }
    }
}
