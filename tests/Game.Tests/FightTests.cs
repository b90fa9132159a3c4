using System;
using System.Collections.Generic;
using System.Linq;
using Game;
using Game.Data;
using Game.Logic;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Fights on the demo game (scenario 1): 秦望舒's corps (with 苏衡) attacks 石门 (萧定远,
/// 钟离岳, 唐素秋), or 萧定远's corps attacks the player's 青川.
/// </summary>
public abstract class FightTest : HostTest
{
    protected const string Command = "FightRoot/Fight/FightCommand/";
    protected const string Info = "FightRoot/Fight/FightInfo";

    protected static Fight Fight { get { return FightLogic.CurrentFight; } }

    protected static General General(short id) { return GameData.GetGeneralById(id); }

    protected bool Loaded(string scene) { return SceneManager.GetSceneByName(scene).isLoaded; }

    /// <summary>
    /// Opens the Battle scene and starts a fight there as its Attack order does
    /// (BattleInstance.StartFight): the two armies side by side, the defender on the tile at
    /// (x, y) when given (its terrain is the fight's), else where the Battle scene put it.
    /// </summary>
    protected void StartFight(short mine, short enemy, bool playerDefends = false, int x = -1, int y = -1, Action setup = null)
    {
        GameData.InitGame();
        GameData.StartDemoGamePlay(3, 1);
        if (setup != null) setup();
        var myCorps = new BattleCorps(playerDefends ? BattleSide.Defence : BattleSide.Attack, 100, 100, General(8), new[] { General(8), General(9) });
        if (playerDefends)
        {
            var aiCorps = new BattleCorps(BattleSide.Attack, 500, 500, General(5), new[] { General(5), General(6), General(7) });
            BattleLogic.StartMyDefenceBattle(new Battle(GameData.GetCityById(2), GameData.GetCityById(3), aiCorps, myCorps, BattleSide.Defence));
        }
        else
        {
            BattleLogic.StartMyAttackBattle(myCorps, GameData.GetCityById(2));
        }
        Host.Start("Battle");
        var armies = BattleLogic.CurrentBattle.AllArmies;
        var me = armies.First(a => a.General.Id == mine);
        var other = armies.First(a => a.General.Id == enemy);
        var defender = playerDefends ? me : other;
        var attacker = playerDefends ? other : me;
        if (x >= 0) defender.Location = new Point(x, y);
        attacker.Location = new Point(defender.Location.X + 1, defender.Location.Y);
        BattleLogic.SelectBattleArmy(attacker);
        attacker.TargetArmy = defender;
        typeof(Title).Assembly.GetType("BattleInstance").GetMethod("StartFight").Invoke(null, new object[] { attacker, defender });
        Host.Frames(2);
    }

    /// <summary>
    /// Runs the game in steps of 0.2 s until done holds (at most the given game time).
    /// </summary>
    protected void Until(Func<bool> done, float seconds = 120)
    {
        for (float t = 0; t < seconds && !done(); t += 0.2f) Run("wait 0.2");
        Assert.True(done());
    }

    protected bool Interactable(string path) { return Host.Find(path).GetComponent<Button>().interactable; }
}

/// <summary>
/// The Fight scene: the formation, the turns, unit commands, strategies, the AI and the end.
/// </summary>
public class FightTests : FightTest
{
    private static IEnumerable<FightUnit> Units(FightArmy army, FightUnitType type)
    {
        return army.Units.Where(u => u.Type == type);
    }

    [Fact]
    public void MyGeneralsRetreatByItsButtonEndsTheFightUnderHisName()
    {
        StartFight(8, 5, false, 22, 9);
        Run("call FightController.SelectFormat 2", "click " + Info + "/Resume");
        Until(() => Interactable(Command + "ArmyControl/General/Back"), 200);
        Run("click " + Command + "ArmyControl/General/Back", "click " + Info + "/Resume");
        Until(() => Fight.Status == FightStatus.End, 60);
        Assert.Equal(FightUnitStatus.Flee, Fight.PlayerArmy.Leader.Status);
        Assert.Equal("秦望舒撤退", Text(Info + "/Title"));
    }

