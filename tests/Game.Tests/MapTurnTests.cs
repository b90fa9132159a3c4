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
    private static GamePlay Play { get { return GameData.GetGamePlay(); } }

    private static City City(short id) { return GameData.GetCityById(id); }

    private static General General(short id) { return GameData.GetGeneralById(id); }

    private bool MyTurn { get { return Text("Main/imgHelp/Text") == "请选择您管辖的城市"; } }

    private bool ClickHint
    {
        get { var hint = Host.Find("Main/palResult/imgClick"); return hint != null && hint.activeInHierarchy; }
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
    /// Goes on at each message once it waits for its click, until the player may pick a city;
    /// returns the messages passed, each as "help line|message".
    /// </summary>
    private List<string> ToMyTurn()
    {
        var seen = new List<string>();
        for (int i = 0; i < 400 && !MyTurn; i++)
        {
            if (ClickHint)
            {
                seen.Add(Text("Main/imgHelp/Text") + "|" + Text("Main/palResult/imgMessage"));
                Run("mouse 0");
            }
            else
            {
                Run("wait 0.2");
            }
        }
        Assert.True(MyTurn, string.Join("\n", seen));
        return seen;
    }

    /// <summary>
    /// Clicks the city and then the order buttons in turn (menus first).
    /// </summary>
    private void Order(short city, params int[] orders)
    {
        Run("click Main/CitiesController/btnCity(Clone)#" + (city - 1));
        foreach (var order in orders)
        {
            Run("click Main/palDomination/imgOrder/order" + order);
        }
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
        for (int i = 0; i < steps.Length; i++)
        {
            Run("call SliderBar#" + i + ".ChangeValue " + steps[i]);
        }
        Run("call ResourceSelectController.ConfirmSelect");
    }

    /// <summary>
    /// OK on the confirm, then waits through the processing for the result and goes on from it;
    /// returns the confirm text and the result text.
    /// </summary>
    private string Confirm()
    {
        var confirm = Text("Main/palResult/imgMessage");
        Run("click Main/palResult/btnOK");
        return confirm + "|" + Result();
    }

    private string Result()
    {
        for (int i = 0; i < 100 && !ClickHint; i++)
        {
            Run("wait 0.2");
        }
        var result = Text("Main/palResult/imgMessage");
        Run("mouse 0");
        return result;
    }

    /// <summary>
    /// Runs frames until the condition holds, collecting each new help line.
    /// </summary>
    private List<string> HelpLinesUntil(Func<bool> done, int frames = 3000)
    {
        var lines = new List<string>();
        for (int i = 0; i < frames && !done(); i++)
        {
            var help = SceneManager.GetActiveScene().name == "Main" ? Text("Main/imgHelp/Text") : null;
            if (help != null && (lines.Count == 0 || lines[lines.Count - 1] != help)) lines.Add(help);
            Host.Frames(1);
        }
        Assert.True(done(), string.Join("\n", lines));
        return lines;
    }

    [Fact]
    public void JanuaryEventsShowOneAtATimeAndGoOnAtAClick()
    {
        StartMain();
        Run("wait 1");
        Assert.StartsWith("公元200年开始了,各地群雄并起,当前国内最大势力是:", Text("Main/palResult/imgMessage"));
        Assert.Equal("月度事件开始", Text("Main/imgHelp/Text"));
        Run("wait 10");
        var start = Text("Main/palResult/imgMessage");
        Assert.EndsWith("最大势力是:秦望舒军 最弱势力是:霍铮军", start);

        // 叶孤帆 follows 萧定远 in 200: his appearance is the next message, after the click.
        var seen = ToMyTurn();
        Assert.Equal("月度事件开始|" + start, seen[0]);
        Assert.Equal("武将出仕|叶孤帆追随萧定远而来!", seen[1]);
        Assert.Equal(GeneralStatus.Employed, General(19).Status);
        Assert.Equal(2, General(19).CityId);
        Assert.Equal(3, Play.CommandCount);
        Assert.Equal("3", Text("Main/imgHeader/txtCommandNum"));
    }

    [Fact]
    public void AprilTaxIsCollectedAndAlliancesCountDown()
    {
        StartMain(() =>
        {
            Play.Month = 4;
            Play.PlayerKingdom.Diplomacies.Add(new KingdomDiplomacy { TagertKingdomId = 2, LeftMonths = 1 });
            Play.PlayerKingdom.Diplomacies.Add(new KingdomDiplomacy { TagertKingdomId = 4, LeftMonths = 3 });
        });
        var gold = City(3).Gold;
        var seen = ToMyTurn();
        Assert.Equal("4月收金|全国各地开始征收税金", seen[0]);
        Assert.True(City(3).Gold > gold);
        Assert.Equal(new[] { 4 }, Play.PlayerKingdom.Diplomacies.Select(d => (int)d.TagertKingdomId));
        Assert.Equal(2, Play.PlayerKingdom.Diplomacies[0].LeftMonths);
    }

    [Fact]
    public void DevelopmentOrdersRaiseTheCityAndCostACommandEach()
    {
        StartMain();
        ToMyTurn();
        Play.CommandCount = 5;
        var c = City(3);
        var before = new[] { c.Farm, c.Commerce, c.AntiDisaster, c.Population };
        var gold = c.Gold;
        var results = new List<string>();
        foreach (var order in new[] { 2, 3, 4, 5 })
        {
            Order(3, 1, order);
            Pick("general8");
            results.Add(Confirm());
        }
        Assert.Matches("^让我来带领民众开垦荒地吧\\(德:88\\),需要消耗\\d+金\\?\n该命令需要消耗1命令书\\|青川的农业提高了\\d+点!$", results[0]);
        Assert.Matches("\\|青川的商业提高了\\d+点!$", results[1]);
        Assert.Matches("\\|青川的防灾提高了\\d+点!$", results[2]);
        Assert.Matches("\\|青川的人口提高了\\d+!$", results[3]);
        Assert.True(c.Farm > before[0] && c.Commerce > before[1] && c.AntiDisaster > before[2] && c.Population > before[3]);
        Assert.True(c.Gold < gold);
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
        var c = City(3);
        var rule = c.Rule;
        Order(3, 13, 15);
        Resources(10, 20);
        Assert.Matches("^是否确认以100两金、200石米分发给青川的百姓\\?.*\\|青川的统治上升\\d+!$", Confirm().Replace("\n", ""));
        Assert.Equal(900, c.Gold);
        Assert.Equal(1800, c.Food);
        Assert.True(c.Rule > rule);
        Assert.Equal(2, Play.CommandCount);

        // Entrusting hands the rest of the turn to the city: the counters give 2 farm commands.
        var farm = c.Farm;
        Order(3, 13, 16);
        Assert.Equal("2", Text("Main/palDomination/AttorneyController/TotalCommand"));
        Run("click Main/palDomination/AttorneyController/Commercial/Counter/Sub",
            "click Main/palDomination/AttorneyController/Farm/Counter/Add");
        Assert.Equal(2, Play.Attornery.FarmCommand);
        Run("click Main/palDomination/AttorneyController/Confirm");
        Assert.Equal("是否委任我来执行青川本月的内政管理?\n该命令不消耗命令书.|青川在秦望舒的带领下,军民一心,蓬勃发展!", Confirm());
        Assert.True(c.Farm > farm);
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
        for (int i = 0; i < 40 && !hired; i++)
        {
            Play.CommandCount = 3;
            Order(3, 1, 6);
            Pick("general8");
            Run("click Main/palResult/btnOK");
            for (int j = 0; j < 100 && !ClickHint && !Host.Find("Main/palResult/btnOK").activeInHierarchy; j++) Run("wait 0.2");
            if (ClickHint)
            {
                Assert.Matches("^(非常抱歉,什么也没有找到|经过四处寻访,我找到了.+!)$", Result());
            }
            else
            {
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
        var gold = City(3).Gold;
        Order(3, 13, 27);
        Pick("general10");
        Resources(10);
        Assert.Matches("^是否确认以100两金赏赐我\\?.*\\|多谢主公赏赐\\(忠诚度提高了\\d+\\)!$", Confirm().Replace("\n", ""));
        Assert.Equal(gold - 100, City(3).Gold);
        var loyal = General(10).Loyal;
        Assert.True(loyal > 70);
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
        Assert.Equal("20金换取100兵 本城最多可招募5000兵\n满编还需要招300兵", Text("Main/palDomination/imgResourceSelect/Text"));
        Resources(3);
        Assert.Equal("共需花费60招募300士兵,是否确认?\n该命令需要消耗1命令书|花费60两金招募300士兵,请分配预备兵!", Confirm());
        Assert.Equal(700, City(3).Redif);
        Assert.Equal("请调整各武将的士兵数", Text("Main/imgHelp/Text"));
        var slider = Host.Find("Main/palDomination/imgGeneralSelect/general9/sliderInt").GetComponent<SliderBar>();
        slider.ChangeValue(6);
        Assert.Equal("1000", Text("Main/palDomination/imgGeneralSelect/imgRedif/txtRedif"));
        Run("click Main/palDomination/imgGeneralSelect/Confirm");
        Assert.Equal(600, General(9).Army);
        Assert.Equal(1000, City(3).Redif);
        Assert.Equal(940, City(3).Gold);
        // Deliver 100 gold, 200 food and 2 treasure to 南屏.
        Order(3, 7, 12);
        Run("click Main/CitiesController/btnCity(Clone)#5");
        Resources(10, 20, 2);
        Assert.EndsWith("|已经把物资成功运送到南屏!", Confirm());
        Assert.Equal(new[] { 840, 1800, 3 }, new[] { City(3).Gold, City(3).Food, City(3).Treasure });
        Assert.Equal(new[] { 700, 1500, 4 }, new[] { City(6).Gold, City(6).Food, City(6).Treasure });
        // Spy, then look at 赤沙; a click on the help line leaves.
        Order(3, 7, 10);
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
        Assert.Equal(7, Play.CommandCount);
    }
}
