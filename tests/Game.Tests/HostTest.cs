using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Game;
using UnityEngine;
using Xunit;

// The game keeps its state in statics, as a Unity game does: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the game through the host, as the program joins it, with the saves and settings in a
/// folder of the test's own.
/// </summary>
public abstract class HostTest : IDisposable
{
    protected readonly StringWriter Output = new StringWriter();
    protected readonly GameHost Host;
    protected readonly string SaveDir;

    protected HostTest()
    {
        EngineLoop.Reset();
        SaveDir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(SaveDir);
        GameData.SAVE_PATH = SaveDir;
        Application.persistentDataPath = SaveDir;
        Host = new GameHost(Output);
    }

    public void Dispose()
    {
        DefaultSettings();
        Host.Dispose();
        EngineLoop.Reset();
        Directory.Delete(SaveDir, true);
    }

    /// <summary>
    /// The settings are statics: each test leaves them as a fresh start has them.
    /// </summary>
    protected static void DefaultSettings()
    {
        GameInstance.Music = true;
        GameInstance.MapLine = true;
        GameInstance.ArrowNeedGold = false;
        GameInstance.FightSpeed = 0;
        GameInstance.GeneralNeverDie = false;
        GameInstance.SpecialGeneral = true;
    }

    /// <summary>
    /// Runs the commands, one a line, as the host reads them.
    /// </summary>
    protected void Run(params string[] commands)
    {
        foreach (var command in commands)
        {
            Host.Execute(command);
        }
    }

    /// <summary>
    /// The text on a path, without its rich-text tags; null if no active text is there.
    /// </summary>
    protected string Text(string path)
    {
        var texts = Host.Texts(path);
        return texts.Count == 0 ? null : Plain(texts[0].Value);
    }

    /// <summary>
    /// Every active text under a path (all scenes when null), without tags, one a line.
    /// </summary>
    protected string AllText(string path = null)
    {
        return string.Join("\n", Host.Texts(path).Select(t => Plain(t.Value)));
    }

    protected static string Plain(string text)
    {
        return text == null ? null : Regex.Replace(text, "<[^>]*>", "");
    }
}
