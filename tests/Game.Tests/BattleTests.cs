/*
 * Drives the Battle scene through the test host and checks the battle rules beneath it. Most tests
 * build a demo game, start a battle through BattleLogic as attacker (Attack) or defender (Defend),
 * and let Main open the scene. They then click command buttons by object path and poll with Until
 * for a text in the message box, the announce banner or the result panel. The battle is static
 * state, read through BattleLogic.CurrentBattle and GameData, and each test rebuilds it with
 * GameData.InitGame. The last tests call BattleLogic directly without a scene (NewAttack) to check
 * turns, food, action points and FinalizeBattle.
 */
using System;
using System.Linq;
using Game;
using Game.Data;
using Game.Logic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// The Battle scene (start, deployment, the commands, the AI's turn, the end and the way
/// back to Main) and the battle rules they rest on (BattleLogic, BattleCorps, FinalizeBattle), in
/// the demo game: 秦望舒军 holds 青川 (3) and 南屏 (6); 萧定远军 holds 石门 (2), next to the
/// free 白鹿 (5).
/// </summary>
public class BattleTests : HostTest
{
    /// <summary>
    /// Object paths are built by concatenation, so each prefix ends with a slash; Field reaches the
    /// battle field inside the map's scroll viewport.
    /// </summary>
    private const string BattlePath = "BattleRoot/Battle/";
    private const string Cmd = BattlePath + "BattleCommand/";
    private const string Field = BattlePath + "Map/Viewport/BattleField/";
    /// <summary>
    /// The message box shows this when the player's turn waits for an order, so Deploy and Select
    /// treat it as the sign that the next click will be taken.
    /// </summary>
    private const string MyTurnPrompt = "大人,请下达本回合命令";

    private static City City(short id) { return GameData.GetCityById(id); }
    private static General General(short id) { return GameData.GetGeneralById(id); }
    private static Battle Battle { get { return BattleLogic.CurrentBattle; } }
    /// <summary>
    /// Uses First, so it throws if no army in the current battle belongs to that general.
    /// </summary>
    private static BattleArmy Army(short id) { return Battle.AllArmies.First(a => a.General.Id == id); }
    /// <summary>
    /// Can be null while the box shows nothing, which is why some waits check Said != null before
    /// StartsWith.
    /// </summary>
    private string Said { get { return Text(BattlePath + "BattleMessage/txtMessage"); } }
    /// <summary>
    /// Newlines become bars, so the HUD reads as day, action points, food and gold, e.g. "1 日|机
    /// 16|米 496|金 300".
    /// </summary>
    private string Hud { get { return AllText(BattlePath + "BattleHUB").Replace("\n", "|"); } }

    /// <summary>
    /// Runs frames until the condition holds (at most the given game time).
    /// </summary>
    private void Until(Func<bool> done, float seconds = 30)
    {
        // The condition is checked before every frame, so a condition that already holds costs no
        // frames. The frame budget is seconds divided by the engine's step; a step of 0.05 would
        // give the default 30 seconds 600 frames.
        for (int i = 0; i < seconds / EngineLoop.FrameStep && !done(); i++)
        {
            Host.Frames(1);
        }
        // Evaluated once more after the loop, so running out of frames fails the test here rather
        // than letting later asserts fail for an unclear reason.
        Assert.True(done());
    }

    /// <summary>
    /// Main with a new demo game, after its first month began (叶孤帆 joins 石门 with no troops).
    /// </summary>
    private void Demo()
    {
        GameData.InitGame();
        Host.Start("Main");
        Run("wait 1");
    }

    /// <summary>
    /// 青川's generals attack 石门, as the Attack order does; Main opens the scene.
    /// </summary>
    private void Attack(int food, int gold, params short[] ids)
    {
        StartAttack(food, gold, ids);
        Open();
    }

    private static void StartAttack(int food, int gold, params short[] ids)
    {
        // generals[0] becomes the corps leader; an empty ids list throws here.
        var generals = ids.Select(General).ToArray();
        // The target is always 石门 (2). The turn test below shows the food and gold given are taken
        // from 青川's stock.
        BattleLogic.StartMyAttackBattle(new BattleCorps(BattleSide.Attack, food, gold, generals[0], generals), City(2));
    }

    /// <summary>
    /// The battle alone, on a new demo game: 秦望舒 and 苏衡 with 100 food and 50 gold.
    /// </summary>
    private static void NewAttack()
    {
        GameData.InitGame();
        // Sets up the game without loading any scene, so only BattleLogic and GameData are
        // exercised.
        GameData.StartDemoGamePlay(3, 1);
        StartAttack(100, 50, 8, 9);
    }