    [Fact]
    public void AFormationStartsTheFightResumeRunsTheTurnsAndAClickOnTheFieldPauses()
    {
        // On open ground: 秦望舒 attacks 萧定远.
        StartFight(8, 5, false, 22, 9);
        Assert.True(Loaded("Fight"));
        Assert.False(Host.Find("BattleRoot/Battle").activeSelf);
        Assert.True(Host.Find("FightRoot/FightFormat").activeSelf);
        Assert.False(Host.Find(Command + "ArmyControl").activeSelf);
        Assert.Empty(Fight.PlayerArmy.Units);

        Run("call FightController.SelectFormat 3");
        Assert.False(Host.Find("FightRoot/FightFormat").activeSelf);
        Assert.Equal(FightFormat.Taper, Fight.PlayerArmy.Format);
        Assert.InRange((int)Fight.AIArmy.Format, 1, 4);
        // The leader stands at the formation's first point, the player's side on the left.
        Assert.Equal(new Point(2, 4), Fight.PlayerArmy.Leader.Location);
        Assert.Equal(new Point(17, 4), Fight.AIArmy.Leader.Location);
        Assert.Equal(11, Fight.PlayerArmy.Units.Count);
        Assert.Equal("准备战斗", Text(Info + "/Title"));
        Assert.Equal("秦望舒", Text(Command + "GeneralLeft/Name"));
        Assert.Equal("萧定远", Text(Command + "GeneralRight/Name"));
        Assert.Equal("战术值 11", Text(Command + "Strategy/TotalPoint"));
        Assert.Equal(FightStatus.Prepare, Fight.Status);
        Run("wait 1");
        Assert.Equal(0, Fight.Turn);

        Run("click " + Info + "/Resume");
        Assert.Equal(FightStatus.Fight, Fight.Status);
        Assert.False(Host.Find(Info).activeSelf);
        Until(() => Fight.Turn >= 2);

        Run("click FightRoot/Fight/FightField");
        Assert.Equal(FightStatus.Pause, Fight.Status);
        Assert.Equal("战斗暂停", Text(Info + "/Title"));
        var turn = Fight.Turn;
        var time = Fight.Time;
        Run("wait 3");
        Assert.Equal(turn, Fight.Turn);
        Assert.Equal(time, Fight.Time);
        Run("click " + Info + "/Resume");
        Assert.Equal(FightStatus.Fight, Fight.Status);
        Until(() => Fight.Turn > turn);
    }

    [Fact]
    public void APlayerDefendingACastleGetsItsFormationSet()
    {
        // 萧定远 attacks 秦望舒 in 青川's castle: the garrison is all archers.
        StartFight(8, 5, true);
        Assert.Equal(TerrainType.Castle, Fight.Terrain);
        Assert.False(Host.Find("FightRoot/FightFormat").activeSelf);
        Assert.Equal(FightFormat.ChangedYan, Fight.PlayerArmy.Format);
        Assert.InRange((int)Fight.AIArmy.Format, 1, 2);
        Assert.Equal("准备战斗", Text(Info + "/Title"));
        Assert.All(Fight.PlayerArmy.Units.Skip(1), u => Assert.Equal(FightUnitType.Archer, u.Type));
        Assert.Equal("1000", Text(Command + "ArmyInfoLeft/Archer/Amount"));
    }

