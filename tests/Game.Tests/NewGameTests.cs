/*
 * Drives the new-game flow with scripted Run commands against the hosted scenes, then checks what
 * each scene shows and what GameData holds. Most tests begin with ToSelect, so they share its end
 * state: the Select scene is active and the play holds scenario 1. A kingdom is chosen by calling
 * SelectKingdom on an indexed KingdomController. Select.StartGame then moves on to Main, and
 * ToMyTurn carries the game to the player's turn. The last test skips Title and Select: it resets
 * GameData and starts Main directly to reach the demo game.
 */
using System.Linq;
using Game;
using Game.Data;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// New game: Title's scenario list, the kingdom choice on Select, and Main's first turn.
/// </summary>
public class NewGameTests : HostTest
{
    /// <summary>
    /// Shared setup: starts the host at its default scene, opens the scenario list and clicks the
    /// first scenario. The wait of 2 lets the change to Select finish before callers look up
    /// Select's objects.
    /// </summary>
    private void ToSelect()
    {
        Host.Start();
        Run("call Title.NewGame", "click Title/palScenario/scenario1", "wait 2");
    }

    [Fact]
    public void NewGameListsTheScenariosAndTheAvailableOneLeadsToSelect()
    {
        Host.Start();
        Run("call Title.NewGame");
        Assert.Equal("200年 群雄割据八城", Text("Title/palScenario/scenario1"));
        Assert.Equal("210年 南屏之乱(未开放)", Text("Title/palScenario/scenario2"));
        // The back panel is hidden while the scenario list is open.
        Assert.False(Host.Find("Title/palBack").activeSelf);

        // The second scenario is listed but cannot be chosen. The click only prints a
        // not-clickable line to Output, and the scene stays on Title.
        Run("click Title/palScenario/scenario2");
        Assert.Contains("not clickable: Title/palScenario/scenario2", Output.ToString());

        Run("click Title/palScenario/scenario1", "wait 2");
        Assert.Equal("Select", SceneManager.GetActiveScene().name);
        Assert.Equal(1, GameData.GetGamePlay().ScenarioId);
        Assert.Equal("200年", Text("Select/txtStartYear"));
        Assert.Equal("八城争雄剧本", Text("Select/txtScenarioName"));
    }

    [Fact]
    public void SelectShowsTheChosenKingAndStartGameMakesItThePlayers()
    {
        ToSelect();
        // The buttons are read in scene order, each label followed by its count line. The fifth
        // entry is the random choice.
        Assert.Equal("韩北辰军\nX 2\n萧定远军\nX 1\n秦望舒军\nX 2\n霍铮军\nX 1\n随机势力\nX 1",
            string.Join("\n", Host.Texts("Select").Where(t => t.Key.Contains("btnKingdomSelect")).Select(t => t.Value)));

        // "#2" picks the third controller, the one labelled 秦望舒军. The checks below tie the
        // displayed king to general 8, and the marked cities to ids 3 and 6.
        Run("call KingdomController#2.SelectKingdom");
        Assert.Equal("秦望舒", Text("Select/txtKingName"));
        var king = GameData.GetGeneralById(8);
        Assert.Equal(king.Force + " " + king.Intelligence + " " + king.Morality, Text("Select/txtKingForce") + " "
            + Text("Select/txtKingIntelligence") + " " + Text("Select/txtKingMorality"));
        Assert.Equal("2", Text("Select/txtCityNum"));
        Assert.Equal("5", Text("Select/txtGeneralNum"));
        // The difficulty image must be the very sprite at Difficulty[0], compared by reference.
        Assert.Equal(Host.Find("Select").GetComponent<Select>().Difficulty[0],
            Host.Find("Select/imgDifficulty").GetComponent<Image>().sprite);
        Assert.NotNull(Host.Find("Select/imgKingHead/Image").GetComponent<Image>().sprite);
        // A city counts as marked when its SmallCity<id>/imgSelect overlay is active. Only the
        // chosen kingdom's two cities should be marked, matching txtCityNum.
        var marked = GameData.GetAllCities().Where(c => Host.Find("Select/SmallCity" + c.Id + "/imgSelect").activeSelf);
        Assert.Equal(new short[] { 3, 6 }, marked.Select(c => c.Id));

        Run("call Select.StartGame", "wait 2");
        Assert.Equal("Main", SceneManager.GetActiveScene().name);
        // The controller at index 2 hands the player the kingdom whose Id is 3.
        Assert.Equal(3, GameData.GetGamePlay().PlayerKingdom.Id);
    }

