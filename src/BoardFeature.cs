/// <summary>
/// One count BoardStateInfo takes of a board, the index into its info array and into the
/// BoardScoreWeights arrays (45 slots, so every value stays below 45). Goal reads some by number:
/// 6 jellies, 8 jelly layers above the last, 13 flour, 14 flour and waffles, 15 sushi, 16 cages,
/// 19 waffles, 20 waffle hits, 31 cheese, 35 chocolate, 36 chocolate cages, 37 jam, 38 to 40 the
/// duck, bunny and pizza distances.
/// </summary>
public enum BoardFeature
{
    /// <summary>Goal progress in percent.</summary>
    Progress = 0,
    StepsLeft = 1,
    Horizontals = 2,
    Verticals = 3,
    Bombs = 4,
    SuperCandies = 5,
    /// <summary>Jelly and bubblegum cells, as Goal counts onBoardJellies.</summary>
    Jellies = 6,
    /// <summary>Hits to clear all jelly: the sum of their layers.</summary>
    JelliesValue = 7,
    /// <summary>Jelly layers above each jelly's last one.</summary>
    JelliesOver = 8,
    /// <summary>Pieces matched by the plain matching moves.</summary>
    ReadyForMatch = 9,
    /// <summary>Pieces matched by the moves that make a special.</summary>
    ReadyForSpecial = 10,
    /// <summary>Moves that mix two specials.</summary>
    ReadyForMix = 11,
    /// <summary>Pieces on the board that a colour goal still wants.</summary>
    PiecesWithColorGoals = 12,
    Flour = 13,
    FlourAndWaffles = 14,
    Sushi = 15,
    Cages = 16,
    Ice = 17,
    /// <summary>Ice down to its last layer, gone with one hit.</summary>
    IceThatCanBeRemoved = 18,
    Waffles = 19,
    /// <summary>Hits to clear all waffles: one per waffle plus its layers.</summary>
    WafflesValue = 20,
    /// <summary>Waffles down to their last layer, gone with one hit.</summary>
    WafflesThatCanBeRemoved = 21,
    Coconut = 22,
    ExtraSteps = 23,
    CagedExtraSteps = 24,
    /// <summary>Cages over pieces that a move would match.</summary>
    ReadyToBreakCage = 25,
    /// <summary>Extra-steps pieces that a move would take.</summary>
    ReadyToMatchExtraSteps = 26,
    /// <summary>Waffles next to the pieces a move would match.</summary>
    ReadyToTakeDownWaffles = 27,
    /// <summary>Ice next to the pieces a move would match.</summary>
    ReadyForJellyChocolateIce = 28,
    Cheese = 31,
    Chocolate = 35,
    ChocolateCages = 36,
    ExpandingIce = 37,
    /// <summary>Rows the ducks still have to fall to an exit.</summary>
    DucksDistance = 38,
    /// <summary>Rows the bunnies still have to climb to an exit.</summary>
    BunniesDistance = 39,
    /// <summary>Pizzas still on the board, plus one for each still caged.</summary>
    PizzaDistance = 40
}