    [Fact]
    public void UnitCommandsChangeHowThoseUnitsAct()
    {
        StartFight(8, 5, false, 22, 9);
        Run("call FightController.SelectFormat 2", "click " + Info + "/Resume");
        var cavalry = Units(Fight.PlayerArmy, FightUnitType.Cavary).ToArray();
        var archers = Units(Fight.PlayerArmy, FightUnitType.Archer).ToArray();
        var archerPlaces = archers.Select(u => u.Location).ToArray();
        Assert.NotEmpty(cavalry);
        Assert.False(Interactable(Command + "ArmyControl/Cavary/Wait"));
        Assert.False(Interactable(Command + "ArmyControl/General/Back"));

        Run("click " + Command + "ArmyControl/Cavary/Forward");
        Assert.Equal("战斗暂停", Text(Info + "/Title"));
        Assert.All(cavalry, u => Assert.Equal(FightCommand.Forward, u.Command));
        Assert.All(archers, u => Assert.Equal(FightCommand.Wait, u.Command));
        Assert.False(Interactable(Command + "ArmyControl/Cavary/Forward"));
        Assert.True(Interactable(Command + "ArmyControl/Cavary/Wait"));
        // Knives are not in this army: their buttons stay off.
        Assert.False(Interactable(Command + "ArmyControl/Knife/Forward"));

        // The cavalry ride at the enemy while the waiting archers hold their ground.
        var start = cavalry.Max(u => u.Location.X);
        Run("click " + Info + "/Resume");
        Until(() => cavalry.Max(u => u.Location.X) >= start + 4, 30);
        Assert.Equal(archerPlaces, archers.Select(u => u.Location));

        // Sent back, they ride to their own edge and leave the field, still counted as troops.
        Run("click " + Command + "ArmyControl/Cavary/Flee", "click " + Info + "/Resume");
        Until(() => cavalry.All(u => u.Status == FightUnitStatus.Flee || u.Status == FightUnitStatus.Dead));
        Assert.Contains(cavalry, u => u.Status == FightUnitStatus.Flee && u.Location.X == 0);
        Run("wait 0.1");
        Assert.Equal("0", Text(Command + "ArmyInfoLeft/Cavary/Amount"));
        Assert.Equal(Fight.PlayerArmy.Units.Where(u => u.Type != FightUnitType.General && u.Status != FightUnitStatus.Dead).Sum(u => u.Amount),
            Fight.PlayerArmy.GetArmyAmount(true));

        // The general's own retreat opens from the sixth turn.
        Until(() => Fight.Turn >= 6);
        Assert.True(Interactable(Command + "ArmyControl/General/Back"));
    }

    [Fact]
    public void StrategiesSpendPointsAndChangeTheFight()
    {
        StartFight(8, 5, false, 22, 9);
        Run("call FightController.SelectFormat 2", "click " + Info + "/Resume");
        var archers = Units(Fight.PlayerArmy, FightUnitType.Archer).ToArray();
        // Raise is only for generals of intelligence 93 and more (秦望舒 has 85).
        Assert.False(Host.Find(Command + "Strategy/Skill4").activeSelf);

        // Long bows: archers reach 6 instead of 4, with the mark on the archers' row.
        Assert.All(archers, u => Assert.Equal(4, u.AttackRange));
        Run("click " + Command + "ArmyControl/Archer/Strategy");
        Assert.Equal(FightStatus.Pause, Fight.Status);
        Run("click " + Command + "Strategy/Skill3", "wait 1.5");
        Assert.Equal(FightStatus.Fight, Fight.Status);
        Assert.Equal(4, Fight.PlayerArmy.StrategyPoint);
        Assert.All(archers, u => Assert.Equal(6, u.AttackRange));
        Assert.True(Host.Find(Command + "ArmyInfoLeft/Archer/Status1").activeSelf);
        Assert.Equal("强弩启动！", Text(Command + "GeneralLeft/Talk"));
        // Not enough points left for a challenge: the button is off.
        Assert.False(Interactable(Command + "Strategy/Skill2"));

        // Stop: whether or not it holds, it costs 3 and the enemy answers.
        Run("click " + Command + "ArmyControl/General/Strategy", "click " + Command + "Strategy/Skill1");
        Assert.Equal(1, Fight.PlayerArmy.StrategyPoint);
        var reply = Fight.AIArmy.HasStrategy(FightStrategy.Stop) ? "我无法动弹！" : "雕虫小技岂能阻我！";
        Until(() => Text(Command + "GeneralRight/Talk") == reply, 3);

        // The bomb falls two squares ahead of the general and hits the 3x3 square around it: 100
        // from each unit and 50 from a general, friend or foe.
        Fight.PlayerArmy.StrategyPoint = 12;
        var center = Fight.PlayerArmy.Leader.Location + Point.Right * 2;
        var hit = Fight.PlayerArmy.Units.Concat(Fight.AIArmy.Units)
            .Where(u => u.Status != FightUnitStatus.Dead && Math.Abs(u.Location.X - center.X) <= 1 && Math.Abs(u.Location.Y - center.Y) <= 1)
            .ToDictionary(u => u, u => u.Amount);
        Assert.NotEmpty(hit);
        Run("click " + Command + "ArmyControl/General/Strategy", "click " + Command + "Strategy/Skill6", "wait 2");
        Assert.Equal(0, Fight.PlayerArmy.StrategyPoint);
        Assert.Equal("神仙难躲一溜烟！", Text(Command + "GeneralLeft/Talk"));
        Assert.All(hit, p => Assert.Equal(Math.Max(0, p.Value - (p.Key.Type == FightUnitType.General ? 50 : 100)), p.Key.Amount));
    }

