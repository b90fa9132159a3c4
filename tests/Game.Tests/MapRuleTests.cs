using System;
using System.Linq;
using Game;
using Game.Data;
using Game.Logic;
using Xunit;

/// <summary>
/// The rules that the map layer's jobs rest on: GameMath's dice and tables, the settings file,
/// Element equality, CityResource, and KingdomLogic's alliances, kings and command books.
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

    [Fact]
    public void RandIsUniformOverBothBoundsInEitherOrder()
    {
        var ints = Enumerable.Range(0, 3000).Select(i => GameMath.Rand(5, -5)).ToArray();
        Assert.Equal(Enumerable.Range(-5, 11), ints.Distinct().OrderBy(v => v));
        Assert.Contains(1, Enumerable.Range(0, 200).Select(i => GameMath.Rand(0, 1)));
        Assert.Equal(3, GameMath.Rand(3, 3));

        var floats = Enumerable.Range(0, 3000).Select(i => GameMath.Rand()).ToArray();
        Assert.All(floats, f => Assert.InRange(f, 0f, 0.99999994f));
        Assert.All(Enumerable.Range(0, 500).Select(i => GameMath.Rand(1.1f, 1.3f)), f => Assert.InRange(f, 1.1f, 1.3f));
    }

    [Fact]
    public void RateAndPercentageNeverAtZeroAndAlwaysAtFull()
    {
        for (int i = 0; i < 1000; i++)
        {
            Assert.False(GameMath.Rate(0, 100) || GameMath.Rate(-20, 100) || GameMath.Percentage(0f));
            Assert.True(GameMath.Rate(100, 100) && GameMath.Rate(130, 100) && GameMath.Percentage(1f) && GameMath.Percentage(2.5f));
        }
    }

    [Fact]
    public void PossibilityDrawsOnlyPositiveWeights()
    {
        var draws = Enumerable.Range(0, 2000).Select(i => GameMath.Possibility(3, -4, 0, 1)).ToArray();
        Assert.Equal(new[] { 0, 3 }, draws.Distinct().OrderBy(v => v));
        Assert.InRange(draws.Count(d => d == 0), 1300, 1700);
        Assert.Equal(2, GameMath.Possibility(-1, 0, 5));
        Assert.Equal(0, GameMath.Possibility(0, -2, 0));
    }

    [Fact]
    public void LookupTakesInclusiveUpperBoundsAndTheLastResultAbove()
    {
        // The loyalty table of CoreMethod: loyalty up to 30 gives 50 ... 71 to 100 gives 0.
        var table = new[] { new[] { 30, 50, 70, 100 }, new[] { 50, 30, 10, 0 } };
        Assert.Equal(new[] { 50, 50, 30, 10, 0, 0, 0 },
            new[] { -5, 30, 31, 70, 71, 100, 140 }.Select(v => GameMath.Lookup(table, v)));
        // Cut takes what stays above the floor, never a negative amount.
        Assert.Equal(new[] { 30, 10, 0 }, new[] { 200, 100, 80 }.Select(current => GameMath.Cut(current, 30, 90)));
    }

    [Fact]
    public void ElementsAreEqualByIdAcrossALoadAndNullOnlyToNull()
    {
        StartDemo();
        City city = GameData.GetCityById(3);
        General king = GameData.GetKingdomById(3).GetKing();
        GameData.SaveGamePlay(0);
        GameData.LoadGamePlay(0);

        City loaded = GameData.GetCityById(3);
        Assert.False(ReferenceEquals(city, loaded));
        Assert.True(city == loaded && loaded == city && !(city != loaded) && city.Equals(loaded));
        Assert.Contains(king, GameData.GetKingdomById(3).GetGenerals());
        Assert.True(city != GameData.GetCityById(6));
        // The same id in another kind of record is another element.
        Assert.False((Element)GameData.GetCityById(1) == GameData.GetKingdomById(1));

        City none = null;
        Assert.True(none == null && null == none && (Element)none == (Element)null);
        Assert.False(city == null || null == city || city.Equals(null));
        Assert.True(city != null && none != city);
    }

    [Fact]
    public void CityResourceAddsShowsAndIsNothingWhenAllZero()
    {
        var sum = new CityResource { Gold = 100 } + new CityResource { Food = 30, Treasure = 2 } + new CityResource { Gold = 5 };
        Assert.Equal(105, sum.Gold);
        Assert.Equal(30, sum.Food);
        Assert.Equal(2, sum.Treasure);
        Assert.Equal("105两金、30石米、2个宝", sum.ToString());
        Assert.Equal("150石米", new CityResource { Food = 150 }.ToString());

        Assert.True(new CityResource().IsNothing());
        Assert.False(new CityResource { Treasure = 1 }.IsNothing());
        Assert.False(new CityResource { Gold = -1 }.IsNothing());
        Assert.IsNotType<CityResource>(Resource.Empty);
    }

    [Fact]
    public void AllianceIsAskedByStrengthThenMadeForBothKingdomsFor12MonthsAgainstItsPrice()
    {
        var play = StartDemo();
        Kingdom player = GameData.GetKingdomById(3), weak = GameData.GetKingdomById(4), other = GameData.GetKingdomById(1);
        // The unowned cities join the player, so the gap in strength decides the answers.
        GameData.GetCityById(5).KingdomId = 3;
        GameData.GetCityById(7).KingdomId = 3;
        Assert.True(player.Score - weak.Score >= 300);

        CityResource need;
        Assert.False(KingdomLogic.AskAlliance(weak, player, weak.GetKing(), out need));
        Assert.Null(need);
        Assert.True(KingdomLogic.AskAlliance(player, weak, player.GetKing(), out need));
        Assert.True((need.Food >= 100 && need.Food <= 200 && need.Gold == 0) || (need.Gold >= 100 && need.Gold <= 200 && need.Food == 0));

        City paying = player.GetKing().GetCity(), paid = other.GetMainCity();
        int payingGold = paying.Gold, paidGold = paid.Gold, payingFood = paying.Food;
        KingdomLogic.MakeAlliance(player, other, player.GetKing(), new CityResource { Gold = 150 });
        Assert.Equal(payingGold - 150, paying.Gold);
        Assert.Equal(payingFood, paying.Food);
        Assert.Equal(paidGold + 150, paid.Gold);
        Assert.True(player.IsAlliance(other) && other.IsAlliance(player));
        Assert.False(player.IsAlliance(weak) || weak.IsAlliance(player) || player.IsAlliance(null));

        for (int month = 1; month <= 11; month++)
        {
            play.StartMonth();
        }
        Assert.True(player.IsAlliance(other) && other.IsAlliance(player));
        play.StartMonth();
        Assert.False(player.IsAlliance(other) || other.IsAlliance(player));
    }

    [Fact]
    public void AlterKingMakesTheNewKingAndOnlyThePlayerIsNotAI()
    {
        StartDemo();
        Kingdom player = GameData.GetKingdomById(3);
        General oldKing = player.GetKing();
        General heir = player.GetGenerals().First(g => g != oldKing);
        player.AlterKing(heir);
        Assert.True(player.GetKing() == heir && heir.IsKing && !oldKing.IsKing);
        Assert.Equal(100, heir.Loyal);

        Assert.False(player.IsAI());
        Assert.True(GameData.GetKingdomById(1).IsAI() && KingdomLogic.IsAI(null));
    }

    [Fact]
    public void CommandBooksFollowTheCityCount()
    {
        StartDemo();
        Kingdom player = GameData.GetKingdomById(3);
        City[] cities = GameData.GetAllCities();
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
}
