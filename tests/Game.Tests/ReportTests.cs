/*
 * Checks the reports the game posts to a local ReportServer stub, and how Title reacts to the
 * stub's answers. Each test starts the stub with a version and a download address and runs scenes
 * through Host. It then reads server.Reports, whose entries carry a Kind and a JSON body that Body
 * parses. The constructor clears GameInstance.FirstEntry so that each Title start sends a fresh
 * entry report. The stub's version and address decide whether Title offers an update in a
 * ConfirmBox. The last test runs with no server at all and checks that failed sends are only
 * logged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Game;
using ReportStub;
using UnityEngine;
using Xunit;

/// <summary>
/// The reports the game posts to its server (in the editor, http://localhost:8888/api/unity/...):
/// Title's entry report and ReportRecord, and ExceptionHandler's error reports.
/// </summary>
public class ReportTests : HostTest
{
    /// <summary>
    /// xUnit builds a new instance for every test, so this reset runs before each one.
    /// </summary>
    public ReportTests()
    {
        // A new run: the entry report has not been sent yet.
        GameInstance.FirstEntry = false;
    }

    /// <summary>
    /// The stub listens on the port the game posts to. version and url are what it answers the
    /// entry report with. Callers dispose it through using, which frees the port for the next test.
    /// </summary>
    private static ReportServer StartServer(string version, string url = "http://localhost:8888/download")
    {
        var server = new ReportServer("http://127.0.0.1:8888/", version, url);
        server.Start();
        return server;
    }

    /// <summary>
    /// Parses a received body as JSON so that tests can read its properties; a body that is not
    /// JSON makes the parse throw.
    /// </summary>
    private static JsonElement Body(ReceivedReport report)
    {
        return JsonDocument.Parse(report.Body).RootElement;
    }

    [Fact]
    public void EntryReportOffersANewerVersionAndYesOpensItsUrl()
    {
        using (var server = StartServer("1.1"))
        {
            Host.Start();
            Run("wait 1");
            // The game reports its own version, 1.0. The stub's 1.1 is newer, so Title asks
            // whether to install it.
            Assert.Contains(server.Reports, r => r.Kind == "reportentry" && Body(r).GetProperty("Version").GetString() == "1.0");
            Assert.Equal("发现新的版本 1.1 , 是否现在安装?", Text("Title/ConfirmBox(Clone)/Message"));

            // The opened address can only be seen as a printed Application.OpenURL line, so
            // console output is captured. The finally block restores the writer so that a failing
            // click cannot leave later output redirected.
            var printed = new StringWriter();
            var console = Console.Out;
            Console.SetOut(printed);
            try
            {
                Run("click Title/ConfirmBox(Clone)/Yes");
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Contains("Application.OpenURL: http://localhost:8888/download", printed.ToString());
            // Answering Yes also destroys the box.
            Assert.Null(Host.Find("Title/ConfirmBox(Clone)"));
        }
    }

    /// <summary>
    /// Two cases that must not prompt: a version equal to the game's, and a newer version whose
    /// address is a file path rather than a web page.
    /// </summary>
    [Theory]
    [InlineData("1.0", "http://localhost:8888/download")]
    [InlineData("1.1", "file:///tmp/setup.sh")]
    public void EntryReportOfTheSameVersionOrWithNoWebPageAsksNothing(string version, string url)
    {
        using (var server = StartServer(version, url))
        {
            Host.Start();
            Run("wait 1");
            Assert.Contains(server.Reports, r => r.Kind == "reportentry");
            Assert.Null(Host.Find("Title/ConfirmBox(Clone)"));
        }
    }

    [Fact]
    public void ReportRecordSendsTheSlotsTitleAndSave()
    {
        Host.Start("Main");
        // Starting Main creates a play, which is saved to index 1 before the stub runs. Only
        // Title's reports therefore reach the server.
        GameData.SaveGamePlay(1);
        using (var server = StartServer("1.0"))
        {
            Host.Start("Title");
            // ReportRecord opens a slot panel. Clicking save1 sends that slot's index-file text as
            // Title and its data file as Base64, then closes the panel.
            Run("call Title.ReportRecord", "click Title/palSave(Clone)/save1", "wait 1");
            var report = server.Reports.Single(r => r.Kind == "reportrecord");
            Assert.Equal(File.ReadAllText(GameData.GetSaveIndexFilePath(1)), Body(report).GetProperty("Title").GetString());
            Assert.Equal(File.ReadAllBytes(GameData.GetSaveFilePath(1)), Convert.FromBase64String(Body(report).GetProperty("ContentBase64").GetString()));
            Assert.Null(Host.Find("Title/palSave(Clone)"));
            // The time is on a 24-hour clock.
            var sent = DateTime.ParseExact(Body(report).GetProperty("ReportTime").GetString(), "yyyy-MM-dd HH:mm:ss", null);
            // The sent time is accepted if it lies within one minute of the local clock.
            Assert.True(Math.Abs((DateTime.Now - sent).TotalMinutes) < 1);
        }
    }

    [Fact]
    public void AnErrorInTheGameArrivesAsAnErrorReport()
    {
        // A slot whose save file went missing: reporting it fails on reading the file.
        Host.Start("Main");
        GameData.SaveGamePlay(2);
        // The index file for this slot stays while its data file is deleted, so the slot is still
        // offered in the panel.
        File.Delete(GameData.GetSaveFilePath(2));
        using (var server = StartServer("1.0"))
        {
            Host.Start("Title");
            Run("call Title.ReportRecord", "click Title/palSave(Clone)/save2", "wait 1");
            // The error report is picked out by its message naming the missing data file. That
            // message starts with the exception's type name, and no record report is sent.
            var error = server.Reports.Single(r => r.Kind == "reporterror" && Body(r).GetProperty("Message").GetString().Contains("save2.dat"));
            Assert.StartsWith("FileNotFoundException", Body(error).GetProperty("Message").GetString());
            Assert.DoesNotContain(server.Reports, r => r.Kind == "reportrecord");
        }
    }

    [Fact]
    public void WithTheServerDownTheGameLogsTheFailureAndGoesOn()
    {
        // Collects every log message with its type while the callback is attached. It is detached
        // in finally so that later tests do not feed this list.
        var logs = new List<KeyValuePair<LogType, string>>();
        Application.LogCallback keep = (text, trace, type) => logs.Add(new KeyValuePair<LogType, string>(type, text));
        Application.logMessageReceived += keep;
        try
        {
            Host.Start();
            Run("wait 1");
            // The entry report fails; an error's report then fails too, without reporting its failure.
            Debug.LogError("test error");
            Run("wait 1");
            // Exactly two send failures are expected: the entry report's, and the report of the
            // logged test error. Both come as LogType.Log entries, and with no server answer no
            // update box appears.
            Assert.Equal(2, logs.Count(l => l.Value.StartsWith("Error Sending Error to Server: ")));
            Assert.All(logs.Where(l => l.Value.StartsWith("Error Sending")), l => Assert.Equal(LogType.Log, l.Key));
            Assert.Null(Host.Find("Title/ConfirmBox(Clone)"));

            // Title still works after the failures: its scenario list fills with entries that
            // carry a year.
            Run("call Title.NewGame");
            Assert.Contains("年", AllText("Title/palScenario"));
        }
        finally
        {
            Application.logMessageReceived -= keep;
        }
    }
}
