/*
 * A popup that lists pending social requests as clickable rows. Show builds the rows from
 * templates found by name: one prompting a Facebook login when the user isn't logged in, and one
 * per unused request group. Clicking a row removes it and runs GroupAction. That claims lives for
 * gift groups and sends lives back, or answers life requests by sending lives. OnRequestComplete
 * handles the send result and deletes the answered requests.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using System;

public class MessagesPopup : Menu {
    public static MessagesPopup instance;
    public Action onBack;

    private bool setup;

    public GameObject acceptLivesItemPrefab;
    public GameObject sendLivesItemPrefab;
    public GameObject connectToFBItemPrefab;

    private List<GameObject> listObjects;
    private GameRequestGroup activeRequestGroup;

    /// <summary>
    /// The component is attached to the scene object "Popup_Messages" the first time it is asked
    /// for.
    /// </summary>
    public static MessagesPopup GetInstance() {
        if (instance != null) {
            return instance;
        }

        GameObject menuGO = GameObject.Find("Popup_Messages");
        if (menuGO == null) {
            Debug.LogError("menu not found!");
            return null;
        }
        instance = menuGO.AddComponent<MessagesPopup>();

        return instance;
    }

    /// <summary>
    /// Show activates the object before calling this, so Menu's OnEnable and Awake have built
    /// mapper by then. The templates are hidden so only their copies appear in the list.
    /// </summary>
    void Setup() {
        if (setup) {
            return;
        }
        setup = true;
        isPopup = true;

        acceptLivesItemPrefab = mapper.gameObjects["Item_AcceptLives"];
        sendLivesItemPrefab = mapper.gameObjects["Item_SendLives"];
        connectToFBItemPrefab = mapper.gameObjects["Item_ConnectToFB"];

        acceptLivesItemPrefab.SetActive(false);
        sendLivesItemPrefab.SetActive(false);
        connectToFBItemPrefab.SetActive(false);

        listObjects = new List<GameObject>();
    }

    /// <summary>
    /// Removes the row copies made by the previous Show.
    /// </summary>
    void ClearList() {
        if (listObjects == null) {
            return;
        }
        foreach (GameObject go in listObjects) {
            if (go != null) {
                DestroyImmediate(go);
            }
        }
    }

    public override void Show() {
        gameObject.SetActive(true);
        Setup();
        ClearList();

        // The login row is rebuilt on every Show, and only when the user isn't logged in.
        connectToFBItemPrefab.SetActive(false);
        if (!UserManager.instance.isFBLoggedIn) {
            Debug.LogWarning("Not Connected To FB");
            connectToFBItemPrefab.SetActive(true);

            GameObject newGO = Instantiate(connectToFBItemPrefab);
            newGO.transform.SetParent(connectToFBItemPrefab.transform.parent, false);
            ConnectFBItem cfItem = newGO.AddComponent<ConnectFBItem>();
            cfItem.onConnectToFB += OnConnectToFB;
            listObjects.Add(newGO);
            connectToFBItemPrefab.SetActive(false);
        }


        GameRequestsCollator collator = new GameRequestsCollator();
        List<GameRequestGroup> groups = collator.GetGroups();

        // The templates are turned on while copying so the copies start active, then turned off
        // again after the loop.
        acceptLivesItemPrefab.SetActive(true);
        sendLivesItemPrefab.SetActive(true);

        if (groups != null) {
            foreach (GameRequestGroup group in groups) {
                if (group.used) {
                    continue;
                }
                GameObject item = null;
                switch (group.type) {
                    case GameRequest.RequestType.Life:
                    case GameRequest.RequestType.None:
                        item = Instantiate(acceptLivesItemPrefab);
                        item.transform.SetParent(acceptLivesItemPrefab.transform.parent, false);
                        break;
                    case GameRequest.RequestType.RequestLife:
                        item = Instantiate(sendLivesItemPrefab);
                        item.transform.SetParent(sendLivesItemPrefab.transform.parent, false);
                        break;
                }

                // Each row keeps its group so that a click knows which requests to act on.
                GroupRequestItem groupItem = item.AddComponent<GroupRequestItem>();
                groupItem.group = group;
                groupItem.onClick += new Action<GroupRequestItem>(OnClick);
                listObjects.Add(item);
            }
        }

        acceptLivesItemPrefab.SetActive(false);
        sendLivesItemPrefab.SetActive(false);

        base.Show();
    }

    /// <summary>
    /// The handler unsubscribes first, so it runs once per send. A "cancelled" key is checked
    /// before "request". Requests are deleted only when activeRequestGroup is set, which
    /// GroupAction does for life-request groups.
    /// </summary>
    void OnRequestComplete(IResult result) {
        UserManager.instance.onFBRequestComplete -= OnRequestComplete;
        if (result != null) {
            IDictionary<string, object> resultDict = result.ResultDictionary;
            object v = 0;
            if (resultDict.TryGetValue("cancelled", out v)) {
                Debug.Log("Request cancelled");
            } else if (resultDict.TryGetValue("request", out v)) {
                if (activeRequestGroup != null) {
                    UserManager.instance.DeleteRequests(activeRequestGroup.requestIds);
                }
                Debug.Log("Request sent");
            }
        }
        activeRequestGroup = null;
    }

    /// <summary>
    /// The row is destroyed at once. The group itself is passed on to the coroutine.
    /// </summary>
    void OnClick(GroupRequestItem item) {
        GameRequestGroup group = item.group;
        Destroy(item.gameObject);

        StartCoroutine(GroupAction(group));
    }

    /// <summary>
    /// Each wait on infbCall yields one frame per loop, until no Facebook call is in progress.
    /// </summary>
    IEnumerator GroupAction(GameRequestGroup group) {
        if (ServerData.debugLog)
            Debug.Log("Group Action");
        while (UserManager.instance.infbCall) {
            yield return true;
        }
        activeRequestGroup = null;
        // None is a gift as Life is (as Show lists it); only a life request is answered below.
        if (group.type == GameRequest.RequestType.Life || group.type == GameRequest.RequestType.None) {
            //add lives to inventory
            int used = EnergySystem.instance.GetEnergy(group.requestIds.Length);
            // GetEnergy's return value sets how many request ids count as used. With 5 ids and a
            // return of 3, the first 3 ids are deleted and 3 lives are reported.
            if (used > 0) {
                string[] requestIds = new string[used];
                for (int i = 0; i < used; i++) {
                    requestIds[i] = group.requestIds[i];
                }
                UserManager.instance.DeleteRequests(requestIds);
                MetricsManager.GetInstance().NotifyGetLives(used, "Group Request");
                while (UserManager.instance.infbCall) {
                    yield return true;
                }
            }

            //send life back
            if (group.fbIds != null && group.fbIds.Length > 0) {
                for (int i = 0; i < group.fbIds.Length; i++) {
                    Debug.Log("fbid: " + group.fbIds[i]);
                }
                // activeRequestGroup is still null on this path, so OnRequestComplete deletes
                // nothing more for this group.
                UserManager.instance.onFBRequestComplete += OnRequestComplete;
                UserManager.instance.SendLife(group.fbIds);
            }
        } else {
            // A life-request group is recorded here so that its request ids are deleted once the
            // send succeeds.
            if (group.fbIds != null && group.fbIds.Length > 0) {
                activeRequestGroup = group;
                UserManager.instance.onFBRequestComplete += OnRequestComplete;
                UserManager.instance.SendLife(group.fbIds);
            }
        }
    }

    public override void Hide() {
        base.Hide();
    }

    /// <summary>
    /// Once the menu hidden is the one PopupFBConnect.GetInstance returns, the handler unsubscribes
    /// and this popup is shown again.
    /// </summary>
    void OnConnectToFB() {
        Hide();
        MenuManager.instance.onHideMenu += OnHideConnect;
        UserManager.instance.FBLogin();
    }

    void OnHideConnect(Menu menu) {
        if (menu == PopupFBConnect.GetInstance()) {
            MenuManager.instance.onHideMenu -= OnHideConnect;
            Show();
        }
    }


    public void Button_XClick() {
        Hide();

        if (onBack != null) {
            onBack();
        }
    }

    /// <summary>
    /// The Android back button acts like the close button.
    /// </summary>
    protected override void OnBack() {
        Button_XClick();
    }
}
