using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Game;
using UnityEngine;
using UnityEngine.SceneManagement;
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

    protected bool InMain { get { return SceneManager.GetActiveScene().name == "Main" && Host.Find("Main/imgHelp/Text") != null; } }

    protected bool MyTurn { get { return Text("Main/imgHelp/Text") == "请选择您管辖的城市"; } }

    protected bool Typed { get { return !Host.Find("Main/palResult/imgMessage").GetComponent<MessageController>().Showing; } }

    /// <summary>
    /// The message is all shown and waits for a click.
    /// </summary>
    protected bool ClickHint { get { var hint = Host.Find("Main/palResult/imgClick"); return hint != null && hint.activeInHierarchy && Typed; } }

    /// <summary>
    /// Runs frame by frame, going on at each message once it waits for its click, until the
    /// player may pick a city; returns each new help line, as "help line|message" for the
    /// messages clicked past.
    /// </summary>
    protected List<string> ToMyTurn()
    {
        var seen = new List<string>();
        for (int i = 0; i < 20000 && !(InMain && MyTurn); i++)
        {
            var help = InMain ? Text("Main/imgHelp/Text") : "";
            if (help != "" && (seen.Count == 0 || seen.Last().Contains("|") || seen.Last() != help)) seen.Add(help);
            if (help != "" && ClickHint)
            {
                seen[seen.Count - 1] = help + "|" + Text("Main/palResult/imgMessage");
                Run("mouse 0");
            }
            else Host.Frames(1);
        }
        Assert.True(MyTurn, string.Join("\n", seen));
        return seen;
    }

    protected static string Plain(string text)
    {
        return text == null ? null : Regex.Replace(text, "<[^>]*>", "");
    }
}
