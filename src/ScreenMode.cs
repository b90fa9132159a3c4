/// <summary>
/// Screen modes passed to GameUI.SetScreenResolution from GameBaseController's key handling.
/// </summary>
public enum ScreenMode
{
	Normal = 0,
	Min = 1,
	FullScreen = 2,
}
