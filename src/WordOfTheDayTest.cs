/*
 * Debug panel for DailyWordManager, rebuilt on every OnGUI call: it spells the word with collected
 * letters and underscores, offers a collect button per missing letter and a new-word button, and
 * shows either the reward button or the time left.
 */
using UnityEngine;

public class WordOfTheDayTest : MonoBehaviour {

	DailyWordManager manager;

	void Start () {
		manager = DailyWordManager.GetInstance();
	}
	
	void OnGUI () {
		GUILayout.BeginVertical();

		GUILayout.Label("Word : "+manager.GetWord());

		var word = manager.GetWord();
		var str = string.Empty;
		for( int i=0; i < word.Length; i++ ) {
			if( manager.IsLetterCollected(i) ) {
				str += word[i];
			} else {
				str += "_";
				if( GUILayout.Button("Collect Letter "+word[i]) ) {
					manager.CollectedLetter(i);
				}
			}
		}

		if( GUILayout.Button("Clear Word") ) {
			manager.SetNewWord();
		}

		if( manager.IsWordCompleted() ) {
			GUI.color = Color.green;
			GUILayout.Label("Lett : "+str);
			if( !manager.IsRewardReceived() ) {
				if( GUILayout.Button("Get Reward") ) {
					manager.SetRewardReceived();
				}
			}
		} else {
			GUILayout.Label("Lett : "+str);
			GUILayout.Label("Time left : "+manager.timeLeft.ToString());
		}


		GUILayout.EndVertical();

	}
}