    /// <summary>
    /// 石门's generals attack the player's 青川, as the AI's attack does; Main opens the scene.
    /// </summary>
    private void Defend(params short[] ids)
    {
        var generals = ids.Select(General).ToArray();
        var target = City(3);
        // The defenders take the whole of 青川's food and gold; its leader and top generals form the
        // corps.
        var defence = new BattleCorps(BattleSide.Defence, target.Food, target.Gold, target.GetLeader(), target.TopGenerals);
        // The attackers get a fixed 300 food and 100 gold. The last argument is the player's side,
        // which the defence test checks as Battle.PlayerSide.
        BattleLogic.StartMyDefenceBattle(new Battle(City(2), target, new BattleCorps(BattleSide.Attack, 300, 100, generals[0], generals), defence, BattleSide.Defence));
        Open();
    }

    private void Open()
    {
        Host.Find("Main").GetComponent<Main>().ShowBattleScene();
        // Waits for the banner to appear and then to clear, so a test's first click never lands
        // while the banner is up.
        Until(() => Text(BattlePath + "BattleAnnounce/Text") == "开始部署阶段");
        // The banner stays up for a second.
        Until(() => Text(BattlePath + "BattleAnnounce/Text") == null);
    }

    private void Deploy()
    {
        Run("click " + Cmd + "btnDeployment");
        // Allows 60 seconds because when the player defends, the AI's whole turn runs before the
        // prompt comes back.
        Until(() => Said == MyTurnPrompt, 60);
    }

    /// <summary>
    /// An attack of 秦望舒 on the adjacent 唐素秋, confirmed: the Fight scene opens.
    /// </summary>
    private void ToFight()
    {
        Demo();
        Attack(500, 300, 8, 9);
        Deploy();
        // Puts 唐素秋 beside 秦望舒, so the Attack command picks her as the target, as the confirmation
        // text shows.
        Army(7).Location = new Point(24, 9);
        Army(8).Location = new Point(25, 9);
        Run("click " + Cmd + "btnAttack");
        Until(() => Said == "是否确认对唐素秋发起进攻?");
        Run("click " + Cmd + "btnConfirm");
        // Waits for the Fight scene only; its own start-up is left to each caller.
        Until(() => SceneManager.GetSceneByName("Fight").isLoaded, 10);
    }

    /// <summary>
    /// The path of an army's button on the field.
    /// </summary>
    private string ArmyButton(short id)
    {
        var field = Host.Find(Field.TrimEnd('/')).transform;
        // Spawned army buttons share the name btnArmy(Clone). The index counts only those
        // children, in sibling order.
        var buttons = Enumerable.Range(0, field.childCount).Select(field.GetChild)
            .Where(t => t.name == "btnArmy(Clone)").ToList();
        // FindIndex gives -1 when no button belongs to that general, which produces a path ending
        // in #-1.
        return Field + "btnArmy(Clone)#" + buttons.FindIndex(t => t.GetComponent<BattleArmyController>().Army.General.Id == id);
    }

    private Point TileLocation(int index)
    {
        // Maps a tile's local position back to field coordinates, so a tile can be compared with
        // an army's Location.
        return BattleFieldLogic.GetBattleFieldLocation(Host.Find(Field + "BattleFieldTile" + index).transform.localPosition);
    }

    private void Select(short id, string prompt = MyTurnPrompt)
    {
        // Clicking an enemy or clicking during deployment shows a different prompt, so callers
        // pass the one to wait for.
        Run("click " + ArmyButton(id));
        Until(() => Said == prompt);
    }

