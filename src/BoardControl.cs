/*
 * Base controller with empty virtual hooks and an onCommand callback; Sleeping defaults to false.
 */
using UnityEngine;

public class BoardControl : MonoBehaviour
{
    public System.Action<IBoardCommand> onCommand;

    public virtual void TakeControl ()
	{
	}

	public virtual void ActivateBooster ()
    {
    }

    public virtual bool Sleeping()
    {
		return false;
	}
}
