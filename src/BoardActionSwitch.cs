/*
 * Swaps the pieces at two cell indices as a switch move. It rejects the swap when both cells are
 * empty, either is caged, a barrier line lies between them, either has connections or either
 * cannot move. In a visual state it also trades the pieces' on-screen positions.
 */
using UnityEngine;

public class BoardActionSwitch : IBoardAction
{
	public static float INIT_SPEED = 0.2f;

	private BoardCommandSwitch command;

	private BoardState state;

	public BoardActionSwitch(BoardCommandSwitch command)
	{
		this.command = command;
	}

	public bool Execute(BoardState sourceState)
	{
		state = sourceState;
		// These step and expansion flags are set before any check, so they stay set even when
		// Execute returns false.
		state.possibleStep = false;
		state.goal.AdvanceStep();
		state.expandBubblegum = true;
		state.expandIce = true;
		Cell cell = state.GetCell(command.cellIndex);
		cell.actionDelay = command.delay;
		Cell cell2 = state.GetCell(command.otherCellIndex);
		cell2.actionDelay = command.delay;
		// Both cells get the same delay and the step count taken after advancing.
		cell2.step = (cell.step = (sbyte)state.goal.stepsMoved);
		if (cell.IsEmpty() && cell2.IsEmpty())
		{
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
		if (cell.connections != 0 || cell2.connections != 0)
		{
			return false;
		}
		if (!cell.IsMovable() || !cell2.IsMovable())
		{
			return false;
		}
		// An empty first cell has no visual; the other piece just snaps to the first index's
		// position.
		if (state.visual && cell.visualData == null)
		{
			cell2.visualData.currentPosition = (cell2.visualData.goalPosition = state.IndexToPosition(command.cellIndex).v3);
		}
		else if (state.visual)
		{
			Vector3 goalPosition = cell.visualData.goalPosition;
			if (cell2.visualData != null)
			{
				// Both pieces get zero speed, and each one's current and goal positions become the
				// other's old spot.
				cell2.visualData.speed = (cell.visualData.speed = 0f);
				cell.visualData.currentPosition = (cell.visualData.goalPosition = cell2.visualData.currentPosition);
				cell2.visualData.currentPosition = (cell2.visualData.goalPosition = goalPosition);
			}
			else
			{
				cell.visualData.currentPosition = (cell.visualData.goalPosition = state.IndexToPosition(command.otherCellIndex).v3);
			}
		}
		state.SetCell(command.cellIndex, cell2);
		state.SetCell(command.otherCellIndex, cell);
		return true;
	}

	public BoardState outState
	{
		get
		{
			return state;
		}
	}
}
