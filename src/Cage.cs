/// <summary>
/// The overlay cell over a piece (cage, ice, chocolate cage), as BoardState.GetCage returns it.
/// </summary>
public struct Cage
{
    public Cell cell;

    public Cage(Cell cell)
    {
        this.cell = cell;
    }

    public static implicit operator Cage(Cell cell)
    {
        return new Cage(cell);
    }

    /// <summary>Ice or expanding ice, which the move search treats as blocking a pair.</summary>
    public bool IsIce()
    {
        return cell.IsIce();
    }
}
