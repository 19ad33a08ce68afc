/*
 * Resolves a swap of two pieces that combine into a special effect. Execute works on a clone of
 * the source state, counts the move on the goal and re-enables spreading. It then rejects pairs
 * that are empty, caged, split by a barrier line, connected or unable to mix. It orders the pair
 * by type and passes the board indices to one combine method. MixCreate builds the merged piece on
 * layer 2 and fades both originals, while MixSuperCandyColor turns the super candy into a colored
 * variant and swaps the two. False means no combination was made.
 */
using UnityEngine;

public class BoardActionMix : IBoardAction
{
	private BoardCommandMix command ;
	private BoardState state ;

	public BoardActionMix(BoardCommandMix command)
	{
		this.command = command ;
	}
	
	public bool Execute(BoardState sourceState)
	{
		// outState is this clone, and the step below is advanced in it even when a later check
		// returns false.
		state = sourceState.Clone() ;

        state.possibleStep = false;

        state.goal.AdvanceStep();

        state.expandBubblegum = true;
        state.expandIce = true;

        Cell cell = state.GetCell(command.cellIndex);
        cell.actionDelay = command.delay;

        Cell otherCell = state.GetCell(command.otherCellIndex);
        otherCell.actionDelay = command.delay;

        // Stamping both pieces with the current step keeps them in BoardActionMatch3's non-visual
        // scan, which skips pieces with an older step.
        otherCell.step = cell.step = (sbyte)state.goal.stepsMoved;

        if (cell.IsEmpty() && otherCell.IsEmpty())
        {
            // BLACK HOLE
            return false;
        }

        if (state.IsCaged(command.cellIndex) || state.IsCaged(command.otherCellIndex))
        {
            return false;
        }

        if (state.HasBarrierLineBetween(command.cellIndex, command.otherCellIndex))
        {
            return false;
        }

        if (cell.connections != 0 || otherCell.connections != 0)
        {
            return false;
        }

        if (!cell.CanMix(otherCell))
        {
             return false;
        }

        if ((cell.blockType == BlockType.SuperCandy || otherCell.blockType == BlockType.SuperCandy))
        {
            // After the swap cell is the super candy, so otherCell's type picks the combination;
            // any type not listed is rejected.
            if (otherCell.blockType == BlockType.SuperCandy)
            {
                Cell swap = cell;
                cell = otherCell;
                otherCell = swap;
            }

            switch (otherCell.blockType)
            {
                case BlockType.Normal:
                case BlockType.HorizontalStriped:
                case BlockType.VerticalStriped:
                case BlockType.Bomb:
                case BlockType.ExtraSteps:
                    // Indices are passed as the command gives them, not in swapped order, so
                    // MixCreate always builds the merged piece at command.otherCellIndex.
                    return MixSuperCandyColor(command.otherCellIndex, command.cellIndex);
                case BlockType.SuperCandy:
                    return MixSuperCandySuperCandy(command.otherCellIndex, command.cellIndex);
            }

            return false;
        }

        if (cell.blockType == BlockType.HorizontalStriped || cell.blockType == BlockType.VerticalStriped ||
            otherCell.blockType == BlockType.HorizontalStriped || otherCell.blockType == BlockType.VerticalStriped)
        {
            // Same ordering for stripes: cell becomes the stripe, and a stripe pairs only with a
            // bomb or another stripe.
            if (otherCell.blockType == BlockType.HorizontalStriped || otherCell.blockType == BlockType.VerticalStriped)
            {
                Cell swap = cell;
                cell = otherCell;
                otherCell = swap;
            }

            switch (otherCell.blockType)
            {
                case BlockType.Bomb:
                    return MixStripesBomb(command.otherCellIndex, command.cellIndex);
                case BlockType.HorizontalStriped:
                case BlockType.VerticalStriped:
                    return MixStripesStripes(command.otherCellIndex, command.cellIndex);
            }

            return false;
        }

        if (cell.blockType == BlockType.Bomb && otherCell.blockType == BlockType.Bomb)
        {
            return MixBombBomb(command.otherCellIndex, command.cellIndex);
        }
		
		return false ;
	}


