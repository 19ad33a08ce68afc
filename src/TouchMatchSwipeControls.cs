/*
 * Turns pointer input into board moves through a per-frame state machine held in phase. Update
 * reads the mouse, finds the piece under it and moves into Swipe, Drag, RotateSwipe, BoosterActive
 * or DismissOnClick. Every candidate move is first run on a non-visual clone of the board state.
 * Only a valid move is animated by AnimateSwipe and sent out through onCommand. Failed moves go
 * through AnimateSwipeCancel or AfterStep, which snap pieces back to the board state and wait for
 * the button to be released before returning to Idle. Nothing responds until TakeControl leaves
 * Sleep.
 */
using System.Collections;
using UnityEngine;

public class TouchMatchSwipeControls: BoardControl {
    public static TouchMatchSwipeControls instance;

    /// <summary>
    /// Z given to the snapped swipe target; it is set to 1 before the target becomes a cell index.
    /// </summary>
    private const int LAYER = 6;

    /// <summary>
    /// Sleep, Free, AnimateToPlace, Simulating, PreRotateSwipe and CancelSwipe have no case in
    /// Update, so input is ignored while phase holds one of them.
    /// </summary>
    public enum Phase {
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
    }

    public Rect rotateArea;

    public BoardRotateControl boardRotateControl;
    public Phase phase;
    public Camera cam;

    /// <summary>
    /// The pressed piece; otherDescriptor is the piece it is swiped or dragged onto, and both are
    /// cleared by AfterStep.
    /// </summary>
    CellDescriptor descriptor;
    CellDescriptor otherDescriptor;

    /// <summary>
    /// Board indices of the pressed cell and the target cell, set when each is resolved and read
    /// later by the animation coroutines.
    /// </summary>
    int cellIndex;
    int otherCellIndex;

    /// <summary>
    /// World point of the press; a swipe target is measured from it.
    /// </summary>
    Vector3 touchPosition;

    Vector3 otherPosition;

    /// <summary>
    /// Viewport point of the press, the start point of a rotation gesture.
    /// </summary>
    Vector3 touchView;

    /// <summary>
    /// Set on each press: rotateFlipX when the press is in the upper half of the screen,
    /// rotateFlipY when it is in the right half. RotateSwipe uses them to choose the rotation
    /// direction.
    /// </summary>
    bool rotateFlipX;
    bool rotateFlipY;

    /// <summary>
    /// Scratch cells that only carry the two block types into CanMix.
    /// </summary>
    Cell cell;
    Cell otherCell;

    public Game.ControlStyle style => Game.instance.controlStyle;

    void Awake() {
        // A second instance logs an error but still replaces instance.
        if (instance != null) Debug.LogError("Singleton Violation");
        cell = new Cell();
        otherCell = new Cell();
        instance = this;
    }

    public override bool Sleeping() {
        return phase == Phase.Sleep;
    }

    public override void TakeControl() {
        phase = Phase.Idle;
    }

    Tutorializer tutorializer => Game.instance.tutorializer;

    /// <summary>
    /// Rounds the world point to the nearest cell, with z fixed to 1. For example, (2.4, 3.6) reads
    /// cell (2, 4). Returns null when that cell is out of bounds, empty or has no descriptor for
    /// its id.
    /// </summary>
    CellDescriptor GetMouseDescriptor(Vector3 position) {
        var mouseIntPos = new Int3(Mathf.RoundToInt(position.x), Mathf.RoundToInt(position.y), 1);
        if (!Game.instance.board.state.InBounds(mouseIntPos)) return null;
        var cell = Game.instance.board.state.GetCell(mouseIntPos);
        if (cell.IsEmpty()) return null;
        if (Game.instance.descriptors.ContainsKey(cell.id)) {
            return Game.instance.descriptors[cell.id];
        }

        return null;
    }