    [Fact]
    public void TheAttackOrderOpensTheBattleAndARetreatEndsItBackOnTheMap()
    {
        GameData.InitGame();
        Host.Start("Main");
        ToMyTurn();
        var qingchuan = City(3);
        int food = qingchuan.Food, gold = qingchuan.Gold;
        // Selects 青川, gives the attack orders, picks 石门 as the target, then picks 秦望舒 and 苏衡 as
        // the attacking generals.
        Run("click Main/CitiesController/btnCity(Clone)#2", "wait 1", "click Main/palDomination/imgOrder/order7", "wait 1",
            "click Main/palDomination/imgOrder/order8", "wait 1", "click Main/CitiesController/btnCity(Clone)#1", "wait 1",
            "click Main/palDomination/imgGeneralSelect/general8", "click Main/palDomination/imgGeneralSelect/general9",
            "click Main/palDomination/imgGeneralSelect/Confirm", "wait 1");
        for (int i = 0; i < 10; i++)
        {
            // Ten presses on each selector end at 100 food and 100 gold, as the HUD and 青川's stock
            // checks below show.
            Run("call ResourceSelect#0.Plus", "call ResourceSelect#1.Plus");
        }
        Run("call ResourceSelectController.ConfirmSelect", "wait 3", "click Main/palResult/btnOK");
        Until(() => Text("Main/palResult/imgMessage") == "我军开始进攻石门");
        Run("wait 1", "mouse 0");
        Until(() => Text(BattlePath + "BattleAnnounce/Text") == "开始部署阶段");

        // The armies stand on the field: the defending leader on the castle, the attackers where
        // 青川's road comes in.
        Assert.Equal(BattleSide.Attack, Battle.PlayerSide);
        Assert.Equal(2, Battle.TargetCity.Id);
        Assert.Equal(Battle.BattleField.CastleLocation, Battle.DefendCorps.Leader.Location);
        // Attackers start on the tiles where the road from their source city, 青川, meets the field.
        Assert.All(Battle.AttackCorps.AllArmies, a => Assert.Contains(a.Location, Battle.BattleField.GetAttackLocations(qingchuan)));
        // Before deployment no day has passed and no action points are given: day 0, 0 points.
        Assert.Equal("0 日|机 0|米 100|金 100", Hud);
        Assert.Equal(food - 100, qingchuan.Food);
        Assert.Equal(gold - 100, qingchuan.Gold);
        Until(() => Said == "请重新部署我的位置" && Text(BattlePath + "BattleAnnounce/Text") == null);

        Deploy();
        Run("click " + Cmd + "btnFlee", "wait 1");
        // The retreat choices are 青川, the player's own city, and the free 白鹿, one per line.
        Assert.Equal("青川\n白鹿", AllText(BattlePath + "FleeCitySelect"));
        Run("click " + BattlePath + "FleeCitySelect/btnFleeCity3");
        Until(() => Said == "是否确认全军向青川撤退?");
        Run("click " + Cmd + "btnConfirm");
        Until(() => Text(BattlePath + "BattleResult/Defender/Result/Text") == "胜利");
        Assert.Equal("秦望舒军\n失败\n0\n0\n0", AllText(BattlePath + "BattleResult/Attacker"));
        Assert.Equal("萧定远军\n胜利\n0\n0\n0", AllText(BattlePath + "BattleResult/Defender"));

        // Close: back on the map the army is home with what it did not eat (one day, 4 food),
        // and the turn goes on with the two command books left.
        Run("click " + BattlePath + "BattleResult/Close");
        Until(() => SceneManager.GetActiveScene().name == "Main" && Host.Find("Main/CitiesController") != null);
        // 100 food left with the army and 96 came back after one day's ration of 4; gold returns
        // untouched.
        Assert.Equal(food - 4, qingchuan.Food);
        Assert.Equal(gold, qingchuan.Gold);
        Assert.Equal(new short[] { 8, 9, 10 }, qingchuan.GetGenerals().Select(g => g.Id).OrderBy(id => id));
        Assert.Equal(2, City(2).KingdomId);
        // 石门 is recorded as attacked this month, and two command books remain for the turn.
        Assert.Contains((short)2, GameData.GetGamePlay().CurrentMonthAttackCityIDs);
        Assert.Equal(2, GameData.GetGamePlay().CommandCount);
        Run("click Main/CitiesController/btnCity(Clone)#2", "wait 1");
        Assert.Equal("请选择命令点击此处可以返回", Text("Main/imgHelp/Text"));
    }

    [Fact]
    public void AnAttackOnMyCityOpensTheBattleTheAIMovesFirstAndTheLossGoesBackToMain()
    {
        Demo();
        Defend(5, 6);
        Assert.Equal(BattleSide.Defence, Battle.PlayerSide);
        // The defender's leader, 秦望舒, starts on the castle tile.
        Assert.Equal(Battle.BattleField.CastleLocation, Army(8).Location);
        // As defender, the HUD shows 青川's full stock, since Defend gives the corps all of it.
        Assert.Equal("0 日|机 0|米 " + City(3).Food + "|金 " + City(3).Gold, Hud);
        var starts = Battle.AttackCorps.AllArmies.Select(a => a.Location).ToArray();
        Assert.All(starts, p => Assert.Contains(p, Battle.BattleField.GetAttackLocations(City(2))));

        // The attacker's turn comes first: its armies march, then it is my turn.
        Run("click " + Cmd + "btnDeployment");
        Until(() => Text(BattlePath + "BattleAnnounce/Text") == "攻击势力战略");
        Until(() => Said == MyTurnPrompt, 60);
        Assert.Equal(BattleStage.DefenceTurn, Battle.CurrentStage);
        // Compares the positions before and after the AI's turn, so at least one attacker must
        // have moved.
        Assert.NotEqual(starts, Battle.AttackCorps.AllArmies.Select(a => a.Location).ToArray());

        Run("click " + Cmd + "btnFlee", "wait 1");
        // As defender only 南屏 is offered; the city under attack is not a retreat target.
        Assert.Equal("南屏", AllText(BattlePath + "FleeCitySelect"));
        Run("click " + BattlePath + "FleeCitySelect/btnFleeCity6");
        Until(() => Said == "是否确认全军向南屏撤退?");
        Run("click " + Cmd + "btnConfirm");
        Until(() => Text(BattlePath + "BattleResult/Attacker/Result/Text") == "胜利");
        Assert.Equal("萧定远军", Text(BattlePath + "BattleResult/Attacker/Name"));
        Assert.Equal("失败", Text(BattlePath + "BattleResult/Defender/Result/Text"));
        // 青川 is lost; my generals went to 南屏.
        Assert.Equal(2, City(3).KingdomId);
        // 青川 passes to the attacking kingdom with 叶孤帆 (5) as its leader.
        Assert.Equal(5, City(3).LeaderId);
        // Every general of the player's side, including 柳知白, who stayed out of the battle, ends in
        // 南屏.
        Assert.All(new short[] { 8, 9, 10 }, id => Assert.Equal(6, General(id).CityId));

        // Back on the map the battle is told as the AI kingdom's event and its turn goes on.
        Run("click " + BattlePath + "BattleResult/Close");
        Until(() => SceneManager.GetActiveScene().name == "Main" && GameData.GetGamePlay().Status == GamePlayStatus.Running);
    }

