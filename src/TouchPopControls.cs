/*
 * Turns mouse or touch input into board commands through a per-frame state machine over Phase.
 * Idle reads a press, finds the piece under it with GetMouseDescriptor and moves on to Drag,
 * Swipe, RotateSwipe, tutorial dismissal or AfterStep, and releasing during Swipe leads to Pop.
 * Each booster, pop, switch or mix is first executed on a non-visual clone of the board state, and
 * only a command the clone accepts is animated by a coroutine and handed to onCommand. While a
 * coroutine runs, the phase is Simulating or AnimateToPlace, and AfterStep resets the descriptors
 * and waits for the button to be released before Idle. After a command is sent, ReadyForNextMove
 * is subscribed to Game.instance.readyForNextMove.
 */
using UnityEngine;
using System.Collections;

public class TouchPopControls : BoardControl {

	public enum Phase
	{
		Sleep,
		Free,
		Idle,
		Drag,
		Swipe,
		AnimateToPlace,
		AfterStep,
		Simulating,
		RotateSwipe,
		DismissOnClick,
		BoosterActive,
		PreRotateSwipe,
		CancelSwipe,
        Pop,
	}


	/// <summary>
	/// Set in Awake; a second instance logs an error but still replaces this reference.
	/// </summary>
	public static TouchPopControls instance;
	public Rect rotateArea;
	public BoardRotateControl boardRotateControl;

	/// <summary>
	/// The piece first pressed; otherDescriptor is the piece at the gesture's target. AfterStep
	/// clears both.
	/// </summary>
	private CellDescriptor descriptor;
	private CellDescriptor otherDescriptor;

	/// <summary>
	/// cellIndex is set from the pressed piece in Idle, and otherCellIndex in Pop, Swipe or Drag;
	/// the animation coroutines read both to choose where each piece slides.
	/// </summary>
	private int cellIndex;
	private int otherCellIndex;

	private Vector3 touchPosition;
	private Vector3 otherPosition;

	/// <summary>
	/// Viewport coordinates of the press, compared in RotateSwipe against the current pointer to
	/// measure a rotate gesture.
	/// </summary>
	private Vector3 touchView;

	/// <summary>
	/// rotateFlipX is true when the press was in the upper half of the screen, and rotateFlipY when
	/// it was in the right half; RotateSwipe uses them to set the sign of the gesture.
	/// </summary>
	private bool rotateFlipX;
	private bool rotateFlipY;

	/// <summary>
	/// Scratch cells whose blockType is copied from the descriptors so CanMix can be asked; Swipe
	/// later points them at cells of a simulated board.
	/// </summary>
	private Cell cell;
	private Cell otherCell;

	private IBoardCommand command;
    private float timeOfClick;
	public Camera cam;

	/// <summary>
	/// Public backing field for the private phase property, which reads and writes it with no other
	/// logic.
	/// </summary>
	public Phase _phase;

	private Phase phase
	{
		set
		{
			_phase = value;
		}
		get
		{
			return _phase;
		}
	}

	public Game.ControlStyle style
	{
		get
		{
			return Game.instance.controlStyle;
		}
	}


    /// <summary>
    /// TIME_FOR_SWIPE is the seconds one slide takes and each animation wait; SWIPE_THRESHOLD is
    /// the viewport distance a rotate gesture must exceed.
    /// </summary>
    [Header("Speed")]
    float TIME_FOR_SWIPE = 0.15f;
    float SWIPE_THRESHOLD = 0.05f;

	private void Awake()
	{

		if (instance != null)
		{
			Debug.LogError("Singleton Violation");
		}

		cell = new Cell();
		otherCell = new Cell();

		instance = this;
	}

	public override bool Sleeping()
	{
		return phase == Phase.Sleep;
	}

	/// <summary>
	/// Wakes the control only from Sleep; any other phase is left as it is.
	/// </summary>
	public override void TakeControl()
	{
		if (phase == Phase.Sleep)
		{
			phase = Phase.Idle;
		}
	}

	private Tutorializer tutorializer
	{
		get { return Game.instance.tutorializer; }
	}