    void Update() {
        // Phase stays frozen while the game is not receiving commands.
        if (!Game.instance.receiveCommands) return;


        switch (phase)
        {
            case Phase.BoosterActive:
                // An armed booster fires on the next press; a press off any piece disarms it.
                if (Input.GetMouseButton(0))
                {
                    descriptor = null;
                    touchPosition = GetMouse();
                    touchView = cam.WorldToViewportPoint(touchPosition);
                    rotateFlipX = Input.mousePosition.y > Screen.height * 0.5f;
                    rotateFlipY = Input.mousePosition.x > Screen.width * 0.5f;
                    descriptor = GetMouseDescriptor(touchPosition);

                    if (descriptor == null)
                    {
                        Game.instance.CancelBooster();
                        phase = Phase.Idle;
                        break;
                    }

                    var index = Game.instance.board.state.CellIndex(new Int3(descriptor.goalPosition));
                        var command = BoardCommandFactory.GetInstance().CreateActivateBooster(Game.instance.activeBooster, index);

                    // The booster is tried on a non-visual clone, so the live board is not changed
                    // here; the command itself goes out through onCommand.
                    var b = BoardFactory.CreateBoard(Game.instance.board.state.CloneToNonVisual());

                    var valid = b.Execute(command);

                    // An invalid target leaves the booster armed, so the next frame with the
                    // button held tries again.
                    if (!valid)
                    {
                        Debug.Log("Invalid Booster Action");
                        return;
                    }

                    if (Game.instance.activeBooster == Booster.BoosterType.Cross)
                    {
                        descriptor.CreateVerticalStripeEffect();
                        descriptor.CreateHorzontalStripeEffect();
                    }
                    else
                    {
                        descriptor.CreateBomb();
                    }


                    onCommand?.Invoke(command);

                    MetricsManager.GetInstance().NotifyUseBooster(command.boosterType, 1);
                    phase = Phase.Idle;
                    HUD.instance.OnStep(Game.instance.board.state.goal.stepsLeft);
                }
                break;
            
            case Phase.Idle:
                if (Input.GetMouseButton(0)) {
                    // With no steps left, presses are ignored and the phase stays Idle.
                    if (Game.instance.board.state.goal.stepsLeft <= 0) return;
                    if (Game.instance.tutorializer.tutorialActive && Game.instance.tutorializer.DismissOnClick()) {
                        phase = Phase.DismissOnClick;
                        break;
                    }
                    otherDescriptor = null;
                    descriptor = null;
					touchPosition = GetMouse();
					touchView = cam.WorldToViewportPoint(touchPosition);
					rotateFlipX = Input.mousePosition.y > Screen.height * 0.5f;
					rotateFlipY = Input.mousePosition.x > Screen.width * 0.5f;
					descriptor = GetMouseDescriptor(touchPosition);

					// A press on an empty playable cell, or anywhere inside the board's bounding
					// box, does nothing. Only a press outside the board starts a rotation gesture.
					if (descriptor == null) {
						bool inGrid = Game.instance.board.state.InBounds(Mathf.RoundToInt(touchPosition.x), Mathf.RoundToInt(touchPosition.y));
						bool isUnmasked = !Game.instance.board.state.IsMasked(Mathf.RoundToInt(touchPosition.x), Mathf.RoundToInt(touchPosition.y));
						bool inMasked = Game.instance.board.state.InBoundingBox(Mathf.RoundToInt(touchPosition.x), Mathf.RoundToInt(touchPosition.y));
						if (inGrid && isUnmasked)
							break;
						if (inMasked)
							break;
						phase = Phase.RotateSwipe;
					} else
					{
                        cellIndex = Game.instance.board.state.CellIndex(new Int3(descriptor.goalPosition));

                        var currentCell = Game.instance.board.state.GetCell(cellIndex);
						// A piece still moving, with a pending action or with no visual data is
						// sent to AfterStep, which waits for release.
						if (currentCell.visualData == null || currentCell.visualData.speed > 0 || currentCell.action != CellActionType.None)
						{
                            phase = Phase.AfterStep;
                            break;
                        }
						if (descriptor)
						{
							// A free-moving piece follows the pointer in Drag; any other piece is
							// swapped by a short swipe in Swipe.
							if (currentCell.IsFreeMoving()) {
                                phase = Phase.Drag;
                                descriptor.StartDrag();
                            }
							else
							{
								descriptor.StartDrag();
                                phase = Phase.Swipe;
							}
						}
						else {
                            phase = Phase.AfterStep;
                        }
					}
                }
				break;

			case Phase.Swipe:
				// Releasing before a valid target is reached ends the swipe through AfterStep.
				if (!Input.GetMouseButton(0)) {
					phase = Phase.AfterStep;
				} else {
					otherPosition = GetMouse();
					// The target is held to within one unit of the press. From (2, 3) with the
					// mouse at (5, 3), center becomes (-1, 0) and the target becomes (3, 3).
					Vector3 center = touchPosition - otherPosition;
					if (center.magnitude > 1) {
						center.Normalize();
						otherPosition = touchPosition - center;
					}

					// Snaps the target to the press's row or column along the dominant axis. From
					// (2, 3) with the mouse at (2.6, 3.2), the target is (2.6, 3), which reads as
					// cell (3, 3).
					if (Mathf.Abs(center.x) >= Mathf.Abs(center.y)) {
						otherPosition = new Vector3(otherPosition.x, Mathf.RoundToInt(touchPosition.y), LAYER);
					} else {
						otherPosition = new Vector3(Mathf.RoundToInt(touchPosition.x), otherPosition.y, LAYER);
					}

					otherDescriptor = GetMouseDescriptor(otherPosition);
					// Stays in Swipe while the pointer is still over the pressed piece or over no
					// piece.
					if (otherDescriptor == descriptor) break;
                    if (otherDescriptor == null) break;
                    otherPosition.z = 1;
					otherCellIndex = Game.instance.board.state.CellIndex(new Int3(otherPosition));
					if (tutorializer.tutorialActive) if (!tutorializer.ApproveSwitch(cellIndex, otherCellIndex)) {
							phase = Phase.AfterStep;
							break;
						}
					if (otherDescriptor != null) otherDescriptor.StartDrag();

					// A masked or out-of-bounds target cancels the swipe.
					if (Game.instance.board.state.IsMasked(new Int3(otherPosition)) || !Game.instance.board.state.InBounds(new Int3(otherPosition))) {
						phase = Phase.AfterStep;
					} else {
						var currentCell = Game.instance.board.state.GetCell(cellIndex);
						var currentOtherCell = Game.instance.board.state.GetCell(otherCellIndex);

						// check exlosion
						if (currentCell.IsExploding() || currentOtherCell.IsExploding()) {
							phase = Phase.AfterStep;
							break;
						}

						// check if there are actions pending
						if (currentCell.action != CellActionType.None || currentOtherCell.action != CellActionType.None) {
							phase = Phase.AfterStep;
							break;
						}

						// check if the board in a state
						if ((currentCell.blockType != BlockType.Empty && currentCell.visualData == null) || (currentOtherCell.blockType != BlockType.Empty && currentOtherCell.visualData == null)) {
							phase = Phase.AfterStep;
							break;
						}

						// check if we are moving
						if ((currentCell.blockType != BlockType.Empty && currentCell.visualData.speed > 0) || (currentOtherCell.blockType != BlockType.Empty && currentOtherCell.visualData.speed > 0)) {
							phase = Phase.AfterStep;
							break;
						}

						// Only block types are copied, because CanMix on the scratch cells decides
						// between a mix and a switch.
						if (descriptor != null) cell.blockType = descriptor.blockType;
						if (otherDescriptor != null) otherCell.blockType = otherDescriptor.blockType;

						IBoardCommand command;
						if (otherDescriptor != null && cell.CanMix(otherCell)) {
							if (descriptor.blockType == BlockType.Bomb && otherDescriptor.blockType == BlockType.Bomb) {
								AudioManager.instance.Play(SoundEvent.MixBombBomb);
							}
							command = BoardCommandFactory.GetInstance().CreateMix(cellIndex, otherCellIndex, 0);
						} else {
							command = BoardCommandFactory.GetInstance().CreateSwitch(cellIndex, otherCellIndex, 0);
						}

						// Validated on a non-visual clone; the live board is not touched.
						var board = BoardFactory.CreateBoard(Game.instance.board.state.CloneToNonVisual());
						var valid = board.Execute(command);

						if (valid) {
							// A switch counts as a match only when the board is not rotating and
							// the match leaves one of the two swapped cells exploding, so a match
							// elsewhere on the board does not count.
							bool wasMatch = !Game.instance.board.state.isRotating && command.commandType == BoardCommandType.Switch && board.Execute(BoardCommandFactory.GetInstance().CreateMatch());
							cell = board.state.GetCell(cellIndex);
							otherCell = board.state.GetCell(otherCellIndex);
							wasMatch = wasMatch && (cell.IsExploding() || otherCell.IsExploding());

							// Reads as wasMatch || (Mix && !isRotating), because && binds tighter
							// than ||.
							if (wasMatch || command.commandType == BoardCommandType.Mix && !Game.instance.board.state.isRotating) {
								AudioManager.instance.Play(SoundEvent.Switch);
								// AnimateSwipe sets Simulating at once, because StartCoroutine
								// runs a coroutine up to its first yield.
								phase = Phase.AnimateToPlace;
								StartCoroutine(AnimateSwipe(command));
							} else {
								AudioManager.instance.Play(SoundEvent.SwitchBad);
								// A rejected swap is only shown swapping and returning while the
								// game is not in its loop; otherwise the pieces are simply reset
								// by AfterStep.
								if (!Game.instance.inLoop) {
									phase = Phase.AnimateToPlace;
									StartCoroutine(AnimateSwipeCancel(command));
								} else {
									phase = Phase.AfterStep;
								}
							}
						} else {
							phase = Phase.AfterStep;
						}

						if (center.magnitude > 1) phase = Phase.AfterStep;
					}
				}
				break;

			case Phase.Drag:
				// On release, the target is whatever lies under the last position recorded while
				// the button was held.
				if (!Input.GetMouseButton(0)) {
					phase = Phase.Idle;
					otherDescriptor = GetMouseDescriptor(otherPosition);

					descriptor.EndDrag();

					// A drop back onto itself or onto no piece returns the piece to its board
					// position.
					if (otherDescriptor == descriptor || otherDescriptor == null) {
						Debug.Log("Illegal command");
						descriptor.UpdateState(Game.instance.board.state);
						break;
					}

					otherCellIndex = Game.instance.board.state.CellIndex(new Int3(otherDescriptor.goalPosition));
					if (descriptor != null) cell.blockType = descriptor.blockType;
					if (otherDescriptor != null) otherCell.blockType = otherDescriptor.blockType;

					IBoardCommand command;
					if (cell.CanMix(otherCell)) {
						command = BoardCommandFactory.GetInstance().CreateMix(cellIndex, otherCellIndex, 0);
					} else {
						command = BoardCommandFactory.GetInstance().CreateSwitch(cellIndex, otherCellIndex, 0);
					}

					var board = BoardFactory.CreateBoard(Game.instance.board.state.CloneToNonVisual());

					board.state.visual = false;

					var valid = board.Execute(command);
					if (valid) {
						bool wasMatch = command.commandType == BoardCommandType.Switch && board.Execute(BoardCommandFactory.GetInstance().CreateMatch());
						if (wasMatch || command.commandType == BoardCommandType.Mix) {
							phase = Phase.AnimateToPlace;
							StartCoroutine(AnimateSwipe(command));
						} else {
							phase = Phase.AnimateToPlace;
							StartCoroutine(AnimateSwipeCancel(command));
						}
					} else {
						// An invalid move slides the piece home while the phase stays Idle.
						descriptor.SwipeTo(Game.instance.board.state.IndexToPosition(cellIndex).v3, TIME_FOR_SWIPE);
					}
				} else {
					otherPosition = GetMouse();
					otherDescriptor = GetMouseDescriptor(otherPosition);

					descriptor.DragTo(otherPosition);
				}

                break;
            case Phase.AfterStep:
                // Clearing the duplicate keeps one piece from being ended and updated twice.
                if (descriptor == otherDescriptor) otherDescriptor = null;

                if (descriptor != null) {
                    descriptor.EndDrag();
                    descriptor.UpdateState(Game.instance.board.state);
                    descriptor = null;
                }

                if (otherDescriptor != null) {
                    otherDescriptor.EndDrag();
                    otherDescriptor.UpdateState(Game.instance.board.state);
                    otherDescriptor = null;
                }

                // Holding the button keeps the phase in AfterStep, so one press never starts two
                // moves.
                if (!Input.GetMouseButton(0)) {
                    phase = Phase.Idle;
                }
                break;
            case Phase.RotateSwipe:
                otherPosition = GetMouse();
				descriptor = GetMouseDescriptor(otherPosition);
				// Moving onto a piece, or onto an unmasked in-bounds cell, abandons the rotation.
				if (descriptor == null) {
					if (Game.instance.board.state.InBounds(Mathf.RoundToInt(otherPosition.x), Mathf.RoundToInt(otherPosition.y))) {
						if (!Game.instance.board.state.IsMasked(Mathf.RoundToInt(otherPosition.x), Mathf.RoundToInt(otherPosition.y))) {
							phase = Phase.AfterStep;
							break;
						}
					}
				} else {
					phase = Phase.AfterStep;
					break;
				}

				var otherView = cam.WorldToViewportPoint(otherPosition);
				// Measured in viewport units (0 to 1 across the screen), so the threshold is
				// independent of resolution.
				var diff = touchView - otherView;

				if (!Input.GetMouseButton(0)) {
					phase = Phase.AfterStep;
				} else {
					// A vertical drag is swapped into x, and signs are flipped by the half of the
					// screen the press was in. Dragging down on the right half gives a positive x
					// and a clockwise turn; dragging left on the upper half gives a negative x and
					// a counter-clockwise turn.
					if (Mathf.Abs(diff.x) < Mathf.Abs(diff.y)) {
						diff = new Vector3(diff.y, diff.x, diff.z);
						if (!rotateFlipY) diff *= -1;
					} else {
						if (rotateFlipX) diff *= -1;
					}

					if (Game.instance.board.state.blockAllRotations) {
						phase = Phase.AfterStep;
						break;
					}

					// Movement under 5% of the screen keeps the phase in RotateSwipe, so the
					// gesture is checked again next frame.
					if (diff.x > SWIPE_THRESHOLD) {
						if (tutorializer.tutorialActive) {
							// During a tutorial, both ends of the gesture must be in the swipe
							// zone and the direction must be approved.
							if (!tutorializer.InSwipeZoneViewport(touchView) || !tutorializer.InSwipeZoneViewport(otherView) || !tutorializer.ApproveRotation(RotationType.Clockwise)) {
								phase = Phase.AfterStep;
								break;
							}

							tutorializer.ReachedPosition();
						}
						boardRotateControl.RotateClockwise();
						phase = Phase.AfterStep;
					} else if (diff.x < -SWIPE_THRESHOLD) {
						if (tutorializer.tutorialActive) {
                            if (!tutorializer.InSwipeZoneViewport(touchView) || !tutorializer.InSwipeZoneViewport(otherView) || !tutorializer.ApproveRotation(RotationType.CounterClockwise)) {
								phase = Phase.AfterStep;
								break;
							}

                            tutorializer.ReachedPosition();
						}
						boardRotateControl.RotateCounterClockwise();
						phase = Phase.AfterStep;
					}
				}

				break;
			case Phase.DismissOnClick:
				// timeOfClick tracks the last frame the button was held. After release, the click
				// is handled only once 0.04 s have passed: with the last hold at 0.98 s, a frame
				// at 1.00 s waits and a frame at 1.03 s proceeds.
				if (Input.GetMouseButton(0)) {
					timeOfClick = Time.time;
				} else if (Time.time - timeOfClick < 0.04f) {
					return;
				} else {
					if (tutorializer.tutorialActive) {
						Game.instance.tutorializer.Click();
					}

					phase = Phase.AfterStep;
				}

				break;
		}
	}

