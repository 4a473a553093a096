/*
 * Loads tutorial entries from the "TutorialData" JSON resource into a dictionary keyed by id, and
 * records tutorial unlocks in the save data. Every read of Instance runs Startup, which asks
 * Utilities.Create for a manager when none exists. Awake fills the static reference.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using System.Linq;
using System.IO;
using System;

public class TutorialData
{
    public string id;
    public string title;
    public string text;
}

public class TutorialsManager : MonoBehaviour
{
    public Dictionary<string, TutorialData> tutorials { get; private set; }

    public static TutorialsManager Instance
    {
        get
        {
            Startup();
            return _instance;
        }
    }
    private static TutorialsManager _instance;

    public static void Startup()
    {
        if (!_instance){
            Utilities.Create<TutorialsManager>(true);
        }
    }


    /// <summary>
    /// This count is held only in memory, not in the save data.
    /// </summary>
    private int loggingSitesPlaced = 0;

    private void Awake()
    {
        _instance = this;
        var filecontents = Resources.Load<TextAsset>("TutorialData");
        string json = filecontents.text;

        var _tutorials = JsonConvert.DeserializeObject<List<TutorialData>>(json);

        tutorials = new Dictionary<string, TutorialData>(_tutorials.Count);
        foreach (var t in _tutorials)
        {
            // Ids are the dictionary keys, so a repeated id keeps the later entry.
            tutorials[t.id] = t;
        }
    }

    public TutorialData GetTutorial(string id)
    {
        TutorialData result;
        if(tutorials.TryGetValue(id, out result))
        {
            return result;
        }
        return null;
    }

    public void IncrementLoggingSitesPlaced()
    {
        loggingSitesPlaced++;
        // Only the second placement unlocks "place_digs"; later placements go past the count and
        // unlock nothing more.
        if(loggingSitesPlaced == 2)
        {
            UnlockTutorial("place_digs");
        }
    }

    public void UnlockTutorial(string id)
    {
        var data = SaveGameManager.Data;
        // An id that is already seen or already unlocked is ignored, so each id enters the
        // unlocked list at most once. The save data changes in memory only here and is not saved.
        if(data.seenTutorials.Contains(id))
        {
            return;
        }
        if (data.unlockedTutorials.Contains(id))
        {
            return;
        }
        data.unlockedTutorials.Add(id);
        if (TutorialWindow.Instance.IsOpen)
        {
            TutorialWindow.Instance.RefreshWindow();
        }
    }

}