	/// <summary>
	/// Rounds world x and y to the nearest grid cell, so (2.4, 3.6) becomes (2, 4). Returns null
	/// when that cell is out of bounds, empty, or has no descriptor registered for its id.
	/// </summary>
	private CellDescriptor GetMouseDescriptor(Vector3 position)
	{
		
		Int3 intPosition = new Int3(Mathf.RoundToInt(position.x), Mathf.RoundToInt(position.y));

		if (!Game.instance.board.state.InBounds(intPosition))
			return null;

		Cell cell = Game.instance.board.state.GetCell(intPosition);

		if (cell.IsEmpty())
			return null;

		if (Game.instance.descriptors.ContainsKey(cell.id))
			return Game.instance.descriptors[cell.id];


		return null;
	}


	// Update is called once per frame
	void Update () {

		// While commands are blocked, the state machine stays frozen in its current phase.
		if (!Game.instance.receiveCommands)
		{
			return;
		}


		switch (phase)
		{
		// An armed booster fires on the next press; pressing outside the board or on an empty cell
		// cancels it and returns to Idle.
		case Phase.BoosterActive:
			
			if (Input.GetMouseButton(0))
			{
				descriptor = null;
				
				touchPosition = GetMouse();
				touchView = cam.WorldToViewportPoint(touchPosition);
				rotateFlipX = (Input.mousePosition.y > Screen.height * 0.5f);
				rotateFlipY = (Input.mousePosition.x > Screen.width * 0.5f);
				
				descriptor = GetMouseDescriptor(touchPosition);
				if (descriptor == null)
				{
					Game.instance.CancelBooster();
					phase = Phase.Idle;
					return;
				}
				
				// The index comes from goalPosition, the cell the piece is assigned to, not its
				// drawn position.
				int index = Game.instance.board.state.CellIndex(new Int3(descriptor.goalPosition));


				BoardCommandActivateBooster commandBooster = BoardCommandFactory.GetInstance().CreateActivateBooster(Game.instance.activeBooster, index);
				// The booster is tried on a clone first; if the clone rejects it, the phase stays
				// BoosterActive so another cell can be picked.
				Board sim = BoardFactory.CreateBoard(Game.instance.board.state.CloneToNonVisual());
				bool validCommand = sim.Execute(commandBooster);
					
                if (!validCommand)
                {
					Debug.Log("Invalid Booster Action");
					return;
				}

				// Cross shows both stripe effects; any other booster type shows the bomb effect.
				if (Game.instance.activeBooster == Booster.BoosterType.Cross)
				{
					descriptor.CreateVerticalStripeEffect(Vector3.zero);
					descriptor.CreateHorzontalStripeEffect(Vector3.zero);
				}
				else
				{
					// Bomb
					descriptor.CreateBomb();
				}


				if (onCommand != null)
					onCommand(commandBooster);


                MetricsManager.GetInstance().NotifyUseBooster(commandBooster.boosterType,1);

                phase = Phase.Idle;



                HUD.instance.OnStep(Game.instance.board.state.goal.stepsLeft);
				
			}
			
			break;
		
		case Phase.Idle:

			if (Input.GetMouseButton(0))
			{

                // With no steps left, presses are ignored and the phase stays Idle.
                if (Game.instance.board.state.goal.stepsLeft <= 0)
                {
                    return;
                }

				if (Game.instance.tutorializer.tutorialActive && Game.instance.tutorializer.DismissOnClick())
				{
					phase = Phase.DismissOnClick; return;
				}

				otherDescriptor = null;
				descriptor = null;
				
				touchPosition = GetMouse();
				touchView = cam.WorldToViewportPoint(touchPosition);
				rotateFlipX = (Input.mousePosition.y > Screen.height * 0.5f);
				rotateFlipY = (Input.mousePosition.x > Screen.width * 0.5f);
				
				descriptor = GetMouseDescriptor(touchPosition);
				// A press on an in-bounds, unmasked but empty cell is ignored; a press outside the
				// board or on a masked cell starts a rotate gesture instead.
				if (descriptor == null)
				{
					if (Game.instance.board.state.InBounds(Mathf.RoundToInt(touchPosition.x), Mathf.RoundToInt(touchPosition.y)) && !Game.instance.board.state.IsMasked(Mathf.RoundToInt(touchPosition.x), Mathf.RoundToInt(touchPosition.y)))
					{
						return;
					}
					phase = Phase.RotateSwipe; return;
				}
				else
				{

					cellIndex = Game.instance.board.state.CellIndex(new Int3(descriptor.goalPosition));
					
					Cell cell = Game.instance.board.state.GetCell(cellIndex);
                    if (cell.visualData == null)
                    {
                        Debug.Log("Null Cell visual");
                        phase = Phase.AfterStep; return;
                    }
					// A piece still moving faster than 0.1 or busy with an action consumes the
					// press; AfterStep then waits for release.
					if (cell.visualData.speed > 0.1f ||
					    cell.action != CellActionType.None)
					{
						phase = Phase.AfterStep; return;
					}

                    if (descriptor)
					{
						// Free-moving pieces follow the pointer in Drag; the others are handled as
						// a one-cell Swipe.
						if (cell.IsFreeMoving())
						{
							phase = Phase.Drag;
							descriptor.StartDrag();
						}
						else
						{
							phase = Phase.Swipe;
						}
					} else
					{
                        phase = Phase.Pop;

                    }
                }
			}
			
			break;
		
		// Entered when the button is released during Swipe; the release point must land on a piece
		// or the gesture ends.
		case Phase.Pop:
			otherPosition = GetMouse();
			otherDescriptor = GetMouseDescriptor(otherPosition);

			if (otherDescriptor == null)
			{
				phase = Phase.AfterStep;return;
			}
			otherPosition.z = 1;
			otherCellIndex = Game.instance.board.state.CellIndex(new Int3(otherPosition));
			Cell cell2 = Game.instance.board.state.GetCell(otherCellIndex);
			// The target must not be exploding, busy, or moving, and a cell holding a block must
			// have visual data.
			if (cell2.IsExploding() || cell2.action != CellActionType.None || (
					cell2.blockType != BlockType.None && cell2.visualData == null) || (cell2.blockType != BlockType.None && cell2.visualData.speed > 0))
			{
				phase = Phase.AfterStep;return;
			}

			Board sim4 = BoardFactory.CreateBoard(Game.instance.board.state.CloneToNonVisual());
			command = BoardCommandFactory.GetInstance().CreatePop(otherCellIndex);
			bool okPop = sim4.Execute(command);

			if (okPop)
			{
				// In a tutorial, ApprovePop must allow the pop, and the command is then rebuilt
				// for the tutorial step's positionFrom cell.
				if (tutorializer.tutorialActive)
				{

					if (!tutorializer.ApprovePop(otherCellIndex))
					{phase = Phase.AfterStep; return; }
					
					otherCellIndex = sim4.state.CellIndex((int)tutorializer.tStep.positionFrom.x, (int)tutorializer.tStep.positionFrom.y);
					command = BoardCommandFactory.GetInstance().CreatePop(otherCellIndex);
				
				}

                // otherCell is taken from the simulated board after the pop has run there.
                otherCell = sim4.state.GetCell(otherCellIndex);
				AudioManager.instance.Play(SoundEvent.Switch, 1);
				
				phase = Phase.AnimateToPlace;
				
				StartCoroutine(AnimatePop(command));

            }
			else
			{
				phase = Phase.AfterStep;
			}
			break;
		// While the button is held, the target is found from the pointer; on release the gesture
		// becomes a pop.
		case Phase.Swipe:

			if (!Input.GetMouseButton(0))
			{
				phase = Phase.Pop;
			}
			else
			{
				otherPosition = GetMouse();
                
                // The offset from pointer to press is clamped to one cell: press (2, 3), pointer
                // (2, 5.5) gives delta (0, -2.5), normalized to (0, -1), so otherPosition becomes
                // (2, 4).
                Vector3 delta = touchPosition - otherPosition;
                
                if (delta.magnitude > 1)
                {
                    delta.Normalize();
                    otherPosition = touchPosition - delta;
                }

				
				// The target is snapped to the dominant axis, keeping the press's row for
				// horizontal moves and its column for vertical ones.
				if (Mathf.Abs(delta.x) >= Mathf.Abs(delta.y))
				{
					otherPosition = new Vector3(otherPosition.x, Mathf.RoundToInt(touchPosition.y), 6);
				}
				else
				{
					otherPosition = new Vector3(Mathf.RoundToInt(touchPosition.x), otherPosition.y, 6);
				}
				
				otherDescriptor = GetMouseDescriptor(otherPosition);
				// While the pointer is still over the pressed piece or over no piece, Swipe keeps
				// waiting.
				if (otherDescriptor == descriptor)
				{
					break;
				}
				
				if (otherDescriptor == null)
				{
					break;
				}


				
				otherPosition.z = 1;
				otherCellIndex = Game.instance.board.state.CellIndex(new Int3(otherPosition));

				if (tutorializer.tutorialActive  && !tutorializer.ApproveSwitch(cellIndex,otherCellIndex))
				{
					phase = Phase.AfterStep;
					return;
				}

				// The target piece starts dragging before the checks below; AfterStep ends the
				// drag if they fail.
				if (otherDescriptor != null)
				{
					otherDescriptor.StartDrag();
				}

				if (Game.instance.board.state.IsMasked(new Int3(otherPosition)) || !Game.instance.board.state.InBounds(new Int3(otherPosition)))
				{

					phase = Phase.AfterStep;
					return;
				}

				// Both cells must be idle, with no explosion, no action and no movement, or the
				// swipe is dropped.
				Cell swipeCell = Game.instance.board.state.GetCell(cellIndex);
				cell2 = Game.instance.board.state.GetCell(otherCellIndex);
				
				if (swipeCell.IsExploding() || cell2.IsExploding())
				{
					phase = Phase.AfterStep;
					return;
				}

				if (swipeCell.action != CellActionType.None || cell2.action != CellActionType.None)
				{
					phase = Phase.AfterStep;
					return;
				}

				if ((swipeCell.blockType != BlockType.None && swipeCell.visualData == null) ||
					(cell2.blockType != BlockType.None && cell2.visualData == null))
				{
					phase = Phase.AfterStep;
					return;
				}

				if ((swipeCell.blockType != BlockType.None && swipeCell.visualData.speed > 0) ||
					(cell2.blockType != BlockType.None && cell2.visualData.speed > 0))
				{
					phase = Phase.AfterStep;
					return;
				}
				
				if (descriptor != null)
				{
					this.cell.blockType = descriptor.blockType;
				}
				
				if (otherDescriptor != null)
				{
					otherCell.blockType = otherDescriptor.blockType;
				}
				
				// CanMix on the copied block types picks a Mix over a plain Switch; two bombs also
				// play their own sound.
				if (otherDescriptor != null && cell.CanMix(otherCell))
				{
					if (descriptor.blockType == BlockType.Bomb && otherDescriptor.blockType == BlockType.Bomb)
					{
						AudioManager.instance.Play(SoundEvent.MixBombBomb);
					}
					command = BoardCommandFactory.GetInstance().CreateMix(cellIndex, otherCellIndex);
				}
				else
				{
					command = BoardCommandFactory.GetInstance().CreateSwitch(cellIndex, otherCellIndex);
				}
				
				Board sim = BoardFactory.CreateBoard(Game.instance.board.state.CloneToNonVisual());
				bool ok = sim.Execute(command);
				
				if (ok)
				{
					// A Switch counts only when the board is not rotating, a Match on the same
					// simulated board succeeds, and one of the two swapped cells ends up
					// exploding; a Mix needs only that the board is not rotating.
					bool valid = !Game.instance.board.state.isRotating && command.commandType == BoardCommandType.Switch && sim.Execute(BoardCommandFactory.GetInstance().CreateMatch());
                    cell = sim.state.GetCell(cellIndex);
                    otherCell = sim.state.GetCell(otherCellIndex);
                    valid = valid && (cell.IsExploding() || otherCell.IsExploding());
                
					if (valid || (command.commandType == BoardCommandType.Mix && !Game.instance.board.state.isRotating))
					{
						AudioManager.instance.Play(SoundEvent.Switch, 1);
                        
						phase = Phase.AnimateToPlace;
                        
						StartCoroutine(AnimateSwipe(command));

                    }
					else
					{
						phase = Phase.AfterStep;
					}
				}
				else
				{
                    phase = Phase.AfterStep;

                }
					
                // Swipe has shifted to after the first one, if it is no valid swipe to a candy,
                // then cancel swipe mode, don't destroy first candy.
                
				if (delta.magnitude > 1)
				{
					phase = Phase.AfterStep;
				}
				
				break;
				}
			
			break;
		
		
		// While held, the piece follows the pointer; on release, dropping it on another piece
		// builds a mix or switch.
		case Phase.Drag:
			if (!Input.GetMouseButton(0))
			{
				phase = Phase.Idle;
				
				otherDescriptor = GetMouseDescriptor(otherPosition);
				descriptor.EndDrag();
				
				// Dropped on itself or on nothing, the piece snaps back through UpdateState.
				if (otherDescriptor == descriptor || otherDescriptor == null)
				{
					Debug.Log("Illegal command");
					descriptor.UpdateState(Game.instance.board.state);
					
				} else
				{
					otherCellIndex = Game.instance.board.state.CellIndex(new Int3(otherDescriptor.goalPosition));
					if (descriptor != null)
					{
						this.cell.blockType = descriptor.blockType;
					}
					
					if (otherDescriptor != null)
					{
						otherCell.blockType = otherDescriptor.blockType;
					}
					
					if (cell.CanMix(otherCell))
					{
						command = BoardCommandFactory.GetInstance().CreateMix(cellIndex, otherCellIndex);
					}
					else
					{
						command = BoardCommandFactory.GetInstance().CreateSwitch(cellIndex, otherCellIndex);
					}
					
					Board sim = BoardFactory.CreateBoard(Game.instance.board.state.CloneToNonVisual());
					sim.state.visual = false;
					
					bool ok = sim.Execute(command);
					
					if (ok)
					{
						// Unlike Swipe, this check ignores rotation and exploding cells, and a
						// switch that makes no match is played as a cancel animation.
						bool valid = command.commandType == BoardCommandType.Switch && sim.Execute(BoardCommandFactory.GetInstance().CreateMatch());
						if (valid || command.commandType == BoardCommandType.Mix)
						{
							phase = Phase.AnimateToPlace;
							StartCoroutine(AnimateSwipe(command));
						}
						else
						{
							phase = Phase.AnimateToPlace;
							StartCoroutine(AnimateSwipeCancel(command));
						}
					}
					else
					{
						// A command the clone rejects slides the piece back to its own cell.
						descriptor.SwipeTo(Game.instance.board.state.IndexToPosition(cellIndex).v3, TIME_FOR_SWIPE);
					}
				}
				
			} else
			{
				
				otherPosition = GetMouse();
				otherDescriptor = GetMouseDescriptor(otherPosition);
				
				descriptor.DragTo(otherPosition);
				
				
			}
			break;
		
		
		// Left only by the coroutine that set this phase.
		case Phase.AnimateToPlace:
			break;
		
		
		
		// The equality check keeps one descriptor from being ended and updated twice. The phase
		// stays here until release, so a held press cannot start a new gesture.
		case Phase.AfterStep:
			
			if (descriptor == otherDescriptor)
			{
				otherDescriptor = null;
			}

			if (descriptor != null)
			{
				descriptor.EndDrag();
				descriptor.UpdateState(Game.instance.board.state);
				descriptor = null;
				
			}
			
			if (otherDescriptor != null)
			{
				otherDescriptor.EndDrag();
				otherDescriptor.UpdateState(Game.instance.board.state);
				otherDescriptor = null;
			}

			if (!Input.GetMouseButton(0))
			{
                phase = Phase.Idle;
			}
			
			break;
		case Phase.PreRotateSwipe:
			break;
		case Phase.CancelSwipe:
			
			break;
		
		case Phase.RotateSwipe:

			// Rotation is turned off for the DinnerPop game type.
			if (ServerData.gameType == GameType.DinnerPop)
			{
				phase = Phase.AfterStep;
				break;
			}

			otherPosition = GetMouse();
			// The rotate gesture is dropped as soon as the pointer reaches a piece or an
			// in-bounds, unmasked cell.
			descriptor = GetMouseDescriptor(otherPosition);

			if (descriptor == null)
			{
				if (Game.instance.board.state.InBounds(Mathf.RoundToInt(otherPosition.x), Mathf.RoundToInt(otherPosition.y)) && 
				    !Game.instance.board.state.IsMasked(Mathf.RoundToInt(otherPosition.x), Mathf.RoundToInt(otherPosition.y)))
				{
					phase = Phase.AfterStep;
					return;
				}
			}
			else
			{
				phase = Phase.AfterStep;
				return;
			}
			Vector3 test = cam.WorldToViewportPoint(otherPosition);
			
			Vector3 diff = touchView - test;

			if (!Input.GetMouseButton(0))
			{
				phase = Phase.AfterStep;
			} else
			{
				// Vertical drags are swapped into x and their sign set by screen side. A press on
				// the left half dragged upward gives a negative diff.y, which is swapped to x and
				// negated to a positive value, so the board rotates clockwise.
				if (Mathf.Abs(diff.x) < Mathf.Abs(diff.y))
				{
					diff = new Vector3(diff.y, diff.x, diff.z);
					if (!rotateFlipY)
					{
						diff *= -1;
					}
				} else
				{
					// A horizontal drag in the lower half to the right gives a negative diff.x and
					// a counterclockwise rotation; the upper half reverses this.
					if (rotateFlipX)
					diff *= -1;
				}
				
				if (Game.instance.board.state.blockAllRotations)
				{
					phase = Phase.AfterStep;
					return;
				}
				
				// Below the threshold in either direction the phase stays RotateSwipe and the
				// gesture keeps being measured.
				if (diff.x > SWIPE_THRESHOLD)
				{
					if (tutorializer.tutorialActive)
					{
						if (!(tutorializer.InSwipeZoneViewport(touchView) && tutorializer.InSwipeZoneViewport(test) && tutorializer.ApproveRotation(RotationType.Clockwise)))
						{
							phase = Phase.AfterStep;
							return;
						}
						
						tutorializer.ReachedPosition();
						
					}
					
					boardRotateControl.RotateClockwise();
					phase = Phase.AfterStep;
				} else if (diff.x < -SWIPE_THRESHOLD)
				{
					if (tutorializer.tutorialActive)
					{
						if (!(tutorializer.InSwipeZoneViewport(touchView) && tutorializer.InSwipeZoneViewport(test) && tutorializer.ApproveRotation(RotationType.CounterClockwise)))
						{
							phase = Phase.AfterStep;
							return;
						}
						
						tutorializer.ReachedPosition();
					}
					
					boardRotateControl.RotateCounterClockwise();
					phase = Phase.AfterStep;
				}
			}
			break;
		// While the button is held, the time is recorded; the click fires only once it has been
		// released for at least 0.04 seconds.
		case Phase.DismissOnClick:
			if (Input.GetMouseButton(0))
			{
                timeOfClick = Time.time;
				return;
			}

            if (Time.time - timeOfClick < 0.04f) return;

                if (tutorializer.tutorialActive)
			{
				Game.instance.tutorializer.Click();
			}
			
			phase = Phase.AfterStep;
			break;
		}
		
		
	}
	
