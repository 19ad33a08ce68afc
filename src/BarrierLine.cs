/*
 * Packs four side flags and a mask flag into a byte and copies the side bits onto Animator bools;
 * Setup must run first so anim is set.
 */
using UnityEngine;

public class BarrierLine : MonoBehaviour
{
	public Animator anim;

	public CellDescriptor descriptor;

	public void Setup(CellDescriptor descriptor)
	{
		this.anim = base.gameObject.GetComponent<Animator>();
		this.descriptor = descriptor;
		this.SetState(descriptor.value);
	}

	/// <summary>
	/// Bits are up 1, right 2, down 4, left 8 and masked 16, so up plus left gives 9.
	/// </summary>
	public byte GetValue(bool up, bool right, bool down, bool left, bool masked)
	{
		int num = 0;
		if (up)
		{
			num |= 1;
		}
		if (right)
		{
			num |= 2;
		}
		if (down)
		{
			num |= 4;
		}
		if (left)
		{
			num |= 8;
		}
		if (masked)
		{
			num |= 16;
		}
		return (byte)num;
	}

	public void SetState(bool up, bool right, bool down, bool left, bool masked)
	{
		byte value = this.GetValue(up, right, down, left, masked);
		this.SetState(value);
	}

	/// <summary>
	/// Only the low four bits are read; the masked bit 16 sets no Animator parameter.
	/// </summary>
	public void SetState(byte value)
	{
		bool up = (value & 1) == 1;
		bool right = (value & 2) == 2;
		bool down = (value & 4) == 4;
		bool left = (value & 8) == 8;
		this.anim.SetBool("Down", down);
		this.anim.SetBool("Left", left);
		this.anim.SetBool("Up", up);
		this.anim.SetBool("Right", right);
	}

	public void UpdateFromValue(byte value)
	{
		this.SetState(value);
		// Outside play mode the Animator is advanced half a second by hand so the new bools show.
		if (!Application.isPlaying)
		{
			this.anim.Update(0.5f);
		}
	}
}
