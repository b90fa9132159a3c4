/*
 * Drives the Main scene through the host as a player would. StartMain builds the demo game,
 * applies any setup to its records and starts Main. ToMyTurn then runs the monthly events and the
 * other kingdoms' turns until the player may pick a city. Order, Pick and Resources click through
 * an order's menus, general list and resource sliders. Confirm reads the typed confirmation,
 * presses OK and joins it with "|" to the text read by Result. Tests check both the texts shown
 * and the game records changed, and some finish a battle themselves in place of the Battle scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game;
using Game.Data;
using Game.Logic;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// The map turn in Main: monthly events, the orders through their steps, the AI kingdoms' turns
/// and the end of the game, on the demo game (scenario 1, the player's kingdom 3 holds 青川 and
/// 南屏).
/// </summary>
public class MapTurnTests : HostTest
{
    /// <summary>
    /// Fetched at each use rather than kept, so it always follows the game play that StartMain
    /// creates.
    /// </summary>
    private static GamePlay Play { get { return GameData.GetGamePlay(); } }

    private static City City(short id) { return GameData.GetCityById(id); }

    private static General General(short id) { return GameData.GetGeneralById(id); }

    private void WaitFor(Func<bool> done)
    {
        // Waits at most 200 steps of 0.2 seconds, 40 seconds of game time, and returns without
        // failing if done never holds. The asserts on the texts that follow then fail instead.
        for (int i = 0; i < 200 && !done(); i++) Run("wait 0.2");
    }

    /// <summary>
    /// Starts Main on a new demo game, after setup has changed it.
    /// </summary>
    private void StartMain(Action setup = null)
    {
        GameData.InitGame();
        GameData.StartDemoGamePlay(3, 1);
        if (setup != null) setup();
        Host.Start("Main");
    }

    /// <summary>
    /// Clicks the city and then the order buttons in turn (menus first).
    /// </summary>
    private void Order(short city, params int[] orders)
    {
        // City buttons are clones numbered from 0. City 3 is btnCity(Clone)#2, and city 6 is #5.
        Run("click Main/CitiesController/btnCity(Clone)#" + (city - 1));
        foreach (var order in orders) Run("click Main/palDomination/imgOrder/order" + order);
    }

    private void Pick(string name)
    {
        Run("click Main/palDomination/imgGeneralSelect/" + name);
    }

    /// <summary>
    /// Sets the resource sliders (in steps) and confirms the resource panel.
    /// </summary>
    private void Resources(params int[] steps)
    {
        // Slider i gets steps[i]. A step's size depends on the resource, as the tests show: 10
        // steps are 100 gold, 20 steps are 200 food, 2 steps are 2 treasure and 3 steps are 300
        // soldiers.
        for (int i = 0; i < steps.Length; i++) Run("call SliderBar#" + i + ".ChangeValue " + steps[i]);
        Run("call ResourceSelectController.ConfirmSelect");
    }

    /// <summary>
    /// OK on the confirm, then on through the processing to the result; returns both texts.
    /// </summary>
    private string Confirm()
    {
        // The confirmation is read only once it has finished typing, so the whole text is
        // compared.
        WaitFor(() => Typed);
        var confirm = Text("Main/palResult/imgMessage");
        Run("click Main/palResult/btnOK");
        return confirm + "|" + Result();
    }

    private string Result()
    {
        // The result waits for its click hint, and the left click dismisses it so the next order
        // can start.
        WaitFor(() => ClickHint);
        var result = Text("Main/palResult/imgMessage");
        Run("mouse 0");
        return result;
    }

    [Fact]
    public void JanuaryEventsShowOneAtATimeAndGoOnAtAClick()
    {
        StartMain();
        Run("wait 1");
        // Before ToMyTurn, the first message of the January events is already on screen under the
        // event help line.
        Assert.StartsWith("公元", Text("Main/palResult/imgMessage"));
        Assert.Equal("月度事件开始", Text("Main/imgHelp/Text"));

        // 叶孤帆 follows 萧定远 in 200: his appearance is the next message, after the click.
        var seen = ToMyTurn();
        // ToMyTurn stores "help line|message" for each message it clicked past. The first entry is
        // the year's opening, and the second is the general who joins in January.
        Assert.Equal("月度事件开始|公元200年开始了,各地群雄并起,当前国内最大势力是:秦望舒军 最弱势力是:霍铮军", seen[0]);
        Assert.Equal("武将出仕|叶孤帆追随萧定远而来!", seen[1]);
        // General 19 is then employed in city 2. The turn starts with 3 command books, and the
        // header shows them.
        Assert.Equal(GeneralStatus.Employed, General(19).Status);
        Assert.Equal(2, General(19).CityId);
        Assert.Equal(3, Play.CommandCount);
        Assert.Equal("3", Text("Main/imgHeader/txtCommandNum"));
    }

    [Fact]
    public void OwnCitiesShowTheirDataAndOrdersOthersOnlyTheHeader()
    {
        StartMain(() =>
        {
            // Moving generals 11 and 12 to city 3 and employing general 16 brings city 3 to six
            // generals, one more than a page holds.
            General(11).CityId = 3;
            General(12).CityId = 3;
            General(16).Status = GeneralStatus.Employed;
        });
        ToMyTurn();
        Run("click Main/CitiesController/btnCity(Clone)#2");
        Assert.Equal("青川", Text("Main/palDomination/imgCityData/txtCityName"));
        Assert.Equal("6", Text("Main/palDomination/imgCityData/txtGenerals"));
        Assert.Equal("秦望舒军", Text("Main/imgHeader/txtKingName"));
        Assert.Equal("请选择命令点击此处可以返回", Text("Main/imgHelp/Text"));
        Assert.NotNull(Host.Find("Main/palDomination/imgOrder/order36"));
        // Five generals a page: the second page holds the sixth.
        Assert.Equal(5, Host.Texts("Main/palDomination/imgGeneralDetails").Count(t => t.Key.EndsWith("/txtName")));
        Run("call GeneralDetailsController.PageDown", "wait 1");
        Assert.Equal(1, Host.Texts("Main/palDomination/imgGeneralDetails").Count(t => t.Key.EndsWith("/txtName")));

        // City 8 belongs to another kingdom. The header shows its name and king, the turn stays at
        // city choice and no order panel opens.
        Run("click Main/CitiesController/btnCity(Clone)#7", "wait 1");
        Assert.Equal("赤沙", Text("Main/imgHeader/txtCityName"));
        Assert.Equal("霍铮军", Text("Main/imgHeader/txtKingName"));
        Assert.True(MyTurn);
        Assert.False(Host.Find("Main/palDomination/imgOrder").activeInHierarchy);
    }

    [Fact]
    public void AprilTaxIsCollectedAndAlliancesCountDown()
    {
        StartMain(() =>
        {
            // Starting in April with alliances of 1 and 3 months left: the first ends and is
            // removed, and the second falls to 2.
            Play.Month = 4;
            Play.PlayerKingdom.Diplomacies.Add(new KingdomDiplomacy { TargetKingdomId = 2, LeftMonths = 1 });
            Play.PlayerKingdom.Diplomacies.Add(new KingdomDiplomacy { TargetKingdomId = 4, LeftMonths = 3 });
        });
        var gold = City(3).Gold;
        var seen = ToMyTurn();
        Assert.Equal("4月收金|全国各地开始征收税金", seen[0]);
        Assert.True(City(3).Gold > gold);
        Assert.Equal(new[] { 4 }, Play.PlayerKingdom.Diplomacies.Select(d => (int)d.TargetKingdomId));
        Assert.Equal(2, Play.PlayerKingdom.Diplomacies[0].LeftMonths);
    }

    [Fact]
    public void DevelopmentOrdersRaiseTheCityAndCostACommandEach()
    {
        StartMain();
        ToMyTurn();
        // Five books for four development orders, one each, leave 1, so the turn does not end in
        // this test.
        Play.CommandCount = 5;
        var qingchuan = City(3);
        var before = new[] { qingchuan.Farm, qingchuan.Commerce, qingchuan.AntiDisaster, qingchuan.Population };
        var gold = qingchuan.Gold;
        var results = new List<string>();
        // Orders 2 to 5 under menu 1 are farm, commerce, disaster prevention and population, as
        // the result texts checked below show.
        foreach (var order in new[] { 2, 3, 4, 5 })
        {
            Order(3, 1, order);
            Pick("general8");
            results.Add(Confirm());
        }
        // The confirmation names general 8's virtue, 88, and the gold cost. The result gives the
        // raise in points.
        Assert.Matches("^让我来带领民众开垦荒地吧\\(德:88\\),需要消耗\\d+金\\?\n该命令需要消耗1命令书\\|青川的农业提高了\\d+点!$", results[0]);
        Assert.Matches("\\|青川的商业提高了\\d+点!$", results[1]);
        Assert.Matches("\\|青川的防灾提高了\\d+点!$", results[2]);
        Assert.Matches("\\|青川的人口提高了\\d+!$", results[3]);
        Assert.True(qingchuan.Farm > before[0] && qingchuan.Commerce > before[1] && qingchuan.AntiDisaster > before[2] && qingchuan.Population > before[3]);
        Assert.True(qingchuan.Gold < gold);
        Assert.Equal(1, Play.CommandCount);
        Assert.Equal("1", Text("Main/imgHeader/txtCommandNum"));
        // The order bar is back for the next order.
        Assert.Equal("请选择命令点击此处可以返回", Text("Main/imgHelp/Text"));
    }

    [Fact]
    public void GivePeopleAndEntrustUseTheTurnUp()
    {
        StartMain();
        ToMyTurn();
        var qingchuan = City(3);
        var rule = qingchuan.Rule;
        Order(3, 13, 15);
        Resources(10, 20);
        // Replace drops the line breaks because "." in a .NET regex does not match "\n". 100 gold
        // and 200 food leave city 3 with 900 and 1800, so it started with 1000 and 2000. One book
        // is spent, leaving 2.
        Assert.Matches("^是否确认以100两金、200石米分发给青川的百姓\\?.*\\|青川的统治上升\\d+!$", Confirm().Replace("\n", ""));
        Assert.Equal(900, qingchuan.Gold);
        Assert.Equal(1800, qingchuan.Food);
        Assert.True(qingchuan.Rule > rule);
        Assert.Equal(2, Play.CommandCount);

        // Entrusting hands the rest of the turn to the city, with a plan of 2 farm commands.
        var farm = qingchuan.Farm;
        Order(3, 13, 16);
        // Moving one command from commerce to farm makes the farm plan 2.
        Assert.Equal("3", Text("Main/palDomination/AttorneyController/TotalCommand"));
        Run("click Main/palDomination/AttorneyController/Commercial/Counter/Sub",
            "click Main/palDomination/AttorneyController/Farm/Counter/Add");
        Assert.Equal(2, Play.Attorney.FarmCommand);
        Run("click Main/palDomination/AttorneyController/Confirm");
        // Entrusting spends no book itself, yet the remaining books are gone afterwards, as
        // CommandCount 0 shows, and play moves on to the next kingdom.
        Assert.Equal("是否委任我来执行青川本月的内政管理?\n该命令不消耗命令书.|青川在秦望舒的带领下,军民一心,蓬勃发展!", Confirm());
        Assert.True(qingchuan.Farm > farm);
        Assert.Equal(0, Play.CommandCount);
        // The turn has passed on to the next kingdom.
        Assert.True(Play.CurrentKingdomIndex > 0);
    }

    [Fact]
    public void SearchHiresTheGeneralItFinds()
    {
        StartMain();
        ToMyTurn();
        // 温如玉, dismissed in 青川, is the one general to be found there; a search finds either him or goods.
        var hired = false;
        // A search is random, so it is tried up to 40 times, with three books set before each try.
        // Every try costs exactly one book.
        for (int i = 0; i < 40 && !hired; i++)
        {
            Play.CommandCount = 3;
            Order(3, 1, 6);
            Pick("general8");
            Run("click Main/palResult/btnOK");
            // A found general brings OK back for the recruit question instead of a click hint;
            // that is how the two branches are told apart.
            WaitFor(() => ClickHint || Host.Find("Main/palResult/btnOK").activeInHierarchy);
            if (ClickHint)
            {
                Assert.Matches("^(非常抱歉,什么也没有找到|经过四处寻访,我找到了.+!)$", Result());
            }
            else
            {
                // The wait lets the recruit question finish typing before it is read.
                Run("wait 3");
                Assert.Equal("经过明察暗访,我发现了温如玉,是否要招募?", Text("Main/palResult/imgMessage"));
                Run("click Main/palResult/btnOK");
                Assert.Equal("久闻主公仁德,温如玉愿效微劳!", Result());
                hired = true;
            }
            Assert.Equal(2, Play.CommandCount);
        }
        Assert.True(hired);
        Assert.Equal(GeneralStatus.Employed, General(16).Status);
        Assert.Contains(General(16), City(3).GetGenerals());
    }

    [Fact]
    public void PersonnelOrdersChangeGeneralsAndLeaders()
    {
        StartMain();
        ToMyTurn();
        // Ten books for six orders leave 4 at the end.
        Play.CommandCount = 10;
        // Appoint 白石 governor of 南屏.
        Order(6, 13, 14);
        Pick("general12");
        Assert.EndsWith("|南屏的太守现在变更为白石!", Confirm());
        Assert.Equal(12, City(6).LeaderId);
        // Study and cure at 青川's school and hospital.
        General(9).CurrentStamina = 40;
        var intelligence = General(9).Intelligence;
        Order(3, 17, 18);
        Pick("general9");
        Assert.Matches("\\|通过学习,苏衡的智力上升\\d+!$", Confirm());
        Assert.True(General(9).Intelligence > intelligence);
        Order(3, 17, 19);
        Pick("general9");
        Assert.Equal("是否确认花费50两金让苏衡去医院疗伤?\n该命令需要消耗1命令书|通过治疗,苏衡的体力恢复50!", Confirm());
        Assert.Equal(90, General(9).CurrentStamina);
        // Reward gold and treasure.
        General(10).Loyal = 70;
        // The gold reward takes exactly the 100 given from city 3.
        var gold = City(3).Gold;
        Order(3, 13, 27);
        Pick("general10");
        Resources(10);
        Assert.Matches("^是否确认以100两金赏赐我\\?.*\\|多谢主公赏赐\\(忠诚度提高了\\d+\\)!$", Confirm().Replace("\n", ""));
        Assert.Equal(gold - 100, City(3).Gold);
        var loyal = General(10).Loyal;
        Assert.True(loyal > 70);
        // The treasure reward may be turned down, yet either way city 3 loses the 2 treasure
        // given, leaving 3 of 5.
        Order(3, 13, 28);
        Pick("general10");
        Resources(2);
        Assert.Matches("^是否确认以2个宝赏赐我\\?.*\\|(多谢主公赏赐\\(忠诚度提高了\\d+\\)|我表示非常遗憾)!$", Confirm().Replace("\n", ""));
        Assert.Equal(3, City(3).Treasure);
        // Move 苏衡 and 柳知白 from 青川 to 南屏.
        Order(3, 7, 11);
        Run("click Main/CitiesController/btnCity(Clone)#5");
        Pick("general9");
        Pick("general10");
        Run("click Main/palDomination/imgGeneralSelect/Confirm");
        Assert.EndsWith("|苏衡等2武将调派完毕!", Confirm());
        Assert.Equal(new short[] { 8 }, City(3).GetGenerals().Select(g => g.Id));
        Assert.Equal(6, General(10).CityId);
        Assert.Equal(4, Play.CommandCount);
    }

    [Fact]
    public void MilitaryOrdersRecruitDeliverAndSpy()
    {
        StartMain();
        ToMyTurn();
        Play.CommandCount = 10;
        // Recruit 300 for 60 gold, then give 苏衡's 300 back to the reserve.
        Order(3, 7, 9);
        // At 20 gold per 100 soldiers, 3 steps recruit 300 for 60 gold. The reserve goes to 700,
        // and gold goes from 1000 to 940.
        Assert.Equal("20金换取100兵 本城最多可招募5000兵\n满编还需要招300兵", Text("Main/palDomination/imgResourceSelect/Text"));
        Resources(3);
        Assert.Equal("共需花费60招募300士兵,是否确认?\n该命令需要消耗1命令书|花费60两金招募300士兵,请分配预备兵!", Confirm());
        Assert.Equal(700, City(3).Redif);
        Assert.Equal("请调整各武将的士兵数", Text("Main/imgHelp/Text"));
        var slider = Host.Find("Main/palDomination/imgGeneralSelect/general9/sliderInt").GetComponent<SliderBar>();
        // Setting general 9's slider to 6 steps gives him 600 and puts the rest in the reserve:
        // 700 plus 300 makes 1000.
        slider.ChangeValue(6);
        Assert.Equal("1000", Text("Main/palDomination/imgGeneralSelect/imgRedif/txtRedif"));
        Run("click Main/palDomination/imgGeneralSelect/Confirm");
        Assert.Equal(600, General(9).Army);
        Assert.Equal(1000, City(3).Redif);
        Assert.Equal(940, City(3).Gold);
        // Deliver 100 gold, 200 food and 2 treasure to 南屏.
        Order(3, 7, 12);
        Run("click Main/CitiesController/btnCity(Clone)#5");
        // City 3 loses 940 - 100 = 840 gold, 2000 - 200 = 1800 food and 5 - 2 = 3 treasure, and
        // city 6 gains the same amounts.
        Resources(10, 20, 2);
        Assert.EndsWith("|已经把物资成功运送到南屏!", Confirm());
        Assert.Equal(new[] { 840, 1800, 3 }, new[] { City(3).Gold, City(3).Food, City(3).Treasure });
        Assert.Equal(new[] { 700, 1500, 4 }, new[] { City(6).Gold, City(6).Food, City(6).Treasure });
        // Spy, then look at 赤沙; a click on the help line leaves.
        Order(3, 7, 10);
        // After spying, city 3, the player's own, cannot be clicked and the host logs the refusal
        // to Output. Enemy city 8 can be inspected, and two clicks on the help line back out of
        // the spy view.
        Assert.Equal("是否开始调查所有敌方城市的情报?\n该命令需要消耗1命令书|开始对全国其他城市派出探子.", Confirm());
        Run("click Main/CitiesController/btnCity(Clone)#2");
        Assert.Contains("not clickable: Main/CitiesController/btnCity(Clone)#2", Output.ToString());
        Run("click Main/CitiesController/btnCity(Clone)#7");
        Assert.Equal("赤沙", Text("Main/palDomination/imgCityData/txtCityName"));
        Assert.Equal("霍铮", Text("Main/palDomination/imgCityData/txtKing"));
        Assert.Equal("点击此处重新选择城市", Text("Main/imgHelp/Text"));
        Run("click Main/imgHelp");
        Assert.Equal("点击这里退出侦查界面", Text("Main/imgHelp/Text"));
        Run("click Main/imgHelp");
        Assert.Equal("请选择命令点击此处可以返回", Text("Main/imgHelp/Text"));
        // Recruiting, delivering and spying cost one book each: 10 - 3 = 7.
        Assert.Equal(7, Play.CommandCount);
    }

    [Fact]
    public void AttackTakesAnUnownedCityAtOnceAndOpensTheBattleForAnOwnedOne()
    {
        StartMain();
        ToMyTurn();
        // 南屏's two generals take 白鹿 with 100 gold and 200 food; 南屏 is left empty.
        Order(6, 7, 8);
        Run("click Main/CitiesController/btnCity(Clone)#4");
        Pick("general11");
        Pick("general12");
        Run("click Main/palDomination/imgGeneralSelect/Confirm");
        Resources(10, 20);
        Assert.Equal("是否确认由江晚舟带领的武将2人,携带200石米和100两金,出征白鹿?\n该命令需要消耗1命令书|江晚舟率领的军队成功占领了白鹿!", Confirm());
        Assert.Equal(3, City(5).KingdomId);
        Assert.Equal(new short[] { 11, 12 }, City(5).GetGenerals().Select(g => g.Id).OrderBy(i => i));
        Assert.Equal(new[] { 400, 1000 }, new[] { City(5).Gold, City(5).Food });
        Assert.Equal(0, City(6).KingdomId);
        Assert.Equal(2, Play.CommandCount);
        Assert.True(MyTurn);

        // 秦望舒 and 苏衡 attack 石门: the Battle scene opens with the player attacking.
        Order(3, 7, 8);
        Run("click Main/CitiesController/btnCity(Clone)#1");
        Pick("general8");
        Pick("general9");
        Run("click Main/palDomination/imgGeneralSelect/Confirm");
        Resources(10, 20);
        Assert.EndsWith("|我军开始进攻石门", Confirm());
        Run("wait 2");
        Assert.Equal("Battle", SceneManager.GetActiveScene().name);
        var battle = BattleLogic.CurrentBattle;
        Assert.Equal(BattleSide.Attack, battle.PlayerSide);
        Assert.Equal(2, battle.TargetCity.Id);
        Assert.Equal(1, Play.CommandCount);

        // Back from a won battle (as the Battle scene's result panel sends it): 萧定远军 is gone,
        // and the player goes on with the last command.
        battle.WinSide = BattleSide.Attack;
        // Marking the attacker as winner and finishing the battle hands city 2 to the player.
        // Kingdom 2 then has no city left.
        BattleLogic.FinalizeBattle(battle);
        Play.Status = GamePlayStatus.BattleToMain;
        GameUI.FadeOut("Main");
        Run("wait 3");
        Assert.Equal("Main", SceneManager.GetActiveScene().name);
        // Back in Main, the fall of kingdom 2 is announced before the player goes on.
        Assert.Equal("势力灭亡", Text("Main/imgHelp/Text"));
        Run("wait 5");
        Assert.Equal("萧定远军退出历史舞台,永远消逝在历史的长河中!", Text("Main/palResult/imgMessage"));
        Run("mouse 0");
        Assert.Equal(3, City(2).KingdomId);
        // The last book is spent on a farm order, which ends the turn.
        Order(3, 1, 2);
        Pick("general10");
        Assert.Matches("\\|青川的农业提高了\\d+点!$", Confirm());
        // The last command ends the turn.
        Assert.Equal(0, Play.CommandCount);
        Assert.True(Play.CurrentKingdomIndex > 0);
    }

    [Fact]
    public void DiplomacyOrdersMakeAlliancesAndWorkOnEnemyGenerals()
    {
        // With 南屏 given to 韩北辰军 it outweighs the player and turns any alliance down; 霍铮军 does not.
        StartMain(() => City(6).KingdomId = 1);
        ToMyTurn();
        Assert.True(GameData.GetKingdomById(1).Score - Play.PlayerKingdom.Score > 400);
        Assert.True(Play.PlayerKingdom.Score - GameData.GetKingdomById(4).Score > 100);
        Play.CommandCount = 10;
        Order(3, 22, 23);
        Assert.Equal("同盟 --", Text("Main/palDomination/imgKingdomSelect/kingdom1/txtAlliance"));
        Run("click Main/palDomination/imgKingdomSelect/kingdom3");
        // The player's own kingdom cannot be chosen, and the host logs the refused click.
        Assert.Contains("not clickable: Main/palDomination/imgKingdomSelect/kingdom3", Output.ToString());
        Run("click Main/palDomination/imgKingdomSelect/kingdom1");
        Pick("general10");
        Assert.EndsWith("|非常遗憾,对方对同盟提议不感兴趣!", Confirm());
        // A refused alliance still costs a book.
        Assert.Equal(9, Play.CommandCount);
        Assert.False(Play.PlayerKingdom.IsAlliance(GameData.GetKingdomById(1)));

        var goods = City(3).Gold + City(3).Food;
        Order(3, 22, 23);
        Run("click Main/palDomination/imgKingdomSelect/kingdom4");
        Pick("general10");
        // Kingdom 4 first asks for gold or food, so the wait is for OK again rather than a click
        // hint. The second OK pays, taking 100 to 200 of city 3's gold and food together.
        Run("click Main/palResult/btnOK");
        WaitFor(() => Typed && Host.Find("Main/palResult/btnOK").activeInHierarchy);
        Assert.Matches("^霍铮军同意同盟,但需要我们给出\\d+(两金|石米)以示诚意!", Text("Main/palResult/imgMessage"));
        Run("click Main/palResult/btnOK");
        Assert.Equal("同盟成功,霍铮军与我军达成了1年的同盟!", Result());
        Assert.True(Play.PlayerKingdom.IsAlliance(GameData.GetKingdomById(4)));
        Assert.True(GameData.GetKingdomById(4).IsAlliance(Play.PlayerKingdom));
        Assert.InRange(goods - City(3).Gold - City(3).Food, 100, 200);
        Assert.Equal(8, Play.CommandCount);
        Order(3, 22, 23);
        // A year's alliance shows as 12 months in the kingdom list. The right click leaves the
        // list without spending a book.
        Assert.Equal("同盟 12个月", Text("Main/palDomination/imgKingdomSelect/kingdom4/txtAlliance"));
        Run("mouse 1");

        // Sow discord on 赤沙's 蓝启, then win over 祁山远: each either works or not.
        var loyal = General(14).Loyal;
        Order(3, 22, 24);
        Run("click Main/CitiesController/btnCity(Clone)#7");
        Pick("general14");
        Pick("general10");
        // Both outcomes are random, so each pattern accepts either. Each record check follows its
        // text: loyalty drops only on a successful discord, and the general's city changes to
        // kingdom 3 only on a successful win-over.
        var sow = Confirm();
        Assert.Matches("^是否确认派人离间赤沙的蓝启\\?\n该命令需要消耗1命令书\\|(离间成功,降低蓝启的忠诚度\\d+|非常遗憾,对方不为所动)!$", sow);
        Assert.Equal(sow.Contains("离间成功"), General(14).Loyal < loyal);
        Order(3, 22, 25);
        Run("click Main/CitiesController/btnCity(Clone)#7");
        Pick("general15");
        Pick("general10");
        var win = Confirm();
        Assert.Matches("\\|(笼络成功,祁山远已经加入我军|非常遗憾,对方不为所动)!$", win);
        Assert.Equal(win.Contains("笼络成功"), General(15).GetCity().KingdomId == 3);
        // Four diplomacy orders from 10 books leave 6.
        Assert.Equal(6, Play.CommandCount);
    }

    [Fact]
    public void MarketTradesAndEquipmentPurchases()
    {
        StartMain(() => City(3).Gold = 3000);
        ToMyTurn();
        Play.CommandCount = 10;
        // 青川 sells food at 60 gold per 100 and buys at 140 food per 100 gold.
        Order(3, 17, 20, 29);
        Resources(10);
        Assert.EndsWith("|通过卖出100石米换取了60两金!", Confirm());
        Order(3, 17, 20, 30);
        Resources(10);
        Assert.EndsWith("|通过支付100两金换取了140石米!", Confirm());
        Order(3, 17, 20, 31);
        Resources(2);
        Assert.Matches("\\|通过卖出2个宝换取了\\d+两金!$", Confirm());
        Assert.Equal(2040, City(3).Food);
        Assert.Equal(3, City(3).Treasure);
        var gold = City(3).Gold;

        // 苏衡 buys a blade, a sword, a spear and armour: each weapon replaces the last.
        var buys = new[] { new[] { 32, 2 }, new[] { 33, 5 }, new[] { 34, 8 }, new[] { 35, 12 } };
        foreach (var buy in buys)
        {
            Order(3, 17, 21, buy[0]);
            Pick("general9");
            Run("click Main/palDomination/imgEquipmentSelect/equipment" + buy[1]);
            Assert.Equal("我已经装备了" + GameData.GetEquipmentById((short)buy[1]).Name + ",多谢主公!", Confirm().Split('|')[1]);
        }
        Assert.Equal(8, General(9).WeaponId);
        Assert.Equal(12, General(9).ArmorId);
        Assert.Equal(gold - 300 - 350 - 320 - 600, City(3).Gold);
        // Three market orders and four buys take 10 books down to 3.
        Assert.Equal(3, Play.CommandCount);
        // The armour now worn cannot be bought again.
        Order(3, 17, 21, 35);
        Pick("general9");
        Run("click Main/palDomination/imgEquipmentSelect/equipment12");
        Assert.Contains("not clickable: Main/palDomination/imgEquipmentSelect/equipment12", Output.ToString());
    }

    [Fact]
    public void ExitReturnsToTitle()
    {
        StartMain();
        ToMyTurn();
        // Order 36 leaves the game, and the wait covers the fade to Title.
        Order(3, 36);
        Run("wait 2");
        Assert.Equal("Title", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void RefusedOrdersCostNothingAndRightClickStepsBack()
    {
        // Gold at 20 is too little for development, so the farm order is refused before any
        // general is chosen.
        StartMain(() => City(3).Gold = 20);
        ToMyTurn();
        // Too little gold for any development: refused at once.
        Order(3, 1, 2);
        Assert.Equal("本城金钱不足,无法进行相关开发", Text("Main/imgHelp/Text"));
        Assert.False(Host.Find("Main/palDomination/imgGeneralSelect").activeInHierarchy);
        // A king cannot be won over: refused at the confirmation.
        Order(3, 22, 25);
        Run("click Main/CitiesController/btnCity(Clone)#7");
        // General 13 is refused as a king before any confirm panel opens, so books and gold stay
        // at 3 and 20.
        Pick("general13");
        Pick("general10");
        Assert.Equal("君主不能被笼络或离间!", Text("Main/imgHelp/Text"));
        Assert.False(Host.Find("Main/palResult").activeInHierarchy);
        Assert.Equal(new[] { 3, 20 }, new[] { Play.CommandCount, City(3).Gold });

        // Right clicks: from the general list back to the orders, then out of a menu, then off the city.
        City(3).Gold = 1000;
        Order(3, 1, 2);
        Assert.True(Host.Find("Main/palDomination/imgGeneralSelect").activeInHierarchy);
        Run("mouse 1");
        Assert.False(Host.Find("Main/palDomination/imgGeneralSelect").activeInHierarchy);
        Assert.Equal("请选择命令点击此处可以返回", Text("Main/imgHelp/Text"));
        Run("click Main/palDomination/imgOrder/order1", "mouse 1");
        Assert.NotNull(Host.Find("Main/palDomination/imgOrder/order22"));
        Run("mouse 1");
        Assert.True(MyTurn);
        // Cancel on the confirmation also leaves the order, at no cost.
        var farm = City(3).Farm;
        Order(3, 1, 2);
        Pick("general8");
        // The wait lets the confirmation type out before Cancel. The cancel leaves books, gold and
        // farm as they were.
        Run("wait 3", "click Main/palResult/btnCancel");
        Assert.Equal("请选择命令点击此处可以返回", Text("Main/imgHelp/Text"));
        Assert.Equal(new[] { 3, 1000, farm }, new[] { Play.CommandCount, City(3).Gold, City(3).Farm });
        // From the resources of an attack whose leader was picked without asking, back to its generals.
        Order(6, 7, 8);
        Run("click Main/CitiesController/btnCity(Clone)#4");
        Pick("general11");
        Pick("general12");
        Run("click Main/palDomination/imgGeneralSelect/Confirm");
        // With two generals picked, the leader is chosen without a question and the panel goes
        // straight to resources. One right click returns to the general list.
        Assert.Equal("请选择命令需要的资源", Text("Main/imgHelp/Text"));
        Run("mouse 1");
        Assert.Equal("请选择执行出征的武将", Text("Main/imgHelp/Text"));
        Assert.True(Host.Find("Main/palDomination/imgGeneralSelect").activeInHierarchy);
    }

    /// <summary>
    /// Ends the player's turn with one farm order.
    /// </summary>
    private void EndMyTurn()
    {
        // One book, spent on a farm order, ends the player's turn and hands play to the AI
        // kingdoms.
        Play.CommandCount = 1;
        Order(3, 1, 2);
        Pick("general8");
        Confirm();
    }

    [Fact]
    public void AiKingdomsPlayTheirTurnsForTwoMonths()
    {
        // 萧定远军, allied with the player and very ambitious, attacks 韩北辰军's 北原; the others keep still.
        StartMain(() =>
        {
            // Ambition 0 for kingdoms 1 and 4 and 300 for kingdom 2 set up the month below.
            // Kingdom 2 is allied to the player through general 8 with an empty resource, and the
            // test expects its attack on city 1.
            GameData.GetKingdomById(1).Ambitious = 0;
            GameData.GetKingdomById(4).Ambitious = 0;
            GameData.GetKingdomById(2).Ambitious = 300;
            KingdomLogic.MakeAlliance(Play.PlayerKingdom, GameData.GetKingdomById(2), General(8), new CityResource());
        });
        ToMyTurn();
        EndMyTurn();
        var month1 = ToMyTurn();
        Assert.Equal(2, Play.Month);
        Assert.Contains("韩北辰军 战略中...", month1);
        Assert.Contains("霍铮军 战略中...", month1);
        // In the help lines, the one after "进攻他方城市" is that attack's outcome. City 1's owner must
        // agree with it: kingdom 2 on capture, otherwise still kingdom 1.
        var attack = month1.IndexOf("进攻他方城市");
        Assert.True(attack >= 0, string.Join("\n", month1));
        var outcome = month1[attack + 1];
        Assert.Contains(outcome, new[] { "成功占领他方城市", "进攻他方城市失败" });
        Assert.Equal(outcome == "成功占领他方城市" ? 2 : 1, City(1).KingdomId);

        EndMyTurn();
        var month2 = ToMyTurn();
        // After the second month, the player's new turn again starts with 3 books.
        Assert.Equal(3, Play.Month);
        Assert.Contains("霍铮军 战略中...", month2);
        Assert.Equal(3, Play.CommandCount);
    }

    [Fact]
    public void AnAiAttackOnThePlayersCityOpensTheBattleWithThePlayerDefending()
    {
        StartMain(() =>
        {
            GameData.GetKingdomById(1).Ambitious = 0;
            GameData.GetKingdomById(2).Ambitious = 0;
            GameData.GetKingdomById(4).Ambitious = 300;
        });
        ToMyTurn();
        EndMyTurn();
        // Frames run until Main is left, at most 400, and the wait then lets Battle load.
        for (int i = 0; i < 400 && SceneManager.GetActiveScene().name == "Main"; i++) Host.Frames(1);
        Run("wait 2");
        Assert.Equal("Battle", SceneManager.GetActiveScene().name);
        var battle = BattleLogic.CurrentBattle;
        Assert.Equal(BattleSide.Defence, battle.PlayerSide);
        Assert.Equal(6, battle.TargetCity.Id);
        Assert.Equal(4, battle.SourceKingdom.Id);

        // Back from a held city, the rest of the month goes on.
        battle.WinSide = BattleSide.Defence;
        // The player has held city 6. ToMyTurn's first line is the failed attack, the month stays
        // 2 and city 6 stays with kingdom 3.
        BattleLogic.FinalizeBattle(battle);
        Play.Status = GamePlayStatus.BattleToMain;
        GameUI.FadeOut("Main");
        var seen = ToMyTurn();
        Assert.Equal("进攻他方城市失败", seen[0]);
        Assert.Equal(2, Play.Month);
        Assert.Equal(3, City(6).KingdomId);
    }

    [Fact]
    public void TheLastKingdomLeftWinsAndTheCreditsLeadBackToTitle()
    {
        StartMain(() =>
        {
            foreach (short id in new short[] { 1, 2, 4 }) GameData.GetKingdomById(id).Status = KingdomStatus.Extinct;
        });
        // With the other three kingdoms extinct, the unification is shown in January. The click
        // leads to End, and the credits there return to Title within the six seconds waited.
        Run("wait 8");
        Assert.Equal("全国统一", Text("Main/imgHelp/Text"));
        Assert.Matches("^秦望舒军于200年1月,扫荡群雄,统一华夏,当前统治度 \\d+ !$", Text("Main/palResult/imgMessage"));
        Run("mouse 0", "wait 2");
        Assert.Equal("End", SceneManager.GetActiveScene().name);
        Run("wait 6");
        Assert.Equal("Title", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void AKingWhoWinsAloneIsGivenHisDominationRate()
    {
        StartMain(() =>
        {
            // Only the king is left in the player's kingdom, and the unification message still
            // gives a domination rate.
            foreach (short id in new short[] { 1, 2, 4 }) GameData.GetKingdomById(id).Status = KingdomStatus.Extinct;
            foreach (var general in Play.PlayerKingdom.GetGenerals().Where(g => !g.IsKing)) general.Status = GeneralStatus.Dismissed;
        });
        Run("wait 8");
        Assert.Matches("^秦望舒军于200年1月,扫荡群雄,统一华夏,当前统治度 \\d+ !$", Text("Main/palResult/imgMessage"));
    }

    [Fact]
    public void APlayerWhoseKingdomFellReturnsToTitle()
    {
        // With the player's kingdom extinct from the start, the fall is shown at once, and a click
        // returns to Title.
        StartMain(() => Play.PlayerKingdom.Status = KingdomStatus.Extinct);
        Run("wait 6");
        Assert.Equal("势力灭亡", Text("Main/imgHelp/Text"));
        Assert.Equal("秦望舒军于200年1月被其他势力灭亡,退出历史舞台!", Text("Main/palResult/imgMessage"));
        Run("mouse 0", "wait 2");
        Assert.Equal("Title", SceneManager.GetActiveScene().name);
    }
}
