using Game.Data;

namespace Game.Logic {
  /// <summary>
  /// 行軍路徑上的一格: Cost is the action points spent from the start square, and the parent links
  /// lead back to the start square, whose parent is null.
  /// </summary>
  public class PathSpot {
    public int Cost { get; set; }
    public PathSpot ParentPathSpot { get; set; }
    public Point SpotPoint { get; set; }
  }
}
