/*
 * Checks the rules under the map turn one at a time, mostly without running Main. GameMath's dice
 * and table helpers are called directly, and the random ones are sampled many times. The element,
 * king, command-book and AI checks first build the demo game through StartDemo, then change its
 * records in place and read the results back. AI steps are private static methods, reached by
 * reflection through AiStep. Each test inherits HostTest's own save folder and reset engine loop,
 * so a save and load here stays inside the test.
 */
using System;
using System.Linq;
using System.Reflection;
using Game;
using Game.Data;
using Game.Logic;
using Xunit;

/// <summary>
/// The rules that the map turn rests on: GameMath's dice and tables, the settings file,
/// Element equality, KingdomLogic's kings and command books, and the AI kingdoms' steps.
/// </summary>
public class MapRuleTests : HostTest
{
    /// <summary>
    /// The demo game that Main starts: scenario 1, the player is kingdom 3.
    /// </summary>
    private static GamePlay StartDemo()
    {
        GameData.InitGame();
        GameData.StartDemoGamePlay(3, 1);
        return GameData.GetGamePlay();
    }

    /// <summary>
    /// One of the steps that an AI kingdom's turn runs (AIMethod's internal methods).
    /// </summary>
    private static void AiStep(string method, params object[] args)
    {
        // GetMethod returns null for a name it does not find, so a misspelt step fails with a
        // NullReferenceException. An exception thrown inside the step arrives wrapped in a
        // TargetInvocationException.
        typeof(Game.AI.AIMethod).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
    }

    [Fact]
    public void RandIsUniformOverBothBoundsInEitherOrder()
    {
        // The bounds are given high first. 3000 draws must hit every value from -5 to 5 and
        // nothing else, so both ends are inclusive whatever their order.
        var ints = Enumerable.Range(0, 3000).Select(i => GameMath.Rand(5, -5)).ToArray();
        Assert.Equal(Enumerable.Range(-5, 11), ints.Distinct().OrderBy(v => v));
        Assert.Contains(1, Enumerable.Range(0, 200).Select(i => GameMath.Rand(0, 1)));
        Assert.Equal(3, GameMath.Rand(3, 3));

        var floats = Enumerable.Range(0, 3000).Select(i => GameMath.Rand()).ToArray();
        // 0.99999994f is the largest float below 1, so this bound checks that Rand() never returns
        // 1.
        Assert.All(floats, f => Assert.InRange(f, 0f, 0.99999994f));
        Assert.All(Enumerable.Range(0, 500).Select(i => GameMath.Rand(1.1f, 1.3f)), f => Assert.InRange(f, 1.1f, 1.3f));
    }

    [Fact]
    public void RateAndPercentageNeverAtZeroAndAlwaysAtFull()
    {
        // Rate and Percentage are random, so each edge is tried 1000 times. At zero or below, none
        // may succeed; at or above the full value, none may fail.
        for (int i = 0; i < 1000; i++)
        {
            Assert.False(GameMath.Rate(0, 100) || GameMath.Rate(-20, 100) || GameMath.Percentage(0f));
            Assert.True(GameMath.Rate(100, 100) && GameMath.Rate(130, 100) && GameMath.Percentage(1f) && GameMath.Percentage(2.5f));
        }
    }

    [Fact]
    public void PossibilityDrawsOnlyPositiveWeights()
    {
        // Only the weights 3 (index 0) and 1 (index 3) are positive, so only those indexes come
        // out. Index 0 comes out about three times in four: 1500 of 2000, allowed 1300 to 1700.
        var draws = Enumerable.Range(0, 2000).Select(i => GameMath.Possibility(3, -4, 0, 1)).ToArray();
        Assert.Equal(new[] { 0, 3 }, draws.Distinct().OrderBy(v => v));
        Assert.InRange(draws.Count(d => d == 0), 1300, 1700);
        Assert.Equal(2, GameMath.Possibility(-1, 0, 5));
        // With no positive weight at all, the draw is expected to give index 0.
        Assert.Equal(0, GameMath.Possibility(0, -2, 0));
    }

    [Fact]
    public void LookupTakesInclusiveUpperBoundsAndTheLastResultAbove()
    {
        // The loyalty table of CoreMethod: loyalty up to 30 gives 50 ... 71 to 100 gives 0.
        var table = new[] { new[] { 30, 50, 70, 100 }, new[] { 50, 30, 10, 0 } };
        // Each bound is inclusive: 30 still gives 50 and 31 gives 30. -5 falls under the first
        // bound, and 140, above the last bound, gives the last result, 0.
        Assert.Equal(new[] { 50, 50, 30, 10, 0, 0, 0 },
            new[] { -5, 30, 31, 70, 71, 100, 140 }.Select(v => GameMath.Lookup(table, v)));
        // Cut takes what stays above the floor, never a negative amount.
        Assert.Equal(new[] { 30, 10, 0 }, new[] { 200, 100, 80 }.Select(current => GameMath.Cut(current, 30, 90)));
    }

