/*
 * Runs a level's scripted tutorial. It loads a tutorial prefab, advances through its steps as the
 * game becomes ready for each move, and checks the player's rotations, switches and pops against
 * the current step. step counts advances and is offset by the setup's initialStep to index the
 * steps array. Suggestion steps let any move through but record in approved whether it matched,
 * and the next advance ends the tutorial if it did not. Ending clears tStep and fires
 * onTutorialsEnded. Completing all steps or a skip also shows a random hint.
 */
using UnityEngine;
using System;

public class Tutorializer : MonoBehaviour {
	public TutorialSetup tutorialSetup;
	public bool tutorialActive;
	bool ready;
	int step = -1;
	public Action onTutorialStart;
	public Action onTutorialsEnded;
	public Camera tutorialCamera;

	bool approved = true;
	public TutorialStep tStep;

	/// <summary>
	/// Game events are subscribed only on the first successful load (again after UnloadLevel);
	/// later calls just reset the step counter, so repeated loads do not stack handlers.
	/// </summary>
	public void Load(string folder, int level){
		if(!ready){
			// Example: folder "Main" with level 7 loads "Tutorials/Main/L_0007_Tutorial". When no
			// such prefab exists the level has no tutorial and nothing is subscribed.
			GameObject o  = Resources.Load<GameObject>("Tutorials/"+folder+"/L_"+level.ToString("D4")+"_Tutorial");
			if(o == null){

				tutorialActive = false;
				tStep = null;
				return;
			}
			GameObject g = Instantiate(o) as GameObject;
			g.transform.localPosition = Vector3.zero;
			tutorialSetup= g.GetComponent<TutorialSetup>();
			Game.instance.onNewGame += OnNewGame;
			Game.instance.onStep += OnStep;
			Game.instance.readyForNextMove += OnNextMove;
			ready = true;
		}
		// step starts at -1 so the first ShowNext raises it to the first step.
		step = -1;
		tutorialActive = true;
		approved = true;
		if(onTutorialStart != null)
			onTutorialStart();

	}


	void OnNewGame(int level){

	}
	void OnNextMove(){
		if(!tutorialActive) return;

		ShowNext();
	}
	void OnStep(int step){
		if(!tutorialActive) return;
		// While the goal banner shows, the current hint stays visible.
		if(BannerGoal.isShowing){ return; }
		if(tStep != null)
			tStep.Hide();
	}

	bool UpdateStep(){
		step++;
		if(!approved){
			Debug.Log (" Script Broken");
			tutorialActive = false;
			EndTutorial();
			return false;
		}
		if(tutorialSetup == null){
			EndTutorial();
			return false;
		}
		// Example: initialStep 0 and three steps give indexes 0, 1 and 2; the fourth advance makes
		// step 3, and 3 <= 3 ends the tutorial.
		if(tutorialSetup.steps.Length <= step - tutorialSetup.initialStep){
			//End Tutorial
			tutorialActive = false;
			EndTutorial();
			HintManager.instance.ShowRandomHint();
			return false;
		}
		tStep = tutorialSetup.steps[step - tutorialSetup.initialStep];
		// Handlers are added each time a step becomes current; a step object reached again (the
		// level played again) drops its earlier ones first.
		tStep.onBadStep -= OnBadStep;
		tStep.onBadStep += OnBadStep;
		tStep.onSkip -= OnSkip;
		tStep.onSkip += OnSkip;
		tStep.onContinue -= OnContinue;
		tStep.onContinue += OnContinue;
		tutorialActive = true;
		return true;
	}

	void EndTutorial(){
		tStep = null;

		if(onTutorialsEnded != null) onTutorialsEnded();
	}

	public void OnContinue(){
		if(tStep == null) return;
		// Input arriving within 0.1 seconds of the step being shown is ignored.
		if(Time.time - tStep.showTime < 0.1f){
			//Skip quick inputs after no approves
			return;
		}
		ReachedPosition();
		OnNextMove();
	}

	public void Click(){
		if(tStep == null){
			tutorialActive = false;
			EndTutorial();
			return;
		}
		if(tStep.dismissOnClick){
			OnContinue();
		}
	}
	public bool DismissOnClick(){
		if(tStep == null) return false;
		if(tStep.dismissOnClick) return true;
		return false;
	}

	public void ReachedPosition(){
		if(tStep == null) 	return;
		tStep.Hide();
		if(!approved){
			Debug.Log ("Reached Position - Out of script");
			tutorialActive = false;
			EndTutorial();
			return;
		}

		// True when the current step is the last one: with initialStep 0 and three steps, step 2
		// gives 3 >= 3.
		if(step + 1>= tutorialSetup.steps.Length + tutorialSetup.initialStep){
			tutorialActive = false;
			EndTutorial();
			HintManager.instance.ShowRandomHint();
		}
	}

	/// <summary>
	/// Only turns the tutorial off; tStep stays set and onTutorialsEnded does not fire.
	/// </summary>
	void OnBadStep(){
		Debug.LogWarning("Bad Step!!!!");
		tutorialActive = false;
		HintManager.instance.ShowRandomHint();
	}
	void OnSkip(){
		Debug.LogWarning("On Skip!");
		tStep.Hide();
		tutorialActive = false;
		EndTutorial();
		HintManager.instance.ShowRandomHint();
	}

