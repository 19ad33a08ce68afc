/// <summary>
/// One entry of a level's feed list, a value type kept in BoardState.feedElements: which piece the
/// feeder drops in, either by chance (percentage of the 0..99 roll, with limit holding back cheese
/// and sushi once enough are on board) or every stepsInterval moves while maxAmount lasts.
/// lastTimeCreated is the move it last came on and is not saved.
/// </summary>
[System.Serializable]
public struct LevelFeedElement
{
    public BlockType blockType;
    public Colors color;
    public int percentage;
    public bool limit;
    public int stepsInterval;
    public int randomSteps;
    public int maxAmount;
    public int lastTimeCreated;
}
