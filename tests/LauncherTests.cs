/*
 * Tests the launcher end to end through the example Scene and the stub frame loop. Each test
 * builds a Scene from Inspector-style field values and runs frames until its coroutines finish. It
 * then checks the UI objects, the files under C:/Users/Public/VelraRix and the save read back by
 * SaveSystem. Download tests serve zip archives from a local HttpListener, which looks up each
 * request path in the files dictionary. Parallel runs are disabled because the working directory,
 * Engine's static lists and Console.Out are shared by the whole process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class LauncherTests : IDisposable
{
    /// <summary>
    /// Same save that SaveSystem.LoadPlayer reads, so a test can plant a damaged file before the
    /// scene starts.
    /// </summary>
    private const string SaveFile = "C:/Users/Public/VelraRix/rzz/player.rzz";
    private const string Folder = "C:/Users/Public/VelraRix/RMLauncher";
    private const string Install = Folder + "/VelraRix-Test";
    private readonly HttpListener server = new HttpListener();
    private readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
    private string url;

    // Ogni test parte in una cartella di lavoro nuova, col launcher installato: il percorso di SaveSystem qui è relativo.
    public LauncherTests()
    {
        Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory("launcher").FullName);
        // The install folder exists before any scene starts; the update test later drops old.txt
        // into it and expects it gone.
        Directory.CreateDirectory(Install);
    }

    /// <summary>
    /// Closing the listener makes the pending GetContextAsync in the serving loop fail, which ends
    /// that background task.
    /// </summary>
    public void Dispose() => server.Close();

    private static Scene Start(params string[] fields)
    {
        Scene scene = new Scene(fields);
        // True means nothing called Quit and every coroutine has finished, so startup checks and
        // downloads are complete before the caller asserts.
        Assert.True(Engine.Run());
        return scene;
    }

    /// <summary>
    /// leaveOpen keeps the MemoryStream usable after the archive is disposed, which is when the
    /// zip's central directory is written; ToArray then returns a complete archive, and nesting
    /// calls builds zips inside zips.
    /// </summary>
    private static byte[] Zip(params (string Name, byte[] Data)[] entries)
    {
        MemoryStream stream = new MemoryStream();
        using (ZipArchive zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
            foreach ((string name, byte[] data) in entries)
                using (Stream entry = zip.CreateEntry(name).Open()) entry.Write(data);
        return stream.ToArray();
    }

    private static byte[] Text(string text) => Encoding.UTF8.GetBytes(text);

    // Il server statico dei download su una porta libera: l'archivio delle versioni (ultima riga newest) e la nuova build.
    private Scene StartServed(string newest)
    {
        files["/LauncherVersion.zip"] = Zip(("VelraRix-main/LauncherVersion.txt", Text("1.0\n" + newest + "\n")));
        // The build holds a bat at its root, an inner zip holding UnityPlayer.dll and a zipped
        // .resS under RMLauncher_Data; the download test expects both inner zips unpacked into
        // place.
        files["/VelraRix-Test.zip"] = Zip(("VelraRix-Test/RMLauncher.bat", Text("bat")),
            ("VelraRix-Test/UnityDll.zip", Zip(("UnityPlayer.dll", Text("dll")))),
            ("VelraRix-Test/RMLauncher_Data/sharedassets0.assets.resS.zip", Zip(("sharedassets0.assets.resS", Text("resS")))));
        // The server starts once per test; later calls in the same test only replace entries in
        // files, which the running loop reads on each request.
        if (!server.IsListening)
        {
            // Port 0 lets the OS pick a free port; the probe is stopped so HttpListener can bind
            // the same port.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            url = $"http://127.0.0.1:{((IPEndPoint)free.LocalEndpoint).Port}/";
            free.Stop();
            server.Prefixes.Add(url);
            server.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    HttpListenerContext context = await server.GetContextAsync();
                    // Unknown paths get a 404 with an empty body, which the version test uses
                    // through missing.zip.
                    if (files.TryGetValue(context.Request.Url.AbsolutePath, out byte[] body)) context.Response.OutputStream.Write(body);
                    else context.Response.StatusCode = 404;
                    context.Response.Close();
                }
            });
        }
        return Start("Version_Launcher=1.0", "Download_Launch_Version=" + url + "LauncherVersion.zip", "Download_new_Launcher=" + url + "VelraRix-Test.zip");
    }

    [Fact]
    public void FirstStartSavesTheInspectorVersionAndLaterStartsLoadIt()
    {
        Start("Version_Launcher=1.0", "Launcher_Path=Games");
        PlayerData saved = SaveSystem.LoadPlayer();
        Assert.Equal("1.0", saved.Version_Launcher);
        Assert.False(saved.New_Launcher);

        // A save now exists, so the 2.0 given here is ignored: the scene shows the saved 1.0 and
        // Kb reads Current Version.
        Scene second = Start("Version_Launcher=2.0", "Launcher_Path=Games");
        Assert.Equal("1.0", second.Launcher.Launcher_Version.text);
        Assert.Equal("Current Version", second.Launcher.Kb.text);
    }

    [Fact]
    public void TruncatedSaveLoadsAsNoVersionAndNoUpdate()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(SaveFile));
        // The file ends right after a short string; the test expects the Player to keep neither a
        // version nor the update flag from it.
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
        // The stub's OpenURL prints to the console, so output is captured here and restored before
        // the assertion.
        Console.SetOut(opened);
        // Button names differ from field names; the assertion pairs them in order, for example
        // Facebook with Social_1 and Youtube with Social_3.
        foreach (string button in new[] { "WebSite", "News1", "News2", "Facebook", "Discord", "Youtube" })
            Assert.True(scene.Press(button));
        Console.SetOut(console);
        Assert.Equal(fields.Select(field => "OpenURL https://" + field), opened.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));
    }

    [Fact]
    public void VersionCheckShowsTheMessageOrTheGamesButtonAndDeletesItsFiles()
    {
        // After the check, both the downloaded LauncherVersion.zip and its extracted text file
        // must be gone from the launcher folder.
        bool Deleted() => !File.Exists(Folder + "/VelraRix-main/LauncherVersion.txt") && !File.Exists(Folder + "/LauncherVersion.zip");
        // Newest 1.1 against the installed 1.0 shows the message and keeps the games button
        // hidden; with 1.0 the opposite holds.
        Scene newer = StartServed("1.1");
        Assert.True(newer.Launcher.New_Versione_Mex.activeSelf);
        Assert.False(newer.Launcher.Button_Games.activeSelf);
        Assert.True(Deleted());

        Scene same = StartServed("1.0");
        Assert.False(same.Launcher.New_Versione_Mex.activeSelf);
        Assert.True(same.Launcher.Button_Games.activeSelf);
        Assert.Equal("1.0", same.Launcher.Launcher_Version.text);
        Assert.True(Deleted());

        // Reuses the url of the earlier server, which answers 404, so neither the message nor the
        // games button appears.
        Scene missing = Start("Download_Launch_Version=" + url + "missing.zip");
        Assert.False(missing.Launcher.New_Versione_Mex.activeSelf || missing.Launcher.Button_Games.activeSelf);
    }

    [Fact]
    public void DownloadNewVersionUnpacksTheBuildInTempAndFlagsTheSave()
    {
        Scene scene = StartServed("1.1");
        // Press runs frames until the download coroutine ends, so the unpacked files and the save
        // exist by the time they are asserted.
        scene.Press("DownloadNewVersion");
        string temp = "C:/Users/Public/VelraRix/temp/VelraRix-Test";
        Assert.Equal("bat", File.ReadAllText(temp + "/RMLauncher.bat"));
        Assert.Equal("dll", File.ReadAllText(temp + "/UnityPlayer.dll"));
        Assert.Equal("resS", File.ReadAllText(temp + "/RMLauncher_Data/sharedassets0.assets.resS"));
        PlayerData saved = SaveSystem.LoadPlayer();
        Assert.Equal("1.1", saved.Version_Launcher);
        Assert.True(saved.New_Launcher);
        Assert.True(scene.Launcher.Loading.gameObject.activeSelf);
        // The identity rotation has w equal to 1, so any other w means the spinner has been turned
        // during the frames.
        Assert.NotEqual(1f, scene.Launcher.Loading.rotation.w);
    }

    [Fact]
    public void StartWithTheUpdateFlagReplacesTheInstalledBuildAndClearsTheFlag()
    {
        // This first run downloads and flags the save; old.txt is planted afterwards, so the next
        // start must replace the whole install folder.
        StartServed("1.1").Press("DownloadNewVersion");
        File.WriteAllText(Install + "/old.txt", "old");
        Scene scene = StartServed("1.1");
        Assert.False(File.Exists(Install + "/old.txt"));
        Assert.Equal("bat", File.ReadAllText(Install + "/RMLauncher.bat"));
        Assert.Equal("dll", File.ReadAllText(Install + "/UnityPlayer.dll"));
        Assert.Equal("resS", File.ReadAllText(Install + "/RMLauncher_Data/sharedassets0.assets.resS"));
        Assert.False(SaveSystem.LoadPlayer().New_Launcher);
        Assert.Equal("Current Version", scene.Launcher.Kb.text);
        StartServed("1.1").Press("DownloadNewVersion");
        // Pressing the download button again sets the flag that the start before it had cleared.
        Assert.True(SaveSystem.LoadPlayer().New_Launcher);
    }
}
