/// <summary>
/// Makes the commands the board, the controls, the hints and the reshuffler hand to Board.Execute;
/// one shared instance.
/// </summary>
public class BoardCommandFactory
{
    static BoardCommandFactory instance;

    public static BoardCommandFactory GetInstance()
    {
        if (instance == null)
        {
            instance = new BoardCommandFactory();
        }
        return instance;
    }

    public BoardCommandDrop CreateDrop(bool fastDrop = false, bool fastFeed = false)
    {
        BoardCommandDrop command = new BoardCommandDrop();
        command.fastDrop = fastDrop;
        command.fastFeed = fastFeed;
        return command;
    }

    public BoardCommandMatch CreateMatch()
    {
        return new BoardCommandMatch();
    }

    public BoardCommandAnyMatches CreateAnyMatches()
    {
        return new BoardCommandAnyMatches();
    }

    /// <summary>The caller sets the randomize it runs before executing it.</summary>
    public BoardCommandReshuffle CreateReshuffle()
    {
        return new BoardCommandReshuffle();
    }

    public BoardCommandExpand CreateExpand()
    {
        return new BoardCommandExpand();
    }

    public BoardCommandRandomize CreateRandomize(int seed)
    {
        BoardCommandRandomize command = new BoardCommandRandomize();
        command.seed = seed;
        return command;
    }

    /// <summary>A swap of two neighbouring cells; delay holds both pieces before they act.</summary>
    public BoardCommandSwitch CreateSwitch(int cellIndex, int otherCellIndex, float delay = 0f)
    {
        BoardCommandSwitch command = new BoardCommandSwitch();
        command.cellIndex = cellIndex;
        command.otherCellIndex = otherCellIndex;
        command.delay = delay;
        return command;
    }

    /// <summary>A swap of two special pieces into one combined special.</summary>
    public BoardCommandMix CreateMix(int cellIndex, int otherCellIndex, float delay = 0f)
    {
        BoardCommandMix command = new BoardCommandMix();
        command.cellIndex = cellIndex;
        command.otherCellIndex = otherCellIndex;
        command.delay = delay;
        return command;
    }

    /// <summary>A tap on one cell in the pop game.</summary>
    public BoardCommandPop CreatePop(int cellIndex)
    {
        BoardCommandPop command = new BoardCommandPop();
        command.cellIndex = cellIndex;
        return command;
    }

    public BoardCommandAddBonus CreateAddBonus()
    {
        return new BoardCommandAddBonus();
    }

    public BoardCommandExplodeRemaining CreateExplodeRemanining()
    {
        return new BoardCommandExplodeRemaining();
    }

    public BoardCommandActivateBooster CreateActivateBooster(Booster.BoosterType boosterType, int cellIndex)
    {
        BoardCommandActivateBooster command = new BoardCommandActivateBooster();
        command.boosterType = boosterType;
        command.cellIndex = cellIndex;
        return command;
    }
}
