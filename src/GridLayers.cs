/// <summary>
/// The four layers of a board, stored one after another in BoardState.cells: jelly and bubblegum
/// under the pieces, the pieces, the overlays (cages, ice, and new pieces waiting to drop in) over
/// them, and the masks, exits and barrier lines that shape the board.
/// </summary>
public enum GridLayers
{
    Jelly = 0,
    Normal = 1,
    Cages = 2,
    Masked = 3
}
