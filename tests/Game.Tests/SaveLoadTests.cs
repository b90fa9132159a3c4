/*
 * Exercises saving, autosaving, loading and the settings panel across the Title, Main and Battle
 * scenes. Each save slot is a pair of files, save<index>.idx and save<index>.dat, under SaveDir.
 * Slot index n is shown as number n+1, and index 8 is the autosave. NewGameToMyTurn and
 * OpenHistory build the common state: a new game as the third kingdom up to the player's turn,
 * then the History order's slot list. Other tests set up state directly, through GameData.InitGame
 * and StartDemoGamePlay or a hand-written save file, to reach Load and Battle without the menus.
 * The settings tests check both the immediate effect of each option and that its value survives a
 * fresh Host.Start.
 */
using System;
using System.IO;
using System.Linq;
using Game;
using Game.Data;
using Game.Logic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Save (the History order), the autosave, loading from Title and from the Setting panel, and the
/// settings.
/// </summary>
public class SaveLoadTests : HostTest
{
    /// <summary>
    /// A new game as 秦望舒军 (the strongest kingdom, so it plays first), up to the player's turn.
    /// </summary>
    private void NewGameToMyTurn()
    {
        // Follows the same path as the new-game tests: Title, scenario 1, controller #2 and
        // StartGame. The final wait lets Main load before ToMyTurn advances to the player's turn.
        Host.Start();
        Run("call Title.NewGame", "click Title/palScenario/scenario1", "wait 2",
            "call KingdomController#2.SelectKingdom", "call Select.StartGame", "wait 3");
        ToMyTurn();
    }

    /// <summary>
    /// 青川, 设施, 史册, OK: the slot list opens.
    /// </summary>
    private void OpenHistory()
    {
        // order17 opens the facility orders, and order26 is the history order among them. Each
        // wait lets the next panel appear before its button is clicked, and the confirmation
        // message must show before OK opens the slots.
        Run("click Main/CitiesController/btnCity(Clone)#2", "wait 1", "click Main/palDomination/imgOrder/order17", "wait 1",
            "click Main/palDomination/imgOrder/order26", "wait 3");
        Assert.StartsWith("是否在史册上记录下我的历史?", Text("Main/palResult/imgMessage"));
        Run("click Main/palResult/btnOK", "wait 1");
    }

    /// <summary>
    /// Slot labels live under &lt;panel&gt;/save&lt;index&gt;/Text, with the index starting at 0.
    /// </summary>
    private string SlotText(string panel, int index)
    {
        return Text(panel + "/save" + index + "/Text");
    }

    /// <summary>
    /// Reads the Button's interactable flag, which is what decides whether a scripted click takes
    /// effect.
    /// </summary>
    private bool Clickable(string path)
    {
        return Host.Find(path).GetComponent<Button>().interactable;
    }

    [Fact]
    public void TheHistoryOrderSavesTheGameInTheChosenSlot()
    {
        NewGameToMyTurn();
        OpenHistory();
        const string panel = "Main/palDomination/palSave(Clone)";
        // All nine slots start empty, numbered 1 to 9 for indices 0 to 8.
        Assert.Equal(Enumerable.Range(1, 9).Select(n => n + ". 无记录"), Enumerable.Range(0, 9).Select(i => SlotText(panel, i)));
        // While saving, an ordinary slot can be chosen but autosave slot index 8 cannot, and the
        // panel shows no back button.
        Assert.True(Clickable(panel + "/save0"));
        Assert.False(Clickable(panel + "/save8"));
        Assert.False(Host.Find(panel + "/btnBack").activeSelf);

        // Clicking index 1 writes save1.idx and save1.dat. The index line reads slot number 2, the
        // scenario, year and month, the kingdom, 2 cities, 5 generals and today's date.
        Run("click " + panel + "/save1", "wait 3");
        var line = File.ReadAllText(Path.Combine(SaveDir, "save1.idx"));
        Assert.StartsWith("2. 八城争雄 200年01月 秦望舒军 02城 05将 " + DateTime.Now.ToString("yyyy-MM-dd"), Plain(line));
        Assert.True(new FileInfo(Path.Combine(SaveDir, "save1.dat")).Length > 0);
        Assert.Equal("我的历史事迹已经载入史册!", Text("Main/palResult/imgMessage"));

        // The order costs no command: the turn goes on with the orders of the city.
        Run("mouse 0", "wait 1");
        // Three commands are left and the help text is the one for choosing an order, so the turn
        // continues.
        Assert.Equal(3, GameData.GetGamePlay().CommandCount);
        Assert.Equal("请选择命令点击此处可以返回", Plain(Text("Main/imgHelp/Text")));
    }

