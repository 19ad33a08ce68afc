/*
 * Swaps the two cells named by the command and stamps both with the step counter after advancing
 * it. When visuals are on, it puts each cell at the other's on-screen position with zero speed.
 * Execute always returns true and edits the given state in place.
 */
using UnityEngine;

public class BoardActionOver : IBoardAction {
	private BoardCommandOver command;
	private BoardState state;

	public BoardActionOver( BoardCommandOver command ) {
		this.command = command;
	}

	public static float INIT_SPEED = 0.2f;

	public bool Execute( BoardState sourceState ) {
		state = sourceState;

		state.goal.AdvanceStep();

		Cell initialCell = state.GetCell( command.cellIndex );
		Cell secondCell = state.GetCell( command.otherCellIndex );

		secondCell.step = initialCell.step = (sbyte)state.goal.stepsMoved;

		if ( state.visual ) {
			// Saved first because the next line overwrites initialCell's goal position.
			Vector3 tmp = initialCell.visualData.goalPosition;

			secondCell.visualData.speed = initialCell.visualData.speed = 0; 
			initialCell.visualData.currentPosition = initialCell.visualData.goalPosition = secondCell.visualData.currentPosition;
			secondCell.visualData.currentPosition = secondCell.visualData.goalPosition = tmp; 
		}
		
		state.SetCell( command.cellIndex, secondCell );
		state.SetCell( command.otherCellIndex, initialCell );
		
		return true;
	}

	public BoardState outState {
		get {
			return state;
		}
	}

	bool CanBeRotated( Cell cell ) {
		switch ( cell.blockType ) {
			case BlockType.Normal:
				return true;
		}

		return false;
	}
}