    [Fact]
    public void TheRandomChoiceFoundsANewKingdomInAFreeCity()
    {
        ToSelect();
        // "#4", the fifth button, is the random choice. Its king and stats show placeholders, and
        // no city is marked because none is owned yet.
        Run("call KingdomController#4.SelectKingdom");
        Assert.Equal("随机武将", Text("Select/txtKingName"));
        Assert.Equal("?", Text("Select/txtKingForce"));
        Assert.DoesNotContain(GameData.GetAllCities(), c => Host.Find("Select/SmallCity" + c.Id + "/imgSelect").activeSelf);

        Run("call Select.StartGame", "wait 2");
        var player = GameData.GetGamePlay().PlayerKingdom;
        // The new kingdom gets id 5 and is registered among all kingdoms by reference.
        Assert.Equal(5, player.Id);
        Assert.Contains(GameData.GetAllKingdoms(), k => k == player);
        var city = Assert.Single(player.GetCities());
        // It owns exactly one city, either 5 or 7. Its king leads that city, and all three of its
        // generals are employed.
        Assert.Contains(city.Id, new short[] { 5, 7 });
        Assert.Equal(3, player.GetGenerals().Length);
        Assert.Equal(player.GetKing().Id, city.LeaderId);
        Assert.All(player.GetGenerals(), g => Assert.Equal(GeneralStatus.Employed, g.Status));
    }

    [Fact]
    public void BackToTitleLeavesSelectWithoutAGameStarted()
    {
        ToSelect();
        // Leaving Select returns to Title with its back panel showing, and it clears the play, so
        // GetGamePlay gives null.
        Run("call Select.BackToTitle", "wait 2");
        Assert.Equal("Title", SceneManager.GetActiveScene().name);
        Assert.Equal("霸王的梦想 (ver 1.0)", Text("Title/palBack/txtTitle"));
        Assert.Null(GameData.GetGamePlay());
    }

    [Fact]
    public void MainOpensWithTheHeaderAndCitiesAndWaitsForThePlayer()
    {
        ToSelect();
        Run("call KingdomController#2.SelectKingdom", "call Select.StartGame", "wait 3");
        // Main first shows the start-of-year message. The city names come from CitiesController's
        // texts, in scene order.
        Assert.StartsWith("公元200年开始了", Text("Main/palResult/imgMessage"));
        Assert.Equal("北原 石门 青川 柳渡 白鹿 南屏 落霞 赤沙",
            string.Join(" ", Host.Texts("Main/CitiesController").Select(t => t.Value)));

        // Once the player's turn comes, the header shows year 200, month 1 and the live command
        // count, which must be positive.
        ToMyTurn();
        Assert.Equal("200", Text("Main/imgHeader/txtYear"));
        Assert.Equal("1", Text("Main/imgHeader/txtMonth"));
        Assert.Equal("八城争雄", Text("Main/imgHeader/txtScenarioName"));
        Assert.Equal(GameData.GetGamePlay().CommandCount.ToString(), Text("Main/imgHeader/txtCommandNum"));
        Assert.True(GameData.GetGamePlay().CommandCount > 0);
    }

    [Fact]
    public void MainWithNoGameStartsTheDemoGame()
    {
        // With GameData reset and no Select step, starting Main directly falls back to the demo
        // game: scenario 1, with kingdom 3 as the player's.
        GameData.InitGame();
        Host.Start("Main");
        Assert.Equal(1, GameData.GetGamePlay().ScenarioId);
        Assert.Equal(3, GameData.GetGamePlay().PlayerKingdom.Id);
        ToMyTurn();
        Assert.Equal("八城争雄", Text("Main/imgHeader/txtScenarioName"));
    }
}
