/*
 * Keeps a stack of back-button callbacks shared by all callers, and each Escape press, which is
 * how Unity reports the Android back key, runs only the most recently added one. Screens push a
 * handler when they open and remove it when they close.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class AndroidButtonsHandler : MonoBehaviour
{
    /// <summary>
    /// Registration order matters: the last entry is the active handler, and duplicates are
    /// allowed.
    /// </summary>
    static List<Action> onBacks;

    public static AndroidButtonsHandler instance;

    void Awake()
    {
        DontDestroyOnLoad(gameObject);
        if (instance != null)
            Debug.LogError("Singleton violation in AndroidButtonsHandler");
        instance = this;
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Debug.Log("BACK Click");
            OnBack();
        }
    }

    private static void OnBack()
    {
        if (onBacks != null && onBacks.Count > 0)
            onBacks[onBacks.Count - 1]();

    }

    public static void SetOnBack(Action onBack)
    {
        if (onBacks == null)
            onBacks = new List<Action>();
        onBacks.Add(onBack);
    }

    public static void RemoveOnBack(Action action)
    {
        while (onBacks != null && onBacks.Contains(action))
            onBacks.Remove(action);
    }

    public static void OnBackIgnore(Action action)
    {
        RemoveOnBack(action);
        OnBack();
    }
}
