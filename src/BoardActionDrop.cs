/*
 * Advances one simulation step of falling and per-piece actions on a BoardState. Execute sweeps
 * every cell on layers 0 to 2, starting from the edge gravity points to, and calls Drop for each.
 * Drop first tries to feed new pieces at the entry edge. It then resolves a piece's pending
 * action: countdown, death, cage or ice breaking, eating or exploding. Otherwise it moves the
 * piece along gravity, into a portal, onto food or past a lighter piece. Per-pass state lives in
 * fields that Execute resets: the moved flag it returns, a per-lane reverse-gravity mask that lets
 * later pieces in a lane rise behind a rising piece, and the connected group Drop last gathered.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BoardActionDrop : IBoardAction
{
	/// <summary>
	/// Cells of the connected group around the piece Drop is handling, filled only when that piece
	/// has connections. Entries pair by index with groupPositions, and both keep the previous group
	/// when a loose piece follows.
	/// </summary>
	public List<Cell> group;

	/// <summary>
	/// Board positions of the group members, index-aligned with group, so group[i] sits at
	/// groupPositions[i].
	/// </summary>
	public List<Int3> groupPositions;

	/// <summary>
	/// One flag per lane along gravity: columns indexed by x when gravity is vertical, rows indexed
	/// by y when it is horizontal. A set flag makes later loose pieces in that lane move against
	/// gravity during this pass.
	/// </summary>
	private bool[] reverseMask;

	private BoardState state;

	private BoardCommandDrop command;
	
	private System.Random rnd;

	/// <summary>
	/// Set by any board change, or by an animation still running, during a pass; Execute returns
	/// it.
	/// </summary>
	private bool moved;

	/// <summary>
	/// Set once a connected piece is handling EatSushi in this pass. After that, a sushi resting on
	/// a connected duck is not eaten until a later pass.
	/// </summary>
	private bool skipSushi;

	/// <summary>
	/// Lets a piece fall past several open cells in one step. It is on for one game type whatever
	/// the command says.
	/// </summary>
	private bool fastDrop
	{
		get
		{
			return ServerData.gameType == GameType.DinnerPop || this.command.fastDrop;
		}
	}

	private bool fastFeed
	{
		get
		{
			return this.command.fastFeed;
		}
	}

	private bool visualRotating
	{
		get
		{
			return this.state.visual && this.state.isRotating;
		}
	}

	public BoardActionDrop(BoardCommandDrop command)
	{
		this.command = command;
	}

	/// <summary>
	/// Runs one pass over the board and reports whether anything changed. Gravity must be a unit
	/// step on one axis; any other value leaves the board untouched and returns false.
	/// </summary>
	public bool Execute(BoardState originalState)
	{
		this.moved = false;
		this.state = originalState;
		// Sized for the longer side so both column and row indices fit, whichever axis gravity
		// uses.
		this.reverseMask = new bool[Mathf.Max(this.state.width, this.state.height)];
		this.skipSushi = false;
		// Each branch starts at the edge gravity points to, so a piece nearer that edge has
		// already fallen and freed its cell before the one behind it is handled. For gravity (0,
		// -1) on a 9-high board, row 0 is swept first and row 8 last, with layers 0, 1 and 2 of
		// each cell in that order.
		if (this.state.gravity.y == -1)
		{
			for (int i = 0; i < this.state.height; i++)
			{
				for (int j = 0; j < this.state.width; j++)
				{
					for (int k = 0; k < 3; k++)
					{
						this.Drop(j, i, k);
					}
				}
			}
		}
		else if (this.state.gravity.y == 1)
		{
			for (int l = this.state.height - 1; l >= 0; l--)
			{
				for (int m = 0; m < this.state.width; m++)
				{
					for (int n = 0; n < 3; n++)
					{
						this.Drop(m, l, n);
					}
				}
			}
		}
		else if (this.state.gravity.x == -1)
		{
			for (int num = 0; num < this.state.width; num++)
			{
				for (int num2 = this.state.height - 1; num2 >= 0; num2--)
				{
					for (int num3 = 0; num3 < 3; num3++)
					{
						this.Drop(num, num2, num3);
					}
				}
			}
		}
		else if (this.state.gravity.x == 1)
		{
			for (int num4 = this.state.width - 1; num4 >= 0; num4--)
			{
				for (int num5 = this.state.height - 1; num5 >= 0; num5--)
				{
					for (int num6 = 0; num6 < 3; num6++)
					{
						this.Drop(num4, num5, num6);
					}
				}
			}
		}
		return this.moved;
	}

	/// <summary>
	/// Fills a run of empty cells at once from the entry edge, meaning the cell whose neighbour
	/// against gravity lies off the board. It walks along gravity over masked cells to the deepest
	/// reachable open cell, then walks back feeding each open cell until one is not open. Only
	/// layer 1 is fed. Feeding stops during a visual rotation or while the state is not
	/// readyToFeed.
	/// </summary>
	private bool FastFeedCell(int x, int y, int z)
	{
		bool result = false;
		if (!this.state.stopFeed && Mathf.RoundToInt((float)z) == 1)
		{
			Int3 @int = new Int3(x, y, z);
			Int3 int2 = @int;
			// A barrier line across the entry of this cell blocks feeding entirely.
			if (this.state.HasBarrierLineBetween(@int - this.state.gravity, @int))
			{
				return false;
			}
			// Only entry-edge cells feed; inner cells return false here and are left to normal
			// falling.
			if (!this.state.InBounds(@int - this.state.gravity))
			{
				while (this.state.InBounds(@int))
				{
					if (this.state.IsMasked(@int.x, @int.y))
					{
						@int += this.state.gravity;
					}
					else
					{
						if (this.state.HasBarrierLineBetween(@int - this.state.gravity, @int))
						{
							break;
						}
						if (!this.PositionAvailable(@int))
						{
							break;
						}
						int2 = @int;
						@int += this.state.gravity;
					}
				}
				// Restart from the deepest open cell found. If none was found, int2 still holds
				// the entry cell, and the loop below feeds nothing.
				@int = int2;
				while (this.PositionAvailable(@int))
				{
					if (this.state.isRotating && this.state.visual)
					{
						break;
					}
					if (!this.state.readyToFeed)
					{
						break;
					}
					this.state.FeedCell(Mathf.RoundToInt((float)@int.x), Mathf.RoundToInt((float)@int.y));
					this.moved = true;
					result = true;
					@int -= this.state.gravity;
				}
				return result;
			}
		}
		return false;
	}

	/// <summary>
	/// Feeds a single piece into the first unmasked cell on the entry path and leaves it to fall on
	/// later passes. It returns true and sets moved whenever that cell is empty, even when rotation
	/// or readyToFeed held the feed back. The pass then still counts as busy, and Drop skips the
	/// slot.
	/// </summary>
	private bool FeedCell(int x, int y, int z)
	{
		if (!this.state.stopFeed && Mathf.RoundToInt((float)z) == 1)
		{
			Int3 @int = new Int3(x, y, z);
			if (!this.state.InBounds(@int - this.state.gravity))
			{
				while (this.state.InBounds(@int))
				{
					if (this.state.IsMasked(@int.x, @int.y))
					{
						@int += this.state.gravity;
					}
					else
					{
						if (this.state.HasBarrierLineBetween(@int - this.state.gravity, @int))
						{
							return false;
						}
						if (this.state.IsEmpty(@int))
						{
							if (!this.state.isRotating || !this.state.visual)
							{
								if (this.state.readyToFeed)
								{
									this.state.FeedCell(Mathf.RoundToInt((float)@int.x), Mathf.RoundToInt((float)@int.y));
								}
							}
							this.moved = true;
							return true;
						}
						break;
					}
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Handles one board slot per pass, in a fixed order. Feeding, masked slots and empty slots
	/// return early. Lane reverse flags are then updated, and pending deaths, overlays, countdowns
	/// and actions are resolved. Only a layer 1 piece with nothing else to do reaches the movement
	/// code, which tries in turn a fall, eating, portal wrap, heavy swap, landing bounce and exit.
	/// </summary>
	private void Drop(int x, int y, int z)
	{
		// No feeding while the board is visually rotating; the slot is handled as an ordinary cell
		// instead.
		if (!this.visualRotating)
		{
			if (this.fastFeed)
			{
				if (this.FastFeedCell(x, y, z))
				{
					return;
				}
			}
			else if (this.FeedCell(x, y, z))
			{
				return;
			}
		}
		Int3 @int = new Int3(x, y, z);
		// A masked slot holds no piece. On layer 1, a barrier on its far side ends any upward push
		// in this lane.
		if (this.state.IsMasked(x, y))
		{
			if (z == 1 && this.state.HasBarrierLineBetween(@int, @int + this.state.gravity))
			{
				this.RemoveReverseGravity(x, y);
			}
			return;
		}
		if (this.state.IsEmpty(x, y, z))
		{
			// An open layer 1 slot breaks the chain of pieces pushed against gravity, so the lane
			// flag is cleared.
			if (z == 1 && this.BonusPositionAvailable(new Int3(x, y, z)))
			{
				this.RemoveReverseGravity(x, y);
			}
			return;
		}
		Cell cell = this.state.GetCell(x, y, z);
		// Pieces that cannot travel (immovable, caged, heavy or behind a barrier) also end the
		// push, so pieces after them in the lane fall normally.
		if (z == 1 && (!cell.IsMovable() || this.state.IsCaged(x, y) || cell.IsHeavy() || this.state.HasBarrierLineBetween(@int, @int + this.state.gravity)))
		{
			this.RemoveReverseGravity(x, y);
		}
		// Gathered before any branch runs, so every later check for this piece sees the whole
		// group at its current positions.
		if (cell.connections != 0)
		{
			this.group = new List<Cell>();
			this.groupPositions = new List<Int3>();
			this.state.GetConnectedGroup(new Int3(x, y, z), this.group, this.groupPositions);
		}
		Int3 gravity = this.state.gravity;
		// A reverse-gravity piece moves against gravity and marks its lane, so pieces visited
		// after it in the same lane, those in its path, are carried along.
		if (cell.ReverseGravity() && !this.state.IsCaged(x, y))
		{
			gravity *= -1;
			this.ReverseGravity(x, y);
		}
		else if (this.ShouldReverseGravity(x, y))
		{
			// Groups are never carried by the push. The flag is cleared in every member's lane,
			// and the group keeps normal gravity.
			if (cell.connections != 0)
			{
				for (int i = 0; i < this.groupPositions.Count; i++)
				{
					this.RemoveReverseGravity(this.groupPositions[i].x, this.groupPositions[i].y);
				}
			}
			else
			{
				gravity *= -1;
			}
		}
		// A dead piece is removed once its delay has run down to 0.01 or less.
		if (cell.action == CellActionType.Dead && cell.actionDelay <= 0.01f)
		{
			if (cell.blockType == BlockType.ChocolateCage || cell.blockType == BlockType.Chocolate)
			{
				this.state.expandBubblegum = false;
			}
			if (cell.blockType == BlockType.ExpandingIce)
			{
				this.state.expandIce = false;
			}
			// Flagged pieces are group members already counted through another member, so goal
			// counting and the bonus advance happen once per group.
			if (!cell.flag)
			{
				this.state.goal.Collected(cell);
			}
			this.state.SetCell(x, y, z, Cell.Empty());
			if (z == 1 && !cell.flag)
			{
				this.AdvanceBonus(x, y);
			}
			this.moved = true;
			return;
		}
		// Layer 2 holds overlays on top of a piece. When the piece below is gone, AdvanceBonus
		// moves the overlay down or starts a spawner.
		if (z == 2)
		{
			if (this.state.IsEmpty(x, y, 1))
			{
				if (this.AdvanceBonus(x, y))
				{
					this.moved = true;
					return;
				}
			}
			else if (cell.blockType != BlockType.Cage && cell.blockType != BlockType.Ice && cell.action == CellActionType.None)
			{
				Cell cellBelow = this.state.GetCell(x, y, 1);
				// Wait while the piece below still counts down or explodes before advancing the
				// overlay.
				if (cellBelow.actionDelay > 0f || cellBelow.IsExploding())
				{
					return;
				}
				if (this.AdvanceBonus(x, y))
				{
					this.moved = true;
					return;
				}
			}
		}
		// Countdown. In a visual state it runs with frame time; otherwise the whole delay is used
		// up in one pass. Every piece except ExplodeBadabing waits out the step; that one goes on,
		// so its own timing rule can cut the wait short.
		if (cell.actionDelay > 0f)
		{
			cell.actionDelay -= ((!this.state.visual) ? cell.actionDelay : UnityEngine.Time.deltaTime);
			this.state.SetCell(x, y, z, cell);
			this.moved = true;
			if (cell.action != CellActionType.ExplodeBadabing)
			{
				return;
			}
		}
		switch (cell.action)
		{
		// These actions last only for their delay and then clear.
		case CellActionType.Appear:
		case CellActionType.PortalExpand:
			cell.action = CellActionType.None;
			this.state.SetCell(x, y, z, cell);
			this.moved = true;
			return;
		case CellActionType.CreateInCell:
			cell.action = CellActionType.None;
			this.state.SetCell(x, y, z, cell);
			this.moved = true;
			return;
		// The source copy of a piece that entered a portal. Its clone already sits past the exit
		// portal, so this copy is dropped.
		case CellActionType.WrapThroughPortal:
			this.state.SetCell(x, y, z, Cell.Empty());
			this.moved = true;
			return;
		case CellActionType.DuckReachedGoal:
		case CellActionType.PizzaReleased:
		case CellActionType.Fade:
			// Only the unflagged member that starts the fade flags the others, so the group counts
			// toward the goal once when all members die.
			if (!cell.flag && cell.connections != 0)
			{
				for (int j = 0; j < this.group.Count; j++)
				{
					if (cell.id != this.group[j].id)
					{
						Cell cell2 = this.group[j];
						cell2.flag = true;
						this.state.SetCell(this.groupPositions[j], cell2);
					}
				}
			}
			cell.score = (ushort)ScoringFactory.Get().GetScore(cell, 1);
			cell.actionDelay = LevelData.DEAD_DELAY;
			cell.action = CellActionType.Dead;
			this.state.SetCell(x, y, z, cell);
			this.moved = true;
			return;
		case CellActionType.BreakCage:
		case CellActionType.BreakCageFromSuperCandy:
		case CellActionType.BreakCageFromSuperCandySpecial:
		case CellActionType.BreakCageFromLine:
		case CellActionType.BreakCageFromBomb:
		{
			// Breaking a cage acts on the layer 2 overlay. Ice with more than one layer loses a
			// layer through IceAdvance and keeps holding the piece (flag); anything else is set to
			// explode as a match.
			Cell cell3 = this.state.GetCell(x, y, 2);
			bool flag = false;
			if (cell3.blockType == BlockType.Ice || cell3.blockType == BlockType.ExpandingIce)
			{
				if (cell3.value > 1)
				{
					flag = true;
					cell3.action = CellActionType.IceAdvance;
					this.moved = true;
				}
			}
			if (!flag)
			{
				cell3.action = CellActionType.ExplodeMatch;
			}
			cell3.actionDelay = 0.01f;
			this.state.SetCell(x, y, 2, cell3);
			switch (cell.action)
			{
			case CellActionType.BreakCage:
			case CellActionType.BreakCageFromSuperCandy:
			case CellActionType.BreakCageFromLine:
			case CellActionType.BreakCageFromBomb:
				if (cell.blockType == BlockType.Pizza && !flag)
				{
					cell.action = CellActionType.PizzaReleased;
					cell.action = CellActionType.None;
					cell.actionDelay = LevelData.BREAK_CAGE_TIME;
					this.state.SetCell(x, y, z, cell);
					this.moved = true;
					this.state.PlaySound(SoundEvent.PizzaReleased, 1f, 0f);
				}
				else
				{
					cell.action = CellActionType.None;
				}
				break;
			// A cage broken by a special super candy lets a matchable piece explode. A pizza
			// instead leaves like a duck reaching its goal, one second scaled by timeM later.
			case CellActionType.BreakCageFromSuperCandySpecial:
				if (cell.IsMatchable() && !flag)
				{
					cell.action = CellActionType.ExplodeWait;
				}
				else if (cell.blockType == BlockType.Pizza && !flag)
				{
					cell.action = CellActionType.DuckReachedGoal;
					cell.actionDelay = 1f * ServerData.timeM;
					this.state.SetCell(x, y, z, cell);
					this.moved = true;
				}
				else
				{
					cell.action = CellActionType.None;
				}
				break;
			}
			// The piece keeps the action the inner switch chose and leaves this step with a short
			// delay.
			cell.actionDelay = 0.01f;
			this.state.SetCell(x, y, z, cell);
			this.moved = true;
			// The sound follows the overlay type, which the action changes above leave intact.
			if (cell3.blockType == BlockType.Cage)
			{
				this.state.PlaySound(SoundEvent.CageBreak, 1f, 0f);
			}
			else if (cell3.blockType == BlockType.Ice)
			{
				this.state.PlaySound(SoundEvent.IceBreak, 1f, 0f);
			}
			return;
		}
		case CellActionType.IceAdvance:
		case CellActionType.WaffleAdvance:
			cell.action = CellActionType.None;
			// Takes one layer off the ice or waffle overlay; a waffle layer also counts toward the
			// goal.
			cell.value--;
			if (cell.blockType == BlockType.Waffle)
			{
				this.state.goal.CollectOverWaffle(1);
			}
			this.state.SetCell(x, y, z, cell);
			this.moved = true;
			if (cell.blockType == BlockType.Waffle)
			{
				this.state.PlaySound(SoundEvent.WaffleAdvance, 1f, 0f);
			}
			else if (cell.blockType == BlockType.Ice)
			{
				this.state.PlaySound(SoundEvent.IceAdvance, 1f, 0f);
			}
			return;
		case CellActionType.IceExpand:
			cell.action = CellActionType.None;
			this.state.SetCell(x, y, z, cell);
			this.moved = true;
			return;
		case CellActionType.JellyAdvance:
			cell.action = CellActionType.None;
			this.state.PlaySound(SoundEvent.JellyAdvance, 1f, 0f);
			cell.value--;
			this.state.goal.CollectOverJelly(1);
			this.state.SetCell(x, y, z, cell);
			this.moved = true;
			return;
		case CellActionType.EatSushi:
		{
			// When a connected piece is eating, skipSushi is set, which keeps connected ducks from
			// eating another sushi later in this pass.
			if (cell.connections > 0)
			{
				this.skipSushi = true;
			}
			Cell cell4 = this.state.GetCell(x, y, 2);
			// The piece keeps EatSushi until the eaten food on layer 2 has died and been cleared,
			// then goes idle. The case breaks instead of returning, so the piece still reaches the
			// code below.
			if (cell4.IsEmpty())
			{
				cell.action = CellActionType.None;
				this.state.SetCell(x, y, z, cell);
			}
			this.moved = true;
			break;
		}
		case CellActionType.ExplodeBadabing:
		{
			// DateTime.Now is wall-clock time. Once more than EXPLODE_BADABING_TIME seconds have
			// passed since the last recorded explosion, the remaining delay is dropped. Only a
			// visual state records lastBadabing.
			TimeSpan timeSpan = DateTime.Now - this.state.lastBadabing;
			if (timeSpan.TotalSeconds > LevelData.EXPLODE_BADABING_TIME)
			{
				cell.actionDelay = 0f;
			}
			if (cell.actionDelay <= 0f)
			{
				if (this.state.visual)
				{
					this.state.ExplodeCell(this.state.CellIndex(x, y, z), 0.01f, CellActionType.Explode);
					this.state.lastBadabing = DateTime.Now;
				}
				else
				{
					this.state.ExplodeCell(this.state.CellIndex(x, y, z), 0.01f, CellActionType.Explode);
				}
				this.moved = true;
			}
			break;
		}
		case CellActionType.BadabingSpecial:
		{
			if (rnd == null){
				rnd = new System.Random();
			}
			this.state.goal.AdvanceStep();
			// Next(80) yields 0 to 79. Values 0 to 39 give a bomb, 40 to 59 a horizontal striped
			// piece and 60 to 79 a vertical striped piece, so a bomb is twice as likely as either
			// stripe.
			int num = rnd.Next(80);
			BlockType blockType = BlockType.Normal;
			if (num < 40)
			{
				blockType = BlockType.Bomb;
			}
			else if (num < 60)
			{
				blockType = BlockType.HorizontalStriped;
			}
			else if (num < 80)
			{
				blockType = BlockType.VerticalStriped;
			}
			else
			{
				blockType = BlockType.SuperCandy;
			}
			cell.blockType = blockType;
			// A caged piece first breaks its cage through the special action; an uncaged one waits
			// to explode.
			if (blockType != BlockType.SuperCandy)
			{
				if (this.state.IsCaged(x, y))
				{
					cell.action = CellActionType.BreakCageFromSuperCandySpecial;
				}
				else
				{
					cell.action = CellActionType.ExplodeWait;
				}
			}
			else
			{
				cell.action = CellActionType.None;
			}
			this.state.SetCell(x, y, z, cell);
			this.moved = true;
			return;
		}
		}
		// Exploding pieces, including those passed on from the badabing case, become dead pieces
		// with a delay, and the Dead branch above removes them on a later pass.
		if (cell.IsExploding())
		{
			this.state.HandleCellBeforeDead(x, y, z, cell, 0f);
			Cell cell5 = this.state.GetCell(x, y, z);
			// HandleCellBeforeDead may replace the piece. A different id means it did, and the
			// replacement is left alone this pass.
			if (cell.id != cell5.id)
			{
				this.moved = true;
				return;
			}
			// Match and eaten explosions use DEAD_DELAY; every other explosion kind takes
			// DEAD_DELAY_CREATE_SPECIAL.
			if (cell.action != CellActionType.ExplodeMatch && cell.action != CellActionType.ExplodeEaten)
			{
				cell.actionDelay = LevelData.DEAD_DELAY_CREATE_SPECIAL;
			}
			else
			{
				cell.actionDelay = LevelData.DEAD_DELAY;
			}
			// The original action is kept for ExplodeNeighbors, because the stored piece is
			// already Dead.
			CellActionType action = cell.action;
			cell.action = CellActionType.Dead;
			this.state.SetCell(x, y, z, cell);
			if (cell.ShouldExplodeNeighbors())
			{
				this.state.ExplodeNeighbors(x, y, z, 0.1f * ServerData.timeM, action);
			}
			this.moved = true;
		}
		else if (z == 1)
		{
			if (cell.action == CellActionType.ActivateSuperCandy)
			{
				if (cell.blockType == BlockType.UberSuperCandy)
				{
					this.state.PlaySound(SoundEvent.UberSuperCandyActivate, 1f, 0f);
					this.state.ExplodeCell(this.state.CellIndex(x, y, z), LevelData.UBERSUPER_ACTIVATE_DELAY, CellActionType.ExplodeUpa);
				}
				else
				{
					this.state.PlaySound(SoundEvent.SuperCandyActivate, 1f, 0f);
					// The delay is 12 times SUPERCANDY_DISTANCE_DELAY_FACTOR times 0.7, that is
					// 8.4 times the factor.
					float timeScale = 12f;
					this.state.ExplodeCell(this.state.CellIndex(x, y, z), timeScale * LevelData.SUPERCANDY_DISTANCE_DELAY_FACTOR * 0.7f, CellActionType.ExplodeUpa);
				}
				this.moved = true;
				return;
			}
			else if (cell.blockType == BlockType.Pizza && cell.color == Colors.Pizza && !this.state.IsCaged(x, y))
			{
				// flag2 marks a group that cannot be released: this piece is a hidden part of a
				// big piece, or some member is caged. A blocked group falls through to normal
				// movement.
				bool flag2 = false;
				if (cell.connections != 0)
				{
					if (cell.IsInvisiblePartOfBig())
					{
						flag2 = true;
					}
					else
					{
						foreach (Int3 current in this.groupPositions)
						{
							if (this.state.IsCaged(current))
							{
								flag2 = true;
								break;
							}
						}
					}
				}
				// A single pizza is released after 0.5 seconds scaled by timeM; an unblocked group
				// releases every member with the same delay.
				if (cell.connections == 0)
				{
					cell.action = CellActionType.PizzaReleased;
					cell.actionDelay = 0.5f * ServerData.timeM;
					this.state.SetCell(x, y, z, cell);
					this.moved = true;
					return;
				}
				else if (!flag2)
				{
					for (int k = 0; k < this.group.Count; k++)
					{
						Cell cell6 = this.group[k];
						cell6.action = CellActionType.PizzaReleased;
						cell6.actionDelay = 0.5f * ServerData.timeM;
						this.state.SetCell(this.groupPositions[k], cell6);
						this.moved = true;
					}
					return;
				}
			}
			// In a non-visual state a caged piece never moves. In a visual state it may still
			// travel while its drawn position lags its goal, but it cannot start a move once it is
			// there.
			if (cell.IsMovable() && (this.state.visual || !this.state.IsCaged(x, y)) && (!this.state.IsCaged(x, y) || cell.visualData.currentPosition != cell.visualData.goalPosition))
			{
				if (this.state.visual)
				{
					// During rotation, a piece at rest holds still but keeps moved set, so passes
					// continue.
					if (this.state.isRotating && cell.visualData.currentPosition == cell.visualData.goalPosition)
					{
						this.moved = true;
						return;
					}
					// stopTime 0 means the piece is in flight rather than bouncing. It
					// accelerates, with a separate rate when rising, is clamped between MIN_SPEED
					// and TOP_SPEED, and steps toward its goal by speed times frame time.
					if (cell.visualData.stopTime == 0f && cell.visualData.currentPosition != cell.visualData.goalPosition)
					{
						if (cell.ReverseGravity())
						{
							cell.visualData.speed += LevelData.ACCELERATION_UP * UnityEngine.Time.deltaTime;
						}
						else
						{
							cell.visualData.speed += LevelData.ACCELERATION * UnityEngine.Time.deltaTime;
						}
						cell.visualData.speed = Mathf.Clamp(cell.visualData.speed, LevelData.MIN_SPEED, LevelData.TOP_SPEED);
						Vector3 vector = (cell.visualData.goalPosition - cell.visualData.currentPosition).normalized;
						Vector3 vector2 = cell.visualData.currentPosition + vector * cell.visualData.speed * UnityEngine.Time.deltaTime;
						cell.visualData.currentPosition = vector2;
						this.moved = true;
						// Arrival test: compares the distance from the new position with the
						// distance from a point 0.001 back along the travel direction. Short of or
						// exactly at the goal, the pass saves the piece and ends here. Once the
						// piece passes its goal, the point behind is closer, and the code plans
						// the next step without snapping the position.
						if ((cell.visualData.goalPosition - vector2).sqrMagnitude <= (cell.visualData.goalPosition - vector2 + vector * 0.001f).sqrMagnitude)
						{
							this.state.SetCell(x, y, z, cell);
							return;
						}
					}
				}
				// The target starts one step along this piece's gravity, which may be reversed.
				Int3 int2 = @int + gravity;
				bool flag3 = false;
				Int3 int3 = int2;
				bool flag4 = false;
				if (this.state.InBounds(int2))
				{
					// A duck or bunny on its own exit stays put when the exit's orientation
					// matches gravity: an even exit value pairs with vertical gravity, an odd one
					// with horizontal. For example, value 3 with gravity (1, 0) holds the piece.
					BlockType blockType2 = cell.blockType;
					if (blockType2 != BlockType.Duck)
					{
						if (blockType2 == BlockType.Bunny)
						{
							Cell cell7 = this.state.GetCell(@int.x, @int.y, 3);
							if (cell7.blockType == BlockType.BunnyExit && ((cell7.value % 2 == 0 && gravity.y != 0) || (cell7.value % 2 == 1 && gravity.x != 0)))
							{
								flag4 = true;
								int2 = @int;
							}
						}
					}
					else
					{
						Cell cell8 = this.state.GetCell(@int.x, @int.y, 3);
						if (cell8.blockType == BlockType.DuckExit && ((cell8.value % 2 == 0 && gravity.y != 0) || (cell8.value % 2 == 1 && gravity.x != 0)))
						{
							flag4 = true;
							int2 = @int;
						}
					}
				}
				// A piece that cannot pass masks keeps the adjacent target and skips the mask
				// hopping below.
				if (!cell.CanGoThroughMask())
				{
					flag4 = true;
				}
				if (!flag4)
				{
					// Fast drop hops over masked cells, then advances while the next cell is open
					// and no barrier lies between start and candidate. int3 remembers the last
					// good cell, so the target ends there, or at the adjacent cell if none was
					// open, which later checks reject.
					if (this.fastDrop)
					{
						bool flag5 = true;
						while (flag5)
						{
							while (this.state.InBounds(int2) && this.state.IsMasked(Mathf.RoundToInt((float)int2.x), Mathf.RoundToInt((float)int2.y)))
							{
								int2 += gravity;
							}
							if (this.state.InBounds(int2) && this.PositionAvailable(int2) && !flag3 && !this.state.HasBarrierLineBetween(@int, int2))
							{
								int3 = int2;
								int2 += gravity;
							}
							else
							{
								int2 = int3;
								flag5 = false;
							}
						}
					}
					else
					{
						// Normal drop only hops masked cells, so a piece falls one open cell per
						// pass but crosses a masked gap in one go.
						while (this.state.InBounds(int2) && this.state.IsMasked(Mathf.RoundToInt((float)int2.x), Mathf.RoundToInt((float)int2.y)))
						{
							int2 += gravity;
						}
					}
				}
				// After a heavy swap, postGoalDelay keeps the piece on its own cell until the
				// delay runs out.
				if (this.state.visual && cell.visualData.postGoalDelay > 0f)
				{
					cell.visualData.postGoalDelay -= UnityEngine.Time.deltaTime;
					this.state.SetCell(x, y, z, cell);
					this.moved = true;
					int2 = @int;
				}
				bool flag6 = true;
				// A bunny moving onto a live, uncaged carrot eats it. The carrot moves to layer 2
				// of the target as ExplodeEaten, and the bunny takes the layer 1 slot with
				// EatSushi.
				if (this.state.InBounds(int2) && cell.blockType == BlockType.Bunny && !this.state.IsMasked(int2) && !this.state.IsEmpty(int2) && !this.state.IsCaged(int2) && !this.state.HasBarrierLineBetween(@int, int2))
				{
					Cell cell9 = this.state.GetCell(int2);
					if (cell9.blockType == BlockType.Carrot && !cell9.IsExploding() && cell9.action != CellActionType.WrapThroughPortal)
					{
						Int3 a = int2;
						a.z = 2;
						cell9.score = (ushort)ScoringFactory.Get().GetScore(cell, 1);
						cell9.action = CellActionType.ExplodeEaten;
						cell9.actionDelay = 0.05f * ServerData.timeM;
						this.state.SetCell(a, cell9);
						this.state.SetCell(x, y, z, Cell.Empty());
						int2.z = 1;
						if (this.state.visual)
						{
							cell.visualData.stopTime = 0f;
							cell.visualData.goalPosition = int2.v3;
							cell.visualData.speed = 0f;
						}
						cell.action = CellActionType.EatSushi;
						this.state.SetCell(int2, cell);
						this.moved = true;
						return;
					}
				}
				// Eating and portals apply only to loose pieces; groups go on to the group fall
				// below.
				if (cell.connections == 0)
				{
					if (this.state.InBounds(int2) && cell.blockType == BlockType.Duck && cell.action == CellActionType.None && !this.state.HasBarrierLineBetween(@int, int2) && !this.state.IsMasked(int2) && !this.state.IsEmpty(int2) && !this.state.IsCaged(int2))
					{
						Cell cell10 = this.state.GetCell(int2);
						if (cell10.blockType == BlockType.Sushi && !cell10.IsExploding() && cell10.action != CellActionType.WrapThroughPortal)
						{
							Int3 a2 = int2;
							a2.z = 2;
							cell10.score = (ushort)ScoringFactory.Get().GetScore(cell, 1);
							cell10.action = CellActionType.ExplodeEaten;
							cell10.actionDelay = 0.05f * ServerData.timeM;
							this.state.SetCell(a2, cell10);
							if (this.state.visual)
							{
								cell.visualData.goalPosition = int2.v3;
								cell.visualData.stopTime = 0f;
							}
							cell.action = CellActionType.EatSushi;
							this.state.SetCell(int2, cell);
							this.state.SetCell(x, y, z, Cell.Empty());
							this.moved = true;
							return;
						}
					}
					// Portal wrap: the piece is marked WrapThroughPortal and animates into the
					// entry portal. A clone is placed one step past the linked exit portal, and
					// both portals play PortalExpand.
					if (!this.state.HasBarrierLineBetween(@int, int2) && this.CanWrapThroughPortal(int2, cell, gravity))
					{
						Int3 int4 = int2;
						Cell cell11 = this.state.GetCell(int4);
						Int3 int5 = new Int3(int4.x, int4.y, 2);
						Int3 int6 = this.state.PortalValueToPosition(cell11.value);
						Cell cell12 = this.state.GetCell(int6);
						if (cell12.blockType != BlockType.Portal)
						{
							Debug.LogError("Not a portal");
						}
						// The clone gets a fresh id, so the two copies stay distinct while the
						// source copy is still on the board.
						Cell cell13 = cell.Clone();
						cell13.id = CellIdGenerator.GetId();
						cell.action = CellActionType.WrapThroughPortal;
						cell11.action = CellActionType.PortalExpand;
						cell11.actionDelay = 0.001f;
						cell12.action = CellActionType.PortalExpand;
						cell12.actionDelay = 0.001f;
						this.state.SetCell(int4, cell11);
						this.state.SetCell(int6, cell12);
						if (this.state.visual)
						{
							cell.visualData.goalPosition = int5.v3;
							cell13.visualData.stopTime = 0f;
							cell13.visualData.currentPosition = int6.v3;
							cell13.visualData.goalPosition = (int6 + gravity).v3;
						}
						this.state.SetCell(x, y, z, cell);
						this.state.SetCell(int6 + gravity, cell13);
						this.moved = true;
						return;
					}
				}
				bool groupBlocked = false;
				// Main fall. During a visual rotation nothing falls here.
				if (this.PositionAvailableOrDropToEat(cell, int2) && !this.state.HasBarrierLineBetween(@int, int2) && !flag3 && (!this.state.isRotating || !this.state.visual))
				{
					// A group moves only as a whole. Every member must be idle, uncaged and free
					// of a barrier ahead, and its next cell must be open or held by another
					// member.
					if (cell.connections != 0)
					{
						for (int l = 0; l < this.group.Count; l++)
						{
							if (this.group[l].action != CellActionType.None)
							{
								flag6 = false;
								break;
							}
							Int3 int7 = this.groupPositions[l] + gravity;
							if (this.state.IsCaged(this.groupPositions[l]))
							{
								flag6 = false;
								break;
							}
							if (this.state.HasBarrierLineBetween(int7 - gravity, int7))
							{
								flag6 = false;
								break;
							}
							bool flag7 = false;
							for (int m = 0; m < this.group.Count; m++)
							{
								if (int7 == this.groupPositions[m])
								{
									flag7 = true;
									break;
								}
							}
							if (!flag7 && !this.PositionAvailableOrDropToEat(cell, int7))
							{
								flag6 = false;
								break;
							}
						}
						// For each pair of orthogonal neighbours in the group, no barrier may
						// separate their new positions, so a barrier line cannot split the group.
						if (flag6)
						{
							for (int n = 0; n < this.group.Count; n++)
							{
								for (int num = 0; num < this.group.Count; num++)
								{
									bool flag8 = Mathf.Abs(Mathf.RoundToInt((float)(this.groupPositions[n].x - this.groupPositions[num].x))) == 1 && Mathf.RoundToInt((float)(this.groupPositions[n].y - this.groupPositions[num].y)) == 0;
									bool flag9 = Mathf.Abs(Mathf.RoundToInt((float)(this.groupPositions[n].y - this.groupPositions[num].y))) == 1 && Mathf.RoundToInt((float)(this.groupPositions[n].x - this.groupPositions[num].x)) == 0;
									if (flag8 || flag9)
									{
										if (this.state.HasBarrierLineBetween(this.groupPositions[n] + gravity, this.groupPositions[num] + gravity))
										{
											flag6 = false;
											break;
										}
									}
								}
								if (!flag6)
								{
									break;
								}
							}
						}
						if (flag6)
						{
							// All old positions are cleared before any member is placed, because
							// members overlap their own path. For a vertical pair at (3,4) and
							// (3,5) falling to (3,3) and (3,4), clearing inside the placing loop
							// could erase the member just put at (3,4).
							for (int num2 = 0; num2 < this.group.Count; num2++)
							{
								this.state.SetCell(this.groupPositions[num2], Cell.Empty());
							}
							// A sushi under any member is eaten, and every member is then set to
							// EatSushi.
							bool flag10 = false;
							for (int num3 = 0; num3 < this.group.Count; num3++)
							{
								Cell cell14 = this.state.GetCell(this.groupPositions[num3] + gravity);
								if (cell14.blockType == BlockType.Sushi)
								{
									Int3 int8 = this.groupPositions[num3] + gravity;
									int8.z = 2;
									cell14.action = CellActionType.ExplodeEaten;
									cell14.actionDelay = 0.05f * ServerData.timeScale;
									this.state.SetCell(int8, cell14);
									flag10 = true;
									this.moved = true;
								}
							}
							for (int num4 = 0; num4 < this.group.Count; num4++)
							{
								if (this.group[num4].action != CellActionType.EatSushi)
								{
									if (flag10)
									{
										Cell cell15 = this.group[num4];
										cell15.action = CellActionType.EatSushi;
										cell15.actionDelay = 0.05f * ServerData.timeScale;
										this.group[num4] = cell15;
									}
									this.SetCellGoal(this.groupPositions[num4] + gravity, this.group[num4]);
								}
							}
							return;
						}
						// A failed group fall also rules out the heavy swap below.
						groupBlocked = true;
					}
					else
					{
						// A loose piece leaves its slot before being placed at the target;
						// SetCellGoal does not clear the origin.
						this.state.SetCell(x, y, z, Cell.Empty());
						this.SetCellGoal(int2, cell);
						return;
					}
				}
				// A heavy piece that cannot fall trades places with the movable, non-heavy loose
				// piece in front of it when that cell has no overlay. In a visual state the heavy
				// piece then waits WEIGHT_DELAY before moving again.
				if (!groupBlocked && cell.IsHeavy() && this.state.InBounds(int2) && !this.state.IsCaged(int2) && !this.state.HasBarrierLineBetween(new Int3(x, y, z), int2) && !this.state.IsMasked(int2))
				{
					Int3 position = new Int3(int2.x, int2.y, 2);
					if (this.state.IsEmpty(position))
					{
						Cell cell16 = this.state.GetCell(int2);
						if (cell16.IsMovable() && !cell16.IsHeavy() && cell16.connections == 0)
						{
							if (this.state.visual)
							{
								cell.visualData.stopTime = 0f;
								cell.visualData.goalPosition = int2.v3;
								cell.visualData.speed = 0f;
								cell16.visualData.stopTime = 0f;
								cell16.visualData.goalPosition = new Vector3((float)x, (float)y, (float)z);
								cell16.visualData.speed = 0f;
								cell.visualData.postGoalDelay = LevelData.WEIGHT_DELAY;
							}
							this.state.SetCell(int2, cell);
							this.state.SetCell(x, y, z, cell16);
							this.moved = true;
							return;
						}
					}
				}
				// A sushi resting on an idle duck is eaten from above. It moves to the duck's
				// layer 2 as ExplodeEaten, and the duck starts EatSushi with its matchCount raised
				// by one.
				if (cell.blockType == BlockType.Sushi)
				{
					Cell cell17 = this.state.GetCell(int2);
					if (cell17.blockType == BlockType.Duck && cell17.action == CellActionType.None && cell.action == CellActionType.None)
					{
						bool flag11 = true;
						if (cell17.connections != 0)
						{
							// A connected duck eats only if no connected piece has started eating
							// in this pass; moved is set either way, so another pass follows.
							flag11 = !this.skipSushi;
							this.moved = true;
						}
						if (flag11)
						{
							Int3 int9 = new Int3(int2.x, int2.y, 2);
							if (this.state.IsEmpty(int9))
							{
								cell.action = CellActionType.ExplodeEaten;
								cell.score = (ushort)ScoringFactory.Get().GetScore(cell, 1);
								cell.actionDelay = 0.05f * ServerData.timeScale;
								if (this.state.visual)
								{
									cell.visualData.goalPosition = int2.v3;
									cell.visualData.stopTime = 0f;
								}
								cell17.action = CellActionType.EatSushi;
								cell17.matchCount++;
								this.state.SetCell(int2, cell17);
								this.state.SetCell(int9, cell);
								this.state.SetCell(@int, Cell.Empty());
								this.moved = true;
								return;
							}
						}
					}
				}
				// Landing bounce in a visual state. The first blocked pass starts a STOP_TIME
				// countdown; while it runs, the drawn position is offset by Berp and the exit
				// check below waits.
				if (this.state.visual)
				{
					cell.visualData.speed = 0f;
					if (cell.visualData.stopTime == 0f)
					{
						cell.visualData.stopTime = LevelData.STOP_TIME;
						this.state.SetCell(x, y, z, cell);
						this.moved = true;
					}
					if (cell.visualData.stopTime > 0f)
					{
						cell.visualData.stopTime -= UnityEngine.Time.deltaTime;
						// t runs from 0.5 to 1 as stopTime counts down, easing from roughly one
						// step along gravity toward zero. At t = 0.5 Berp gives about -0.05 of
						// that step, so the piece sits roughly 0.056 cells past its goal. At t = 1
						// Berp returns zero, and the piece rests on its goal.
						cell.visualData.currentPosition = cell.visualData.goalPosition - this.Berp(cell.visualData.goalPosition - (new Int3(x, y, z) - gravity).v3, Vector3.zero, 0.5f + (1f - cell.visualData.stopTime / LevelData.STOP_TIME) * 0.5f) * 1.1f;
						this.state.SetCell(x, y, z, cell);
						this.moved = true;
						return;
					}
				}
				// A duck or bunny at rest on its matching exit on layer 3 leaves. The piece, or
				// its whole group, is set to DuckReachedGoal with a 0.1 second delay scaled by
				// timeM.
				if (cell.blockType == BlockType.Duck || cell.blockType == BlockType.Bunny)
				{
					if (cell.action == CellActionType.None && !this.state.IsEmpty(x, y, 3))
					{
						Cell cell18 = this.state.GetCell(x, y, 3);
						if ((cell.blockType == BlockType.Duck && cell18.blockType == BlockType.DuckExit) || (cell.blockType == BlockType.Bunny && cell18.blockType == BlockType.BunnyExit))
						{
							if (cell.connections != 0)
							{
								for (int num5 = 0; num5 < this.group.Count; num5++)
								{
									Cell cell19 = this.group[num5];
									cell19.action = CellActionType.DuckReachedGoal;
									cell19.actionDelay = 0.1f * ServerData.timeM;
									this.state.SetCell(this.groupPositions[num5], cell19);
								}
							}
							else
							{
								cell.action = CellActionType.DuckReachedGoal;
								cell.actionDelay = 0.1f * ServerData.timeM;
								this.state.SetCell(x, y, z, cell);
							}
							// The piece value minus 15 encodes the position of its spawner (x times
							// height plus y, as ActivateSpawner wrote it), which is reactivated when
							// the piece exits. For example, value 20 on a 9 by 9 board gives (0, 5).
							int num6 = Mathf.Max(0, (cell.value - 15) / this.state.height);
							int num7 = Mathf.Max(0, (cell.value - 15) % this.state.height);
							Cell cell20 = this.state.GetCell(num6, num7, 0);
							if (cell20.blockType == BlockType.Spawner)
							{
								cell20.flag = false;
								this.state.SetCell(num6, num7, 0, cell20);
							}
							this.moved = true;
							return;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Stores a piece at its new cell and, in a visual state, restarts its flight there by zeroing
	/// stopTime; the caller must clear the old cell.
	/// </summary>
	private void SetCellGoal(Int3 goal, Cell cell)
	{
		if (this.state.visual)
		{
			cell.visualData.stopTime = 0f;
			cell.visualData.goalPosition = goal.v3;
		}
		this.state.SetCell(goal, cell);
		this.moved = true;
	}

	/// <summary>
	/// Checks that position holds a portal linked to another portal, with no barrier across the
	/// exit. The cell one step past the exit along gravity must be open, or, for a duck, hold an
	/// uncaged sushi.
	/// </summary>
	private bool CanWrapThroughPortal(Int3 position, Cell originCell, Int3 gravity)
	{
		Cell cell = this.state.GetCell(position);
		if (cell.blockType != BlockType.Portal)
		{
			return false;
		}
		Int3 position2 = this.state.PortalValueToPosition(cell.value);
		if (this.state.GetCell(position2).blockType != BlockType.Portal)
		{
			Debug.LogError("Portal leads to void");
			return false;
		}
		return !this.state.HasBarrierLineBetween(position2, position2 + gravity) && ((originCell.blockType == BlockType.Duck && this.state.InBounds(position2 + gravity) && this.state.GetCell(position2 + gravity).blockType == BlockType.Sushi && !this.state.IsCaged(position2 + gravity)) || this.PositionAvailable(position2 + gravity));
	}

	/// <summary>
	/// True when position is in bounds and open, or when an idle duck would land on an idle,
	/// uncaged sushi it can eat.
	/// </summary>
	private bool PositionAvailableOrDropToEat(Cell originCell, Int3 position)
	{
		return this.state.InBounds(position) && (this.PositionAvailable(position) || (originCell.blockType == BlockType.Duck && originCell.action == CellActionType.None && this.state.GetCell(position).blockType == BlockType.Sushi && !this.state.IsCaged(position) && this.state.GetCell(position).action == CellActionType.None));
	}

	/// <summary>
	/// Open means in bounds, empty and not masked.
	/// </summary>
	private bool PositionAvailable(Int3 position)
	{
		return this.state.InBounds(position) && this.state.IsEmpty(position) && !this.state.IsMasked(position.x, position.y);
	}

	/// <summary>
	/// True for an open slot, or for a slot whose piece is exploding, unless that piece is a duck
	/// or bunny, while its layer 2 is empty.
	/// </summary>
	private bool BonusPositionAvailable(Int3 position)
	{
		if (!this.state.InBounds(position))
		{
			return false;
		}
		if (this.state.IsMasked(position))
		{
			return false;
		}
		if (this.state.IsEmpty(position))
		{
			return true;
		}
		Cell cell = this.state.GetCell(position);
		if (!cell.IsExploding())
		{
			return false;
		}
		if (cell.blockType == BlockType.Bunny)
		{
			return false;
		}
		if (cell.blockType == BlockType.Duck)
		{
			return false;
		}
		position.z = 2;
		return this.state.GetCell(position).IsEmpty();
	}

	/// <summary>
	/// Exposes the board state the last Execute worked on.
	/// </summary>
	public BoardState outState
	{
		get
		{
			return this.state;
		}
	}

	/// <summary>
	/// Reads the flag of the lane through (x, y): the row when gravity is horizontal, the column
	/// otherwise.
	/// </summary>
	private bool ShouldReverseGravity(int x, int y)
	{
		return (Mathf.RoundToInt((float)this.state.gravity.y) == 0) ? this.reverseMask[y] : this.reverseMask[x];
	}

	/// <summary>
	/// Clears the flag of the lane through (x, y), using the same lane rule as
	/// ShouldReverseGravity.
	/// </summary>
	private void RemoveReverseGravity(int x, int y)
	{
		if (Mathf.RoundToInt((float)this.state.gravity.y) == 0)
		{
			this.reverseMask[y] = false;
		}
		else
		{
			this.reverseMask[x] = false;
		}
	}

	/// <summary>
	/// Sets the flag of the lane through (x, y), using the same lane rule as ShouldReverseGravity.
	/// </summary>
	private void ReverseGravity(int x, int y)
	{
		if (Mathf.RoundToInt((float)this.state.gravity.y) == 0)
		{
			this.reverseMask[y] = true;
		}
		else
		{
			this.reverseMask[x] = true;
		}
	}

	/// <summary>
	/// Bounce easing from start to end. The clamped value is bent by a damped sine and scaled by 1
	/// + 1.2(1 - value), so it overshoots before settling. A value of 0 gives start, 1 gives end,
	/// and 0.5 gives a factor of about 1.051, slightly past end.
	/// </summary>
	public static float Berp(float start, float end, float value)
	{
		value = Mathf.Clamp01(value);
		value = (Mathf.Sin(value * 3.14159274f * (0.2f + 2.5f * value * value * value)) * Mathf.Pow(1f - value, 2.2f) + value) * (1f + 1.2f * (1f - value));
		return start + (end - start) * value;
	}

	/// <summary>
	/// Applies the easing to each axis on its own.
	/// </summary>
	public Vector3 Berp(Vector3 start, Vector3 end, float value)
	{
		return new Vector3(BoardActionDrop.Berp(start.x, end.x, value), BoardActionDrop.Berp(start.y, end.y, value), BoardActionDrop.Berp(start.z, end.z, value));
	}

	/// <summary>
	/// Moves the layer 2 overlay down once the slot beneath has cleared, or starts a spawner. It
	/// returns true when something happened or is being held, and callers then set moved. Carrots
	/// and cages never move down. Jelly targets layer 0 and, while layer 0 is occupied, stays put
	/// but still returns true. Other overlays go to layer 1, with their visual position snapped
	/// there.
	/// </summary>
	private bool AdvanceBonus(int x, int y)
	{
		if (!this.state.IsEmpty(x, y, 2))
		{
			Cell cell = this.state.GetCell(x, y, 2);
			if (cell.blockType == BlockType.Carrot)
			{
				return false;
			}
			int num = 1;
			if (cell.IsJelly())
			{
				num = 0;
			}
			if (cell.IsCage())
			{
				return false;
			}
			if (num == 0)
			{
				Cell cell2 = this.state.GetCell(x, y, num);
				if (!cell2.IsEmpty())
				{
					return true;
				}
			}
			this.state.SetCell(x, y, 2, Cell.Empty());
			if (this.state.visual)
			{
				cell.visualData.currentPosition = new Vector3((float)x, (float)y, (float)num);
				cell.visualData.goalPosition = new Vector3((float)x, (float)y, (float)num);
			}
			this.state.SetCell(x, y, num, cell);
			return true;
		}
		// With no overlay, a spawner about to spawn here is activated from its layer 0 cell.
		if (this.state.AboutToSpawn(x, y))
		{
			Cell cell3 = this.state.GetCell(x, y, 0);
			this.state.ActivateSpawner(x, y, cell3);
			return true;
		}
		return false;
	}
}