    [Fact]
    public void TheAutosaveWritesSlotNineWhenTheCommandsRunOut()
    {
        NewGameToMyTurn();
        // 委任 spends every command left.
        Run("click Main/CitiesController/btnCity(Clone)#2", "wait 1", "click Main/palDomination/imgOrder/order13", "wait 1",
            "click Main/palDomination/imgOrder/order16", "wait 1", "click Main/palDomination/AttorneyController/Confirm", "wait 4",
            "click Main/palResult/btnOK", "wait 4");
        // The autosave does not exist yet while the result is still open. It is written once the
        // click that dismisses the result uses up the last command.
        Assert.False(File.Exists(Path.Combine(SaveDir, "save8.idx")));
        Run("mouse 0", "wait 1");
        Assert.Equal(0, GameData.GetGamePlay().CommandCount);
        // The search that 委任 ends with may hire a general: the count of generals is left open.
        Assert.Matches("^9. 八城争雄 200年01月 秦望舒军 02城 0[56]将 自动存档$", Plain(File.ReadAllText(Path.Combine(SaveDir, "save8.idx"))));
        Assert.True(File.Exists(Path.Combine(SaveDir, "save8.dat")));
    }

    [Fact]
    public void LoadResumesTheSavedGameInThePlayersTurn()
    {
        NewGameToMyTurn();
        OpenHistory();
        // Saves into index 1 and dismisses the message. The cities' owner, gold, food and leader
        // are then flattened into one string, to compare after loading.
        Run("click Main/palDomination/palSave(Clone)/save1", "wait 3", "mouse 0", "wait 1");
        var play = GameData.GetGamePlay();
        var cities = string.Join(";", play.Cities.Select(c => c.Name + c.KingdomId + "," + c.Gold + "," + c.Food + "," + c.LeaderId));
        var line = File.ReadAllText(Path.Combine(SaveDir, "save1.idx"));

        // Start again and load slot 2 from Title.
        Host.Start();
        // A fresh start holds no play until a game is loaded or started.
        Assert.Null(GameData.GetGamePlay());
        Run("call Title.LoadGame");
        // Title's load panel shows the saved slot's index line unchanged. Empty index 0 cannot be
        // clicked, and the filled slot carries a New label.
        Assert.Equal(Plain(line), SlotText("Title/palSave(Clone)", 1));
        Assert.Equal("1. 无记录", SlotText("Title/palSave(Clone)", 0));
        Assert.False(Clickable("Title/palSave(Clone)/save0"));
        Assert.Equal("New", Text("Title/palSave(Clone)/save1/New"));
        Run("click Title/palSave(Clone)/save1", "wait 3");

        Assert.Equal("Main", SceneManager.GetActiveScene().name);
        play = GameData.GetGamePlay();
        // The loaded cities must match the saved ones field for field. The player's kingdom must
        // be the very object GameData returns for id 3, and the header must show the saved year,
        // month, scenario and 3 commands.
        Assert.Equal(cities, string.Join(";", play.Cities.Select(c => c.Name + c.KingdomId + "," + c.Gold + "," + c.Food + "," + c.LeaderId)));
        Assert.Equal(GamePlayStatus.Running, play.Status);
        Assert.Same(play.PlayerKingdom, GameData.GetKingdomById(3));
        Assert.Equal("200 1 八城争雄 3", string.Join(" ", new[] { "txtYear", "txtMonth", "txtScenarioName", "txtCommandNum" }
            .Select(t => Text("Main/imgHeader/" + t))));
        // The static tables are read again (the orders, the generals' marks and comments).
        Assert.Equal("Y:I+1", GameData.GetGeneralById(10).SpecialMark);

        // The player's turn: an own city opens its orders.
        Run("click Main/CitiesController/btnCity(Clone)#2", "wait 1");
        // After loading it is the player's turn: clicking the own city shows the order help text
        // and the facility order button.
        Assert.Equal("请选择命令点击此处可以返回", Plain(Text("Main/imgHelp/Text")));
        Assert.True(Host.Find("Main/palDomination/imgOrder/order17").activeInHierarchy);
    }

