using System.Linq;
using Game;
using Game.Data;
using Game.Logic;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The Duel scene: a challenge taken up in a fight, the moves of both generals, the end with its
/// spoils and the way back to the fight.
/// </summary>
public class DuelTests : FightTest
{
    private const string Duel = "UI/Duel/";

    private bool PlayersTurn { get { var skills = Host.Find(Duel + "Skills"); return skills != null && skills.activeInHierarchy; } }

    private float Bar(string side) { return Host.Find(Duel + side + "General/Stamina/Fill").GetComponent<Image>().fillAmount; }

    /// <summary>
    /// Starts the fight on open ground and challenges (Strategy, then Challenge) until the enemy
    /// takes it up, each try with the 5 points it costs; then Resume opens the Duel scene.
    /// </summary>
    private void StartDuel(short mine, short enemy, System.Action setup = null, System.Action accepted = null)
    {
        StartFight(mine, enemy, false, 22, 9, setup);
        Run("call FightController.SelectFormat 2", "click " + Info + "/Resume");
        for (int i = 0; i < 60 && Fight.Status != FightStatus.Duel; i++)
        {
            Fight.PlayerArmy.StrategyPoint = 5;
            Run("click " + Command + "ArmyControl/General/Strategy", "click " + Command + "Strategy/Skill2", "wait 0.1");
            Assert.Equal(0, Fight.PlayerArmy.StrategyPoint);
        }
        Assert.Equal(FightStatus.Duel, Fight.Status);
        Assert.Equal("武将单挑", Text(Info + "/Title"));
        if (accepted != null) accepted();
        Run("click " + Info + "/Resume");
    }

    [Fact]
    public void ASuccessfulChallengeOpensTheDuelWithThePlayerOnTheLeft()
    {
        StartDuel(9, 6);
        Assert.True(Fight.AIArmy.HasStrategy(FightStrategy.Challenge));
        Assert.True(Loaded("Duel"));
        Assert.False(Host.Find("FightRoot/Fight").activeSelf);
        Assert.Equal("苏衡", Text(Duel + "LeftGeneral/Face/Name"));
        Assert.Equal("武91", Text(Duel + "LeftGeneral/Force"));
        Assert.Equal("钟离岳", Text(Duel + "RightGeneral/Face/Name"));
        Assert.Equal(0.9f, Bar("Left"), 3);
        Assert.Equal(0.96f, Bar("Right"), 3);
        Assert.False(PlayersTurn);
        // The camera zooms in, then the player's general speaks and the duel begins.
        Until(() => Text(Duel + "LeftGeneral/Talk") == "苏衡在此,汝胆敢独斗,实勇气可嘉!", 20);
        Until(() => PlayersTurn || Text(Duel + "RightGeneral/Talk") != null, 20);
    }

    [Fact]
    public void MovesAndRepliesTakeTurnsTheBarsFallAndTheGeneralsSpeak()
    {
        StartDuel(8, 7);
        var me = Fight.PlayerArmy.Leader;
        var him = Fight.AIArmy.Leader;
        var replies = new[] { "今日就让你见识一下我唐素秋之武艺,吃我一击!", "今日不施展下我之绝招,不知道我唐素秋的厉害!",
            "今日你我势不两立,吃我唐素秋的最后一招!" };
        for (int move = 0; move < 2; move++)
        {
            Until(() => PlayersTurn, 60);
            var before = him.Amount;
            Run("click " + Duel + "Skills/Skill1");
            Assert.False(PlayersTurn);
            Until(() => Text(Duel + "LeftGeneral/Talk") == "今日就让你见识一下我秦望舒之武艺,吃我一击!", 5);
            // The strike lands (or is blocked), the bar follows, and the other side moves next
            // unless its action points lag behind.
            Until(() => him.Amount < before || Text(Duel + "RightGeneral/Talk") == "汝之微末武艺,早已被我看穿!", 10);
            Until(() => PlayersTurn || replies.Contains(Text(Duel + "RightGeneral/Talk")), 20);
        }
        Until(() => PlayersTurn, 60);
        Assert.True(him.Amount < 78);
        Assert.Equal(him.Amount / 100f, Bar("Right"), 3);
        Assert.Equal(me.Amount / 100f, Bar("Left"), 3);
    }