    [Fact]
    public void DeploymentPlacesTheSelectedArmyOnTheClickedTile()
    {
        Demo();
        Attack(500, 300, 8, 9);
        // An enemy can be looked at but not placed.
        Select(7, "唐素秋行动中");
        var enemy = Army(7).Location;
        Run("click " + Field + "BattleFieldTile0");
        Assert.Equal(enemy, Army(7).Location);

        Select(9, "请重新部署我的位置");
        // Takes the first of tiles 0 to 9 that no army stands on, and throws if all ten are taken.
        var free = Enumerable.Range(0, 10).First(i => Battle.AllArmies.All(a => a.Location != TileLocation(i)));
        Run("click " + Field + "BattleFieldTile" + free);
        Assert.Equal(TileLocation(free), Army(9).Location);

        Run("click " + Cmd + "btnDeployment");
        Until(() => Text(BattlePath + "BattleAnnounce/Text") == "攻击势力战略");
        Assert.Equal(BattleStage.AttackTurn, Battle.CurrentStage);
        // Deployment ends with the attacker's first day: 16 points, and 500 food less a daily
        // ration of 4 gives 496.
        Assert.Equal("1 日|机 16|米 496|金 300", Hud);
    }

    [Fact]
    public void MoveShowsThePointsLeftOnEachTileAndBackCancelsIt()
    {
        Demo();
        Attack(500, 300, 8, 9);
        Deploy();
        Run("click " + Cmd + "btnMove");
        Until(() => Said == "请选择移动的目标地?");
        Run("click " + Cmd + "btnBack");
        // Back removes the move tiles at once, before the prompt returns.
        Assert.Null(Host.Find(Field + "BattleFieldTile0"));
        Until(() => Said == MyTurnPrompt);

        Run("click " + Cmd + "btnMove", "wait 0.5");
        // The wait lets the tiles appear. Each tile's label is the points left after moving there,
        // so below 12 means a move costing more than 4 of the 16; a missing label makes int.Parse
        // throw.
        var tile = Enumerable.Range(0, 99).First(i => int.Parse(Text(Field + "BattleFieldTile" + i + "/txtTile")) < 12);
        var left = int.Parse(Text(Field + "BattleFieldTile" + tile + "/txtTile"));
        var target = TileLocation(tile);
        Run("click " + Field + "BattleFieldTile" + tile);
        Until(() => Said == "是否确认移动到这里?");
        Run("click " + Cmd + "btnConfirm");
        // Waits for both the arrival and the deduction, since the move animates before the points
        // are shown as spent.
        Until(() => Army(8).Location == target && Battle.AttackCorps.ActionPoint < 16);
        Assert.Equal(left, Battle.AttackCorps.ActionPoint);
        Assert.Equal("1 日|机 " + left + "|米 496|金 300", Hud);
    }

    [Fact]
    public void AttackOpensTheFightAndComesBackWithItsResult()
    {
        ToFight();
        // The Battle root is hidden while the Fight scene runs, and shown again when the fight
        // returns.
        Assert.False(Host.Find("BattleRoot/Battle").activeSelf);
        Assert.Equal(8, FightLogic.CurrentFight.Attacker.BattleArmy.General.Id);
        Assert.Equal(7, FightLogic.CurrentFight.Defender.BattleArmy.General.Id);

        // My general leaves the fight: it ends, and the Battle goes on, 2 points poorer.
        Run("call FightController.SelectFormat 1", "call FightCommandController.SendCommand 1:3", "call FightController.Resume");
        Until(() => FightLogic.CurrentFight.Status == FightStatus.End, 300);
        Run("call FightController.Resume");
        Until(() => Host.Find("BattleRoot/Battle").activeSelf, 5);
        Assert.False(SceneManager.GetSceneByName("Fight").isLoaded);
        // 16 less the 2 points that the attack cost.
        Assert.Equal(14, Battle.AttackCorps.ActionPoint);
        Assert.Equal(ArmyStatus.Active, Army(8).Status);
        Assert.Equal(BattleStage.AttackTurn, Battle.CurrentStage);
    }