	float timeOfClick;

	/// <summary>
	/// The screen point is pushed one unit along z, which ScreenToWorldPoint uses as depth from the
	/// camera.
	/// </summary>
	Vector3 GetMouse() => cam.ScreenToWorldPoint(Input.mousePosition + Vector3.forward);

	/// <summary>
	/// Duration of each slide and of each wait in the swipe animations.
	/// </summary>
	float TIME_FOR_SWIPE = 0.15f;
	float SWIPE_THRESHOLD = 0.05f;

	/// <summary>
	/// Slides the pressed piece onto the target cell, quickly outside Swipe style. It waits one
	/// swipe time, then validates the command again against a fresh clone, because the board may
	/// have changed during the wait. Only then is the command sent.
	/// </summary>
	IEnumerator AnimateSwipe(IBoardCommand command) {
        phase = Phase.Simulating;
		if (style == Game.ControlStyle.Swipe) {
            descriptor.SwipeTo(Game.instance.board.state.IndexToPosition(otherCellIndex).v3, TIME_FOR_SWIPE);
        }
        else {
            descriptor.SwipeTo(Game.instance.board.state.IndexToPosition(otherCellIndex).v3, 0.05f);
        }

        // In a switch the target piece moves to the pressed cell. In a mix it moves only when one
        // piece is a SuperCandy and either piece is one of the listed types; otherwise the pressed
        // piece is the only one that moves.
        if (command.commandType != BoardCommandType.Mix) {
			if (otherDescriptor != null) {
				otherDescriptor.SwipeTo(Game.instance.board.state.IndexToPosition(cellIndex).v3, TIME_FOR_SWIPE);
			}
        } else if (otherDescriptor.blockType == BlockType.SuperCandy || descriptor.blockType == BlockType.SuperCandy) {
			bool descriptorNeeds = otherDescriptor.blockType == BlockType.Normal || descriptor.blockType == BlockType.Normal
				|| otherDescriptor.blockType == BlockType.ExtraSteps || descriptor.blockType == BlockType.ExtraSteps
				|| otherDescriptor.blockType == BlockType.Bomb || descriptor.blockType == BlockType.Bomb
				|| otherDescriptor.blockType == BlockType.HorizontalStriped || descriptor.blockType == BlockType.HorizontalStriped
				|| otherDescriptor.blockType == BlockType.VerticalStriped || descriptor.blockType == BlockType.VerticalStriped;
			if (descriptorNeeds && otherDescriptor != null) {
				otherDescriptor.SwipeTo(Game.instance.board.state.IndexToPosition(cellIndex).v3, TIME_FOR_SWIPE);
			}
		}

        yield return new WaitForSeconds(TIME_FOR_SWIPE);

        bool ok = false;
        var board = BoardFactory.CreateBoard(Game.instance.board.state.CloneToNonVisual());

        board.state.visual = false;

        var validCommand = board.Execute(command);
        // A board that began rotating during the wait rejects the move.
        if (validCommand && !Game.instance.board.state.isRotating) {
            bool validSwitch = command.commandType == BoardCommandType.Switch && board.Execute(BoardCommandFactory.GetInstance().CreateMatch());
            ok = validSwitch || command.commandType == BoardCommandType.Mix;
        }

		if (!ok) {
            Debug.LogWarning("Not OK");
			phase = Phase.AnimateToPlace;
			StartCoroutine(AnimateSwipeCancel(command));
            yield break;
        }

        phase = Phase.AfterStep;
		// The handler unsubscribes itself, so each committed move handles exactly one ready
		// notification.
		Game.instance.readyForNextMove += ReadyForNextMove;
        onCommand?.Invoke(command);
    }

