/// <summary>
/// A request to the board; Board.Execute hands it to BoardActionFactory, which picks the action by
/// commandType.
/// </summary>
public interface IBoardCommand
{
    BoardCommandType commandType { get; }
}