    [Fact]
    public void ASaveHoldingATypeThatIsNotTheGamesIsNotLoaded()
    {
        // Slot 1 holds the demo game under a type of the tests' own.
        GameData.InitGame();
        // Builds the demo game and saves it to index 0 so that the slot's index file exists. The
        // data file is then overwritten with a ForeignPlay that carries the same play's fields.
        GameData.StartDemoGamePlay(3, 1);
        var play = GameData.GetGamePlay();
        GameData.SaveGamePlay(0);
        var foreign = new ForeignPlay { ScenarioId = play.ScenarioId, ScenarioName = play.ScenarioName, StartYear = play.StartYear,
            Year = play.Year, Month = play.Month, PlayerKingdom = play.PlayerKingdom, Kingdoms = play.Kingdoms, Cities = play.Cities,
            Generals = play.Generals, Equipments = play.Equipments, Attorney = play.Attorney, CurrentMonthAttackCityIDs = new System.Collections.Generic.List<short>() };
        using (var file = File.Create(GameData.GetSaveFilePath(0)))
        {
            // The runtime type stored in the file is SaveLoadTests+ForeignPlay, and the loader's
            // log message must name it when the save is refused.
            new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(file, foreign);
        }

        var logs = new StringWriter();
        Application.LogCallback keep = (text, trace, type) => logs.WriteLine(text);
        Application.logMessageReceived += keep;
        Host.Start();
        Run("call Title.LoadGame", "click Title/palSave(Clone)/save0", "wait 3");
        Application.logMessageReceived -= keep;
        // The load is refused: the play is not a ForeignPlay, and Title stays the active scene.
        Assert.Contains("存档中含有非游戏数据: SaveLoadTests+ForeignPlay", logs.ToString());
        Assert.IsNotType<ForeignPlay>(GameData.GetGamePlay());
        Assert.Equal("Title", SceneManager.GetActiveScene().name);
    }

    /// <summary>
    /// Marked Serializable so that BinaryFormatter accepts it. Deriving from GamePlay gives it
    /// every field a real save has.
    /// </summary>
    [Serializable]
    public class ForeignPlay : GamePlay
    {
    }

