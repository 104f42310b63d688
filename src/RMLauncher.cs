/*
 * Drives a self-updating launcher. After Player restores the saved state, AfterStart either
 * reinstalls the build or clears leftovers, then downloads a zip holding the latest version text
 * and compares it with the saved one. A mismatch shows the new-version message, and a match shows
 * the version and the games button. The update button downloads the new build into temp, saves
 * New_Launcher as true, runs its batch file elevated and quits. On a later start with that flag
 * set, DownloadVersion downloads the build into the RMLauncher folder, clears the flag, runs that
 * copy and quits.
 */
using System.Collections;
using System.IO;
using System.IO.Compression;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

public class RMLauncher : MonoBehaviour
{
    [Header("Extra")] 
    public GameObject Target;
    private Player _player;
    public GameObject Button_Games;
    public Transform Loading;
    /// <summary>
    /// Set when a new-build download starts; Update spins the Loading transform only while it is
    /// true.
    /// </summary>
    private bool Start_Loading;
    [Header("Launcher")]
    public string Launcher_Path;
    public string Download_Launch_Version;
    public Text Launcher_Version;
    /// <summary>
    /// Last line of the downloaded version file. It stays null until ReadTextFile runs and is saved
    /// as the launcher version when the new build is downloaded.
    /// </summary>
    private string inp_ln = null;
    public string Download_new_Launcher;
    public Slider Patcher;
    /// <summary>
    /// The request downloading the new build; both download coroutines read its result after it
    /// finishes.
    /// </summary>
    private UnityWebRequest New_Download;
    public Text Kb;
    public GameObject New_Versione_Mex;
    [Header("Extra Link")]
    public string Web_Site;
    public string News_1;
    public string News_2;
    public string Social_1;
    public string Social_2;
    public string Social_3;

    void Awake()
    {
       Kb.text = "Current Version";
       Screen.SetResolution(1920, 1080, false);
       // Player must be on the Target object. Its Start calls AfterStart, which reads _player, so
       // this lookup happens in Awake.
       _player = Target.GetComponent<Player>();
    }

    public void AfterStart()
    {
        Launcher_Version.text = _player.Version_Launcher;
        // True after DownloadNewLauncherVersion saved it, so the old RMLauncher copy is deleted
        // and DownloadVersion installs the build again.
        if (_player.New_Launcher)
        {
            Directory.Delete(Launcher_Path + "/VelraRix/RMLauncher/VelraRix-Test", true);
            StartCoroutine(DownloadVersion());   
        }
        else
        {
            // With the flag cleared, a leftover temp build is removed: the temp zip, its extracted
            // folder, and any zip of the same name inside the installed folder.
            if (Directory.Exists(Launcher_Path + "/VelraRix/temp/VelraRix-Test"))
            {
                File.Delete(Launcher_Path + "/VelraRix/temp/VelraRix-Test.zip");
                Directory.Delete(Launcher_Path + "/VelraRix/temp/VelraRix-Test",true);
                if (File.Exists(Launcher_Path + "/VelraRix/RMLauncher/VelraRix-Test/VelraRix-Test.zip"))
                {
                    File.Delete(Launcher_Path +"/VelraRix/RMLauncher/VelraRix-Test/VelraRix-Test.zip");
                }
            }
        }
        // The version check runs in both branches.
        StartCoroutine(DownloadLauncherVersion());
    }