    [Fact]
    public void AWonDuelOffersTheBeatenGeneralsRareArmsAndTheFightGoesOnToItsEnd()
    {
        // 苏衡 carries 流星剑; 钟离岳, with 苍龙刀 and 玄武甲, comes to the duel near his end.
        StartDuel(9, 6, () =>
        {
            GeneralLogic.GainEquipment(General(9), GameData.GetEquipmentById(14));
            GeneralLogic.GainEquipment(General(6), GameData.GetEquipmentById(13));
            GeneralLogic.GainEquipment(General(6), GameData.GetEquipmentById(15));
        }, () => Fight.AIArmy.Leader.Amount = 1);
        Until(() => PlayersTurn, 20);
        Run("click " + Duel + "Skills/Skill1");
        Until(() => Text(Duel + "LeftGeneral/Talk") == "如此武艺,如插标卖首尔!", 10);
        Assert.Equal(FightUnitStatus.Dead, Fight.AIArmy.Leader.Status);

        Until(() => Host.Find("UI/ConfirmBox(Clone)") != null, 10);
        Assert.StartsWith("从钟离岳身上发现神兵利器苍龙刀,是否装备给苏衡?", Text("UI/ConfirmBox(Clone)/Message"));
        Run("click UI/ConfirmBox(Clone)/Yes", "wait 0.5");
        Assert.Equal(13, General(9).WeaponId);
        Assert.Equal(1, General(6).WeaponId);
        Assert.StartsWith("从钟离岳身上发现绝世防具玄武甲", Text("UI/ConfirmBox(Clone)/Message"));
        Run("click UI/ConfirmBox(Clone)/No", "wait 0.5");
        Assert.Equal(15, General(6).ArmorId);

        // Back in the fight, paused; it goes on to its end with the duel's outcome.
        Assert.False(Loaded("Duel"));
        Assert.True(Host.Find("FightRoot/Fight").activeSelf);
        Assert.Equal("单挑结束", Text(Info + "/Title"));
        Assert.False(Fight.AIArmy.HasStrategy(FightStrategy.Challenge));
        Run("click " + Info + "/Resume");
        Assert.Equal("钟离岳阵亡", Text(Info + "/Title"));
        Run("click " + Info + "/Resume", "wait 1");
        Assert.False(Loaded("Fight"));
        Assert.Equal(ArmyStatus.Dead, BattleLogic.CurrentBattle.AllArmies.First(a => a.General.Id == 6).Status);
    }

    [Fact]
    public void AGeneralWhoFleesTheDuelGoesBackToAFightThatGoesOn()
    {
        // 秦望舒 rides off from 唐素秋 at each of his turns until the duel ends: he gets away (or,
        // rarely, is caught).
        StartDuel(8, 7);
        var me = Fight.PlayerArmy.Leader;
        while (Loaded("Duel"))
        {
            Until(() => PlayersTurn || !Loaded("Duel"), 60);
            if (PlayersTurn) Run("click " + Duel + "Skills/Skill5");
            Until(() => !PlayersTurn, 1);
        }
        Assert.Equal("单挑结束", Text(Info + "/Title"));
        Assert.Equal(FightStatus.Pause, Fight.Status);
        Assert.Contains(me.Status, new[] { FightUnitStatus.Idle, FightUnitStatus.Capture });
        var turn = Fight.Turn;
        Run("click " + Info + "/Resume");
        if (me.Status == FightUnitStatus.Capture)
        {
            Assert.Equal("秦望舒被擒", Text(Info + "/Title"));
        }
        else
        {
            // Far from the enemy, the one who fled is back with his army and the fight goes on.
            Until(() => Fight.Turn > turn, 60);
            Assert.Equal(FightStatus.Fight, Fight.Status);
        }
    }

    [Fact]
    public void ChallengeAndInducementFollowTheirOdds()
    {
        StartFight(8, 5, false, 22, 9, () =>
        {
            General(8).Force = General(5).Force = 80;
            General(8).Intelligence = 95;
            General(8).Morality = 90;
            General(5).Intelligence = 70;
            General(5).Loyal = 30;
        });
        Run("call FightController.SelectFormat 2");
        FightArmy me = Fight.PlayerArmy, him = Fight.AIArmy;
        me.Leader.Amount = him.Leader.Amount = 30;
        foreach (var unit in me.Units.Where(u => u.Type != FightUnitType.General)) unit.Amount = 1000;
        foreach (var unit in him.Units.Where(u => u.Type != FightUnitType.General)) unit.Amount = 10;

        // A challenge from a side with far more troops is seldom taken up.
        Assert.InRange(Enumerable.Range(0, 100).Count(i => Game.Core.CoreMethod.Duel_JudgeSuccess(me, him)), 0, 20);

        // A wise and upright persuader always moves a disloyal general with few followers: he
        // flees or is taken, half and half, as the capture chance says.
        float rate = 0;
        var outcomes = Enumerable.Range(0, 200).Select(i => Game.Core.CoreMethod.Duel_Induce(me, him, out rate)).ToArray();
        Assert.DoesNotContain(FightUnitStatus.Idle, outcomes);
        Assert.Equal(0.5f, rate);
        Assert.InRange(outcomes.Count(o => o == FightUnitStatus.Capture), 60, 140);
    }
}
