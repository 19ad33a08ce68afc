/// <summary>
/// How the feeder steers the pieces it drops in: Unknown until Evaluate works it out, then random,
/// neutral, against the player (Bad) or for the player, with or without cascades (Good*).
/// </summary>
public enum FeedMode
{
    Unknown = 0,
    Random,
    Neutral,
    Bad,
    GoodNoRemovals,
    GoodWithRemovals
}