    [Fact]
    public void AStratagemOnAMarkedEnemyRollsOnceAndCostsItsPointsEitherWay()
    {
        Demo();
        Attack(500, 300, 8, 9);
        Deploy();
        Army(8).Location = new Point(22, 9);
        // Two tiles apart, within the fire stratagem's reach, which is why 唐素秋 is marked as a
        // target.
        Army(7).Location = new Point(20, 9);
        Run("click " + Cmd + "btnStrategy", "wait 0.5", "click " + BattlePath + "BattleStrategy/Strategy1");
        Until(() => Said == "请选择释放火计的目标?");
        Assert.True(Army(7).Marked);
        Run("click " + ArmyButton(7));
        Until(() => Said == "是否确认对唐素秋释放火计?");
        Run("click " + Cmd + "btnConfirm");
        Until(() => Said.StartsWith("火计成功,唐素秋士兵阵亡") || Said == "火计被唐素秋识破了,计策失败.");
        // Success and the loss of troops go together, and a failure leaves all 500.
        Assert.Equal(Said.StartsWith("火计成功"), General(7).Army < 500);
        // The fire stratagem costs 6 points whether it succeeds or fails.
        Assert.Equal(16 - 6, Battle.AttackCorps.ActionPoint);
        Until(() => Said == MyTurnPrompt);
    }

    [Fact]
    public void AnAmbushAlwaysTakesAndStrikesTheEnemyThatStandsInItOnItsTurn()
    {
        Demo();
        Attack(500, 300, 8, 10);
        Deploy();
        // 柳知白 hides in the wood at the south; 唐素秋 stands in the same wood, 钟离岳 far off.
        Army(10).Location = new Point(13, 15);
        Army(7).Location = new Point(15, 14);
        // 钟离岳 is sent to a corner so that only 唐素秋 stands in the wood.
        Army(6).Location = new Point(0, 0);
        Select(10);
        Run("click " + Cmd + "btnStrategy", "wait 0.5", "click " + BattlePath + "BattleStrategy/Strategy12");
        Until(() => Said == "是否确认对柳知白释放十面埋伏?");
        Run("click " + Cmd + "btnConfirm");
        Until(() => Said != null && Said.StartsWith("十面埋伏成功,柳知白在此地埋伏下100名士兵."));
        Assert.Equal(300, General(10).Army);
        // The ambush costs 10 of the 16 points.
        Assert.Equal(16 - 10, Battle.AttackCorps.ActionPoint);

        Until(() => Said == MyTurnPrompt);
        // Waiting hands the turn to the AI, and the ambush strikes during the defender's turn.
        Run("click " + Cmd + "btnWait", "click " + Cmd + "btnConfirm");
        Until(() => Said != null && Said.StartsWith("唐素秋中了十面埋伏,士兵阵亡"), 60);
        Assert.True(General(7).Army < 500);
    }

    [Fact]
    public void WaitHandsTheTurnToTheAIWhichMarchesAndFleesThenHandsItBack()
    {
        Demo();
        Attack(500, 300, 8, 9);
        Deploy();
        var starts = Battle.DefendCorps.AllArmies.Select(a => a.Location).ToArray();
        Run("click " + Cmd + "btnWait");
        Until(() => Said == "是否全军待命,静观对方如何行动?");
        Run("click " + Cmd + "btnConfirm");
        Until(() => Text(BattlePath + "BattleAnnounce/Text") == "防守势力战略");
        Assert.Equal(BattleSide.Defence, BattleLogic.GetCurrentSide());
        // 叶孤帆 has no troops and leaves the field.
        Until(() => Said == "对方武将叶孤帆撤离战场!");
        Until(() => Said == MyTurnPrompt, 60);
        // 叶孤帆 has the status Flee once he has left the field.
        Assert.Equal(ArmyStatus.Flee, Army(19).Status);
        Assert.NotEqual(starts, Battle.DefendCorps.AllArmies.Select(a => a.Location).ToArray());
        Assert.Equal(BattleStage.AttackTurn, Battle.CurrentStage);
        // The day advances on each attacker turn, so the second attacker turn is day 2, and two
        // rations of 4 bring 500 food down to 492.
        Assert.Equal("2 日|机 26|米 492|金 300", Hud);
    }

