/*
 * Drives the monthly game loop. StartMonth gathers the events at the start of a month,
 * CheckAndAdapt repairs city leadership after a turn, and NextMonth advances the calendar. January
 * also brings generals into play through StartGenerals, and every month the diplomacy timers count
 * down. StartGame sets the player's kingdom, creating a new one in a random free city when none is
 * given.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Core;
using Game.Data;

namespace Game.Logic
{
	// 游戏过程逻辑
	public static class GamePlayLogic
	{
		// 开始新的一月
		public static GameEvent[] StartMonth(this GamePlay play)
		{
			// The events returned here are not applied; the caller applies them through
			// GameEventLogic.Perform by type.
			List<GameEvent> events = new List<GameEvent>();

			// 一月武将初始化		
			if (play.Month == 1)
			{
				// Generals only enter play in January, so a general whose StartYear arrives
				// mid-year waits until the next January.
				events.AddRange(StartGenerals(play));
			}

			// 外交月度检查
			_handleDiplomacy(play);

			// 游戏事件
			events.AddRange(GameEventLogic.GetMonthEvents(play));

			// 特殊武将与特殊装备
			events.AddRange(GameEventLogic.GetSpecialEvents(play));

			// 本月城市战斗清空
			play.CurrentMonthAttackCityIDs.Clear();
			// The list of cities attacked this month is emptied only after all events are
			// gathered.
			return events.ToArray();
		}

		// 结束月
		public static void NextMonth(this GamePlay play)
		{
			// December rolls over to January of the next year: Month 12 becomes 1 and Year goes up
			// by one.
			play.Month++;
			if (play.Month > 12)
			{
				play.Month = 1;
				play.Year++;
			}
		}

		// 获取当前季度
		public static Season GetSeason(this GamePlay play)
		{
			// Winter is the default, so months 12, 1 and 2, and any value outside 1 to 12, count
			// as Winter.
			Season season = Season.Winter;
			if (play.Month >= 3 && play.Month <= 5)
			{
				season = Season.Spring;
			}
			else if (play.Month >= 6 && play.Month <= 8)
			{
				season = Season.Summer;
			}
			else if (play.Month >= 9 && play.Month <= 11)
			{
				season = Season.Fall;
			}
			return season;
		}

		#region 月度事件

		// 武将初始化
		private static GameEvent[] StartGenerals(this GamePlay play)
		{
			List<GameEvent> events = new List<GameEvent>();
			// Only NotStart or NotEmployed generals whose StartYear is at or before the current
			// year are handled. NotEmployed generals are therefore checked again every January.
			foreach (General general in GameData.GetAllGenerals())
			{
				// 尚未出仕的武将
				if (general.Status == GeneralStatus.NotStart
					|| general.Status == GeneralStatus.NotEmployed)
				{
					// 出仕时间早于当前游戏日期
					if (play.Year >= general.StartYear)
					{

						#region 初始武将特殊技能
						// The special mark is applied while the general is still NotStart; the
						// switch below usually changes that status.
						if (general.Status == GeneralStatus.NotStart)
						{
							GeneralLogic.InitializeSpecial(general);
						}
						#endregion

						switch (general.StartMethod)
						{
							// 出走
							case GeneralStartMethod.Folllow:
								General followedGeneral = GameData.GetGeneralById(general.StartRelatedId);
								// Follow copies the followed general's status and city. An
								// employment event is therefore produced only when the followed
								// general is Employed.
								if (followedGeneral.Status == GeneralStatus.Dead)
								{
									general.Status = GeneralStatus.Dismissed;
								}
								else
								{
									general.Follow(followedGeneral);
									// 追随房主武将
									if (general.Status == GeneralStatus.Employed)
									{
										// The general's own Comment, when it is set, replaces the
										// generated text.
										string des = string.IsNullOrEmpty(general.Comment)
										? string.Format("{0}愿追随{1},成为{2}的一员",
										GameUI.FormatSuccess(general.Name),
										GameUI.FormatWarning(followedGeneral.Name),
										GameUI.FormatWarning(followedGeneral.GetCity().GetKingdom().Name))
										: GameUI.FormatSuccess(general.Comment);
										events.Add(new GameEvent(GameEventType.Employment, "武将出仕")
										{ Result = general, Description = des });
									}
								}
								break;

							// 加入
							case GeneralStartMethod.Join:
								// Join never employs the general directly: the general becomes
								// NotEmployed, or Dismissed if the kingdom is Extinct.
								Kingdom joinKingdom = GameData.GetKingdomById(general.StartRelatedId);
								// 如果相关势力已被灭亡
								if (joinKingdom.Status == KingdomStatus.Extinct)
								{
									general.Status = GeneralStatus.Dismissed;
								}
								else
								{
									general.Status = GeneralStatus.NotEmployed;
								}
								break;

							// 劝说
							case GeneralStartMethod.Persuade:
								// The status is set first. Then, if the persuader is Employed in
								// an AI kingdom, Follow overwrites that status and the general
								// joins the kingdom at once.
								General persuader = GameData.GetGeneralById(general.StartRelatedId);
								if (persuader.Status == GeneralStatus.Dead)
								{
									general.Status = GeneralStatus.Dismissed;
								}
								else
								{
									general.Status = GeneralStatus.NotEmployed;
								}

								// 仅当追随的武将出仕AI势力加入该势力
								if (persuader.Status == GeneralStatus.Employed
									&& persuader.GetKingdom().IsAI())
								{
									general.Follow(persuader);
									// 追随房主武将
									if (general.Status == GeneralStatus.Employed)
									{
										string des = string.Format("{0}感念{1}知遇之恩,加入{2}",
										GameUI.FormatSuccess(general.Name),
										GameUI.FormatWarning(persuader.Name),
										GameUI.FormatWarning(persuader.GetKingdom().Name));
										events.Add(new GameEvent(GameEventType.Employment, "武将出仕")
										{ Result = general, Description = des });
									}
								}
								break;

							// 特殊
							case GeneralStartMethod.Special:
								// The Special start only fires from NotStart, so the announcement
								// appears once. Afterwards the general is NotEmployed in a random
								// city.
								if (general.Status == GeneralStatus.NotStart)
								{
									City city = GameMath.RandomItem(GameData.GetAllCities());
									general.MoveToCity(city);
									general.Status = GeneralStatus.NotEmployed;
									string des = string.Format("传闻有神秘武将出没在{0}附近,在寻求乱世中的明君!", GameUI.FormatWarning(city.Name));
									events.Add(new GameEvent(GameEventType.MysticalGeneral, "神秘武将") { Result = general, Description = des });
								}
								break;

							// 任意
							case GeneralStartMethod.Any:
								general.Status = GeneralStatus.NotEmployed;
								break;
						}
					}
				}
			}
			return events.ToArray();
		}

		private static void _handleDiplomacy(GamePlay play)
		{
			foreach (Kingdom kingdom in GameData.GetAllKingdoms())
			{
				foreach (KingdomDiplomacy d in kingdom.Diplomacies)
				{
					// Each diplomacy entry loses a month, and entries that reach zero are dropped,
					// so an entry with LeftMonths 1 expires this month.
					d.LeftMonths--;
				}
				kingdom.Diplomacies = kingdom.Diplomacies.Where(d => { return d.LeftMonths > 0; }).ToList();
			}
		}
		#endregion

		#region 每回合后检查与调整
		public static void CheckAndAdapt(this GamePlay play)
		{
			// 城市自动补充武将
			foreach (City city in GameData.GetAllCities())
			{
				// Every city first gets a chance to refill through TryEmpty, so the leader check
				// below sees the result.
				CityLogic.TryEmpty(city);
			}

			foreach (City city in GameData.GetAllCities())
			{
				General leader = city.GetLeader();
				Kingdom kingdom = city.GetKingdom();
				// A leader is reassigned when the current leader is stationed in another city, or
				// when a kingdom-owned city has no leader. An ownerless city with no leader is
				// left alone.
				if ((leader != null && leader.CityId != city.Id)
					|| (kingdom != null && leader == null))
				{
					CityLogic.AutoAssignLeader(city);
				}
			}
		}
		#endregion

		// 开始一局新游戏
		public static void StartGame(this GamePlay play, Kingdom playerKingdom)
		{
			if (playerKingdom != null)
			{
				play.PlayerKingdom = playerKingdom;
			}
			else
			{
				play.StartWithRandomKingdom();
			}
		}

		public static void StartWithRandomKingdom(this GamePlay play)
		{
			// The candidates are generals not yet in play. Each pick is removed from the list, so
			// the king and the two companions are different generals.
			List<General> generals = GameData.GetAllGenerals().Where(
				g => { return g.Status == GeneralStatus.NotStart; }).ToList();

			General king = GameMath.RandomItem(generals);
			generals.Remove(king);
			// The new kingdom id is one above the largest existing id; for example, ids up to 5
			// give 6.
			short kingdomId = GameData.GetAllKingdoms().Max(k => k.Id);
			kingdomId++;
			Kingdom kingdom = new Kingdom(kingdomId, king);
			play.Kingdoms.Add(kingdom);
			play.PlayerKingdom = kingdom;

			// Only cities with KingdomId 0 can be chosen as the starting city.
			var freeCities = GameData.GetAllCities().Where(c => { return c.KingdomId == 0; });
			City city = GameMath.RandomItem(freeCities);
			city.KingdomId = kingdom.Id;
			king.Status = GeneralStatus.Employed;
			king.Loyal = 100;
			king.CityId = city.Id;
			king.Army = 1000;
			// The king leads the city with loyalty 100 and 1000 troops. The companions get 1000
			// troops in the same city but keep their own loyalty.
			city.LeaderId = king.Id;

			for (int i = 0; i < 2; i++)
			{
				General other = GameMath.RandomItem(generals);
				generals.Remove(other);
				other.Status = GeneralStatus.Employed;
				other.CityId = city.Id;
				other.Army = 1000;
			}
		}
	}
}
