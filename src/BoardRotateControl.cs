using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Turns the board a quarter on screen: the camera turns the other way around the board, gravity
/// turns with the camera so pieces keep falling down the screen (a clockwise turn of the board is
/// a counter-clockwise turn of gravity in board coordinates), and the pieces turn upright again.
/// The board counts as rotating for ROTATE_TIME; onRotate reports the board's turn on screen in
/// degrees (-90 clockwise, +90 counter-clockwise).
/// </summary>
public class BoardRotateControl : MonoBehaviour
{
    public static BoardRotateControl instance;

    public Action<int> onRotate;

    void Awake()
    {
        if (instance != null && instance != this) Debug.LogError("Singleton Violation BoardRotateControl");
        instance = this;
    }

    public void RotateClockwise()
    {
        Rotate(-90);
    }

    public void RotateCounterClockwise()
    {
        Rotate(90);
    }

    /// <param name="angle">The board's turn on screen.</param>
    void Rotate(int angle)
    {
        Game game = Game.instance;
        if (game == null || game.board == null) return;
        // A level may forbid turning, and a turn runs to its end before the next.
        if (game.board.state.blockAllRotations || game.board.state.isRotating) return;

        Int3 gravity = angle < 0 ? game.board.state.gravity.RotateCounterClockwise() : game.board.state.gravity.RotateClockwise();
        game.board.state.SetGravity(gravity);
        StartCoroutine(DoRotate(angle, gravity));
    }

    IEnumerator DoRotate(int angle, Int3 gravity)
    {
        Game game = Game.instance;
        game.board.state.isRotating = true;
        if (CameraControl.instance != null) CameraControl.instance.RotateTo(-angle, gravity.v3);
        foreach (CellDescriptor descriptor in game.descriptors.Values)
        {
            if (descriptor != null) descriptor.Rotate(gravity.v3, LevelData.ROTATE_TIME);
        }
        if (onRotate != null) onRotate(angle);
        yield return new WaitForSeconds(LevelData.ROTATE_TIME);
        // The board may have been reloaded meanwhile.
        if (game.board != null) game.board.state.isRotating = false;
    }
}