    [Fact]
    public void ShopHospitalAndSchoolServeOnTheirTerrain()
    {
        Demo();
        Defend(5);
        Deploy();
        var corps = Battle.DefendCorps;
        int gold = corps.Gold;

        // Each service is offered only on its own terrain, so each army is first put on a suitable
        // tile.
        Army(8).Location = new Point(17, 12);
        Select(8);
        Run("click " + Cmd + "btnShop", "wait 0.5", "click " + BattlePath + "EquipmentSelect/equipment10");
        Until(() => Said == "是否确认购买装备布衣?");
        Run("click " + Cmd + "btnConfirm");
        Until(() => General(8).ArmorId == 10);
        // The corps pays the item's PlayerPrice.
        Assert.Equal(gold - GameData.GetEquipmentById(10).PlayerPrice, corps.Gold);

        General(9).CurrentStamina = 40;
        Army(9).Location = new Point(17, 8);
        Select(9);
        Run("click " + Cmd + "btnHospital", "click " + Cmd + "btnConfirm");
        // The hospital restores stamina to the general's full Stamina.
        Until(() => General(9).CurrentStamina == General(9).Stamina);

        General(10).Intelligence = 65;
        Army(10).Location = new Point(13, 8);
        Select(10);
        Run("click " + Cmd + "btnSchool", "click " + Cmd + "btnConfirm");
        Until(() => General(10).Intelligence != 65);
        // From 65, the school adds a bounded random gain, which lands between 77 and 81.
        Assert.InRange(General(10).Intelligence, 77, 81);
        // None of them costs action points.
        Assert.Equal(20, corps.ActionPoint);
    }

    [Fact]
    public void TheThirtiethDayAndAnEmptyLarderEndTheBattleOnceNamingEachSide()
    {
        Demo();
        Attack(500, 300, 8, 9);
        // Forcing the counter to 60 makes deployment end the battle at once, with the defender as
        // winner.
        Battle.Turn = 60;
        Run("click " + Cmd + "btnDeployment");
        Until(() => Text(BattlePath + "BattleResult/Attacker/Result/Text") == "失败");
        Assert.Equal(BattleSide.Defence, Battle.WinSide);
        Assert.Equal(BattleStage.End, Battle.CurrentStage);
        Assert.All(Battle.AttackCorps.AllArmies, a => Assert.Equal(ArmyStatus.Flee, a.Status));

        // Again on a new game (the AI's turn after a Close may attack first), with food for one
        // day only: the attacker eats it and leaves.
        Demo();
        // 4 food is a single day's ration; once it is eaten the attacker has nothing left and
        // withdraws on day 1.
        Attack(4, 0, 8, 9);
        Run("click " + Cmd + "btnDeployment");
        Until(() => Text(BattlePath + "BattleResult/Attacker/Result/Text") == "失败");
        Assert.Equal(0, Battle.AttackCorps.Food);
        Assert.Equal(BattleSide.Defence, Battle.WinSide);
        Assert.Equal(1, Battle.Date);

        // The defender's larder is empty and 白鹿 is taken: it is dismissed in 石门, and the panel,
        // shown once, still names each side by its own kingdom after the event ends.
        Demo();
        // Giving 白鹿 to the player leaves the defenders no city to retreat to.
        City(5).KingdomId = 1;
        Attack(500, 300, 8, 9);
        Battle.DefendCorps.Food = 0;
        Deploy();
        Run("click " + Cmd + "btnWait", "click " + Cmd + "btnConfirm");
        Until(() => Text(BattlePath + "BattleResult/Defender/Result/Text") == "失败");
        // The wait gives the panel time to be redrawn, so the names are checked after the
        // end-of-battle event.
        Run("wait 2");
        Assert.Equal(3, City(2).KingdomId);
        Assert.Equal("秦望舒军", Text(BattlePath + "BattleResult/Attacker/Name"));
        Assert.Equal("萧定远军", Text(BattlePath + "BattleResult/Defender/Name"));
    }

