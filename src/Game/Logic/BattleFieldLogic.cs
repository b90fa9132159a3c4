/*
 * Static helpers for the battle grid: looking up armies and terrain by point, neighbor and range
 * geometry, flood fills over adjacent friendly armies or same-terrain tiles, action-point range
 * search, single-step pathing toward a target, and conversion between grid points and Vector2
 * positions. Most methods read BattleLogic.CurrentBattle, so a battle must be set there before
 * they are called. FindPathForRange builds PathSpot records linked to their parents, and
 * FindPathForTarget reads those links to choose one step.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Data;
using UnityEngine;

namespace Game.Logic {
  /// <summary>
  /// 戰場的計算都寫在這
  /// </summary>
  public static class BattleFieldLogic {
    /// <summary>
    /// 一格戰場的寬高
    /// </summary>
    public const int BATTLEFIELD_TILE_LENGTH = 40;

    /// <summary>
    /// 用座標取得軍團
    /// </summary>
    /// <returns>The army by point.</returns>
    /// <param name="point">Point.</param>
    public static BattleArmy GetArmyByPoint(Point point) {
      // Only Active armies are checked; the result is null when none stands on the point.
      return BattleLogic.CurrentBattle.AllActiveArmies.Where(b => b.Location == point).FirstOrDefault();
    }

    /// <summary>
    /// 依據攻下的城市取得進軍點
    /// </summary>
    /// <returns>The attack locations.</returns>
    /// <param name="field">Field.</param>
    /// <param name="attackCity">Attack city.</param>
    public static Point[] GetAttackLocations(this BattleField field, City attackCity) {
      // When the attacking city's id has no entry, the first list in AttackLocations is used;
      // First throws if the dictionary is empty.
      return field.AttackLocations.ContainsKey(attackCity.Id) ? field.AttackLocations[attackCity.Id] : field.AttackLocations.Values.First();
    }

    /// <summary>
    /// 依據座標取得地形
    /// </summary>
    /// <returns>The terrain by point.</returns>
    /// <param name="field">Field.</param>
    /// <param name="pos">Position.</param>
    public static TerrainType GetTerrainByPoint(this BattleField field, Point pos) {
      // Terrain is a flat row-major array, so point (3,2) reads index 2*WIDTH+3; the point is not
      // range-checked here.
      return (TerrainType)field.Terrain[pos.Y * BattleField.WIDTH + pos.X];
    }

    /// <summary>
    /// 取得距離中範圍內的敵人
    /// </summary>
    /// <returns>The distance enemy armies.</returns>
    /// <param name="army">Army.</param>
    /// <param name="range">Range.</param>
    public static BattleArmy[] GetDistanceEnemyArmies(this BattleArmy army,int range) {
      // The range is inclusive and only active armies of the other side count.
      return BattleLogic.CurrentBattle.AllActiveArmies.Where(b => b.Corps.Side != army.Corps.Side && Point.Distance(b.Location, army.Location) <= range).ToArray();
    }

    /// <summary>
    /// 取得某點下範圍內的座標
    /// </summary>
    /// <returns>The range points.</returns>
    /// <param name="point">Point.</param>
    /// <param name="range">Range.</param>
    public static Point[] GetRangePoints(Point point,int range) {
      // Scans the square of offsets from -range to range on both axes, then keeps points inside
      // the field whose Point.Distance from the center is within range.
      List<Point> pointList = new List<Point>();
      for (int xOffset = -range; xOffset <= range; xOffset++) {
        for (int yOffset = -range; yOffset <= range; yOffset++) {
          // The center point itself is never returned, so range 0 yields an empty array.
          if (xOffset == 0 && yOffset == 0)
            continue;
          int x = point.X + xOffset;
          int y = point.Y + yOffset;
          Point newPoint = new Point(x, y);
          if (x >= 0 && x < BattleField.WIDTH && y >= 0 && y < BattleField.HEIGHT && Point.Distance(point, newPoint) <= range) {
            pointList.Add(newPoint);
          }
        }
      }
      return pointList.ToArray();
    }

    /// <summary>
    /// 取得四周內的敵人軍隊
    /// </summary>
    /// <returns>The around enemy armies.</returns>
    /// <param name="army">Army.</param>
    public static BattleArmy[] GetAroundEnemyArmies(this BattleArmy army) {
      // Only the four orthogonal neighbors count as around, not diagonals.
      Point[] aroundPoints = GetAroundPoints(army.Location);
      return BattleLogic.CurrentBattle.AllActiveArmies.Where(b => b.Corps.Side != army.Corps.Side && aroundPoints.Contains(b.Location)).ToArray();
    }

    /// <summary>
    /// 取得四周內的友軍軍隊
    /// </summary>
    /// <returns>The around friend armies.</returns>
    /// <param name="army">Army.</param>
    public static BattleArmy[] GetAroundFriendArmies(BattleArmy army) {
      Point[] aroundPoints = GetAroundPoints(army.Location);

      return BattleLogic.CurrentBattle.AllActiveArmies.Where(b => b.Corps.Side == army.Corps.Side && aroundPoints.Contains(b.Location)).ToArray();
    }

    /// <summary>
    /// 取得某軍隊連通的之友軍
    /// </summary>
    /// <returns>The connect friend armies.</returns>
    /// <param name="army">Army.</param>
    public static BattleArmy[] GetConnectFriendArmies(BattleArmy army) {
      // The starting army is seeded as already visited so the recursion cannot add it again, then
      // removed at index 0 so the result holds only the other armies.
      List<BattleArmy> connectArmies = new List<BattleArmy>();
      connectArmies.Add(army);
      _getConnectFriendArmies(army, connectArmies);
      connectArmies.RemoveAt(0);
      return connectArmies.ToArray();
    }

    /// <summary>
    /// 遞迴找出軍隊連通的友軍
    /// </summary>
    /// <param name="centerArmy">Center army.</param>
    /// <param name="connectArmies">Connect armies.</param>
    private static void _getConnectFriendArmies(BattleArmy centerArmy, List<BattleArmy> connectArmies) {
      BattleArmy[] aroundFriendArmies = GetAroundFriendArmies(centerArmy);
      foreach (BattleArmy army in aroundFriendArmies) {
        // This visited check stops two adjacent armies from recursing into each other forever.
        if (connectArmies.Where(a => a.Equals(army)).Count() > 0)
          continue;
        connectArmies.Add(army);
        _getConnectFriendArmies(army, connectArmies);
      }
    }

    /// <summary>
    /// 取得某點四周的座標
    /// </summary>
    /// <returns>The around points.</returns>
    /// <param name="point">Point.</param>
    public static Point[] GetAroundPoints(this Point point) {
      // Neighbors come in the order left, right, Y-1, Y+1; points with X outside 0..31 or Y
      // outside 0..19 are left out, so a corner gives 2 points and an edge 3.
      List<Point> pointList = new List<Point>();

      if (point.X > 0)
        pointList.Add(new Point(point.X - 1, point.Y));
      if (point.X < 31)
        pointList.Add(new Point(point.X + 1, point.Y));
      if (point.Y > 0)
        pointList.Add(new Point(point.X, point.Y - 1));
      if (point.Y < 19)
        pointList.Add(new Point(point.X, point.Y + 1));

      return pointList.ToArray();
    }

    /// <summary>
    /// 根據該點算出面向某點的前面座標
    /// </summary>
    /// <returns>The forward points.</returns>
    /// <param name="current">Current.</param>
    /// <param name="target">Target.</param>
    public static Point[] GetForwardPoints(Point current, Point target) {
      Point[] aroundPoints = GetAroundPoints(current);
      // Sign reduces each axis to -1, 0 or 1; for current (5,5) and target (8,3) this gives
      // xOffset 1 and yOffset -1, keeping (6,5) and (5,4).
      int xOffset = System.Math.Sign(target.X - current.X);
      int yOffset = System.Math.Sign(target.Y - current.Y);

      // An axis with offset 0 contributes nothing, so a target equal to current yields an empty
      // array.
      return aroundPoints.Where(p => xOffset != 0 && current.X + xOffset == p.X || yOffset != 0 && current.Y + yOffset == p.Y).ToArray();
    }

    /// <summary>
    /// 算出連通此地形的點
    /// </summary>
    /// <returns>The connect terrain points.</returns>
    /// <param name="point">Point.</param>
    public static Point[] GetConnectTerrainPoints(Point point) {
      List<Point> connectPoints = new List<Point>();
      connectPoints.Add(point);
      // The start point is included and sets the terrain type that every connected point must
      // share.
      _getConnectTerrainPoints(point, connectPoints, BattleLogic.CurrentBattle.BattleField.GetTerrainByPoint(point));

      return connectPoints.ToArray();
    }

    /// <summary>
    /// 遞迴算出連通地形
    /// </summary>
    /// <param name="center">Center.</param>
    /// <param name="connectPoints">Connect points.</param>
    /// <param name="terrain">Terrain.</param>
    private static void _getConnectTerrainPoints(Point center, List<Point> connectPoints, TerrainType terrain) {
      Point[] aroundPoints = GetAroundPoints(center);
      foreach (Point p in aroundPoints) {
        // Points already collected are skipped, which keeps the flood fill from looping.
        if (connectPoints.Contains(p) || BattleLogic.CurrentBattle.BattleField.GetTerrainByPoint(p) != terrain)
          continue;
        connectPoints.Add(p);
        _getConnectTerrainPoints(p, connectPoints, terrain);
      }
    }

    /// <summary>
    /// 尋找路徑的可走範圍
    /// </summary>
    /// <returns>The path for range.</returns>
    /// <param name="battleArmy">Battle army.</param>
    /// <param name="useArmyActionPoint">If set to <c>true</c> use army action point.</param>
    public static PathSpot[] FindPathForRange(BattleArmy battleArmy,bool useArmyActionPoint = true,FindPathOption option = FindPathOption.NeverIgnoreArmy) {
      BattleField field = BattleLogic.CurrentBattle.BattleField;
      // Without corps action points the search uses a fixed budget of 30.
      int ap = useArmyActionPoint ? battleArmy.Corps.ActionPoint : 30;
      List<PathSpot> list = new List<PathSpot>();

      // IgnoreAllArmy leaves this empty, so nothing blocks the search, and the stop beside enemies
      // in _findingPathForRange is skipped as well.
      BattleArmy[] filterArmies = new BattleArmy[] { };
      if (option == FindPathOption.NeverIgnoreArmy) {
        // The army at the searching army's own location is excluded so the start tile is not
        // treated as blocked.
        filterArmies = BattleLogic.CurrentBattle.AllActiveArmies.Where(b => b.Location != battleArmy.Location).ToArray();
      } else if (option == FindPathOption.IgnoreFriendArmy) {
        filterArmies = BattleLogic.CurrentBattle.AllActiveArmies.Where(a => a.Corps.Side != battleArmy.Corps.Side).ToArray();
      }
     
      _findingPathForRange(field, filterArmies, ap, battleArmy, battleArmy.Location, null, list);
      // The first spot added is the start at cost 0; removing it leaves only destinations, while
      // their parent chains still end at that start spot.
      list.RemoveAt(0);
      return list.ToArray();
    }

    /// <summary>
    /// 路徑尋找判斷是否忽略軍隊
    /// </summary>
    public enum FindPathOption { NeverIgnoreArmy, IgnoreFriendArmy, IgnoreAllArmy }

    /// <summary>
    /// 找到前往某座標的路徑
    /// </summary>
    /// <returns>The path for target.</returns>
    /// <param name="battleArmy">Battle army.</param>
    /// <param name="target">Target.</param>
    public static PathSpot FindPathForTarget(BattleArmy battleArmy, Point target) {
      PathSpot pathSpot = null;
      // Searches with the fixed budget of 30 and with every other active army blocking.
      PathSpot[] pathSpots = FindPathForRange(battleArmy, false);
      Point[] forwardPoints = BattleFieldLogic.GetForwardPoints(battleArmy.Location, target);
      // Reachable forward neighbors are preferred; the random offset from GameMath.Rand varies the
      // order among spots of similar cost.
      pathSpot = pathSpots
                  .Where(p => forwardPoints.Contains(p.SpotPoint))
                  .OrderBy(p => p.Cost + GameMath.Rand(-1, 1))
                  .FirstOrDefault();

      // Fallback: among reachable spots strictly closer to the target, distance times 1000
      // dominates the order, so cost only breaks ties in distance.
      if (pathSpot == null) {
        PathSpot candidate = pathSpots.Where(p => Point.Distance(p.SpotPoint, target) < Point.Distance(battleArmy.Location, target))
                    .OrderBy(p => Point.Distance(p.SpotPoint, target) * 1000 + p.Cost).FirstOrDefault();
        // Walks parent links back until the next parent is the start, so pathSpot becomes the
        // first step of that route; it stays null when no closer spot is reachable.
        while (candidate != null && candidate.ParentPathSpot != null) {
          pathSpot = candidate;
          candidate = candidate.ParentPathSpot;
        }
      }
      return pathSpot;
    }

    /// <summary>
    /// 尋找行軍範圍內的地圖座標
    /// </summary>
    /// <param name="battleField">Battle field.</param>
    /// <param name="blockingArmies">Blocking armies.</param>
    /// <param name="totalActionPoint">Total action point.</param>
    /// <param name="army">Army.</param>
    /// <param name="currentPoint">Current point.</param>
    /// <param name="parentPathSpot">Parent path spot.</param>
    /// <param name="pathSpotList">Path spot list.</param>
    private static void _findingPathForRange(BattleField battleField, BattleArmy[] blockingArmies, int totalActionPoint, BattleArmy army, Point currentPoint, PathSpot parentPathSpot, List<PathSpot> pathSpotList) {
      // 遇到其他的軍隊就回傳
      if (blockingArmies.Count(g => g.Location == currentPoint) > 0) {
        // A tile occupied by a blocking army is not recorded at all.
        return;
      }

      TerrainType type = GetTerrainByPoint(battleField, currentPoint);

      // Cost accumulates the move cost of this army's type on each terrain; the start costs 0.
      int cost = parentPathSpot != null ? parentPathSpot.Cost + Core.CoreMethod.Army_MoveActionPoint(army.General.ArmyType, type) : 0;

      // A spot costing exactly the budget is still reachable.
      if (cost > totalActionPoint) {
        return;
      }

      // Each point keeps only its cheapest known cost; a cheaper arrival replaces the old spot and
      // expands again so its neighbors can become cheaper, while an equal or dearer arrival stops
      // here.
      PathSpot existingSpot = pathSpotList.Where(p => p.SpotPoint.Equals(currentPoint)).FirstOrDefault();

      if (existingSpot != null) {
        if (cost < existingSpot.Cost) {
          pathSpotList.Remove(existingSpot);
        } else {
          return;
        }
      }

      PathSpot pathSpot = new PathSpot {
        Cost = cost,
        ParentPathSpot = parentPathSpot,
        SpotPoint = currentPoint
      };

      // The spot is added before expanding so later arrivals at this point see it.
      pathSpotList.Add(pathSpot);

      Point[] aroundPoints = BattleFieldLogic.GetAroundPoints(currentPoint);

      // 遇到敵人的軍隊就回傳
      if (currentPoint != army.Location && blockingArmies.Count(g => aroundPoints.Contains(g.Location) && g.Corps.Side != army.Corps.Side) > 0) {
        return;
      }

      foreach (Point point in aroundPoints) {
        // Skipping the parent avoids the immediate step back; other revisits are settled by the
        // cost check.
        if (parentPathSpot != null && point.Equals(parentPathSpot.SpotPoint)) {
          continue;
        }
        _findingPathForRange(battleField, blockingArmies, totalActionPoint, army, point, pathSpot, pathSpotList);
      }
    }

    /// <summary>
    /// 將戰場座標轉為虛擬座標
    /// </summary>
    /// <returns>The battle field position.</returns>
    /// <param name="fieldPoint">Field point.</param>
    public static Vector2 GetBattleFieldPosition(Point fieldPoint) {
      // Each tile maps to its center, and Y is flipped: point (0,0) gives (-620, 380) and (5,2)
      // gives (-420, 300).
      return new Vector2(fieldPoint.X * BattleFieldLogic.BATTLEFIELD_TILE_LENGTH + 20 - 640, 400 - fieldPoint.Y * BattleFieldLogic.BATTLEFIELD_TILE_LENGTH - 20);
    }

    /// <summary>
    /// 將虛擬座標轉為戰場座標
    /// </summary>
    /// <returns>The battle field location.</returns>
    /// <param name="fieldPoint">Field point.</param>
    public static Point GetBattleFieldLocation(Vector2 fieldPoint) {
      // Inverse of GetBattleFieldPosition without the half-tile offset: (-420, 300) gives 5.5 and
      // 2.5 before GameMath.Int converts them.
      return new Point(GameMath.Int((fieldPoint.x + 640) / BATTLEFIELD_TILE_LENGTH), GameMath.Int((400 - fieldPoint.y) / BATTLEFIELD_TILE_LENGTH));
    }
  }
}
