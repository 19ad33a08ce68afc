using UnityEngine;
using System;

public class PromoPrompt : MonoBehaviour
{
	bool show = false;
	public System.Action<string> onPromptFinished = null;
	public System.Action onCancel = null;

	/// <summary>
	/// Only sets the flag; nothing in this class reads it.
	/// </summary>
	public void Show(){
		show = true;
	}
}