    [Fact]
    public void CapturingTheEnemyLeaderWinsTheCityAndAKingdomWithNowhereToGoEnds()
    {
        Demo();
        City(5).KingdomId = 1;
        Attack(500, 300, 8, 9);
        Deploy();
        // Placed beside the enemy leader on the castle; the other defenders are moved to column 1,
        // each on its own row, out of the way.
        Army(8).Location = new Point(18, 9);
        foreach (var army in Battle.DefendCorps.AllArmies.Where(a => !a.IsLeader))
        {
            army.Location = new Point(1, army.General.Id);
        }
        Run("click " + Cmd + "btnAttack");
        Until(() => Said == "是否确认对萧定远发起进攻?");
        Run("click " + Cmd + "btnConfirm");
        Until(() => SceneManager.GetSceneByName("Fight").isLoaded, 10);
        // The fight's dice go our way: its leader is taken.
        Run("call FightController.SelectFormat 1");
        // The capture is set directly rather than left to the fight's dice.
        FightLogic.CurrentFight.AIArmy.Leader.Status = FightUnitStatus.Capture;
        Run("call FightController.Resume");
        Until(() => FightLogic.CurrentFight.Status == FightStatus.End);
        Run("call FightController.Resume");
        Until(() => Text(BattlePath + "BattleResult/Attacker/Result/Text") == "胜利");
        Assert.Equal("1", Text(BattlePath + "BattleResult/Defender/CaptureGeneral/Text"));

        // 石门 is ours with its captured lord; the others had nowhere to retreat and left service.
        var shimen = City(2);
        Assert.Equal(3, shimen.KingdomId);
        Assert.Equal(8, shimen.LeaderId);
        Assert.Equal(new short[] { 5, 8, 9 }, shimen.GetGenerals().Select(g => g.Id).OrderBy(id => id));
        // The captured lord joins with a loyalty of 50.
        Assert.Equal(50, General(5).Loyal);
        // With 白鹿 taken by the player, the other defenders had nowhere to go and are dismissed.
        Assert.All(new short[] { 6, 7, 19 }, id => Assert.Equal(GeneralStatus.Dismissed, General(id).Status));
        Assert.Equal(KingdomStatus.Extinct, GameData.GetKingdomById(2).Status);

        Run("click " + BattlePath + "BattleResult/Close");
        Until(() => Text("Main/palResult/imgMessage") == "萧定远军退出历史舞台,永远消逝在历史的长河中!");
    }

    [Fact]
    public void MyKingTakenInAFightNamesASuccessorAndTheArmyGoesHome()
    {
        ToFight();
        Run("call FightController.SelectFormat 1");
        FightLogic.CurrentFight.PlayerArmy.Leader.Status = FightUnitStatus.Capture;
        Run("call FightController.Resume");
        Until(() => FightLogic.CurrentFight.Status == FightStatus.End);
        Run("call FightController.Resume");
        Until(() => Said == "我已被击败,请选择继任者继续我的梦想!");
        // The candidates are the player's remaining generals; their names come from the
        // GeneralSelect texts ending in txtName.
        Assert.Equal("白石\n江晚舟\n苏衡\n柳知白", string.Join("\n",
            Host.Texts(BattlePath + "GeneralSelect").Where(t => t.Key.EndsWith("txtName")).Select(t => Plain(t.Value))));

        Run("click " + BattlePath + "GeneralSelect/general11");
        Until(() => Text(BattlePath + "BattleResult/Attacker/Result/Text") == "失败");
        Assert.Equal("1", Text(BattlePath + "BattleResult/Attacker/CaptureGeneral/Text"));
        Assert.Equal(11, GameData.GetKingdomById(3).KingGeneralId);
        // The captured 秦望舒 is held in 石门, while 苏衡 returns home to 青川.
        Assert.Equal(2, General(8).CityId);
        Assert.Equal(3, General(9).CityId);
    }

    /// <summary>
    /// What the scene calls each turn, on the battle that the Attack order starts.
    /// </summary>
    [Fact]
    public void EachSideTurnCountsHalfADayRefillsActionPointsAndEatsFood()
    {
        NewAttack();
        var attack = Battle.AttackCorps;
        var defence = Battle.DefendCorps;
        // The corps' 100 food and 50 gold come out of 青川's stock of 2000 and 1000.
        Assert.Equal(2000 - 100, City(3).Food);
        Assert.Equal(1000 - 50, City(3).Gold);
        Assert.Equal(new short[] { 5, 6, 7 }, defence.AllArmies.Select(a => a.General.Id).OrderBy(id => id));
        // The defenders take 石門's whole stock of 1500.
        Assert.Equal(1500, defence.Food);
        Assert.Equal(BattleStage.Deployment, Battle.CurrentStage);
        Assert.Equal(BattleSide.Attack, BattleLogic.GetCurrentSide());

        Battle.CurrentStage = BattleStage.AttackTurn;
        BattleLogic.StartTurn(BattleSide.Attack);
        Assert.Equal(1, Battle.Date);
        Assert.Equal(16, attack.ActionPoint);
        // The attacker eats 4 per day: 100 becomes 96.
        Assert.Equal(96, attack.Food);
        BattleLogic.SpendActionPoint(10);
        Assert.Equal(6, attack.ActionPoint);
        BattleLogic.SpendActionPoint(10);
        // Spending more points than remain stops at 0 rather than going negative.
        Assert.Equal(0, attack.ActionPoint);

        BattleLogic.SelectBattleArmy(attack.Leader);
        Assert.True(attack.Leader.Selected);
        defence.Leader.AIStatus = BattleAIStatus.March;
        BattleLogic.NextStage();
        Assert.Equal(BattleSide.Defence, BattleLogic.GetCurrentSide());
        Assert.Same(attack.Leader, BattleLogic.GetCurrentBattleArmy());
        // NextStage keeps the selected army but resets each AI army to Stay.
        Assert.Equal(BattleAIStatus.Stay, defence.Leader.AIStatus);
        BattleLogic.StartTurn(BattleSide.Defence);
        // The defender's turn does not advance the date, so one day is a pair of side turns.
        Assert.Equal(1, Battle.Date);
        Assert.Equal(20, defence.ActionPoint);
        // The defenders eat 8 per day here: 1500 becomes 1492.
        Assert.Equal(1492, defence.Food);
        BattleLogic.SpendActionPoint(5);
        Assert.Equal(15, defence.ActionPoint);

        // Points left over carry into the side's next turn, up to its cap.
        BattleLogic.NextStage();
        BattleLogic.StartTurn(BattleSide.Attack);
        BattleLogic.NextStage();
        BattleLogic.StartTurn(BattleSide.Defence);
        Assert.Equal(2, Battle.Date);
        Assert.Equal(16, attack.ActionPoint);
        // The attacker's 0 plus 16 gives 16. The defender's leftover 15 plus 20 would be 35,
        // capped at 32.
        Assert.Equal(32, defence.ActionPoint);
    }

