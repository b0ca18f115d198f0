/*
 * Holds the player's preferences and persists them as a flat JSON object in settings.json under
 * the profile folder. The constructor fills defaults, and load overlays whatever valid keys the
 * file holds. When the read succeeds, or when there is no file at all, load then calls save, which
 * rewrites the file with every key. Each key is read on its own, so one missing or mistyped entry
 * only leaves that field at its default. save writes every field under the same key names load
 * reads, so a new setting has to be added in the constructor, load and save alike.
 */
using System;
using UnityEngine;

public class Settings
{
    public NetUid playerId;
    public string playerName;
    public string lastServerAddress;
    public bool disableSteam;
    public bool debugHudPanelOpen;
    public bool vsyncEnabled;
    public float masterVolume;
    public float musicVolume;
    public float moveSpeed;
    public float mouseSensitivity;
    public float fieldOfView;
    public float ambientBrightness;
    public bool limitFramerate;
    public int targetFramerate;

    /// <summary>
    /// Recomputed on each access by joining the profile folder with the file name.
    /// </summary>
    private static string settingsFilePath => System.IO.Path.Join(Constants.profileFolder, "settings.json");

    public Settings()
    {
        // Each new Settings gets a fresh random id. load replaces it from the file, and when no
        // file exists the save at the end of load persists this one, so the id stays stable across
        // runs.
        this.playerId = new NetUid(System.Guid.NewGuid());
        this.playerName = null;
        this.lastServerAddress = "localhost";
        this.disableSteam = false;
        // The debug panel defaults to open only when running inside the Unity editor.
        this.debugHudPanelOpen = Application.isEditor;
        this.vsyncEnabled = true;
        this.masterVolume = 1.0f;
        this.musicVolume = 1.0f;
        this.moveSpeed = 9f;
        this.mouseSensitivity = 2;
        this.fieldOfView = 60;
        this.ambientBrightness = 0.3f;
        this.limitFramerate = false;
        this.targetFramerate = 60;
    }

    public void load()
    {
        var j = new System.Collections.Generic.Dictionary<string, object>();
        try
        {
            // When the file is missing, ReadAllText throws and j stays the empty dictionary. Every
            // lookup below then throws and is caught, and the defaults are saved as a new file.
            var jsonText = System.IO.File.ReadAllText(settingsFilePath);
            j = Topten.JsonKit.Json.Parse<System.Collections.Generic.Dictionary<string, object>>(jsonText);
        }
        catch
        {
            // A file that is there but can't be read or parsed keeps the defaults and is not
            // written over.
            if (System.IO.File.Exists(settingsFilePath))
                return;
        }

        // A missing key throws KeyNotFoundException and a wrong type throws InvalidCastException.
        // Either is swallowed, so the field keeps its constructor default.
        try { this.playerId = new NetUid((string)j["playerId"]); } catch {}
        try { this.playerName = (string)j["playerName"]; } catch {}
        try { this.lastServerAddress = (string)j["lastServerAddress"]; } catch {}
        try { this.disableSteam = (bool)j["disableSteam"]; } catch {}
        try { this.debugHudPanelOpen = (bool)j["debugHudPanelOpen"]; } catch {}
        try { this.vsyncEnabled = (bool)j["vsyncEnabled"]; } catch {}
        // Convert.ToSingle accepts whatever numeric type the parser boxed, whereas a direct
        // (float) unboxing cast only succeeds on a boxed float.
        try { this.masterVolume = Convert.ToSingle(j["masterVolume"]); } catch {}
        try { this.musicVolume = Convert.ToSingle(j["musicVolume"]); } catch {}
        try { this.moveSpeed = Convert.ToSingle(j["moveSpeed"]); } catch {}
        try { this.mouseSensitivity = Convert.ToSingle(j["mouseSensitivity"]); } catch {}
        try { this.fieldOfView = Convert.ToSingle(j["fieldOfView"]); } catch {}
        try { this.ambientBrightness = Convert.ToSingle(j["ambientBrightness"]); } catch {}
        try { this.limitFramerate = (bool)j["limitFramerate"]; } catch {}
        try { this.targetFramerate = Convert.ToInt32(j["targetFramerate"]); } catch {}
        // Writing back immediately fills in any keys the file lacked and drops keys this class
        // does not know.
        this.save();
    }

    public void save()
    {
        var j = new System.Collections.Generic.Dictionary<string, object>();
        j["playerId"] = this.playerId.ToString();
        j["playerName"] = this.playerName;
        j["lastServerAddress"] = this.lastServerAddress;
        j["disableSteam"] = this.disableSteam;
        j["debugHudPanelOpen"] = this.debugHudPanelOpen;
        j["vsyncEnabled"] = this.vsyncEnabled;
        j["masterVolume"] = this.masterVolume;
        j["musicVolume"] = this.musicVolume;
        j["moveSpeed"] = this.moveSpeed;
        j["mouseSensitivity"] = this.mouseSensitivity;
        j["fieldOfView"] = this.fieldOfView;
        j["ambientBrightness"] = this.ambientBrightness;
        j["limitFramerate"] = this.limitFramerate;
        j["targetFramerate"] = this.targetFramerate;

        // Creates the profile folder if needed, since WriteAllText fails when the directory does
        // not exist.
        System.IO.Directory.CreateDirectory(Constants.profileFolder);
        System.IO.File.WriteAllText(settingsFilePath, Topten.JsonKit.Json.Format(j));
    }
}
