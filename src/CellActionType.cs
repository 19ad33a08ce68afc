/// <summary>
/// What a cell is doing; None (0) is idle. Several names are the same action as the scripts call it
/// in different places, so that Cell.IsExploding and the drop pass treat them alike: a match that
/// makes a special (ExplodeMatchBonus*, and the pop game's TriggeredBy*/MatchedBomb) explodes as
/// ExplodeMatchSupercandy/Stripe/Bomb/Wrapped; a spawner's push (Spawn, ExplodedByOceanFrog) is
/// ExplodeSpawner; pieces set off after a colour-bomb special (ExplodeBadabingSoon, ExplodeFirstWait)
/// explode as ExplodeFromSuperCandySpecial; a firing super candy (ExplodeUpa) as
/// ExplodeFromSuperCandy; a copycat set off (ExplodeFromCopycat) as ExplodeFromNeighbour, so it
/// leaves its copy; Explode is a plain ExplodeMatch; Default is None.
/// </summary>
public enum CellActionType : byte
{
    None = 0,
    Default = None,

    ExplodeMatch,
    Explode = ExplodeMatch,
    ExplodeMatchWrapped,
    ExplodeMatchBonusWrapped = ExplodeMatchWrapped,
    TriggeredByWrapped = ExplodeMatchWrapped,
    ExplodeMatchBomb,
    ExplodeMatchBonusBomb = ExplodeMatchBomb,
    MatchedBomb = ExplodeMatchBomb,
    ExplodeMatchStripe,
    ExplodeMatchBonusStripe = ExplodeMatchStripe,
    TriggeredByStripe = ExplodeMatchStripe,
    ExplodeMatchSupercandy,
    ExplodeMatchBonus = ExplodeMatchSupercandy,
    TriggeredBySuperCandy = ExplodeMatchSupercandy,
    ExplodeFromLine,
    ExplodeFromBomb,
    ExplodeFromSuperCandy,
    ExplodeUpa = ExplodeFromSuperCandy,
    ExplodeFromSuperCandySpecial,
    ExplodeBadabingSoon = ExplodeFromSuperCandySpecial,
    ExplodeFirstWait = ExplodeFromSuperCandySpecial,
    ExplodeFromNeighbour,
    ExplodeFromCopycat = ExplodeFromNeighbour,
    ExplodeEaten,
    ExplodeSpawner,
    Spawn = ExplodeSpawner,
    ExplodedByOceanFrog = ExplodeSpawner,
    Dead,

    ExplodeWait,
    ExplodeBadabing,
    BadabingSpecial,
    BonusWaiting,
    ActivateSuperCandy,
    BreakCage,
    BreakCageFromSuperCandy,
    BreakCageFromSuperCandySpecial,
    BreakCageFromLine,
    BreakCageFromBomb,
    Appear,
    CreateInCell,
    Fade,
    IceAdvance,
    IceExpand,
    WaffleAdvance,
    JellyAdvance,
    EatSushi,
    DuckReachedGoal,
    PizzaReleased,
    PortalExpand,
    WrapThroughPortal
}