	/// <summary>
	/// In Swipe style, the pieces trade places and then return, taking two swipe times. In other
	/// styles, only the pressed piece slides home. Afterwards both pieces are synced to the board
	/// state.
	/// </summary>
	IEnumerator AnimateSwipeCancel(IBoardCommand command) {
		if (style == Game.ControlStyle.Swipe) {
			if (descriptor != null) {
                descriptor.SwipeTo(Game.instance.board.state.IndexToPosition(otherCellIndex).v3, TIME_FOR_SWIPE);
            }

			if (otherDescriptor != null) {
                otherDescriptor.SwipeTo(Game.instance.board.state.IndexToPosition(cellIndex).v3, TIME_FOR_SWIPE);
            }

			yield return new WaitForSeconds(TIME_FOR_SWIPE);
		}

		if (style == Game.ControlStyle.Swipe) {
            if (descriptor != null) {
                descriptor.SwipeTo(Game.instance.board.state.IndexToPosition(cellIndex).v3, TIME_FOR_SWIPE);
            }

            if (otherDescriptor != null) {
                otherDescriptor.SwipeTo(Game.instance.board.state.IndexToPosition(otherCellIndex).v3, TIME_FOR_SWIPE);
            }
        }
		else {
			if (descriptor != null) {
                descriptor.SwipeTo(Game.instance.board.state.IndexToPosition(cellIndex).v3, TIME_FOR_SWIPE);
            }
		}

		yield return new WaitForSeconds(TIME_FOR_SWIPE);
        if (descriptor != null) {
            descriptor.EndDrag();
            descriptor.UpdateState(Game.instance.board.state);
        }

        if (otherDescriptor != null) {
            otherDescriptor.EndDrag();
            otherDescriptor.UpdateState(Game.instance.board.state);
        }

        phase = Phase.AfterStep;
    }

    /// <summary>
    /// Called once after a committed move. It moves the phase to AfterStep so that any leftover
    /// press is cleared.
    /// </summary>
    void ReadyForNextMove() {
		Game.instance.readyForNextMove -= ReadyForNextMove;

        // An armed booster stays armed.
        if (phase != Phase.Idle && phase != Phase.BoosterActive) {
            phase = Phase.AfterStep;
        } 
    }

    /// <summary>
    /// The next press handled in Update applies the booster.
    /// </summary>
    public override void ActivateBooster() {
        phase = Phase.BoosterActive;
    }
}
