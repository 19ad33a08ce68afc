/*
 * Drives a round score gauge: a fill split over two bars rises toward targetValue, a fraction of
 * maxScore, and three stars placed along a 200 to 420 degree arc light up as the fill passes them.
 * SetScores must run before SetScore, because it fixes maxScore and the star thresholds, resets
 * the target and stops any running animation. SetScore starts the DoLoop coroutine that climbs
 * frame by frame. CreateExtraStepsEffect spawns a prefab at a random point on the same arc.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class ScoreStarsIndicator : MonoBehaviour
{
	public float targetValue;	
	private float value = 0f;
	private ObjectMapper mapper;
	private float[] starValues;
	private Transform bar1;
	private Transform bar2;
	private float maxScore;	
	private static readonly int OFF_ON_HASH = Animator.StringToHash("Off_On");
	public int[] scores = null;
	private int litStars = 0; // Is saves 1, 2 or 3 stars
	private GameObject extraStepsHelperGO = null;
	private GameObject extraStepsStarGO = null;
	private bool inLoop = false;

	void Awake() {
		mapper = new ObjectMapper ();
		mapper.MapAll (gameObject);
		bar1 = mapper.gameObjects ["Bar_01"].transform;
		bar2 = mapper.gameObjects ["Bar_02"].transform;
		// scores is read at indices 1 to 3, so an inspector array needs at least four entries;
		// index 0 is skipped, and a shorter array is left for SetScores.
		if(scores != null && scores.Length > 3){
			SetScores(scores[1], scores[2], scores[3]);
		}
	}

	void SetStarValues() {
		starValues = new float[3];
		for(int i = 0; i < 3; i++) {
			// For example, scores 1000, 2000 and 3000 give a maxScore of 3900 and thresholds of
			// about 0.256, 0.513 and 0.769.
			starValues[i] = scores[i] / maxScore;
			SetStarPosition(i, starValues[i]);
			ToggleStar(i, false);
		}
		litStars = 0;
	}

	string StarKey(int i){
		return "Star" + (i + 1).ToString() + "_Container";
	}

	private void SetStarPosition(int i, float value) {
		Transform trans = mapper.gameObjects[StarKey(i)].transform;
		// The fraction maps onto a 220-degree arc, so 0.5 gives 310; the star itself is turned by
		// -angle so it stays upright.
		float angle = Mathf.Lerp(200, 420, value);
		trans.eulerAngles = new Vector3(0, 0, (angle));
		mapper.gameObjects["Star" + (i+1).ToString()].transform.localEulerAngles = new Vector3(0, 0, -angle);
	}

	Vector3 GetStarPosition(int i){
		return mapper.gameObjects["Star" + (i+1).ToString()].transform.position;
	}

	void SetupExtraStepsPositionRandomizer(){
		if (extraStepsHelperGO != null) {
			return;
		}
		// Built once: the helper takes the first star container's pose and its child the first
		// star's position, so turning the helper swings the child along the stars' radius.
		extraStepsHelperGO = new GameObject ();
		extraStepsHelperGO.transform.position = mapper.gameObjects[StarKey(0)].transform.position;
		extraStepsHelperGO.transform.rotation = mapper.gameObjects[StarKey(0)].transform.rotation;
		extraStepsStarGO = new GameObject ();
		extraStepsStarGO.transform.SetParent (extraStepsHelperGO.transform);
		extraStepsStarGO.transform.position = GetStarPosition (0); // same distance as in the GUI so it behaves the same wit resolution
	}

	Vector3 GetRandomPositionForExtraEffect(){
		SetupExtraStepsPositionRandomizer ();
		float angle = Mathf.Lerp(200, 420, UnityEngine.Random.Range(0f, 1f));
		extraStepsHelperGO.transform.eulerAngles = new Vector3(0, 0, (angle));
		return extraStepsStarGO.transform.position;
	}

	void ToggleStar(int i, bool state) {
		// litStars only rises, so each star's sound plays once per SetScores even though SetValue
		// re-toggles all three stars every frame.
		if (state && litStars < (i + 1)) {
			litStars = i + 1;
			switch(i){
				case 0:
					AudioManager.instance.Play(SoundEvent.InGameStar1, 1f);
					break;
				case 1:
					AudioManager.instance.Play(SoundEvent.InGameStar2, 1f);
					break;
				case 2:
					AudioManager.instance.Play(SoundEvent.InGameStar3, 1f);
					break;
			}
		}
		mapper.animators["Star" + (i+1).ToString()].SetBool(OFF_ON_HASH, state);
	}

	private void SetValue(float value){
		this.value = value;
		// Bar 1 covers up to 140 degrees and bar 2 the part beyond it; for example, 0.5 gives
		// 110.65 and 0, while 0.8 gives 140 and 176.26.
		float targetLiquidAngle = Mathf.Lerp(1.3f, 220, value);
		float liquidAngle = Mathf.Clamp(targetLiquidAngle, 1.3f, 140);		
		float bar2Angle = 0;
		if (liquidAngle < targetLiquidAngle) {
			bar2Angle = Mathf.Clamp(targetLiquidAngle, 140, 220);
		}
		bar1.rotation = Quaternion.Euler(0, 0, (liquidAngle));
		bar2.rotation = Quaternion.Euler(0, 0, (bar2Angle));
		for(int i = 0; i < 3; i++) {
			ToggleStar(i, value >= starValues[i]);
		}
	}

	private void UpdateValue() {
		float newValue = Mathf.Lerp(value, targetValue, Time.deltaTime * 3);	
		// Rising is capped at 0.3 per second. For example, with a delta of 0.02, going from 0
		// toward 0.5, the lerp gives 0.015 and the cap gives 0.006. Falling has no cap.
		SetValue(Mathf.Min(newValue, value + Time.deltaTime * 0.3f));
	}

	public void SetScores(int s1, int s2, int s3){
		scores = new int[]{s1, s2, s3};
		// A little bit more than the 3 star score (because of liquid, bars, bucket) it's to make it easies to fill the bucket
		maxScore = scores[2] * 1.3f;
		SetStarValues ();
		// Stops a running loop and clears inLoop so the next SetScore starts one new loop after
		// the reset.
		StopAllCoroutines();
		inLoop = false;
		targetValue = 0;
	}

	public void SetScore(int score){
		targetValue = (float)score / maxScore;
		// While DoLoop runs it picks up the new target by itself, so only the target changes here.
		if (inLoop) {
			return;		
		}
		if (targetValue != value) {
			StartCoroutine(DoLoop());
		}
	}

	IEnumerator DoLoop(){
		inLoop = true;
		while(value != targetValue){
			UpdateValue();
			yield return true;
		}
		UpdateValue();
		inLoop = false;
	}

	public void CreateExtraStepsEffect(CellDescriptor descriptor){
		// Converts the arc point from the UI camera through viewport coordinates into the game
		// camera's world space.
		Vector3 pos = HUD.instance.uiCam.WorldToViewportPoint (GetRandomPositionForExtraEffect());
		pos = Game.instance.cam.ViewportToWorldPoint (pos);
		GameObject go = (GameObject)Instantiate (LevelData.instance.extraStepsStarPrefab, pos, Quaternion.identity);
		ExtraStepsEffect controller = go.AddComponent<ExtraStepsEffect> ();
		controller.Go (descriptor);
	}
}