    [Fact]
    public void LoadWithNoSavesListsOnlyEmptySlots()
    {
        Host.Start();
        Run("call Title.LoadGame");
        const string panel = "Title/palSave(Clone)";
        Assert.Equal(Enumerable.Range(1, 9).Select(n => n + ". 无记录"), Enumerable.Range(0, 9).Select(i => SlotText(panel, i)));
        // With no saves, no slot carries a New label, empty slots cannot be clicked, and a back
        // button is shown.
        Assert.DoesNotContain("New", AllText(panel));
        Run("click " + panel + "/save0");
        Assert.Contains("not clickable: " + panel + "/save0", Output.ToString());
        Assert.True(Host.Find(panel + "/btnBack").activeSelf);

        // A right click closes the panel and leaves Title active.
        Run("mouse 1");
        Assert.Null(Host.Find(panel));
        Assert.Equal("Title", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void SettingsAreKeptAndReadBackAtTheNextStart()
    {
        Host.Start();
        // By default Title plays music, and the first fight speed is selected.
        Assert.True(Host.Find("Title").GetComponent<AudioSource>().isPlaying);
        Run("call Title.ShowSetting");
        const string panel = "Title/Setting(Clone)/Options/";
        Assert.True(Host.Find(panel + "Music").GetComponent<Toggle>().isOn);
        Assert.True(Host.Find(panel + "FightSpeed/Speed0").GetComponent<Toggle>().isOn);
        // Turns music off, picks speed 2 and flips four switches. Closing the panel keeps the
        // values and stops the music at once.
        Run("click " + panel + "Music", "click " + panel + "FightSpeed/Speed2", "click " + panel + "GeneralNeverDie",
            "click " + panel + "SpecialGeneral", "click " + panel + "ArrowNeedGold", "click " + panel + "MapLine",
            "call SettingController.Close");
        Assert.Null(Host.Find("Title/Setting(Clone)"));
        Assert.False(Host.Find("Title").GetComponent<AudioSource>().isPlaying);

        // A new start reads them back.
        DefaultSettings();
        // After DefaultSettings resets the values in memory, a new start must read back the
        // clicked ones. GeneralNeverDie and ArrowNeedGold are now on, while SpecialGeneral and
        // MapLine are off, and music stays silent.
        Host.Start();
        Assert.False(GameInstance.Music);
        Assert.Equal(2, GameInstance.FightSpeed);
        Assert.True(GameInstance.GeneralNeverDie && GameInstance.ArrowNeedGold);
        Assert.False(GameInstance.SpecialGeneral || GameInstance.MapLine);
        Assert.False(Host.Find("Title").GetComponent<AudioSource>().isPlaying);
        Run("call Title.ShowSetting");
        Assert.False(Host.Find(panel + "Music").GetComponent<Toggle>().isOn);
        Assert.Equal(new[] { false, false, true }, new[] { 0, 1, 2 }.Select(i => Host.Find(panel + "FightSpeed/Speed" + i).GetComponent<Toggle>().isOn));
    }

    [Fact]
    public void MainsSettingPanelHidesTheRouteLinesAndLoadsAndRestarts()
    {
        NewGameToMyTurn();
        // The route lines are one objMapLine object under CitiesController; clearing MapLine
        // deactivates it at once.
        Func<bool> linesShown = () => Host.Find("Main/CitiesController/objMapLine(Clone)").activeSelf;
        Assert.True(linesShown());
        Run("call Main.ShowSetting", "click Main/Setting(Clone)/Options/MapLine", "click Main/Setting(Clone)/Options/Music");
        Assert.False(linesShown());
        Assert.False(Host.Find("Main").GetComponent<AudioSource>().isPlaying);

        // Main's panel also opens the load slots. A right click leaves them, and Restart returns
        // to Title with MapLine still off.
        Run("call SettingController.LoadGame");
        Assert.Equal("1. 无记录", SlotText("Main/palSave(Clone)", 0));
        Run("mouse 1", "call SettingController.Restart", "wait 2");
        Assert.Equal("Title", SceneManager.GetActiveScene().name);
        Assert.False(GameInstance.MapLine);
    }

    [Fact]
    public void TheBattleCommandsOpenTheSettingPanel()
    {
        GameData.InitGame();
        GameData.StartDemoGamePlay(3, 1);
        var king = GameData.GetGeneralById(8);
        // A battle is set up before Battle loads: the king of kingdom 3 attacks city 2. This gives
        // the scene a battle to show.
        BattleLogic.StartMyAttackBattle(new BattleCorps(BattleSide.Attack, 100, 100, king, new[] { king }), GameData.GetCityById(2));
        Host.Start("Battle");
        Run("click BattleRoot/Battle/BattleCommand/Setting");
        // The settings panel opened from the battle commands includes the fight speed options.
        Assert.NotNull(Host.Find("BattleRoot/Setting(Clone)/Options/FightSpeed/Speed1"));
    }

    [Fact]
    public void TheSettingsChangeDeathAndSpecialAbilities()
    {
        GameData.InitGame();
        GameData.StartDemoGamePlay(3, 1);
        var general = GameData.GetGeneralById(9);
        GameInstance.GeneralNeverDie = true;
        // With GeneralNeverDie on, Die leaves the general dismissed. With it off, the same general
        // becomes dead.
        general.Die();
        Assert.Equal(GeneralStatus.Dismissed, general.Status);
        GameInstance.GeneralNeverDie = false;
        general.Die();
        Assert.Equal(GeneralStatus.Dead, general.Status);

        // 柳知白 gains 1 intelligence each December ("Y:I+1") while special generals are on.
        var special = GameData.GetGeneralById(10);
        var intelligence = special.Intelligence;
        GameInstance.SpecialGeneral = false;
        // Month 12 is the month of the yearly change. With SpecialGeneral off, intelligence stays
        // the same; with it on, it rises by exactly 1.
        special.RefreshSpecialMonthly(12);
        Assert.Equal(intelligence, special.Intelligence);
        GameInstance.SpecialGeneral = true;
        special.RefreshSpecialMonthly(12);
        Assert.Equal(intelligence + 1, special.Intelligence);
    }
}
