/*
 * A persistent singleton that tracks which menus are currently shown. Menu.BaseShow calls AddMenu
 * and Menu.BaseHide calls RemoveMenu. Listeners on onShowMenu and onHideMenu hear every such call,
 * and HasPopups reports whether any tracked menu is flagged as a popup.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class MenuManager : MonoBehaviour {
    public static MenuManager instance;

    public Action<Menu> onShowMenu;
    public Action<Menu> onHideMenu;

    public List<Menu> menusDisplay;

    /// <summary>
    /// AddComponent runs Awake at once on the new active object, and Awake assigns instance, so the
    /// value returned here is the new manager.
    /// </summary>
    public static MenuManager GetInstance() {
        if (instance != null) {
            return instance;
        }
        GameObject g = new GameObject("MenuManager");
        g.AddComponent<MenuManager>();
        return instance;
    }

    void Awake() {
        DontDestroyOnLoad(this);
        instance = this;
        if (menusDisplay == null) {
            menusDisplay = new List<Menu>();
        }
    }

    /// <summary>
    /// The callback fires even when the menu was already listed, so listeners may hear repeated
    /// shows.
    /// </summary>
    public void AddMenu(Menu menu) {
        if (menusDisplay == null) {
            return;
        }
        if (!menusDisplay.Contains(menu)) {
            menusDisplay.Add(menu);
        }
        if (onShowMenu != null) {
            onShowMenu(menu);
        }
    }
    /// <summary>
    /// onHideMenu fires even if the menu wasn't listed.
    /// </summary>
    public void RemoveMenu(Menu menu) {
        if (menusDisplay.Contains(menu)) {
            menusDisplay.Remove(menu);
        }
        if (onHideMenu != null) {
            onHideMenu(menu);
        }
    }

    /// <summary>
    /// Null entries and menus in excludeList are skipped. Any remaining popup returns true.
    /// </summary>
    public bool HasPopups(List<Menu> excludeList) {
        if (menusDisplay == null) {
            return false;
        }
        for (int i = 0; i < menusDisplay.Count; i++) {
            if (menusDisplay[i] == null) {
                continue;
            }
            if (excludeList != null && excludeList.Contains(menusDisplay[i])) {
                continue;
            }
            if (menusDisplay[i].isPopup) {
                return true;
            }
        }
        return false;
    }

    public bool HasPopups() {
        return HasPopups(null);
    }

    public bool MenuActive(Menu menu) {
        return menusDisplay.Contains(menu);
    }
    public void LogPopups() {
        for (int i = 0; i < menusDisplay.Count; i++) {
            if (menusDisplay[i].isPopup) {
                Debug.Log("popup : " + menusDisplay[i].gameObject.name);
            }
        }
    }
}