    /// <summary>
    /// Clones the piece at index onto layer 2 at the same spot, with a fresh id and the given type,
    /// action and delay, then sets both originals to Fade. In visual mode the other piece moves
    /// onto the first piece's goal position so it fades where the merged piece appears.
    /// </summary>
    void MixCreate(int index, int otherIndex, BlockType blockType, CellActionType cellActionType = CellActionType.ExplodeMatch, float actionDelay = 0f)
    {
        Cell cell = state.GetCell(index);
        Cell otherCell = state.GetCell(otherIndex);


        Cell newPower = cell.Clone();
        Int3 pos = state.IndexToPosition(index);
        pos.z = 2;

        newPower.id = CellIdGenerator.GetId();
        newPower.blockType = blockType;
        newPower.action = cellActionType;

        newPower.actionDelay = actionDelay;

        state.SetCell(pos, newPower);

        cell.action = CellActionType.Fade;
        state.SetCell(index, cell);

        otherCell.action = CellActionType.Fade;
		if (state.visual )
		{
			otherCell.visualData.currentPosition = otherCell.visualData.goalPosition = cell.visualData.goalPosition;
		}
		
        state.SetCell(otherIndex, otherCell);

        FreeCellAbove(otherIndex);
    }

    bool MixSuperCandySuperCandy(int index, int otherIndex)
    {
        // The uber candy activates after 0.01; the other combines use the defaults of ExplodeMatch
        // with no delay.
        MixCreate(index, otherIndex, BlockType.UberSuperCandy, CellActionType.ActivateSuperCandy, 0.01f);
        state.PlaySound(SoundEvent.MixSuperCandySuperCandy);

        return true;
    }

    bool MixStripesStripes(int index, int otherIndex)
    {
        MixCreate(index, otherIndex, BlockType.PlusStriped);
        state.PlaySound(SoundEvent.MixStripesStripes);
        return true;
    }

    bool MixStripesBomb(int index, int otherIndex)
    {
        MixCreate(index, otherIndex, BlockType.BigCross);
        state.PlaySound(SoundEvent.MixBombStripes);
        return true;
    }

    /// <summary>
    /// Finds which index holds the super candy and turns it into the variant for the partner's
    /// type: Normal or ExtraSteps give SuperCandy, Bomb gives SuperCandyBomb and stripes give
    /// SuperCandyStripe. The partner's color is stored in value. The two pieces then trade board
    /// slots, and in visual mode their positions are swapped too, so each is drawn at its new slot
    /// at once.
    /// </summary>
    bool MixSuperCandyColor(int index, int otherIndex)
    {
        int candyindex, otherindex;

        Cell candyCell = state.GetCell(index);
        if (candyCell.blockType == BlockType.SuperCandy)
        {
            candyindex = index;
            otherindex = otherIndex;
        }
        else
        {
            candyindex = otherIndex;
            otherindex = index;
        }

        Cell otherCell = state.GetCell(otherindex);
        Cell cell = state.GetCell(candyindex);
        byte originalColor = (byte)otherCell.color;
        switch (otherCell.blockType)
        {
            case BlockType.Normal:
            case BlockType.ExtraSteps:
                cell.blockType = BlockType.SuperCandy;
                break;
            case BlockType.Bomb:
                cell.blockType = BlockType.SuperCandyBomb;
                break;
            case BlockType.HorizontalStriped:
            case BlockType.VerticalStriped:
                cell.blockType = BlockType.SuperCandyStripe;
                break;
        }
        cell.value = originalColor;
        cell.action = CellActionType.ActivateSuperCandy;
        cell.actionDelay = 0.1f;
        otherCell.action = CellActionType.None;


		if (state.visual )
		{
			UnityEngine.Vector3 goalPosition = otherCell.visualData.goalPosition;

			otherCell.visualData.currentPosition = otherCell.visualData.goalPosition = cell.visualData.goalPosition;
			cell.visualData.currentPosition = cell.visualData.goalPosition = goalPosition;
		}

        state.SetCell(otherindex, cell);
        state.SetCell(candyindex, otherCell);
        state.PlaySound(SoundEvent.MixSupercandyNormal);
        return true;
    }

    bool MixBombBomb(int index, int otherIndex)
    {
        MixCreate(index, otherIndex, BlockType.SuperBomb);
        return true;
    }

    /// <summary>
    /// Gives the movable piece one Int3.up from otherIndex the current step, so BoardActionMatch3's
    /// non-visual scan checks it again. Out-of-bounds, empty or unmovable cells are left alone.
    /// </summary>
    void FreeCellAbove(int otherIndex)
    {
        Int3 otherInd = state.IndexToPosition(otherIndex) + Int3.up;

        if (state.InBounds(otherInd))
        {
            Cell above = state.GetCell(otherInd);
            if ((!above.IsEmpty()) && (above.IsMovable()))
            {
                above.step = (sbyte)state.goal.stepsMoved;
                state.SetCell(otherInd, above);
            }
        }
    }

    public BoardState outState
    {
        get
        {
            return state;
        }
    }
}