    [Fact]
    public void AWinningAttackerTakesTheCityAndFinalizeAppliesItOnce()
    {
        NewAttack();
        var battle = Battle;
        // A fight took 钟离岳 and killed 唐素秋; then the defenders give up.
        Army(6).Capture();
        Army(7).Status = ArmyStatus.Dead;
        battle.DefendCorps.Flee();
        Assert.Equal(BattleSide.Attack, battle.WinSide);
        Assert.Equal(BattleStage.Finalize, battle.CurrentStage);
        Assert.Equal(ArmyStatus.Flee, Army(5).Status);

        BattleLogic.FinalizeBattle(battle);
        Assert.Equal(BattleStage.End, battle.CurrentStage);
        var shimen = City(2);
        var bailu = City(5);
        Assert.Equal(3, shimen.KingdomId);
        Assert.Equal(8, shimen.LeaderId);
        // The captured 钟离岳 stays in 石门 with the winners.
        Assert.Equal(new short[] { 6, 8, 9 }, shimen.GetGenerals().Select(g => g.Id).OrderBy(id => id));
        Assert.Equal(GeneralStatus.Dead, General(7).Status);
        // 秦望舒 moved to 石门, so 青川's leadership passes to 柳知白.
        Assert.Equal(10, City(3).LeaderId);
        // The city's stock left with its defenders, to the free 白鹿, which is theirs now.
        Assert.Equal(100, shimen.Food);
        Assert.Equal(50, shimen.Gold);
        Assert.Equal(5, General(5).CityId);
        Assert.Equal(2, bailu.KingdomId);
        Assert.Equal(5, bailu.LeaderId);
        // 白鹿's 800 plus the fleeing defenders' 1500.
        Assert.Equal(800 + 1500, bailu.Food);
        Assert.Equal(KingdomStatus.Running, GameData.GetKingdomById(2).Status);
        Assert.Contains((short)2, GameData.GetGamePlay().CurrentMonthAttackCityIDs);

        // A second call changes nothing: stocks stay the same and 石门 is still listed only once.
        BattleLogic.FinalizeBattle(battle);
        Assert.Equal(100, shimen.Food);
        Assert.Equal(800 + 1500, bailu.Food);
        Assert.Equal(1, GameData.GetGamePlay().CurrentMonthAttackCityIDs.Count(id => id == 2));
    }

    [Fact]
    public void AHoldingDefenderKeepsItsCityAndTheAttackersGoWhereTheyFled()
    {
        NewAttack();
        var battle = Battle;
        battle.DefendCorps.Food = 1234;
        Army(9).Flee(City(5));
        battle.AttackCorps.Flee();
        Assert.Equal(BattleSide.Defence, battle.WinSide);
        Assert.Equal(BattleStage.Finalize, battle.CurrentStage);

        BattleLogic.FinalizeBattle(battle);
        Assert.Equal(2, City(2).KingdomId);
        Assert.Equal(1234, City(2).Food);
        // The attackers' 100 food goes back to 青川 in full, since no ration was eaten.
        Assert.Equal(2000, City(3).Food);
        Assert.Equal(3, General(8).CityId);
        Assert.Equal(5, General(9).CityId);
        Assert.Equal(3, City(5).KingdomId);
        // 苏衡 fled to the free 白鹿, which becomes the player's city, with him as its leader.
        Assert.Equal(9, City(5).LeaderId);
    }

    [Fact]
    public void EqualPointsCountOnceInAUnionAsTheDefendersTilesDo()
    {
        // Union keeps the first of equal Points, so value equality of Point is what removes the
        // duplicate (3, 4).
        var tiles = new[] { new Point(3, 4), new Point(4, 3) }.Union(new[] { new Point(3, 4) });
        Assert.Equal(new[] { new Point(3, 4), new Point(4, 3) }, tiles);
    }
}
