/*
 * Checks that starting the host shows the versioned title, and that pressing F2 sets a doubled,
 * full-screen display before calling Title.ExitGame makes the host quit.
 */
using UnityEngine;
using Xunit;

public class TitleTests : HostTest
{
    [Fact]
    public void StartShowsTheTitleWithItsVersion()
    {
        Host.Start();
        Assert.Equal("霸王的梦想 (ver 1.0)", Text("Title/palBack/txtTitle"));
    }

    [Fact]
    public void F2SetsTheScreenAndExitGameQuits()
    {
        Host.Start();
        Run("key F2");
        Assert.Equal(2.0f, GameUI.ScreenScale);
        Assert.True(GameUI.FullScreen);
        Assert.Equal(1600, Screen.width);
        Assert.True(Screen.fullScreen);
        Run("call Title.ExitGame");
        Assert.True(Host.Quit);
    }
}
