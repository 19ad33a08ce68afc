/*
 * Base class for UI screens and popups. It moves a menu between a shared visible parent ("Canvas")
 * and a hidden parent ("NoCanvas"), and plays "_IN" or "_OUT" legacy animation clips. It also
 * registers the menu with MenuManager and the Android back handler. Awake builds an ObjectMapper
 * whose buttons call the subclass's "<name>Click" methods and whose child active states are
 * restored on every enable and disable. Show and Hide are virtual; subclasses extend them and
 * BaseShow and BaseHide do the shared work.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;


public class Menu : MonoBehaviour {
    private Graphic gr;
    protected ObjectMapper mapper;
    /// <summary>
    /// These are static, so every menu shares one lookup of each parent by name.
    /// </summary>
    public static Transform canvas;
    public static Transform noCanvas;

    public Action onShow;
    public Action onHide;

    public bool isPopup;
    private Animation animation;

    private bool awaken;


    public bool destructable;
    public bool isHiding;
    public bool isHidden;

    public bool ignoreAndroidBack;

    protected int serialShow;


    /// <summary>
    /// Awake can also run from OnEnable and BaseShow, so this flag makes the setup run only once.
    /// </summary>
    protected void Awake() {
        if (awaken) {
            return;
        }
        mapper = new ObjectMapper();
        mapper.MapAll(gameObject);
        mapper.MapButtonsToScript(this);
        mapper.SaveDefaultState();

        if (canvas == null) {
            canvas = GameObject.Find("Canvas").transform;
        }
        if (noCanvas == null) {
            noCanvas = GameObject.Find("NoCanvas").transform;
        }

        transform.SetParent(noCanvas, false);
        animation = GetComponent<Animation>();
        if (animation != null) {
            foreach (AnimationState state in animation) {
                // This cancels the global time scale for menu clips. With timeScale 0.5 the speed
                // is 2, so the clips still play at real-time pace.
                state.speed = 1f / Time.timeScale;
            }
        }

        // isHidden is set before the hide clip plays, so the start-up hide makes no PanelOut
        // sound.
        isHidden = true;
        isHiding = false;
        PlayHideAnimation();

        awaken = true;

        StartCoroutine(AutoOff());
    }

    /// <summary>
    /// If no Show has come within 0.1 s of Awake, the menu is deactivated.
    /// </summary>
    IEnumerator AutoOff() {
        yield return new WaitForSeconds(0.1f);
        if (isHidden) {
            gameObject.SetActive(false);
        }
    }

    public void BaseShow() {
        if (mapper == null) {
            Awake();
        }
        gameObject.SetActive(true);
        transform.SetParent(canvas, false);
        isHidden = false;
        isHiding = false;
        // Any Disable coroutine still pending compares against this counter, so a show cancels an
        // earlier hide's deactivation.
        serialShow++;
        if (mapper.panel != null) {
            mapper.panel.BringIn();
        }
        PlayInAnimation();
        if (!ignoreAndroidBack) {
            AndroidButtonsHandler.SetOnBack(OnBack);
        }
        if (GetComponent<AudioSource>() != null) {
            GetComponent<AudioSource>().Play();
        }
        if (MenuManager.instance != null) {
            MenuManager.instance.AddMenu(this);
        }
        if (onShow != null) {
            onShow();
        }

    }
    public virtual void Show() {
        BaseShow();
    }

    public void BaseHide() {
        if (MenuManager.instance != null) {
            MenuManager.instance.RemoveMenu(this);
        }

        if (!ignoreAndroidBack) {
            AndroidButtonsHandler.RemoveOnBack(OnBack);
        }


        if (mapper.panel != null) {
            mapper.panel.Dismiss();
        }


        PlayHideAnimation();

        isHiding = true;
        // A coroutine can't start on an inactive object, so the delayed disable is only scheduled
        // when the root is active.
        if (mapper.origin.activeSelf)
            StartCoroutine(Disable());

        if (onHide != null) {
            onHide();
        }
    }

    protected void PlayHideAnimation() {
        if (animation != null) {
            foreach (AnimationState state in animation) {
                if (state.name.ToUpper().Contains("_OUT")) {
                    animation.Play(state.name);
                    if (!isHidden && !isHiding) {
                        AudioManager.instance.PanelOut(gameObject.name);
                    }
                }
            }
        }
    }
    protected void PlayInAnimation() {
        if (animation != null) {
            foreach (AnimationState state in animation) {
                if (state.name.ToUpper().Contains("_IN")) {
                    animation.Play(state.name);
                    AudioManager.instance.PanelIn(gameObject.name);
                }
            }
        }
    }


    public virtual void Hide() {
        BaseHide();
    }


    /// <summary>
    /// If the menu is hidden while serialShow is 3 and shown again 0.5 s later (4), then at 1 s the
    /// saved 3 ≠ 4 and the menu stays visible.
    /// </summary>
    private IEnumerator Disable() {
        int ser = serialShow;
        yield return new WaitForSeconds(1f);
        if (ser != serialShow) {
            yield break;
        }

        transform.SetParent(noCanvas, false);
        gameObject.SetActive(false);

        isHiding = false;
        isHidden = true;

    }

    protected virtual void OnBack() {
        if (ServerData.debugLog)
            Debug.Log("Abstract on Back");
        AndroidButtonsHandler.OnBackIgnore(OnBack);
    }

    /// <summary>
    /// Every enable first makes sure the mapper exists, then puts the children back to the active
    /// states recorded at the first Awake.
    /// </summary>
    private void OnEnable() {
        Awake();
        mapper.LoadDefaultState();
    }

    void OnDisable() {
        mapper.LoadDefaultState();
    }
}
