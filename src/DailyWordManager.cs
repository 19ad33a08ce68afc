using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The word of the day: one word a day from the settings' Words list, whose letters the feeder
/// drops onto the board as Letter pieces every few moves; collecting all of them earns the daily
/// reward once. Progress is kept in prefs and starts over when the day changes.
/// </summary>
public class DailyWordManager
{
    static DailyWordManager instance;

    const string DAY_KEY = "DailyWordDay";
    const string LETTERS_KEY = "DailyWordLetters";
    const string REWARD_KEY = "DailyWordReward";

    /// <summary>The letter on the board waiting to be collected, or -1.</summary>
    int pendingLetter = -1;
    /// <summary>The move of the current level after which the next letter may be fed.</summary>
    int nextLetterStep;
    /// <summary>The board the letter schedule belongs to; a new level gets a new schedule.</summary>
    Board scheduledBoard;

    public static DailyWordManager GetInstance()
    {
        if (instance == null) instance = new DailyWordManager();
        return instance;
    }

    /// <summary>True when the settings hold words to play.</summary>
    public static bool IsActive()
    {
        ArrayList words = Words();
        return words != null && words.Count > 0;
    }

    static ArrayList Words()
    {
        if (ServerData.instance == null) return null;
        return ServerData.instance.words;
    }

    /// <summary>Days since 1 January 2000 (local time), the index of today's word.</summary>
    static int today
    {
        get { return (int)(DateTime.Now.Date - new DateTime(2000, 1, 1)).TotalDays; }
    }

    /// <summary>Today's word in capitals; "" while inactive.</summary>
    public string GetWord()
    {
        ArrayList words = Words();
        if (words == null || words.Count == 0) return string.Empty;
        CheckDay();
        return words[today % words.Count].ToString().ToUpper();
    }

    /// <summary>Starts today's word over: no letters collected and no reward received.</summary>
    public void SetNewWord()
    {
        Prefs.SetInt(DAY_KEY, today);
        Prefs.SetInt(LETTERS_KEY, 0);
        Prefs.SetInt(REWARD_KEY, 0);
        pendingLetter = -1;
        Prefs.Save();
    }

    void CheckDay()
    {
        if (Prefs.GetInt(DAY_KEY, -1) != today) SetNewWord();
    }

    public bool IsLetterCollected(int index)
    {
        CheckDay();
        return (Prefs.GetInt(LETTERS_KEY, 0) & (1 << index)) != 0;
    }

    public void CollectedLetter(int index)
    {
        CheckDay();
        Prefs.SetInt(LETTERS_KEY, Prefs.GetInt(LETTERS_KEY, 0) | (1 << index));
        Prefs.Save();
        if (pendingLetter == index) pendingLetter = -1;
    }

    public bool IsWordCompleted()
    {
        int all = (1 << GetWord().Length) - 1;
        return all != 0 && (Prefs.GetInt(LETTERS_KEY, 0) & all) == all;
    }

    public bool IsRewardReceived()
    {
        CheckDay();
        return Prefs.GetInt(REWARD_KEY, 0) == 1;
    }

    public void SetRewardReceived()
    {
        CheckDay();
        Prefs.SetInt(REWARD_KEY, 1);
        Prefs.Save();
    }

    /// <summary>Time until the word changes at midnight.</summary>
    public TimeSpan timeForNextWord
    {
        get { return DateTime.Now.Date.AddDays(1) - DateTime.Now; }
    }

    /// <summary>Time left to finish today's word; zero once it is complete.</summary>
    public TimeSpan timeLeft
    {
        get { return IsWordCompleted() ? TimeSpan.Zero : timeForNextWord; }
    }

    /// <summary>
    /// Asked by the feeder for each new piece of a level: true when the word is unfinished, no
    /// letter is already on the board and enough moves have passed (between the DailyReward
    /// stepsMin and stepsMax of the settings).
    /// </summary>
    public bool shouldFeedLetter
    {
        get
        {
            if (!IsActive() || Game.instance == null || Game.instance.board == null) return false;
            if (ServerData.settings == null || !ServerData.settings.ContainsKey("DailyReward")) return false;
            if (scheduledBoard != Game.instance.board)
            {
                scheduledBoard = Game.instance.board;
                pendingLetter = -1;
                ScheduleNext(0);
            }
            if (pendingLetter >= 0 || IsWordCompleted()) return false;
            return Game.instance.board.state.goal.stepsMoved >= nextLetterStep;
        }
    }

    /// <summary>
    /// The index in the word of the next letter to feed (the first one not collected), marked as
    /// on the board until CollectedLetter takes it.
    /// </summary>
    public int GetNextLetterIndex()
    {
        string word = GetWord();
        int index = 0;
        while (index < word.Length - 1 && IsLetterCollected(index)) index++;
        pendingLetter = index;
        if (Game.instance != null && Game.instance.board != null)
        {
            ScheduleNext(Game.instance.board.state.goal.stepsMoved);
        }
        return index;
    }

    void ScheduleNext(int fromStep)
    {
        int min = ServerData.instance.minStepsForLetter;
        int max = ServerData.instance.maxStepsForLetter;
        nextLetterStep = fromStep + UnityEngine.Random.Range(min, Mathf.Max(min, max) + 1);
    }
}
