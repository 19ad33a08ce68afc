/*
 * Rotates the flagged Normal pieces in the top four rows of layer 1 as one group about a pivot,
 * then slides the group until it touches the top row and sits on the board. Execute collects and
 * clears those pieces, rotates their offsets by command.rotation degrees about z, moves the pivot
 * until the shape fits, then writes each piece to its new cell. In a visual state it also sets
 * each piece's target position.
 */
using UnityEngine;

public class BoardActionRotate : IBoardAction
{
	public static float INIT_SPEED = 0.2f;

	private BoardCommandRotate command;

	private BoardState state;

	public BoardActionRotate(BoardCommandRotate command)
	{
		this.command = command;
	}

	public bool Execute(BoardState sourceState)
	{
		state = sourceState;
		// The first pass only counts matching cells, so the arrays below can be sized exactly.
		int num = 0;
		int z = 1;
		for (int i = state.height - 4; i < state.height; i++)
		{
			for (int num2 = state.width - 1; num2 >= 0; num2--)
			{
				if (!state.IsEmpty(num2, i, z))
				{
					Cell cell = state.GetCell(num2, i, z);
					if (CanBeRotated(cell) && cell.flag)
					{
						num++;
					}
				}
			}
		}
		Int3[] array = new Int3[num];
		Cell[] array2 = new Cell[num];
		int index = 0;
		bool flag = false;
		int num3 = 0;
		int num4 = 0;
		for (int j = state.height - 4; j < state.height; j++)
		{
			for (int num5 = state.width - 1; num5 >= 0; num5--)
			{
				if (!state.IsEmpty(num5, j, z))
				{
					Cell cell2 = state.GetCell(num5, j, z);
					if (!CanBeRotated(cell2) || !cell2.flag)
					{
						continue;
					}
					array[num4] = new Int3(num5, j, z);
					array2[num4] = cell2;
					state.SetCell(num5, j, z, Cell.Empty());
					// The pivot is the first match found: the lowest scanned row, and the
					// rightmost column, because columns are walked down from width-1.
					if (!flag)
					{
						flag = true;
						index = state.CellIndex(num5, j, z);
						num3 = num5;
					}
					num4++;
				}
			}
		}
		if (!flag)
		{
			return false;
		}
		Int3 int2 = state.IndexToPosition(index);
		Int3[] array3 = new Int3[num];
		for (int k = 0; k < array.Length; k++)
		{
			Int3 p = array[k];
			Cell cell3 = array2[k];
			Quaternion quaternion = Quaternion.Euler(0f, 0f, command.rotation);
			// The offset from the pivot is rotated about z; for example, 90 degrees turns (-1,0)
			// into about (0,-1).
			Int3 int3 = new Int3(quaternion * (p - int2).v3);
			if (state.visual)
			{
				cell3.visualData.goalPosition = int3.v3;
			}
			array3[k] = int3;
		}
		// Move the pivot down until no rotated piece lies above the top row.
		bool flag2 = false;
		while (!flag2)
		{
			flag2 = true;
			for (int l = 0; l < array3.Length; l++)
			{
				if ((array3[l] + int2).y > state.height - 1)
				{
					int2.y--;
					flag2 = false;
					break;
				}
			}
		}
		// Then move it up until some piece sits exactly on the top row; pushing the pivot past the
		// top fails.
		bool flag3 = false;
		while (!flag3)
		{
			for (int m = 0; m < array3.Length; m++)
			{
				if ((array3[m] + int2).y == state.height - 1)
				{
					flag3 = true;
					break;
				}
			}
			if (flag3)
			{
				continue;
			}
			int2.y++;
			if (int2.y > state.height - 1)
			{
				return false;
			}
		}
		// Shift left until some piece lands in the pivot's original column.
		flag3 = false;
		while (!flag3)
		{
			for (int n = 0; n < array3.Length; n++)
			{
				if ((array3[n] + int2).x == num3)
				{
					flag3 = true;
					break;
				}
			}
			if (flag3)
			{
				continue;
			}
			int2.x--;
			if (int2.x < -state.width - 1)
			{
				return false;
			}
		}
		// Shift right until no piece has a negative x.
		flag3 = false;
		while (!flag3)
		{
			flag3 = true;
			for (int num6 = 0; num6 < array3.Length; num6++)
			{
				if ((array3[num6] + int2).x < 0)
				{
					flag3 = false;
					break;
				}
			}
			if (flag3)
			{
				continue;
			}
			int2.x++;
			if (int2.x > state.width - 1)
			{
				return false;
			}
		}
		// Placement fails on the first out-of-bounds or occupied target; pieces written before
		// that stay in place.
		for (int num7 = 0; num7 < array3.Length; num7++)
		{
			if (!state.InBounds(array3[num7] + int2))
			{
				return false;
			}
			if (!state.IsEmpty(array3[num7] + int2))
			{
				return false;
			}
			Cell cell4 = array2[num7];
			if (state.visual)
			{
				cell4.visualData.goalPosition = (array3[num7] + int2).v3;
				cell4.visualData.speed = INIT_SPEED;
				cell4.visualData.stopTime = 0f;
			}
			state.SetCell(array3[num7] + int2, cell4);
		}
		return true;
	}

	public BoardState outState
	{
		get
		{
			return state;
		}
	}

	private bool CanBeRotated(Cell cell)
	{
		if (cell.blockType == BlockType.Normal)
		{
			return true;
		}
		return false;
	}
}
