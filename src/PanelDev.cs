/*
 * Shows a debug line for the current level: the level path and number plus RANDOM once the level
 * has wins, or otherwise a filled template with the attempt count and goal steps. While shown, it
 * listens to Game.onNewGame and redraws for each new game. Its two buttons change the stored
 * attempts and the board's goal steps, then redraw.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class PanelDev : Menu
{
	public static PanelDev instance = null;
    /// <summary>
    /// True while OnNewGame is subscribed, so a repeated Show does not add the handler twice and
    /// Hide removes it only once.
    /// </summary>
    bool reg = false;

    string stencil = "%LVL%  :At_%A%:  St:%B%";
	
	public static PanelDev GetInstance(){
		if (instance != null) {
			return instance;
		}
		GameObject app = GameObject.Find ("Panel_Dev");
		if (app == null) {
			Debug.LogError("menu not found!");
			return null;
		}
		instance = app.AddComponent<PanelDev>();
		return instance;
	}

    public override void Show()
    {
        int l = Game.instance.level;
        if (!reg)
        {
            Game.instance.onNewGame += OnNewGame;
            reg = true;
        }

        int wins = LevelPersistence.GetInstance().GetWins(l);
        if (wins > 0)
        {
            mapper.texts["Numbers"].text = Game.instance.levelPath + "_" + l.ToString() + "   RANDOM";
        }
        else
        {
            string text = stencil.Replace("%LVL%", Game.instance.levelPath + "_" + l.ToString()).Replace("%A%", LevelPersistence.GetInstance().Attempts(l).ToString());
            if (Game.instance.board.state.goal.extraStepsOverride > 0)
            {
                // With an override, the shown steps are goal steps minus the override plus the
                // steps limit; for example, 20 goal steps, an override of 5 and a limit of 18 give
                // St:33.
                mapper.texts["Numbers"].text = text.Replace("%B%", (Progression.instance.GoalStepsForLevel(l) - Game.instance.board.state.goal.extraStepsOverride + Game.instance.board.state.goal.stepsLimit).ToString());
            }
            else
            {
                mapper.texts["Numbers"].text = text.Replace("%B%", Progression.instance.GoalStepsForLevel(l).ToString());
            }

        }
        
		base.Show();
        // Moves the panel to the front of its parent's child list, so its UI siblings draw over
        // it.
        transform.SetAsFirstSibling();
    }

    void OnNewGame(int level)
    {
        if (this.gameObject == null)
        {
            return;
        }
        Show();
    }

    public override void Hide()
    {
        if (reg)
        {
            Game.instance.onNewGame -= OnNewGame;
            reg = false;
        }
        base.Hide();
    }

    public void Button_ForwardClick()
    {
        LevelPersistence.GetInstance().AddAttempt(Game.instance.level);
        Game.instance.board.state.deltaSteps = Progression.instance.GoalStepsForLevel(Game.instance.level);
        // Sets deltaSteps and recalculates the goal steps from the same level value, then Show
        // redraws with the new attempt count.
        Game.instance.board.state.CalculateGoalSteps(Progression.instance.GoalStepsForLevel(Game.instance.level));
        Show();
    }

    public void Button_ResetClick()
    {
        LevelPersistence.GetInstance().ResetAttempts(Game.instance.level);
        Game.instance.board.state.deltaSteps = Progression.instance.GoalStepsForLevel(Game.instance.level);
        Game.instance.board.state.CalculateGoalSteps(Progression.instance.GoalStepsForLevel(Game.instance.level));
        Show();
    }
}
