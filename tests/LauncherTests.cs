using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class LauncherTests
{
    private const string SaveFile = "C:/Users/Public/VelraRix/rzz/player.rzz";

    // Ogni test parte in una cartella di lavoro nuova: il percorso di SaveSystem qui è relativo.
    public LauncherTests()
    {
        Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory("launcher").FullName);
    }

    private static Scene Start(params string[] fields)
    {
        Scene scene = new Scene(fields);
        Assert.True(Engine.Run());
        return scene;
    }

    [Fact]
    public void FirstStartSavesTheInspectorVersionAndLaterStartsLoadIt()
    {
        Start("Version_Launcher=1.0");
        PlayerData saved = SaveSystem.LoadPlayer();
        Assert.Equal("1.0", saved.Version_Launcher);
        Assert.False(saved.New_Launcher);

        Scene second = Start("Version_Launcher=2.0");
        Assert.Equal("1.0", second.Launcher.Launcher_Version.text);
        Assert.Equal("Current Version", second.Launcher.Kb.text);
    }

    [Fact]
    public void TruncatedSaveLoadsAsNoVersionAndNoUpdate()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(SaveFile));
        File.WriteAllBytes(SaveFile, new byte[] { 3, (byte)'1', (byte)'.', (byte)'0' });
        Scene scene = Start("Version_Launcher=2.0");
        Assert.Null(scene.Player.Version_Launcher);
        Assert.False(scene.Player.New_Launcher);
    }

    [Fact]
    public void EachLinkButtonOpensItsOwnUrl()
    {
        string[] fields = { "Web_Site", "News_1", "News_2", "Social_1", "Social_2", "Social_3" };
        Scene scene = Start(fields.Select(field => field + "=https://" + field).ToArray());
        TextWriter console = Console.Out;
        StringWriter opened = new StringWriter();
        Console.SetOut(opened);
        foreach (string button in new[] { "WebSite", "News1", "News2", "Facebook", "Discord", "Youtube" })
            Assert.True(scene.Press(button));
        Console.SetOut(console);
        Assert.Equal(fields.Select(field => "OpenURL https://" + field), opened.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));
    }
}
