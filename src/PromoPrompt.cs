using UnityEngine;
using System;

public class PromoPrompt : MonoBehaviour
{
	bool show = false;
	public System.Action<string> onPromptFinished = null;
	public System.Action onCancel = null;

	string code = string.Empty;

	/// <summary>
	/// Shows the prompt from the next OnGUI on.
	/// </summary>
	public void Show(){
		show = true;
	}

	/// <summary>
	/// While shown: a field for the code, OK hands it on and Cancel gives up; both close the prompt.
	/// </summary>
	void OnGUI(){
		if(!show) return;
		GUILayout.BeginVertical();
		code = GUILayout.TextField(code);
		if(GUILayout.Button("OK")){
			show = false;
			if(onPromptFinished != null) onPromptFinished(code);
		}
		if(GUILayout.Button("Cancel")){
			show = false;
			if(onCancel != null) onCancel();
		}
		GUILayout.EndVertical();
	}
}
