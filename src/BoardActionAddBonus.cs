/*
 * Turns up to stepsLeft randomly chosen cells into BadabingSpecial actions, choosing only cells
 * that are non-empty, matchable, Normal and without a pending action, and gives each later pick a
 * longer actionDelay. It changes the given state in place, returns that same state as outState,
 * and always reports success.
 */
using System.Collections.Generic;

public class BoardActionAddBonus : IBoardAction
{
    private BoardState state;
    
    private float minStepDelay = 0.5f; // seconds between a steps delay
    private float betweenDelay = 0.25f; // seconds between a cell delay and a previous cell delay
    
    public BoardActionAddBonus(BoardCommandAddBonus command)
    {
        
    }
    
    public bool Execute(BoardState sourceState)
    {
        state = sourceState;

        // Add more blocks depending on number of steps        
        int count = state.goal.stepsLeft;
        
        List<Cell> shuffledCells = new List<Cell>(state.cells);
        UVUtil.Shuffle(shuffledCells);

        int j = 0;
        for (int i=0;i<shuffledCells.Count;i++)
        {
            // If fewer eligible cells exist than count, every eligible cell is converted.
            if (count == 0) break;
            
            Cell randomCell = shuffledCells[i];
            if (randomCell.IsEmpty()) continue;
            if (!randomCell.IsMatchable()) continue;
            if (randomCell.blockType != BlockType.Normal) continue;
            if (randomCell.action != CellActionType.None) continue;
            
            // The position is looked up by id because the shuffled order no longer matches the
            // indices in state.cells.
            int randomPos = state.GetCellIndexById(randomCell.id);
            
            // Example: the first converted cell gets 0.5 + 0.25 × 1 = 0.75 s, the second 1.0 s,
            // and the third 1.25 s.
            randomCell.actionDelay = minStepDelay + betweenDelay * (j+1);
            j++;
            randomCell.action = CellActionType.BadabingSpecial;
            state.SetCell(randomPos, randomCell);
            count--;
        }
        
        return true;
    }
    
    public BoardState outState { get { return  state; } }
}
