// Stand-in for the third-party UI-extensions line renderer, not the add-on itself: nothing is drawn,
// the line's two points are kept.
namespace UnityEngine.UI
{
    public class UILineRenderer : MaskableGraphic
    {
        public Vector2[] Points { get; set; } = new Vector2[0];

        public void MakeSingleLine(Vector3 from, Vector3 to)
        {
            Points = new Vector2[] { from, to };
        }
    }
}
