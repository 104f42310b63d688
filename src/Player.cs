/*
 * Restores the launcher's saved version and update flag at startup, or creates the save folder and
 * writes a first save when none exists, then calls the launcher's AfterStart.
 */
using UnityEngine;

public class Player : MonoBehaviour
{
    private RMLauncher _launcher;
    public GameObject Target;
    public string Version_Launcher;
    public bool New_Launcher;
    void Start()
    {
        _launcher = Target.GetComponent<RMLauncher>();
        // SaveSystem builds its file path from this static field, so it must be set before the
        // save or load below.
        SaveSystem.Launcher_Path = _launcher.Launcher_Path;
        if (!System.IO.File.Exists(_launcher.Launcher_Path + "/VelraRix/rzz/player.rzz"))
        {
            System.IO.Directory.CreateDirectory(_launcher.Launcher_Path + "/VelraRix/rzz");
            SavePlayer();
        }
        else
        {
            LoadPlayer();
        }
        _launcher.AfterStart();
    }

    public void SavePlayer()
    {
        SaveSystem.SavePlayer(this);
    }
    public void LoadPlayer()
    {
        PlayerData data = SaveSystem.LoadPlayer();
        Version_Launcher = data.Version_Launcher;
        New_Launcher = data.New_Launcher;
    }
}
