using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// One step of a level's tutorial: the move it asks for (a switch or pop between two board
/// positions, a board rotation, or just a message to tap away), the tutorial view that explains
/// it, and the hint that points at it. A Forced step allows only its move; a Suggestion step lets
/// any move through but ends the tutorial when it is not the one asked.
/// </summary>
public class TutorialStep : MonoBehaviour
{
    public enum StepFunction { Switch, Rotate, Pop, Message }
    public enum StepType { Forced, Suggestion }

    public StepFunction stepFunction;
    public StepType stepType;
    /// <summary>The turn a Rotate step asks for.</summary>
    public RotationType rotation;
    /// <summary>Board cell (x, y) the move starts from, and the cell it goes to.</summary>
    public Vector2 positionFrom;
    public Vector2 positionTo;
    /// <summary>A tap anywhere continues (message steps).</summary>
    public bool dismissOnClick;
    /// <summary>Name of the scene object of the Tutorial view that explains the step.</summary>
    public string tutorialName;
    public bool useUICanvas;
    /// <summary>Wait before the step shows, so the board has settled.</summary>
    public float delay = 0.3f;
    /// <summary>Feeder seed the first step sets, so the tutorial always drops the same pieces.</summary>
    public int seed;
    /// <summary>When the step was shown.</summary>
    [HideInInspector]
    public float showTime;

    public Action onBadStep;
    public Action onSkip;
    public Action onContinue;

    Tutorial view;

    /// <summary>The move asked for, as board cell indices.</summary>
    public Option option
    {
        get
        {
            BoardState state = Game.instance.board.state;
            int index = state.CellIndex(Mathf.RoundToInt(positionFrom.x), Mathf.RoundToInt(positionFrom.y), 1);
            int otherIndex = state.CellIndex(Mathf.RoundToInt(positionTo.x), Mathf.RoundToInt(positionTo.y), 1);
            Option.Direction direction = Option.GetDirection(positionFrom, positionTo);
            Option.MatchType matchType = stepFunction == StepFunction.Pop ? Option.MatchType.Pop : Option.MatchType.Switch;
            return new Option(index, otherIndex, direction, matchType, 0, BlockType.None, Colors.Empty, Colors.Empty);
        }
    }

    public IEnumerator Show()
    {
        int moved = Game.instance.board.state.goal.stepsMoved;
        yield return new WaitForSeconds(delay);
        // A step whose move was made during the wait, or that is no longer the current one, has passed.
        if (Game.instance.tutorializer.tStep != this || Game.instance.board.state.goal.stepsMoved != moved) yield break;
        showTime = Time.time;
        if (view == null && !string.IsNullOrEmpty(tutorialName)) view = Tutorial.MakeInstance(tutorialName);
        if (view != null)
        {
            view.onSkip = Skip;
            view.onContinue = Continue;
            view.Show(useUICanvas);
        }

        if (stepFunction == StepFunction.Rotate)
        {
            HintManager.instance.ShowSwipe(rotation, true);
        }
        else if (stepFunction == StepFunction.Switch || stepFunction == StepFunction.Pop)
        {
            // A move the board no longer allows breaks the script.
            if (!MoveIsValid())
            {
                if (onBadStep != null) onBadStep();
                yield break;
            }
            HintManager.instance.ShowHint(option, MatchHint.HintType.Tutorial);
        }
    }

    bool MoveIsValid()
    {
        Option move = option;
        IBoardCommand command = stepFunction == StepFunction.Pop
            ? (IBoardCommand)BoardCommandFactory.GetInstance().CreatePop(move.index)
            : BoardCommandFactory.GetInstance().CreateSwitch(move.index, move.otherIndex, 0);
        return Game.instance.board.Test(command);
    }

    void Skip()
    {
        if (onSkip != null) onSkip();
    }

    void Continue()
    {
        if (onContinue != null) onContinue();
    }

    public void Hide()
    {
        if (view != null && !view.isHidden) view.Hide();
        if (stepFunction == StepFunction.Rotate && HintManager.instance != null) HintManager.instance.HideSwipe();
    }

    /// <summary>Leaves the level: the view is hidden and let go.</summary>
    public void Unload()
    {
        Hide();
        if (view != null)
        {
            view.onSkip = null;
            view.onContinue = null;
        }
        view = null;
        onBadStep = null;
        onSkip = null;
        onContinue = null;
    }

    public void SetSeed()
    {
        BoardFeeder.GetInstance().SetSeed(seed, Mathf.Max(Game.instance.board.state.width, Game.instance.board.state.height));
    }

    public bool InSwipeZoneViewPort(Vector3 viewportPosition)
    {
        if (view == null) return true;
        return view.InSwipeZoneViewport(viewportPosition);
    }
}
