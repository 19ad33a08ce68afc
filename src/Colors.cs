/// <summary>
/// Colour of a cell, stored as a byte in level files. 0 to 5 are the piece colours (code takes
/// them with % 6 and rand.Next(colors)); values below 10 are plain colours; a paired (wrapped)
/// piece carries its plain colour + 50, so 50 to 55 are taken by those; blockers and special
/// pieces have a colour of their own. A copycat turns the colour codes 28, 30 and 55 back into a
/// Toast, a Cookie and a ChocolateCookie (BoardState.HandleCellBeforeDead).
/// </summary>
public enum Colors : byte
{
    Blue = 0,
    Red = 1,
    Yellow = 2,
    Purple = 3,
    Green = 4,
    Orange = 5,
    /// <summary>Not a piece colour: the partner colour a swap option records.</summary>
    Gold = 6,

    /// <summary>A piece still to be given one of the level's colours.</summary>
    RandomColor = 10,
    /// <summary>No colour: barrier lines, and "no match" in the move search.</summary>
    Empty = 11,
    Mask = 12,
    Cage = 13,
    Jelly = 14,
    Ice = 15,
    ExpandingIce = 16,
    Joker = 17,
    Stone = 18,
    Coconut = 19,
    Waffle = 20,
    Cheese = 21,
    Flour = 22,
    Duck = 23,
    DuckExit = 24,
    Bunny = 25,
    BunnyExit = 26,
    Carrot = 27,
    Toast = 28,
    Pizza = 29,
    Cookie = 30,
    Sushi = 31,
    SuperCandy = 32,
    Barrier = 33,
    Weight = 34,
    Chocolate = 35,
    ChocolateCage = 36,
    Portal = 37,
    Copycat = 38,
    ElectricityLightning = 39,
    ElectricityCell = 40,
    ElectricityExit = 41,
    Letter = 42,

    ChocolateCookie = 55
}
