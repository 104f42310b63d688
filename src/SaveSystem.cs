/*
 * Stores the launcher version text and the New_Launcher flag as a small binary file under
 * Launcher_Path. The version is written as a length-prefixed string followed by one boolean, and
 * Read takes them back in that order.
 */
using System.IO;
using UnityEngine;

[System.Serializable]
public class PlayerData
{
    public string Version_Launcher;
    public bool New_Launcher;
    
    public PlayerData(Player player)
    {
        Version_Launcher = player.Version_Launcher;
        New_Launcher = player.New_Launcher;
    }

    private PlayerData()
    {
    }

    public void Write(BinaryWriter writer)
    {
        // A null version is stored as an empty string, so it reads back empty, not null.
        writer.Write(Version_Launcher ?? "");
        writer.Write(New_Launcher);
    }

    public static PlayerData Read(BinaryReader reader)
    {
        PlayerData data = new PlayerData();
        try
        {
            data.Version_Launcher = reader.ReadString();
            data.New_Launcher = reader.ReadBoolean();
        }
        catch (IOException)
        {
            // A short or empty file throws EndOfStreamException, an IOException, so both fields
            // fall back to null and false.
            data.Version_Launcher = null;
            data.New_Launcher = false;
        }
        return data;
    }
}
public class SaveSystem
{
    public static string Launcher_Path = "C:/Users/Public";
    public static void SavePlayer(Player player)
    {
        string path = Launcher_Path + "/VelraRix/rzz/player.rzz";
        // FileMode.Create replaces an existing file. The rzz folder must already exist, which
        // Player.Start ensures.
        FileStream stream = new FileStream(path, FileMode.Create);
        PlayerData data = new PlayerData(player);
        BinaryWriter writer = new BinaryWriter(stream);
        data.Write(writer);
        writer.Flush();
        stream.Close();
    }
    public static PlayerData LoadPlayer()
    {
        string path = Launcher_Path + "/VelraRix/rzz/player.rzz";
        if (File.Exists(path))
        {
            FileStream stream = new FileStream(path,FileMode.Open);
            BinaryReader reader = new BinaryReader(stream);
            PlayerData data = PlayerData.Read(reader);
            stream.Close();
            return data;
        }
        else
        {
            return null;
        }
    }
}