    [Fact]
    public void ArchersShootArrowsThatCostGoldWhenTheSettingAsksForIt()
    {
        GameInstance.ArrowNeedGold = true;
        StartFight(8, 5, false, 22, 9);
        Run("call FightController.SelectFormat 2");
        // An enemy squad rides up in front of the archers' row.
        var archer = Units(Fight.PlayerArmy, FightUnitType.Archer).First();
        var target = Fight.AIArmy.Units.Last(u => u.Type != FightUnitType.General);
        target.Location = archer.Location + Point.Right * 4;
        Fight.AIArmy.AddStrategy(FightUnitType.General, FightStrategy.Stop);
        var corps = Fight.PlayerArmy.BattleArmy.Corps;
        Run("click " + Info + "/Resume");
        Until(() => target.Amount < 100 || target.Status == FightUnitStatus.Dead, 20);
        Assert.True(corps.Gold < 100);

        // Without gold the archers draw but shoot no more.
        corps.Gold = 0;
        Run("wait 1");
        var amount = target.Amount;
        Run("wait 4");
        Assert.Equal(0, corps.Gold);
        Assert.True(target.Amount == amount || target.Status == FightUnitStatus.Dead);
    }

    [Fact]
    public void TheAIArmyActsEachTurnAndUsesItsStrategies()
    {
        StartFight(8, 5, false, 22, 9);
        Run("call FightController.SelectFormat 2");
        var places = Fight.AIArmy.Units.Select(u => u.Location).ToArray();
        Run("click " + Info + "/Resume");
        // Its commands are spoken when they change.
        var lines = new[] { "全军扎住阵脚，静观其变！", "我军已占优势，全军出击！", "主将陷入包围，全军回援！" };
        Until(() => lines.Contains(Text(Command + "GeneralRight/Talk")), 10);
        // Once one of its units fights, 萧定远 (11 points) rouses his troops.
        Until(() => Fight.AIArmy.HasStrategy(FightStrategy.Raise));
        Assert.Equal(3, Fight.AIArmy.StrategyPoint);
        Assert.NotEqual(places, Fight.AIArmy.Units.Select(u => u.Location));
    }

