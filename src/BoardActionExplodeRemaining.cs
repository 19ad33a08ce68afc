/*
 * Sets off each idle special piece left on the board. Stripes and bombs get ExplodeBadabing, and
 * super candies get ActivateSuperCandy with a random color value, each starting later than the
 * previous one. Returns true if at least one piece was set off.
 */
using System.Collections.Generic;
using UnityEngine;

public class BoardActionExplodeRemaining : IBoardAction
{
	private BoardState state ;

    public BoardActionExplodeRemaining(BoardCommandExplodeRemaining command)
    {
    }

    public bool Execute(BoardState sourceState)
    {
        state = sourceState ;

        List<Cell> shuffledBoard = new List<Cell>(state.cells);
        // Shuffling a copy of the cell list randomises which piece goes first and so which gets
        // each delay.
        UVUtil.Shuffle(shuffledBoard);

        bool needAction = false;

        float delay = 0.1f;
        for (int i = 0; i < shuffledBoard.Count; i++)
        {
            bool activated = false;
            Cell cell = shuffledBoard[i];

            if (cell.IsEmpty())
            {
                continue;
            }
            if (cell.action != CellActionType.None)
            {
                continue;
            }

            switch (cell.blockType)
            {
                case BlockType.HorizontalStriped:
                case BlockType.VerticalStriped:
                case BlockType.Bomb:
                    cell.action = CellActionType.ExplodeBadabing;
                    activated = true;
                    break;
                case BlockType.SuperCandy:
                    cell.action = CellActionType.ActivateSuperCandy;
                    cell.value = (byte)UVUtil.RandomRange(0, state.colors);
                    activated = true;
                  break;
            }

            if (activated)
            {
                needAction = true;
                // Delays rise by 0.3 per activated piece, giving 0.1, 0.4, 0.7 and so on; skipped
                // cells don't advance the delay.
                cell.actionDelay = delay;
                delay += 0.3f;
                // Positions in the shuffled list don't match board indices, so the board index is
                // found by id before writing the cell back.
                int index = state.GetCellIndexById(cell.id);
                state.SetCell(index, cell);
            }
        }

        return needAction;
    }

    public BoardState outState
    {
        get
        {
			return state ;
        }
    }
}
