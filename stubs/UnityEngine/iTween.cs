// Stand-in for the third-party iTween add-on, not iTween itself: the game's code uses only its ease
// names (the tweening is done by the game's iTweenHelper).
public class iTween
{
    public enum EaseType
    {
        easeInCubic,
        easeOutCubic,
        easeInOutBack,
        easeInOutExpo,
        linear
    }
}
