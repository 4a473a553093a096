/*
 * Keeps one persistent AppManager object and stores the player's options as indented JSON in
 * Unity's persistent data folder. Reading Instance creates the object on first use, and its Awake
 * records it, so the getter returns the new component in the same call. Loading gives default
 * OptionsData when the file is missing, holds JSON null, or cannot be read or parsed.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

public class AppManager : MonoBehaviour
{
    private const string OptionsFileName = "options.json";

    public static bool IsDevBuild => Debug.isDebugBuild;
    public static bool CheatsEnabled;

    public static AppManager Instance
    {
        get
        {
            Startup();
            return _instance;
        }
    }
    private static AppManager _instance;

    private static void Startup()
    {
        if (!_instance)
        {
            Utilities.Create<AppManager>(true);
        }
    }

    private void Awake()
    {
        _instance = this;
    }

    private string OptionsPath
    {
        get { return Path.Combine(Application.persistentDataPath, OptionsFileName); }
    }

    public OptionsData LoadOptionsData()
    {
        try
        {
            if (File.Exists(OptionsPath))
            {
                var options = JsonConvert.DeserializeObject<OptionsData>(File.ReadAllText(OptionsPath));
                if (options != null)
                {
                    return options;
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning("Unable to read options, using defaults: " + e.Message);
        }
        return new OptionsData();
    }

    public void SaveOptionsData(OptionsData options)
    {
        // Creates the folder first, because WriteAllText fails when the directory does not exist.
        Directory.CreateDirectory(Application.persistentDataPath);
        File.WriteAllText(OptionsPath, JsonConvert.SerializeObject(options, Formatting.Indented));
    }
}
