using System;
using System.IO;
using System.Linq;
using Xunit;

public class RuleScratch : GameTest
{
    static void Log(string s) => File.AppendAllText("/tmp/rule_dbg.txt", s + "\n");
    static string T(int x, int y) { var t = TileAt(x, y); return $"{t.tileName} " + string.Join(",", t.held.Where(k => k.Value != 0).Select(k => k.Key + "=" + k.Value)) + $" lim={t.limit[ResourceType.Occupants]} st='{t.statusText}' pol={t.HeldPollution}"; }

    [Fact]
    public void Filthy()
    {
        StartLevel("main_level");
        Run("click Skip Video", "wait 1", "click Perk 4", "wait 0.1");
        Place("Utilities", "Landfill", 1, 2);
        for (int i = 0; i < 300; i++) { Run("wait 0.05"); if (i < 180 && i % 10 != 0) continue; Log(Time() + " " + T(2, 2) + " | " + T(1, 2)); }
    }
    static string Time() => UnityEngine.Time.time.ToString("0.00");
}