	public void ShowNext(){
		if(UpdateStep()){
			if(tStep != null)
				StartCoroutine(tStep.Show());
		}
	}
	public void UnloadLevel(){
		if(tutorialSetup != null){
			Game.instance.onNewGame -= OnNewGame;
			Game.instance.onStep -= OnStep;
			Game.instance.readyForNextMove -= OnNextMove;
			tutorialSetup.UnloadLevel();
			Destroy(tutorialSetup.gameObject);
			ready = false;
		}
		tutorialActive = false;
	}

	/// <summary>
	/// With no current step every rotation passes. A Switch step rejects all rotations, and other
	/// steps need the matching direction.
	/// </summary>
	public bool ApproveRotationResult(RotationType rotation){
		if(tStep != null){
    		if(tStep.stepFunction == TutorialStep.StepFunction.Switch){
    			return false;
    		}else{
        		if(tStep.rotation != rotation){
        			return false;
        		}
    		}
		}
		return true;
	}
	public bool ApproveRotation(RotationType rotation){
		if(Game.instance.inLoop) return false;
		bool result = ApproveRotationResult(rotation);
		// Without a step the rotation is allowed. For a Suggestion step the move always passes,
		// and approved records whether it matched.
		if(tStep == null){
			return true;
		}

        if(tStep.stepType == TutorialStep.StepType.Suggestion){
            approved = result;
            return true;
        }
		
		
		return result;
	}


	bool ApproveSwitchResult( int index, int otherIndex){
		if(tStep != null){
    		if(tStep.stepFunction != TutorialStep.StepFunction.Switch){
    			return false;
    		}
    		
    		// The pair matches in either order, e.g. a step for 4 and 9 accepts both 4,9 and 9,4.
    		if(tStep.option.index == index && tStep.option.otherIndex == otherIndex)
    			return true;
    		if(tStep.option.index == otherIndex && tStep.option.otherIndex == index)
    			return true;
    		Debug.LogWarning("Rejecting Switch");
    		return false;
		}
		
		return true;
	}
	public bool ApproveSwitch(int index, int otherIndex){
		if(Game.instance.inLoop) return false;
		bool result =  ApproveSwitchResult(index, otherIndex);
		if(tStep == null){
			return result;
		}
		 if (tStep.stepType == TutorialStep.StepType.Suggestion){
	        approved = result;
	        return true;
	    }
		
		
		return result;
	}
	
	
	bool ApprovePopResult( int index){
		if(tStep != null){
    		if(tStep.stepFunction != TutorialStep.StepFunction.Pop){
    			return false;
    		}
    		Cell cell  = Game.instance.board.state.GetCell(index);
    		Int3 position = Game.instance.board.state.IndexToPosition(index); 
    		
    		var group = new System.Collections.Generic.List<int>();
    		// Any cell in the same group as the target index is accepted, so tapping another cell
    		// of that group counts as well.
    		Game.instance.board.state.FindGroup(cell,position.x,position.y,position.z,group,null);
    		if(group.Count == 0) return false;	
    		foreach(var gIndex in group){
    			if(gIndex == tStep.option.index){
    				return true;
    			}
    		}	
    		
    		Debug.LogWarning("Rejecting Pop");
    		return false;
		}
		
		return true;
	}
	public bool ApprovePop(int index){
		if(Game.instance.inLoop) return false;
		bool result = ApprovePopResult(index);
		if(tStep == null){
			return result;
		}
		
        if(tStep.stepType == TutorialStep.StepType.Suggestion){
            approved = result;
            return true;
        }
        return result;
	}
	public void SetInitialSeed(){
		// Needs a loaded setup; the seed comes from its first step.
		tutorialSetup.steps[0].SetSeed();
	}
	public bool InSwipeZoneViewport(Vector3 viewportPostion){
		if(tStep == null) return true;
		return tStep.InSwipeZoneViewPort(viewportPostion);
	}

	public void ShowForcedSwipeHint(RotationType rotationType)
	{
		string resourcePath=string.Empty;
		switch(rotationType)
		{
			case RotationType.Clockwise:
				resourcePath="Tutorials/Forced/ForceSwipeClockwise";
				break;
			case RotationType.CounterClockwise:
				resourcePath="Tutorials/Forced/ForceSwipeCounterClockwise";
				break;
		}
		GameObject o  = Resources.Load<GameObject>(resourcePath);
		if(tutorialSetup != null){
			tutorialSetup.UnloadLevel();
			Destroy(tutorialSetup.gameObject);
		}
		GameObject g = Instantiate(o) as GameObject;
		g.transform.localPosition = Vector3.zero;
		tutorialSetup= g.GetComponent<TutorialSetup>();
		// Setting initialStep to the moves already made, with step one below it, makes the
		// ShowNext below select step 0 of the forced prefab. Example: 5 moves gives step 5 and
		// index 0.
		tutorialSetup.initialStep=Game.instance.board.state.goal.stepsMoved;
		step=Game.instance.board.state.goal.stepsMoved-1;
		// Removing before adding keeps a single readyForNextMove handler; onStep and onNewGame are
		// not subscribed here.
		Game.instance.readyForNextMove -= OnNextMove;
		Game.instance.readyForNextMove += OnNextMove;
		ready = true;
		tutorialActive = true;
		approved = true;
		if(onTutorialStart != null)
			onTutorialStart();
		ShowNext();
	}
}