	/// <summary>
	/// Adding Vector3.forward puts the point one unit in front of the camera; only its x and y are
	/// used as board coordinates.
	/// </summary>
	private Vector3 GetMouse()
	{
		return cam.ScreenToWorldPoint(Input.mousePosition + Vector3.forward);
	}

	/// <summary>
	/// Slides the pieces, waits TIME_FOR_SWIPE, then checks the command again on a fresh clone
	/// because the board may have changed during the wait.
	/// </summary>
	private IEnumerator AnimateSwipe(IBoardCommand command)
	{
		phase = Phase.Simulating;

		// Swipe style slides over TIME_FOR_SWIPE; other styles slide in 0.05 seconds.
		if (style == Game.ControlStyle.Swipe)
		{
			descriptor.SwipeTo(Game.instance.board.state.IndexToPosition(otherCellIndex).v3, TIME_FOR_SWIPE);
		} else
		{
			descriptor.SwipeTo(Game.instance.board.state.IndexToPosition(otherCellIndex).v3, 0.05f);
		}
		
		// In a switch the partner slides into the pressed cell. In a mix it slides only when one
		// piece is a SuperCandy and either piece is one of the listed types.
		if (command.commandType != BoardCommandType.Mix)
		{
			if (otherDescriptor != null)
			{
				otherDescriptor.SwipeTo(Game.instance.board.state.IndexToPosition(cellIndex).v3, TIME_FOR_SWIPE);
			}
		} else
		{
			if (otherDescriptor.blockType == BlockType.SuperCandy || descriptor.blockType == BlockType.SuperCandy)
			{
				if (otherDescriptor.blockType == BlockType.Normal || descriptor.blockType == BlockType.Normal || otherDescriptor.blockType == BlockType.ExtraSteps || descriptor.blockType == BlockType.ExtraSteps || otherDescriptor.blockType == BlockType.Bomb || descriptor.blockType == BlockType.Bomb || otherDescriptor.blockType == BlockType.HorizontalStriped || descriptor.blockType == BlockType.HorizontalStriped || otherDescriptor.blockType == BlockType.VerticalStriped || descriptor.blockType == BlockType.VerticalStriped)
				{
					if (otherDescriptor != null)
					{
						otherDescriptor.SwipeTo(Game.instance.board.state.IndexToPosition(cellIndex).v3, TIME_FOR_SWIPE);
					}
				}
			}
		}		

		yield return new WaitForSeconds(TIME_FOR_SWIPE);

		bool ok = false;
		
		Board board = BoardFactory.CreateBoard(Game.instance.board.state.CloneToNonVisual());
		board.state.visual = false;
		bool validCommand = board.Execute(command);

        // If the board started rotating or the switch no longer matches, the swap is undone by
        // AnimateSwipeCancel instead of being sent.
        if (validCommand && !Game.instance.board.state.isRotating)
		{
			bool validSwitch = command.commandType == BoardCommandType.Switch && board.Execute(BoardCommandFactory.GetInstance().CreateMatch());
			if (validSwitch || command.commandType == BoardCommandType.Mix)
			{
				ok = true;
			} else
			{
				ok = false;
			}
		}
		else
		{
			ok = false;
		}
		if (!ok)
		{
			Debug.LogWarning("Not OK");
			
			phase = Phase.AnimateToPlace;
			StartCoroutine(AnimateSwipeCancel(command));
            yield break;
			
		}
		phase = Phase.AfterStep;

        Game.instance.readyForNextMove += ReadyForNextMove;

        if (onCommand != null)
			onCommand(command);
    }