    [Fact]
    public void ABeatenAIGeneralSurrendersAndTheEndGoesBackToTheBattleWithTheTroopsWrittenBack()
    {
        // 钟离岳, of no loyalty, cut off and near death, gives himself up.
        StartFight(8, 6, false, 22, 9, () => General(6).Loyal = 0);
        Run("call FightController.SelectFormat 2");
        var leader = Fight.AIArmy.Leader;
        leader.Amount = 5;
        var blockers = Fight.PlayerArmy.Units.Where(u => u.Type == FightUnitType.Infantry || u.Type == FightUnitType.Cavary).Take(3).ToArray();
        for (int i = 0; i < 3; i++) blockers[i].Location = new Point(leader.Location.X + 1, leader.Location.Y - 1 + i);
        Fight.PlayerArmy.Units[3].Amount = 40;
        Fight.PlayerArmy.Units[4].Status = FightUnitStatus.Dead;
        // (Loyalty is at least 1: a 99% chance at each frame.)
        Run("click " + Info + "/Resume");
        Until(() => Fight.Status == FightStatus.End, 1);
        Assert.Equal(FightUnitStatus.Capture, leader.Status);
        Assert.Equal("钟离岳被擒", Text(Info + "/Title"));

        var soldiers = Fight.PlayerArmy.GetArmyAmount(true);
        var stamina = Fight.PlayerArmy.Leader.Amount;
        Run("click " + Info + "/Resume", "wait 1");
        Assert.False(Loaded("Fight"));
        Assert.True(Host.Find("BattleRoot/Battle").activeSelf);
        var me = BattleLogic.CurrentBattle.AllArmies.First(a => a.General.Id == 8);
        var him = BattleLogic.CurrentBattle.AllArmies.First(a => a.General.Id == 6);
        Assert.Equal(ArmyStatus.Captured, him.Status);
        Assert.Equal(0, General(6).Army);
        Assert.Equal(5, General(6).CurrentStamina);
        Assert.Equal(ArmyStatus.Active, me.Status);
        Assert.Equal(soldiers, General(8).Army);
        Assert.Equal(840, soldiers);
        Assert.Equal(stamina, General(8).CurrentStamina);
        Assert.Equal("生擒对方武将钟离岳", Text("BattleRoot/Battle/BattleMessage/txtMessage"));
    }

    // The rules the fight rests on, through FightLogic's own entry points.

    [Fact]
    public void TurnsAlternateTheSidesAndGeneralsAndCavalryActTwice()
    {
        StartFight(8, 5, false, 22, 9);
        Run("call FightController.SelectFormat 2");
        Fight.AIArmy.Units[1].Status = FightUnitStatus.Dead;
        Fight.AIArmy.AddStrategy(FightUnitType.General, FightStrategy.Stop);
        var order = new List<FightUnit>();
        FightLogic.StartTurn();
        while (Fight.Turn == 1)
        {
            var acting = Fight.Attacker.Units.Concat(Fight.Defender.Units).Single(u => u.Action);
            order.Add(acting);
            acting.Action = false;
            FightLogic.ActionNextUnit();
        }
        // Leaders first, twice each, then a unit of each side in turn; the dead unit is skipped.
        Assert.Equal(new[] { Fight.Attacker.Leader, Fight.Attacker.Leader, Fight.Defender.Leader, Fight.Defender.Leader, Fight.Attacker.Units[1] },
            order.Take(5));
        Assert.DoesNotContain(Fight.AIArmy.Units[1], order);
        Assert.All(Fight.Attacker.Units.Concat(Fight.Defender.Units).Where(u => u.Status != FightUnitStatus.Dead),
            u => Assert.Equal(u.Type == FightUnitType.General || u.Type == FightUnitType.Cavary ? 2 : 1, order.Count(o => o == u)));
        // Strategies count down a turn each: Stop lasts three.
        Assert.True(Fight.AIArmy.HasStrategy(FightStrategy.Stop));
        FightLogic.StartTurn();
        Assert.False(Fight.AIArmy.HasStrategy(FightStrategy.Stop));
        // A stopped army stays where it is (it may still strike).
        Fight.AIArmy.AddStrategy(FightUnitType.General, FightStrategy.Stop);
        var places = Fight.AIArmy.Units.Select(u => u.Location).ToArray();
        foreach (var u in Fight.AIArmy.Units) u.Command = FightCommand.Forward;
        for (int i = 0; i < 40; i++)
        {
            foreach (var u in Fight.Attacker.Units.Concat(Fight.Defender.Units)) u.Action = false;
            FightLogic.ActionNextUnit();
        }
        Assert.Equal(places, Fight.AIArmy.Units.Select(u => u.Location));
    }