    void Update()
    {
        if (Start_Loading)
        {
            // Turns -1 degree about Z each frame, so the spin speed follows the frame rate.
            Loading.transform.rotation *= Quaternion.Euler(0,0,-1f);
        }
    }
    //Scarica La versione Github Version
    IEnumerator DownloadLauncherVersion()
    {
        // Downloads the version archive straight to disk. On success it is extracted beside itself
        // and the LauncherVersion.txt inside VelraRix-main is read; on failure nothing further
        // happens.
        UnityWebRequest request = new UnityWebRequest(Download_Launch_Version, "GET");
        request.downloadHandler = new DownloadHandlerFile(Launcher_Path + "/VelraRix/RMLauncher/LauncherVersion.zip");
        yield return request.SendWebRequest();
        if (request.result == UnityWebRequest.Result.Success)
        {
            ZipFile.ExtractToDirectory(Launcher_Path + "/VelraRix/RMLauncher/LauncherVersion.zip",Launcher_Path + "/VelraRix/RMLauncher");
            ReadTextFile(Launcher_Path + "/VelraRix/RMLauncher/VelraRix-main/LauncherVersion.txt");
        }
    }   
    // legge il txt
    void ReadTextFile(string _path)
    {
        // Reads to the end so inp_ln keeps only the last line; an empty file leaves its previous
        // value.
        StreamReader file = new StreamReader(_path);
        while (!file.EndOfStream)
        {
            inp_ln = file.ReadLine();
        }
        file.Close();
        // Any difference, including a null saved version, shows the update message. The equal
        // branch assigns the same value again and shows the games button.
        if (_player.Version_Launcher != inp_ln)
        {
            New_Versione_Mex.SetActive(true);
        }
        else
        {
            _player.Version_Launcher = inp_ln;
            Launcher_Version.text = _player.Version_Launcher;
            Button_Games.SetActive(true);
        }
        StartCoroutine(DeleteCheckVersion());
    }
    // Cancella tutti I file non Utili
    IEnumerator DeleteCheckVersion()
    {
        // Waits 0.1 seconds, then deletes the extracted text file and the downloaded zip. The
        // extracted folder is not deleted here.
        yield return new WaitForSeconds(.1f);
        File.Delete(Launcher_Path + "/VelraRix/RMLauncher/VelraRix-main/LauncherVersion.txt");
        File.Delete(Launcher_Path + "/VelraRix/RMLauncher/LauncherVersion.zip");
    }
    //Premi il bottone per scaricare la nuova versione
    public void DownloadNewVersion()
    {
        StartCoroutine(DownloadNewLauncherVersion());
    }
    IEnumerator DownloadNewLauncherVersion()
    {
        // Shows the loading icon and starts its spin for the whole download.
        Loading.gameObject.SetActive(true);
        Start_Loading = true;
        if (!File.Exists(Launcher_Path + "/VelraRix/temp"))
        {
            Directory.CreateDirectory(Launcher_Path + "/VelraRix/temp");
        }
        UnityWebRequest request = new UnityWebRequest(Download_new_Launcher, "GET");
        request.downloadHandler = new DownloadHandlerFile(Launcher_Path + "/VelraRix/temp/VelraRix-Test.zip");
        New_Download = request;
        yield return request.SendWebRequest();
        // Three archives are unpacked in order: the build into temp, then its UnityDll.zip into
        // the build folder, then the assets zip into RMLauncher_Data.
        if (New_Download.result == UnityWebRequest.Result.Success)
        {
            ZipFile.ExtractToDirectory(Launcher_Path + "/VelraRix/temp/VelraRix-Test.zip",Launcher_Path + "/VelraRix/temp");
            ZipFile.ExtractToDirectory(Launcher_Path +"/VelraRix/temp/VelraRix-Test/UnityDll.zip", Launcher_Path + "/VelraRix/temp/VelraRix-Test");
            ZipFile.ExtractToDirectory(Launcher_Path + "/VelraRix/temp/VelraRix-Test/RMLauncher_Data/sharedassets0.assets.resS.zip", Launcher_Path + "/VelraRix/temp/VelraRix-Test/RMLauncher_Data");
            // The flag and the version from the last check are saved before the new copy starts,
            // so the next start with this save file takes the reinstall branch in AfterStart.
            _player.New_Launcher = true;
            _player.Version_Launcher = inp_ln;
            _player.SavePlayer();
            var Open = new ProcessStartInfo();
		    Open.FileName = Launcher_Path + "/VelraRix/temp/VelraRix-Test/RMLauncher.bat";
		    // Passes /c and the quoted batch path as arguments; with UseShellExecute, the runas
		    // verb asks Windows to run the file elevated.
		    Open.Arguments = "/c" + " " + '\u0022' + Open.FileName + '\u0022';
		    Open.Verb = "runas";
		    Open.UseShellExecute = true;
		    Process.Start(Open);
            yield return new WaitForSeconds(.1f);
            Application.Quit();
        }
    }

    IEnumerator DownloadVersion()
    {
        // Each pass where the slider value differs from i adds one and waits a second. When they
        // match, the build is downloaded. Example: with the slider at 0, i = 0 matches and the
        // download starts on the first pass.
        Patcher.maxValue = 100;
        for (int i = 0; i < Patcher.maxValue; i++)
        {
            if (Patcher.value != i)
            {
                Patcher.value++;
                yield return new WaitForSeconds(1f);
            }
            else
            {
                if (!File.Exists(Launcher_Path + "/VelraRix/RMlauncher"))
                {
                    Directory.CreateDirectory(Launcher_Path + "/VelraRix/RMlauncher");
                }
                UnityWebRequest request = new UnityWebRequest(Download_new_Launcher, "GET");
                request.downloadHandler = new DownloadHandlerFile(Launcher_Path + "/VelraRix/RMLauncher/VelraRix-Test.zip");
                New_Download = request;
                yield return request.SendWebRequest();
                if (New_Download.result == UnityWebRequest.Result.Success)
                {
                    // Unpacks the same three nested archives as DownloadNewLauncherVersion, this
                    // time under the RMLauncher folder.
                    ZipFile.ExtractToDirectory(Launcher_Path + "/VelraRix/RMLauncher/VelraRix-Test.zip",Launcher_Path + "/VelraRix/RMLauncher");
                    ZipFile.ExtractToDirectory(Launcher_Path + "/VelraRix/RMLauncher/VelraRix-Test/UnityDll.zip", Launcher_Path + "/VelraRix/RMLauncher/VelraRix-Test");
                    ZipFile.ExtractToDirectory(Launcher_Path + "/VelraRix/RMLauncher/VelraRix-Test/RMLauncher_Data/sharedassets0.assets.resS.zip", Launcher_Path + "/VelraRix/RMLauncher/VelraRix-Test/RMLauncher_Data");
                    // Clearing and saving the flag makes the next start take the cleanup branch in
                    // AfterStart instead of reinstalling.
                    Kb.text = "Current Version";
                    _player.New_Launcher = false;
                    _player.SavePlayer();
                    var Open = new ProcessStartInfo();
                    Open.FileName = Launcher_Path + "/VelraRix/RMLauncher/VelraRix-Test/RMLauncher.bat";
                    Open.Arguments = "/c" + " " + '\u0022' + Open.FileName + '\u0022';
                    Open.Verb = "runas";
                    Open.UseShellExecute = true;
                    Process.Start(Open);
                    yield return new WaitForSeconds(.1f);
                    Application.Quit();
                }
            }
        }
    }

    public void WebSite()
    {
        // Each link button opens its inspector-set address with the system's default handler.
        Application.OpenURL(Web_Site);
    }
    public void News1()
    {
        Application.OpenURL(News_1);
    }
    public void News2()
    {
        Application.OpenURL(News_2);
    }
    /// <summary>
    /// Facebook, Discord and Youtube open Social_1, Social_2 and Social_3 in that order.
    /// </summary>
    public void Facebook()
    {
        Application.OpenURL(Social_1);
    }
    public void Discord()
    {
        Application.OpenURL(Social_2);
    }
    public void Youtube()
    {
        Application.OpenURL(Social_3);
    }
}