    [Fact]
    public void ElementsAreEqualByIdAcrossALoad()
    {
        StartDemo();
        City city = GameData.GetCityById(3);
        General king = GameData.GetKingdomById(3).GetKing();
        // Saving to slot 0 and loading it back replaces the records, so the objects held from
        // before are distinct from the loaded ones.
        GameData.SaveGamePlay(0);
        GameData.LoadGamePlay(0);

        City loaded = GameData.GetCityById(3);
        Assert.False(ReferenceEquals(city, loaded));
        // Equality goes by id, and both operators in both orders must agree with Equals.
        Assert.True(city == loaded && loaded == city && !(city != loaded) && city.Equals(loaded));
        Assert.Contains(king, GameData.GetKingdomById(3).GetGenerals());
        Assert.True(city != GameData.GetCityById(6));
        // The same id in another kind of record is another element.
        Assert.False((Element)GameData.GetCityById(1) == GameData.GetKingdomById(1));
    }

    [Fact]
    public void AlterKingMakesTheNewKingAndOnlyThePlayerIsNotAI()
    {
        StartDemo();
        Kingdom player = GameData.GetKingdomById(3);
        General oldKing = player.GetKing();
        General heir = player.GetGenerals().First(g => g != oldKing);
        // AlterKing moves the king flag from the old king to the heir and sets the heir's loyalty
        // to 100.
        player.AlterKing(heir);
        Assert.True(player.GetKing() == heir && heir.IsKing && !oldKing.IsKing);
        Assert.Equal(100, heir.Loyal);

        Assert.False(player.IsAI());
        // A null kingdom counts as AI.
        Assert.True(GameData.GetKingdomById(1).IsAI() && KingdomLogic.IsAI(null));
    }

    [Fact]
    public void CommandBooksFollowTheCityCount()
    {
        StartDemo();
        Kingdom player = GameData.GetKingdomById(3);
        City[] cities = GameData.GetAllCities();
        // The query is lazy: Assert.Equal enumerates it in order, so each count's ownership is set
        // just before its GetCommandCount. For count c, the first c cities go to kingdom 3 and the
        // rest to kingdom 1. Traced: 0 cities give 0 books, 1 to 3 give 3, 4 gives 4, 5 gives 5,
        // and 6 to 8 give 7.
        var books = Enumerable.Range(0, cities.Length + 1).Select(count =>
        {
            for (int i = 0; i < cities.Length; i++)
            {
                cities[i].KingdomId = (short)(i < count ? 3 : 1);
            }
            return player.GetCommandCount();
        });
        Assert.Equal(new[] { 0, 3, 3, 3, 4, 5, 7, 7, 7 }, books);
    }

    [Fact]
    public void TheAiSharesItsTroopsOutWithoutMakingNewOnes()
    {
        StartDemo();
        Kingdom kingdom = GameData.GetKingdomById(3);
        // Empty reserves and 400 soldiers on each general give the step troops to move. The sum of
        // reserves and armies must be the same before and after.
        foreach (var city in kingdom.GetCities()) city.Redif = 0;
        foreach (var general in kingdom.GetGenerals()) general.Army = 400;
        Func<int> soldiers = () => kingdom.GetCities().Sum(c => c.Redif) + kingdom.GetGenerals().Sum(g => g.Army);
        var before = soldiers();
        AiStep("Kingdom_AdjustArmy", kingdom);
        Assert.Equal(before, soldiers());
    }

    [Fact]
    public void TheAiDevelopsFarmsAbove800()
    {
        var play = StartDemo();
        // Month 5 and three commands set when the step runs. Farms at 900 sit above 800, and at
        // least one of them must come out past 900.
        play.Month = 5;
        play.CommandCount = 3;
        Kingdom kingdom = GameData.GetKingdomById(1);
        foreach (var city in kingdom.GetCities())
        {
            city.Farm = 900;
            city.Commerce = 999;
            city.Gold = 5000;
        }
        AiStep("City_DevelopCity", kingdom, play);
        Assert.Contains(kingdom.GetCities(), c => c.Farm > 900);
    }
}
