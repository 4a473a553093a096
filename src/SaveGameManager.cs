/*
 * Holds the player's progress in one static SaveGameData. It is read from savegame.json the first
 * time Data is used, and Save writes the whole object back.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

public static class SaveGameManager
{
    private const string SaveFileName = "savegame.json";

    private static SaveGameData data;

    public static SaveGameData Data
    {
        get
        {
            // A missing, unreadable or JSON-null file gives empty data; changes to it reach the
            // disk only when Save is called.
            if (data == null)
            {
                data = Load();
            }
            return data;
        }
    }

    private static string SavePath
    {
        get { return Path.Combine(Application.persistentDataPath, SaveFileName); }
    }

    private static SaveGameData Load()
    {
        try
        {
            if (File.Exists(SavePath))
            {
                var loaded = JsonConvert.DeserializeObject<SaveGameData>(File.ReadAllText(SavePath));
                if (loaded != null)
                {
                    return loaded;
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning("Unable to read save data, starting fresh: " + e.Message);
        }
        return new SaveGameData();
    }

    public static void Save()
    {
        Directory.CreateDirectory(Application.persistentDataPath);
        File.WriteAllText(SavePath, JsonConvert.SerializeObject(Data, Formatting.Indented));
    }

    public static void ResetSaveData()
    {
        // Replaces the cached data before saving, so the file gets empty progress and Data returns
        // the new object.
        data = new SaveGameData();
        Save();
    }
}