	/// <summary>
	/// Runs the pop on a clone, waits one frame, then moves to AfterStep and sends the command.
	/// </summary>
	private IEnumerator AnimatePop(IBoardCommand command)
	{
		phase = Phase.Simulating;
        Board board = BoardFactory.CreateBoard(Game.instance.board.state.CloneToNonVisual());
        board.state.visual = false;
        bool validCommand = board.Execute(command);

        yield return true;

        phase = Phase.AfterStep;

        Game.instance.readyForNextMove += ReadyForNextMove;

        if (onCommand != null)
            onCommand(command);
    }

    /// <summary>
    /// In Swipe style both pieces slide to each other's cells, wait, then slide back; in other
    /// styles only the pressed piece returns home. Each descriptor is then synced to the real board
    /// state.
    /// </summary>
    private IEnumerator AnimateSwipeCancel(IBoardCommand command)
	{

		if (style == Game.ControlStyle.Swipe)
		{
			if (descriptor != null)
			{
				descriptor.SwipeTo(Game.instance.board.state.IndexToPosition(otherCellIndex).v3, TIME_FOR_SWIPE);
			}
			if (otherDescriptor != null)
			{
				otherDescriptor.SwipeTo(Game.instance.board.state.IndexToPosition(cellIndex).v3, TIME_FOR_SWIPE);
			}
			yield return new WaitForSeconds(TIME_FOR_SWIPE);
		}

		if (style == Game.ControlStyle.Swipe)
		{
			if (descriptor != null)
			{
				descriptor.SwipeTo(Game.instance.board.state.IndexToPosition(cellIndex).v3, TIME_FOR_SWIPE);
			}
			if (otherDescriptor != null)
			{
				otherDescriptor.SwipeTo(Game.instance.board.state.IndexToPosition(otherCellIndex).v3, TIME_FOR_SWIPE);
			}
		} else
		{
			if (descriptor != null)
			{
				descriptor.SwipeTo(Game.instance.board.state.IndexToPosition(cellIndex).v3, TIME_FOR_SWIPE);
			}
		}
		
		
		yield return new WaitForSeconds(TIME_FOR_SWIPE);
		
		if (descriptor != null)
		{

			descriptor.EndDrag();
			descriptor.UpdateState(Game.instance.board.state);
		}
		
		if (otherDescriptor != null)
		{
            otherDescriptor.EndDrag();
			otherDescriptor.UpdateState(Game.instance.board.state);
		}

        phase = Phase.AfterStep;
		
	}

    /// <summary>
    /// Handler subscribed by AnimateSwipe and AnimatePop; removing itself first means each
    /// subscription runs once.
    /// </summary>
    void ReadyForNextMove()
    {
        Game.instance.readyForNextMove -= ReadyForNextMove;
        // A gesture that has already started (an armed booster, a swipe, drag or rotate) or finished
        // waiting is left alone; any other phase is sent to AfterStep to wait for release.
        if (phase != Phase.Idle && phase != Phase.Swipe && phase != Phase.Drag && phase != Phase.RotateSwipe && phase != Phase.BoosterActive)
        {
            phase = Phase.AfterStep;
        }
    }

    /// <summary>
    /// Arms a booster; the next press, handled in BoosterActive, picks its target.
    /// </summary>
    public override void ActivateBooster()
	{
		phase = Phase.BoosterActive;
	}
}
