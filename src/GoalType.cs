/// <summary>
/// The kind of level Goal.GetGoalType reports, from the goal elements it holds.
/// </summary>
public enum GoalType
{
    Score,
    Jelly,
    ColorGoal,
    Ducks
}
