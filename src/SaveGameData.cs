/*
 * Player progress saved as JSON: completed levels, scores and stars keyed by string, and unlocked
 * and seen tutorials, each starting empty.
 */
using System.Collections.Generic;

public class SaveGameData
{
    public HashSet<string> completedLevels = new HashSet<string>();
    public Dictionary<string, int> metricsScores = new Dictionary<string, int>();
    public Dictionary<string, int> metricsStars = new Dictionary<string, int>();
    public HashSet<string> unlockedTutorials = new HashSet<string>();
    public HashSet<string> seenTutorials = new HashSet<string>();
}
