using System.Collections.Generic;

/// <summary>
/// The per-level step adjustment (delta steps) that tunes how the feeder plays a level. A level
/// already won plays at random (999); otherwise the level's attempts table picks the delta for the
/// number of attempts made, each row holding an attempt count and the delta from that count on.
/// </summary>
public class Progression
{
    public static readonly Progression instance = new Progression();

    /// <summary>
    /// The board's goal drops its table once the steps are worked out, so each level's table is
    /// kept here the first time it is seen.
    /// </summary>
    readonly Dictionary<int, int[,]> tables = new Dictionary<int, int[,]>();

    public int GoalStepsForLevel(int level)
    {
        if (LevelPersistence.GetInstance().GetWins(level) > 0)
        {
            return 999;
        }
        int[,] table;
        if (!tables.TryGetValue(level, out table) && Game.instance != null && Game.instance.level == level
            && Game.instance.board != null && Game.instance.board.state.goal.attempts != null)
        {
            table = Game.instance.board.state.goal.attempts;
            tables[level] = table;
        }
        int attempts = LevelPersistence.GetInstance().Attempts(level);
        int delta = 0;
        for (int i = 0; table != null && i < table.GetLength(0); i++)
        {
            if (attempts >= table[i, 0])
            {
                delta = table[i, 1];
            }
        }
        return delta;
    }
}
