/// <summary>
/// A level's starting feed, stored as a byte in level files: Random (neutral), PlusMinus (from the
/// steps delta), or a fixed bad or good feed. Evaluate.GetFeedMode maps it to a FeedMode.
/// </summary>
public enum FillStrategy : byte
{
    Random = 0,
    PlusMinus = 1,
    Bad = 2,
    GoodNoMatches = 3,
    GoodWithMatches = 4
}
