/*
 * Turns arrow keys into board commands passed to onCommand: left and right send moves with xDir 1
 * and -1, up sends a 90 rotation.
 */
using System;
using UnityEngine;

public class KeyboardControl : MonoBehaviour {
	public Action<IBoardCommand> onCommand;
	// Update is called once per frame
	void Update () {
		IBoardCommand command = null;
		if (Input.GetKeyDown(KeyCode.LeftArrow))
		{
			command = new BoardCommandMove() { xDir = 1 };
		}
		if (Input.GetKeyDown(KeyCode.RightArrow))
		{
			command = new BoardCommandMove() { xDir = -1 };
		}
		if (Input.GetKeyDown(KeyCode.UpArrow))
		{
            command = new BoardCommandRotate() { rotation = 90 };
		}
		if (Input.GetKeyDown(KeyCode.DownArrow))
		{
		}
		// If several keys go down in one frame, the last one checked wins.
		if(command != null && onCommand != null) onCommand(command);
	}
}
