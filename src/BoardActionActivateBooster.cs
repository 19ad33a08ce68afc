/// <summary>
/// Applies a booster at one cell to a clone of the state, leaving the source state unchanged; the
/// clone is returned as outState. Caged cells, non-matchable cells and booster types other than
/// Cross and SuperBomb fail. A successful booster advances the goal by one step. Cross explodes the
/// cell, calls ExplodeBomb with 0, and explodes the cell's row and column; SuperBomb explodes the
/// cell and calls ExplodeBomb with 2.
/// </summary>
public class BoardActionActivateBooster : IBoardAction
{
    private BoardState state;
    private BoardCommandActivateBooster command;
    
    public BoardActionActivateBooster(BoardCommandActivateBooster command)
    {
        this.command = command;
    }
    
    public bool Execute(BoardState sourceState)
    {
        // Because all work is done on the clone, a failed check leaves the caller's state exactly
        // as it was.
        state = sourceState.Clone();
        
        if (state.IsCaged(this.command.cellIndex))
        {
            return false;
        }
        
        Cell cell = state.GetCell(this.command.cellIndex);
        
        switch (command.boosterType)
        {
            case Booster.BoosterType.Cross:
            if (!cell.IsMatchable()) return false;
            DoCross();
            state.goal.AdvanceStep();
            return true;
            
            
            case Booster.BoosterType.SuperBomb:
            if (!cell.IsMatchable()) return false;
            DoSuperBomb();
            state.goal.AdvanceStep();
            return true;
            
            default:
            break;
        }   

        return false;
    }
    
    public BoardState outState { get { return  state; } }
    
    private void DoCross()
    {
        Int3 pos = state.IndexToPosition(command.cellIndex);
        state.ExplodeCell(command.cellIndex, 0.01f);
        state.ExplodeBomb(pos.x, pos.y, 0, 0.1f);
        
        state.ExplodeHorizontalLine(pos.x, pos.y, 0.1f);
        state.ExplodeVerticalLine(pos.x, pos.y, 0.1f);
    }
    
    private void DoSuperBomb()
    {
        Int3 pos = state.IndexToPosition(command.cellIndex);
        state.ExplodeCell(command.cellIndex, 0.01f);
        state.ExplodeBomb(pos.x, pos.y, 2, 0.1f);
    }
    }