    [Fact]
    public void AttacksHurtByTheDamageRuleKillAtZeroAndMissTheFallen()
    {
        StartFight(8, 5, false, 22, 9);
        Run("call FightController.SelectFormat 2");
        var infantry = Units(Fight.PlayerArmy, FightUnitType.Infantry).First();
        var target = Units(Fight.AIArmy, FightUnitType.Infantry).First();
        infantry.TargetUnit = target;
        // Force 80 (factor 55) with 100 men: 80 x 55% + 1..9.
        FightUnitLogic.AttackTarget(infantry);
        Assert.InRange(100 - target.Amount, 45, 53);
        Assert.True(target.Hurting);
        // A general takes half, less his armour (皮甲, 8).
        infantry.TargetUnit = Fight.AIArmy.Leader;
        var stamina = Fight.AIArmy.Leader.Amount;
        FightUnitLogic.AttackTarget(infantry);
        Assert.InRange(stamina - Fight.AIArmy.Leader.Amount, 14, 18);

        infantry.TargetUnit = target;
        target.Amount = 30;
        FightUnitLogic.AttackTarget(infantry);
        Assert.Equal(0, target.Amount);
        Assert.Equal(FightUnitStatus.Dead, target.Status);
        // An arrow that lands after its target fell does nothing.
        target.Hurting = false;
        FightUnitLogic.AttackTarget(infantry);
        Assert.False(target.Hurting);
        Assert.DoesNotContain(target, FightLogic.GetAllActiveUnits());
    }

    [Fact]
    public void TheFightEndsWhenALeaderIsDeadCapturedFledOrGone()
    {
        StartFight(8, 5, false, 22, 9);
        Run("call FightController.SelectFormat 2");
        string message;
        Assert.False(FightLogic.TestEndFight(out message));
        Assert.Null(message);
        var ends = new Dictionary<FightUnitStatus, string>
        {
            { FightUnitStatus.Dead, "萧定远阵亡" }, { FightUnitStatus.Capture, "萧定远被擒" },
            { FightUnitStatus.Flee, "萧定远撤退" }, { FightUnitStatus.Leave, "双方罢兵" },
        };
        foreach (var end in ends)
        {
            Fight.AIArmy.Leader.Status = end.Key;
            Assert.True(FightLogic.TestEndFight(out message));
            Assert.Equal(end.Value, message);
        }
        // The player's leader is looked at first; troops without a leader fight on.
        Fight.PlayerArmy.Leader.Status = FightUnitStatus.Dead;
        Assert.True(FightLogic.TestEndFight(out message));
        Assert.Equal("秦望舒阵亡", message);
        Fight.PlayerArmy.Leader.Status = Fight.AIArmy.Leader.Status = FightUnitStatus.Idle;
        foreach (var u in Fight.AIArmy.Units.Skip(1)) u.Status = FightUnitStatus.Dead;
        Assert.False(FightLogic.TestEndFight(out message));
    }

    [Fact]
    public void TheEndWritesBackSoldiersStaminaStatusAndExperience()
    {
        StartFight(8, 5, false, 22, 9);
        Run("call FightController.SelectFormat 2");
        var me = Fight.PlayerArmy;
        var him = Fight.AIArmy;
        me.Units[1].Status = FightUnitStatus.Dead;
        me.Units[1].Amount = 0;
        me.Units[2].Status = FightUnitStatus.Flee;
        me.Units[3].Amount = 30;
        me.Leader.Amount = 50;
        him.Units[1].Amount = 0;
        him.Units[1].Status = FightUnitStatus.Dead;
        him.Units[2].Amount = 60;
        him.Leader.Status = FightUnitStatus.Dead;
        var experience = new[] { General(8).Experience, General(5).Experience };
        FightLogic.FinalizeFight();
        // Fled soldiers come back; a dead leader's men are all lost.
        Assert.Equal(830, General(8).Army);
        Assert.Equal(50, General(8).CurrentStamina);
        Assert.Equal(ArmyStatus.Active, me.BattleArmy.Status);
        Assert.Equal(0, General(5).Army);
        Assert.Equal(ArmyStatus.Dead, him.BattleArmy.Status);
        // Each gains the soldiers that the other lost.
        Assert.Equal(experience[0] + 140, General(8).Experience);
        Assert.Equal(experience[1] + 170, General(5).Experience);
    }
}
