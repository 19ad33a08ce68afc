/*
 * Drives the on-screen piece for one board cell. It copies a Cell's data in through the cell
 * setter, and SetSprite turns that data into animator parameters, sorting order and attached
 * effects. Coroutines then play the piece's moves, squashes, explosions and goal flights.
 * UpdateState is the per-update entry: it finds this piece's cell in a BoardState by goal position
 * or by id, applies it, and then starts Animate and AnimateSquash, which can lead on to Explode,
 * Die and Kill. Kill starts Recycle, which resets animator parameters and flags and puts the root
 * on layer 11; most coroutines check that layer after each wait and stop once the piece is back in
 * the pool. Animators run only while needed: ActivateAnimator shares one end time that turns the
 * sprite animator off, and a counter does the same job for the parent animator.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;


/// <summary>
/// With ExecuteInEditMode the component also runs in the editor, so the cell setter, InitData and
/// SetSprite branch on Application.isPlaying: level previews get their sprite, z order and animator
/// pose, while play-only work such as connectors and idles is skipped.
/// </summary>
[ExecuteInEditMode]
public class CellDescriptor : Poolable {

    /// <summary>
    /// Static event raised by Explode for every exploding piece, after its type-specific effect has
    /// been spawned and before the letter, goal or fade path runs; being static it hears every
    /// piece and Recycle never clears it.
    /// </summary>
    public static System.Action<CellDescriptor> onExplode;

    /// <summary>
    /// Loaded from the Resources prefab by the first InitData call and then shared by every
    /// descriptor.
    /// </summary>
    private static LevelData levelData;
    /// <summary>
    /// Child object on layer 9 found by InitInPool; turned on when the piece starts flying to the
    /// HUD or a goal counter and off again by Recycle.
    /// </summary>
    private GameObject trail;

    /// <summary>
    /// Invoked at the end of Animate, and by UpdateState when the piece's cell has vanished from
    /// the board; Recycle clears it, so owners must subscribe again after each reuse.
    /// </summary>
    public System.Action<CellDescriptor> onCompleteAnimation;
    /// <summary>
    /// Invoked at the start of Die, about one second before the piece is recycled; cleared by
    /// Recycle.
    /// </summary>
    public System.Action<CellDescriptor> onDie;
    /// <summary>
    /// Invoked by Explode 0.3 s after the fade starts; unlike onDie and onCompleteAnimation it is
    /// not cleared by Recycle.
    /// </summary>
    public System.Action<CellDescriptor> onScore;

    /// <summary>
    /// Animator on the sprite grandson found on layer 0 by InitInPool; ActivateAnimator switches it
    /// on for a window and off once the window has passed.
    /// </summary>
    public Animator anim;
    /// <summary>
    /// Animator on the first child, used for revolve, hint, big and eliminate animations;
    /// StopParentAnim disables it only while parentAnimCount is zero and the piece is not
    /// collecting.
    /// </summary>
    public Animator parentAnimator;
    public Transform rotateTransform;
    public SpriteRenderer spriteRenderer;
    public Transform spriteTransform;
    public Connector connector;
    public BarrierLine barrierLine;

    public BlockType blockType = BlockType.Empty;
    public Colors color = Colors.Empty;
    public int id;
    public CellActionType action = CellActionType.Default;
    public float actionDelay;
    /// <summary>
    /// Per-type data read by SetSprite and the collection paths: the animator state for Ice, Jelly,
    /// Waffle and Cage, quarter turns for exits, the part index of Duck and Pizza, the target
    /// Colors entry for super candy, a board index for MoveAndClear, a bit mask for barrier lines
    /// and a character index for Letter.
    /// </summary>
    public byte value = 0;
    public int score = 0;
    public sbyte step;
    public byte matchCount;

    /// <summary>
    /// Added to sortingOrder for the length of an idle animation so the idling piece draws over its
    /// neighbours, then subtracted again.
    /// </summary>
    const int SORT_ORDER_OFFSET_ON_IDLE = 10;

    /// <summary>
    /// Animator parameter ids are hashed once when the class loads, so the many SetInteger, SetBool
    /// and SetTrigger calls avoid hashing strings each time.
    /// </summary>
    static readonly int stateHash = Animator.StringToHash("state");
    static readonly int colorHash = Animator.StringToHash("color");
    static readonly int shellGrowHash = Animator.StringToHash("shellGrow");
    static readonly int hintDirectionHash = Animator.StringToHash("hintDirection");
    static readonly int bigHash = Animator.StringToHash("big");
    static readonly int fadeOutHash = Animator.StringToHash("fade");
    static readonly int fadeOutColorBombHash = Animator.StringToHash("fadeColorBomb");
    static readonly int flickerHash = Animator.StringToHash("flicker");
    static readonly int longIdleHash = Animator.StringToHash("idleLong");
    static readonly int shortIdleHash = Animator.StringToHash("idleShort");
    static readonly int duckEatHash = Animator.StringToHash("duckEat");
    static readonly int portalExpandHash = Animator.StringToHash("portalExpand");
    static readonly int appearHash = Animator.StringToHash("appear");
    static readonly int revolveHash = Animator.StringToHash("revolve");
    static readonly int fadeInHash = Animator.StringToHash("fadeIn");
    static readonly int eliminateHash = Animator.StringToHash("eliminate");
    static readonly int resetHash = Animator.StringToHash("reset");
    static readonly int initHash = Animator.StringToHash("init");

    /// <summary>
    /// currentPosition is where the piece starts this update's move; goalPosition is the board cell
    /// it ends in and is the key UpdateState and SetSprite use to find its cell in the board state.
    /// </summary>
    public Vector3 currentPosition;
    public Vector3 goalPosition;
    /// <summary>
    /// Nonzero while the cell is moving; AnimateSquash stretches the piece until it returns to
    /// zero, and DoIdle plays idles only at zero.
    /// </summary>
    public float speed = 0;
    /// <summary>
    /// Bit mask copied from the cell; SetSprite reads bit 1 as horizontal and bit 4 as vertical,
    /// and zero removes any connector.
    /// </summary>
    public byte connections;
    /// <summary>
    /// Remaining landing time; AnimateSquash keeps squashing while it is above zero.
    /// </summary>
    public float stopTime = 0;
    /// <summary>
    /// Compared in EqualsExceptId, and when set ActivateAnimator logs each time it switches the
    /// animator off.
    /// </summary>
    public bool flag = false;
    public float postGoalDelay = 0;

    private static ushort serial = 0x01;
    /// <summary>
    /// Set by the cell setter, InitData and Recycle and cleared at the end of a full SetSprite
    /// pass; at play time SetSprite stops after the portal check while it is false.
    /// </summary>
    private bool stateChange = true;
    /// <summary>
    /// True only when the cell setter saw a new currentPosition, or after Recycle; UpdateState
    /// snaps the world position only then.
    /// </summary>
    private bool positionChange = true;
    public bool isDragging = false;
    /// <summary>
    /// Lets the play-time cell setter run InitData once per pooled life; Recycle clears it.
    /// </summary>
    private bool initialized = false;

    /// <summary>
    /// Set by SetSprite for the value-1 part of Duck and Pizza; it drives the parent animator's big
    /// flag and the smaller end scale of goal flights.
    /// </summary>
    public bool big;

    public bool expandEffectActivated;
    /// <summary>
    /// Set once the piece starts flying to a goal, the steps counter, the letter banner or a
    /// MoveAndClear target; it blocks SetSprite, Animate, StopParentAnim and the other collection
    /// paths until Recycle.
    /// </summary>
    public bool collecting;
    /// <summary>
    /// True from the first cell assignment until Recycle.
    /// </summary>
    public bool inUse;
    private bool inBonusLayer;

    public Transform[] particleSystems;

    /// <summary>
    /// Set when the piece explodes or wraps through a portal; UpdateState then ignores board
    /// updates for it.
    /// </summary>
    private bool isOver = false;
    /// <summary>
    /// True when the value changed while the type stayed the same; Ice and Waffle play their
    /// elimination animation on it.
    /// </summary>
    private bool valueChange = false;
    private bool desaturated = false;
    private bool revolve = false;
    private bool equalSprite = false;

    /// <summary>
    /// superCandyActive, visualCollected and inBadabing make their action happen once per pooled
    /// life, inSquash keeps a single squash coroutine running, and inHint blocks idles while a hint
    /// shows; Recycle clears all of them.
    /// </summary>
    private bool superCandyActive = false;
    private bool visualCollected = false;
    private bool inBadabing = false;
    private bool inSquash = false;
    private bool inHint = false;
    /// <summary>
    /// Number of running uses of the parent animator (revolve, hint direction, elimination);
    /// StopParentAnim disables that animator only at zero, and Recycle sets the count back to zero.
    /// </summary>
    private int parentAnimCount;
    /// <summary>
    /// Counts how many times this object has gone through Recycle.
    /// </summary>
    public int recycleLoop;

    /// <summary>
    /// For the hidden value-2 part of a big Duck or Pizza, the descriptor of the visible value-1
    /// part in the same connected group; duck-eat triggers are forwarded to it.
    /// </summary>
    public CellDescriptor parentDescriptor = null;

    /// <summary>
    /// Time.time until which the sprite animator must stay on; ActivateAnimator only ever moves it
    /// later, and zero means no window is open.
    /// </summary>
    public float animatorEndTime;
    private bool inDuckEat = false;
    private bool superActivated = false;
    /// <summary>
    /// Bumped each time RotateToDo or SwipeToDo starts; a running loop that sees a newer number
    /// stops, so only the latest rotation or swipe drives the transform.
    /// </summary>
    private int serialRotate;
    private int serialSwipe;
    /// <summary>
    /// Delay of the pending idle, or -1 when no idle is pending.
    /// </summary>
    private float idleTime = -1f;

    /// <summary>
    /// Setter-only property that copies a board Cell into this descriptor and records in
    /// stateChange, positionChange and valueChange what differs, for SetSprite and UpdateState to
    /// act on. Movement fields are copied only when the cell carries visualData; without it the
    /// previous speed, stop time and positions stay. Each assignment marks the descriptor in use.
    /// At play time it runs InitData only on the first assignment after a recycle; in the editor it
    /// runs on every assignment.
    /// </summary>
    public Cell cell {
        set {
            // Both flags start false, so only the differences found below set them.
            stateChange = false;
            positionChange = false;
            if (color != value.color) {
                stateChange = true;
            }
            color = value.color;
            id = value.id;
            if (this.transform == null) {
                return;
            }
            if (action != value.action) {
                stateChange = true;
            }
            action = value.action;
            actionDelay = value.actionDelay;
            score = value.score;

            if (value.visualData != null) {
                speed = value.visualData.speed;
                stopTime = value.visualData.stopTime;
                if (currentPosition != value.visualData.currentPosition) {
                    currentPosition = value.visualData.currentPosition;
                    positionChange = true;
                }
                goalPosition = value.visualData.goalPosition;
                postGoalDelay = value.visualData.postGoalDelay;
            }
            step = value.step;
            matchCount = value.matchCount;
            connections = value.connections;

            // Compared before blockType and value are overwritten. Both branches set stateChange,
            // so any assignment leaves it true; valueChange is true only for a new value on an
            // unchanged type, for example Ice going from 2 to 1, and false when the type changes
            // in the same step.
            if (this.value != value.value && blockType == value.blockType) {
                stateChange = true;
                valueChange = true;
            } else {
                stateChange = true;
                valueChange = false;
            }
            if (blockType != value.blockType) {
                stateChange = true;
            }
            blockType = value.blockType;

            this.value = value.value;
            inUse = true;

            if (!Application.isPlaying) {
                InitData();
            } else if (!initialized) {
                InitData();
            }
        }
    }

    /// <summary>
    /// Prepares the pooled object for a newly assigned cell. It loads the shared LevelData once and
    /// runs InitInPool to find and disable the child components. In the editor it renames the
    /// object after type, rounded position and id. It then draws the sprite, turns the piece to the
    /// board's current gravity and sets the sorting order. The cell fields must already be set,
    /// since SetSprite, Rotate and SetOrder read them.
    /// </summary>
    public void InitData() {
        if (levelData == null) {
            levelData = Resources.Load<GameObject>("Prefabs/LevelData").GetComponent<LevelData>();
        }
        // InitInPool leaves the sprite on layer 11 with its renderer off; the layer 0 assignment
        // below and SetSprite enabling the renderer make the piece visible again.
        this.InitInPool();
        if (Application.isEditor) {
            this.gameObject.name = blockType + " " + Mathf.RoundToInt(this.transform.localPosition.x) + "_" +
                        Mathf.RoundToInt(this.transform.localPosition.y) + " : " + id;
        }
        // Forces a full SetSprite pass instead of its early return.
        stateChange = true;
        CheckRenderers();
        SetSprite();

        // Time 0 makes Rotate snap the sprite to the board's gravity at once; Game.instance is
        // absent in edit mode, so the rotation is skipped there.
        if (Game.instance != null) {
            Rotate(Game.instance.board.state.gravity.v3, 0);
        }

        spriteRenderer.gameObject.layer = 0;
        initialized = true;
        if (!Application.isPlaying) {
            SetSprite();
        }
        SetOrder(0);
    }

    /// <summary>
    /// True for color values 0 to 9 and for RandomColor; SetSprite replaces any other color for
    /// candy-like types.
    /// </summary>
    bool RegularCandy(Colors color) {
        return (byte)color < 10 || color == Colors.RandomColor;
    }

    /// <summary>
    /// Waits one frame, then, unless the piece was recycled meanwhile, sets a bool parameter and
    /// keeps the animator on for time seconds. The final wait only makes the coroutine last that
    /// long for callers that yield on it.
    /// </summary>
    IEnumerator SetBoolAnim(int hash, bool val, float time) {
        yield return true;
        if (this.gameObject.layer == 11) {
            yield break;
        }
        anim.SetBool(hash, val);
        StartCoroutine(this.ActivateAnimator(time));
        yield return new WaitForSeconds(time);
        if (this.gameObject.layer == 11) {
            yield break;
        }
    }

    /// <summary>
    /// Like SetBoolAnim but fires a trigger. Callers that yield on it, such as the idle coroutines,
    /// resume after time seconds, or after one frame if the piece was recycled before the trigger
    /// fired.
    /// </summary>
    IEnumerator TriggerAnim(int hash, float time) {
        yield return true;
        if (this.gameObject.layer == 11) {
            yield break;
        }
        anim.SetTrigger(hash);
        StartCoroutine(this.ActivateAnimator(time));
        yield return new WaitForSeconds(time);
        if (this.gameObject.layer == 11) {
            yield break;
        }
    }

    /// <summary>
    /// Plays the short idle drawn above neighbouring pieces, then calls EndIdle, matching the
    /// StartIdle check that DoIdle passed before starting it.
    /// </summary>
    public IEnumerator AnimateShortIdle() {
        spriteRenderer.sortingOrder += SORT_ORDER_OFFSET_ON_IDLE;
        yield return StartCoroutine(TriggerAnim(shortIdleHash, 0.5f));
        DescriptorManager.instance.EndIdle();
        spriteRenderer.sortingOrder -= SORT_ORDER_OFFSET_ON_IDLE;
    }

    /// <summary>
    /// Same as AnimateShortIdle, but with the long idle trigger and a 2 s window instead of 0.5 s.
    /// </summary>
    public IEnumerator AnimateLongIdle() {
        spriteRenderer.sortingOrder += SORT_ORDER_OFFSET_ON_IDLE;
        yield return StartCoroutine(TriggerAnim(longIdleHash, 2f));
        DescriptorManager.instance.EndIdle();
        spriteRenderer.sortingOrder -= SORT_ORDER_OFFSET_ON_IDLE;
    }

    /// <summary>
    /// Opens or extends the window during which the sprite animator runs, and turns the animator
    /// off when the last window closes. Example: a call at t=0 with 1.5 sets the end to 1.5; a call
    /// at t=1 with 5 moves it to 6. The first coroutine wakes at 1.6, sees 6 still ahead and leaves
    /// the animator on; the second wakes at 6.1 and disables it. A call whose end falls inside an
    /// existing window returns at once.
    /// </summary>
    IEnumerator ActivateAnimator(float time) {
        if (!anim.enabled) {
            anim.enabled = true;
        }
        if (animatorEndTime > Time.time + time) {
            yield break;
        }
        animatorEndTime = Time.time + time;
        // Duck, UberSuperCandy and Portal animate continuously, so this coroutine never switches
        // their animator off.
        if (AlwaysAnimate()) {
            yield break;
        }
        // Waits 0.1 s past the window, then gives up if the piece was recycled, if a later call
        // moved animatorEndTime further on, or if the animator is already gone or off.
        yield return new WaitForSeconds(time + 0.1f);
        if (this.gameObject.layer == 11) {
            yield break;
        }
        if (animatorEndTime > Time.time) {
            yield break;
        }
        if (anim == null) {
            yield break;
        }
        if (!anim.enabled) {
            yield break;
        }
        // Only at play time; in the editor the animator is left enabled.
        if (Application.isPlaying) {
            anim.enabled = false;
            animatorEndTime = 0;
        }
        if (flag) {
            Debug.Log("End");
        }
    }

    bool AlwaysAnimate() {
        switch (blockType) {
            case BlockType.Duck:
            case BlockType.UberSuperCandy:
            case BlockType.Portal:
                return true;
        }
        return false;
    }

    /// <summary>
    /// Only Normal pieces run the random idle loop.
    /// </summary>
    bool HasIdle() {
        switch (blockType) {
            case BlockType.Normal:
                return true;
        }
        return false;
    }

    /// <summary>
    /// Plays the parent animator's revolve trigger and sound once per pooled life, since the
    /// revolve flag is cleared only by Recycle. A piece with a shadow uses the alpha-cutoff
    /// material for the first 0.35 s and then returns to the shared sprite material. After 0.65 s
    /// in all it releases its hold on parentAnimCount, and StopParentAnim may disable the parent
    /// animator 2 s later.
    /// </summary>
    IEnumerator Revolve() {
        if (revolve) {
            yield break;
        }
        revolve = true;
        if (HasShadow() && Application.isPlaying) {
            spriteRenderer.sharedMaterial = LevelData.instance.alphaCutoffMaterial;
        }
       
        parentAnimCount++;
        if (parentAnimator != null) {
            parentAnimator.enabled = true;
            parentAnimator.SetTrigger(revolveHash);
            if (AudioManager.instance != null) {
                AudioManager.instance.Play(SoundEvent.Revolve, 1f);
            }
        }
        yield return new WaitForSeconds(0.35f);
        if (this.gameObject.layer == 11) {
            yield break;
        }
        spriteRenderer.sharedMaterial = LevelData.instance.spriteMaterial;
        yield return new WaitForSeconds(0.3f);
        if (this.gameObject.layer == 11) {
            yield break;
        }
        parentAnimCount--;
        if (this != null) {
            StartCoroutine(StopParentAnim(2));
        }
    }

    /// <summary>
    /// Schedules a random idle after 2 to 25 s, then schedules the next one. idleTime above zero
    /// means an idle is already pending, which keeps one loop per piece; a loop that ends in the
    /// pool clears it for the piece's next use.
    /// </summary>
    IEnumerator DoIdle() {
        if (idleTime > 0) {
            yield break;
        }
        idleTime = UnityEngine.Random.Range(2f, 25);
        yield return new WaitForSeconds(idleTime);
        if (this.gameObject.layer == 11) {
            idleTime = -1;
            yield break;
        }
        if (this == null) {
            yield break;
        }

        // Idles play only on a resting piece (default action, zero speed) that is not showing a
        // hint or squashing, and only when DescriptorManager grants a slot through StartIdle.
        if (action == CellActionType.Default && speed == 0 && !inHint && !inSquash &&  DescriptorManager.instance.StartIdle()) {
            // Range(0, 10) returns 0 to 9, so 0, 1 and 2 pick the long idle about 3 times in 10
            // and the rest pick the short one.
            if (UnityEngine.Random.Range(0, 10) < 3) {
                StartCoroutine(AnimateLongIdle());
            } else {
                StartCoroutine(AnimateShortIdle());
            }
        }
        idleTime = -1;

        // Restarting itself keeps the loop going for the piece's life; idleTime was reset just
        // above, so the new run passes the guard.
        StartCoroutine(DoIdle());
    }

    /// <summary>
    /// While the action stays EatSushi, checks once per frame and retriggers the duck-eat animation
    /// each time the duck moves to another cell or its matchCount changes; the inDuckEat flag keeps
    /// a single loop per piece.
    /// </summary>
    IEnumerator DuckEat() {
        if (inDuckEat) {
            yield break;
        }
        inDuckEat = true;
        WaitForEndOfFrame wait = new WaitForEndOfFrame();
        Int3 position = new Int3(-1, -1, -1);
        byte mCount = 255;
        while (action == CellActionType.EatSushi) {
            // The start values (-1,-1,-1) and 255 differ from any real goal cell and count, so the
            // first pass always triggers.
            if (position != new Int3(goalPosition) || mCount != matchCount) {
                mCount = matchCount;
                position = new Int3(goalPosition);
                StartCoroutine(TriggerAnim(duckEatHash, 0.01f));
            }

            yield return wait;
            if (this.gameObject.layer == 11) {
                yield break;
            }
        }
        inDuckEat = false;
    }

    /// <summary>
    /// Receives animation events through the AnimEvent subscribed in InitInPool; an event with
    /// value 0 starts the elimination animation with the fixed color 55 and state 12 instead of the
    /// animator's current ones.
    /// </summary>
    void OnAnimEvent(float value) {
        if (value == 0) {
            StartCoroutine(Eliminate( 55, 12 ));
        } else if (value == 1) {
        }
    }

    /// <summary>
    /// The value-2 parts of Duck and Pizza draw nothing of their own: SetSprite hides them and
    /// links them to the visible part, and they skip goal flights and landing sounds.
    /// </summary>
    public bool Invisible() {
        return (blockType == BlockType.Duck && value == 2) || (blockType == BlockType.Pizza && value == 2);
    }

    /// <summary>
    /// These types get a 5 s animator window in SetSprite instead of 1.5 s.
    /// </summary>
    bool LongInit() {
        switch(blockType) {
            case BlockType.HorizontalStriped:
            case BlockType.VerticalStriped:
            case BlockType.Bomb:
            case BlockType.SuperCandy:
                return true;
        }
        return false;
    }

    /// <summary>
    /// Turns the current type, color, value and action into visuals. It shows or hides the
    /// renderer, starts idle, duck-eat, revolve or elimination coroutines, and picks the animator
    /// state and color. It also clamps value into each type's range, adds or removes barrier lines
    /// and connectors, and sets the sorting order. At play time it runs in full only while
    /// stateChange is set and clears it at the end; inactive or collecting pieces are left
    /// untouched. Several cases rewrite color and value, so the descriptor can differ from its
    /// board cell afterwards.
    /// </summary>
    public void SetSprite() {
        if (!this.gameObject.activeSelf) {
            return;
        }
        if (Application.isPlaying) {
            // The portal expand trigger fires on every play-time call, even when stateChange is
            // false.
            if (action == CellActionType.PortalExpand) {
                StartCoroutine(this.ActivateAnimator(1f));
                anim.SetTrigger(portalExpandHash);
            }
            if (!stateChange) {
                return;
            }
        }
        if (collecting) {
            return;
        }

        if (LongInit()) {
            StartCoroutine(this.ActivateAnimator( 5f));
        } else {
            StartCoroutine(this.ActivateAnimator( 1.5f));
        }

        // In the editor the parent animator is kept on so it can be stepped for the preview at the
        // end.
        if (!Application.isPlaying) {
            parentAnimator.enabled = true;
        }

        // A piece waiting for a bonus stays hidden and returns before the stateChange reset at the
        // end, so the next call does a full pass again.
        if (action == CellActionType.BonusWaiting) {
            spriteRenderer.enabled = false;
            return;
        }
                
        // A hidden part searches, on its first play-time call, the connected group at goalPosition
        // for the cell with value 1 and takes that cell's descriptor as parent. The search stops
        // at the first such cell even if no descriptor exists for it yet, in which case a later
        // call tries again.
        if (Invisible()) {
            spriteRenderer.enabled = false;
            if (parentDescriptor == null && Application.isPlaying) {
                var duck = new List<Cell>();
                var coords = new List<Int3>();
                Game.instance.board.state.GetConnectedGroup(new Int3(goalPosition), duck, coords);
                foreach (var cell in duck) {
                    if (cell.value == 1) {
                        if (Game.instance.descriptors.ContainsKey(cell.id)) {
                            parentDescriptor = Game.instance.descriptors[cell.id];
                        }
                        break;
                    }
                } 
            }
            if (parentDescriptor != null && action == CellActionType.EatSushi)
                StartCoroutine(parentDescriptor.TriggerAnim(duckEatHash, 0));
            return;
        }

        // Resetting the color clears any tint left on the renderer from earlier use.
        spriteRenderer.enabled = true;
        spriteRenderer.color = Color.white;

        // DoIdle's own guard keeps repeated SetSprite calls from starting a second idle loop.
        if (HasIdle()) {
            StartCoroutine(DoIdle());
        } 

        if (action == CellActionType.EatSushi) {
            StartCoroutine(DuckEat());
        }

        // expandEffectActivated makes the jam sound and elimination play once per pooled life;
        // Recycle clears it.
        if (action == CellActionType.IceExpand && !expandEffectActivated) {
            AudioManager.instance.Play(SoundEvent.JamExpand, 1f);
            StartCoroutine(Eliminate());
            expandEffectActivated = true;
        }


        // big is recomputed in the switch below; only the Duck and Pizza cases set it.
        big = false;

        // At play time Mask, Spawner, PlusStriped, BigCross and SuperBomb hide their sprite and
        // return here, skipping the switch, the connector and the sorting steps below;
        // BarrierLines hides its sprite but carries on so its barrier line child gets set up.
        if (Application.isPlaying) {
            if ((blockType == BlockType.Mask || blockType == BlockType.Spawner || blockType == BlockType.PlusStriped || blockType == BlockType.BigCross || blockType == BlockType.SuperBomb)) {
                spriteRenderer.enabled = false;
                return;
            } else
            if (blockType == BlockType.BarrierLines) {
                spriteRenderer.enabled = false;
            }
        }

        if (blockType != BlockType.Letter && action == CellActionType.Appear) {
            anim.SetBool(appearHash, true);
        }
        if (action == CellActionType.CreateInCell) {
            anim.SetTrigger(fadeInHash);
        }
        // order is used only as the editor z position near the end; the switch sets it per type.
        int order = 1;
        spriteRenderer.sortingOrder = order;
        // Each case sets the animator state integer. Fixed-look types force color to their own
        // Colors entry, while candy-like types keep a color from 0 to 9 or fall back to
        // RandomColor.
        switch (blockType) {
            case BlockType.Normal:
                if (!RegularCandy(color)) {
                    color = Colors.RandomColor;
                }
                anim.SetInteger(stateHash, 0);
                break;
            case BlockType.ExtraSteps:
                order = 1;
                if (!RegularCandy(color)) {
                    color = Colors.RandomColor;
                }
                anim.SetInteger(stateHash, 52);   
                break;
            case BlockType.ExplodingBomb:
                if (!RegularCandy(color)) {
                    color = Colors.RandomColor;
                }
                anim.SetInteger(stateHash, 1);  
                break;
            case BlockType.VerticalStriped:
                if (!RegularCandy(color)) {
                    color = Colors.RandomColor;
                }
                anim.SetInteger(stateHash, 2);
                StartCoroutine(Revolve());
                break;
            case BlockType.HorizontalStriped:
                if (!RegularCandy(color)) {
                    color = Colors.RandomColor;
                }
                anim.SetInteger(stateHash, 3);
                StartCoroutine(Revolve());
                break;
            case BlockType.FreeMove:
                if (!RegularCandy(color)) {
                    color = Colors.RandomColor;
                }
                anim.SetInteger(stateHash, 10);
                break;
            case BlockType.Bomb:
                if (!RegularCandy(color)) {
                    color = Colors.RandomColor;
                }
                anim.SetInteger(stateHash, 4);
                StartCoroutine(Revolve());
                break;
            case BlockType.PlusBomb:
                if (!RegularCandy(color)) {
                    color = Colors.RandomColor;
                }
                anim.SetInteger(stateHash, 11);
                break;
            case BlockType.Wrapped:
                // Wrapped pieces shift a color that passes RegularCandy up by 50, so color value 3
                // becomes 53; RandomColor also passes the test and is shifted the same way.
                if (RegularCandy(color)) {
                    color = (Colors)((int)color + 50);
                }
                anim.SetInteger(stateHash, 12);
                break;
            case BlockType.Flour:
                color = Colors.Flour;
                anim.SetInteger(stateHash, 0);
                break;
            case BlockType.Cheese:
                color = Colors.Cheese;
                break;
            case BlockType.Jelly:
                order = 0;
                color = Colors.Jelly;
                anim.SetInteger (stateHash, value);
                break;
            case BlockType.ExpandingIce:
                spriteRenderer.sortingOrder = 12;
                color = Colors.ExpandingIce;
                // value is clamped to 1 to 2 and written back, so a board value of 0 shows as 1
                // and a value of 5 as 2.
                value = (byte)Mathf.Clamp(value, 1, 2);
                order = 2;
                anim.SetInteger(stateHash, value);
                break;
            case BlockType.Ice:
                spriteRenderer.sortingOrder = 12;
                color = Colors.Ice;
                value = (byte)Mathf.Clamp(value, 1, 2);
                order = 2;
                anim.SetInteger(stateHash, value);
                // valueChange is set only when the value changed on an unchanged type, so Ice
                // losing a layer plays its elimination animation.
                if (valueChange) {
                    StartCoroutine(Eliminate());
                }

                break;
            case BlockType.Joker:
                color = Colors.Joker;
                anim.SetInteger(stateHash, 0);
                break;
            case BlockType.Copycat:
                color = Colors.Copycat;
                anim.SetInteger(stateHash, 0);
                break;
            case BlockType.Stone:
                color = Colors.Stone;
                anim.SetInteger(stateHash, 0);
                break;
            case BlockType.Coconut:
                color = Colors.Coconut;
                anim.SetInteger(stateHash, 0);
                break;
            case BlockType.Waffle:
                anim.SetBool(appearHash, true);
                color = Colors.Waffle;
                // Waffle keeps values 0 to 3 and, like Ice, plays the elimination animation when
                // its value changed.
                value = (byte)Mathf.Clamp(value, 0, 3);
                anim.SetInteger(stateHash, value);
                if (valueChange) {
                    StartCoroutine(Eliminate( ));
                }
                break;
            case BlockType.BunnyExit:
                order = 3;
                // Clamped to 0 to 4 and turned 90 degrees per step about z, so value 3 faces 270
                // degrees and 4 gives the same turn as 0.
                value = (byte)Mathf.Clamp(value, 0, 4);
                color = Colors.BunnyExit;
                anim.SetInteger(stateHash, 0);
                rotateTransform.eulerAngles = Vector3.forward * 90f * value;
                break;
            case BlockType.DuckExit:
                order = 3;
                value = (byte)Mathf.Clamp(value, 0, 4);
                color = Colors.DuckExit;
                anim.SetInteger(stateHash, 0);
                rotateTransform.eulerAngles = Vector3.forward * 90f * value;
                spriteRenderer.sortingOrder = 550;
                break;
            case BlockType.Duck:
                color = Colors.Duck;
                // A value of 6 is wrapped to 0 after clamping; value 1 marks the big visible part,
                // and value 5 gets a fixed flipped rotation.
                value = (byte)Mathf.Clamp(value, 0, 6);
                if (value == 6) {
                    value = 0;
                }
                anim.SetInteger(stateHash, value);
                if (value == 1) {
                    big = true;
                }
                if (value == 5) {
                    rotateTransform.eulerAngles = new Vector3(0, 180, 270);
                } else {
                }
                break;
            case BlockType.Pizza:
                if (!RegularCandy(color)) {
                    color = Colors.Pizza;
                }
                // A Pizza with a regular candy color uses state 8 whatever its value; one with the
                // Pizza color uses its value as the state and is big at value 1.
                value = (byte)Mathf.Clamp(value, 0, 2);
                if (color != Colors.Pizza) {
                    anim.SetInteger(stateHash, 8);
                } else {
                    anim.SetInteger(stateHash, value);
                    if (value == 1) {
                        big = true;
                    }    
                }
                break;
            case BlockType.Shell:
                spriteRenderer.sortingOrder = 10;
                if (!RegularCandy(color)) {
                    color = Colors.Purple;
                }
                value = (byte)0;
                anim.SetInteger(stateHash, 9);
                break;
            // Any color outside RegularCandy, and RandomColor too, becomes Cage; the state is 6 or
            // 7 for value 0 or 1.
            case BlockType.Cage:
                spriteRenderer.sortingOrder = 12;
                if (!RegularCandy(color)) {
                    color = Colors.Cage;
                }
                if (color == Colors.RandomColor) {
                    color = Colors.Cage;
                }
                value = (byte)Mathf.Clamp(value, 0, 1);
                order = 2;
                anim.SetInteger(stateHash, 6 + value);
                break;
            case BlockType.SuperCandy:
                color = Colors.SuperCandy;
                anim.SetInteger(stateHash, 0);
                StartCoroutine(Revolve());

                break;
            case BlockType.Mask:
                order = 3;
                color = Colors.Mask;
                spriteRenderer.sortingOrder = -1;
                anim.SetInteger(stateHash, 0);
                break;
            case BlockType.BarrierLines:
                order = 3;
                color = Colors.Empty;
                spriteRenderer.sortingOrder = -1;
                anim.SetInteger(stateHash, 0);
                // The barrier line child is created only once and kept while the type stays
                // BarrierLines; bit 16 of value switches the color to Mask.
                if (barrierLine == null) {
                    var go = (GameObject)Instantiate(Resources.Load("Prefabs/BarrierLine"), transform.position, transform.rotation);
                    go.transform.parent = anim.gameObject.transform;
                    barrierLine = go.AddComponent<BarrierLine>();
                    barrierLine.Setup(this);
                }
                if ((value & 16) == 16) {
                    color = Colors.Mask;
                }
                break;
            case BlockType.Barrier:
                order = 1;
                color = Colors.Barrier;
                anim.SetInteger(stateHash, 0);
                break;
            case BlockType.Bunny:
                order = 1;
                color = Colors.Bunny;
                anim.SetInteger(stateHash, 0);
                break;
            case BlockType.Carrot:
                order = 1;
                color = Colors.Carrot;
                anim.SetInteger(stateHash, 0);
                break;
            case BlockType.Sushi:
                order = 1;
                color = Colors.Sushi;
                anim.SetInteger(stateHash, 0);
                break;
            case BlockType.Spawner:
                order = 0;
                anim.SetInteger(stateHash, 32);
                break;
            case BlockType.Weight:
                color = Colors.Weight;
                break;
            case BlockType.Chocolate:
                order = 0;
                color = Colors.Chocolate;
                value = 1;
                break;
            case BlockType.ChocolateCage:
                order = 2;
                spriteRenderer.sortingOrder = 12;
                color = Colors.ChocolateCage;
                break;
            case BlockType.Portal:
                order = 1;
                color = Colors.Portal;
                // Compares value with the portal's own row-major index at width 9: at position
                // (2,3) the index is 3*9+2 = 29, so value 40 gives state 1 and value 20 gives
                // state 0.
                if (value > Mathf.RoundToInt(transform.position.y) * 9 + Mathf.RoundToInt(transform.position.x)) {
                    anim.SetInteger(stateHash, 1);
                } else {
                    anim.SetInteger(stateHash, 0);
                }
                break;
            case BlockType.ElectricityLightning:
                order = 1;
                color = Colors.ElectricityLightning;
                anim.SetInteger(stateHash, 0);
                break;
            case BlockType.ElectricityCell:
                order = 0;
                color = Colors.ElectricityCell;
                anim.SetInteger(stateHash, 0);
                break;
            case BlockType.ElectricityExit:
                order = 1;
                color = Colors.ElectricityExit;
                anim.SetInteger(stateHash, Mathf.Clamp(value, 0, 2));
                break;
            case BlockType.UberSuperCandy:
                break;
            case BlockType.Letter:
                // Letters are kept out of the pool, switch to the letters animator controller at
                // play time and show the sprite for character word[value], so value must be below
                // the word's length.
                poolable = false;

                string word = "ABCDE";
                if (SpritesLettersManager.GetInstance() != null) {
                    word = DailyWordManager.GetInstance().GetWord();
                }


                if (Application.isPlaying) {
                    anim.runtimeAnimatorController = LevelData.instance.lettersElementController;
                }
                spriteRenderer.sprite = SpritesLettersManager.GetInstance().GetFull(word[(int)value]);
                color = Colors.Letter;
                SetOrder(0);
                break;

            default:
                anim.SetInteger(stateHash, 0);
                break;
        }

        // A barrier line left from an earlier BarrierLines use is destroyed once the type changes.
        if (this.barrierLine != null && blockType != BlockType.BarrierLines) {
            DestroyImmediate(barrierLine.gameObject);
        }

        // While desaturated, the candy-like types listed are drawn with the Green color.
        if (desaturated) {
            switch (blockType) {
                case BlockType.Normal:
                case BlockType.HorizontalStriped:
                case BlockType.VerticalStriped:
                case BlockType.Bomb:
                case BlockType.Pizza:
                case BlockType.Shell:
                case BlockType.Wrapped:
                    color = Colors.Green;
                    break;
            }
            CheckRenderers();
        }

        
        // With no connections, any connector is told to die. Otherwise the piece is kept out of
        // the pool and, at play time, gets one connector: horizontal when bit 1 is set, even if
        // bit 4 is also set. An existing connector is kept as it is, even if the bits change.
        if (connections == 0) {
            if (connector != null) {
                connector.Die();
            }
        } else {
            poolable = false;
            if (Application.isPlaying) {
                var vertical = (connections & 4) == 4;
                var horizontal = (connections & 1) == 1;
                if (horizontal || vertical) {
                    if (connector == null) {
                        GameObject connectorGo = Instantiate(LevelData.instance.connectorPrefab) as GameObject;
                        connector = connectorGo.GetComponent<Connector>();
                        if (horizontal) {
                            connector.SetupConnector(this, Connector.Orientation.Horizontal);
                        } else {
                            connector.SetupConnector(this, Connector.Orientation.Vertical);
                        }
                    }
                }
            }
        }

        // In the editor the per-type order becomes the z position, so layered types sit at
        // different depths.
        if (!Application.isPlaying) {
            this.transform.localPosition = new Vector3(this.transform.localPosition.x,
                this.transform.localPosition.y, order);
        }

        // Only switches the big flag on; Recycle is what clears it.
        if (big) {
            parentAnimator.enabled = true;
            parentAnimator.SetBool(bigHash, big);
        }
        // The animator receives the final color, after the per-type overrides above.
        anim.SetInteger(colorHash, (int)color);

        // In the editor both animators are stepped by half a second so the preview shows the new
        // pose; at play time a disabled animator is stepped by 0.01 s so the new parameters are
        // evaluated once.
        if (!Application.isPlaying) {
            anim.Update(0.5f);
            parentAnimator.Update(0.5f);
            if (barrierLine != null) {
                barrierLine.UpdateFromValue(value);
            }
        } else if (!anim.enabled) {
            anim.Update(0.01f);
        }
        // SetOrder recomputes sortingOrder from the position, replacing the per-type values set in
        // the switch.
        SetOrder(0);

        stateChange = false;
    }

    public override string ToString() {
        return string.Format("[CellDescriptor: id={0} type={1}]", id, blockType );
    }

    public void StartDrag() {
        this.isDragging = true;
    }
    public void EndDrag() {
        this.isDragging = false;
    }
    public void DragTo(Vector3 position) {
        transform.localPosition = position;
    }

    /// <summary>
    /// Exact float and vector comparisons of the movement data; any difference makes UpdateState
    /// reapply the cell.
    /// </summary>
    public bool EqualsVisual(CellVisual visualData) {
        if (speed != visualData.speed) {
            return false;
        }            
        if (goalPosition != visualData.goalPosition) {
            return false;
        }            
        if (currentPosition != visualData.currentPosition) {
            return false;
        }            
        if (stopTime != visualData.stopTime) {
            return false;
        }          
        if (postGoalDelay != visualData.postGoalDelay) {
            return false;
        }        
        return true;
    }

    /// <summary>
    /// UpdateState uses this to skip cells that have not changed: the id is checked first and the
    /// rest is left to EqualsExceptId.
    /// </summary>
    public bool Equals(Cell cell) {
        if (this.id != cell.id) {
            return false;
        }
        return this.EqualsExceptId(cell);
    }

    /// <summary>
    /// Compares flag, color, type, action, score, value, actionDelay, matchCount and the movement
    /// data; id, step and connections are not compared. A cell without visualData never compares
    /// equal, so it is always reapplied.
    /// </summary>
    public bool EqualsExceptId(Cell cell) {
        if (flag != cell.flag) {
            return false;
        }
        if (color != cell.color) {
            return false;
        }
        if (blockType != cell.blockType) {
            return false;
        }
        if (action != cell.action) {
            return false;
        }
        if (score != cell.score) {
            return false;
        }
        if (value != cell.value) {
            return false;
        }
        if (actionDelay != cell.actionDelay) {
            return false;
        }
        if (matchCount != cell.matchCount) {
            return false;
        }
        if (cell.visualData == null) {
            return false;
        }
        if (!EqualsVisual(cell.visualData)) {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Runs the EqualsExceptId checks and then the id check, so it returns the same result as
    /// Equals; UpdateState stores the result in equalSprite, and Animate skips SetSprite when it is
    /// true.
    /// </summary>
    public bool EqualsExceptPosition(Cell cell) {
        if (!this.EqualsExceptId(cell)) {
            return false;
        }
        if (id != cell.id) {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Per-update entry from the board. It skips inactive, dragged and finished pieces. Otherwise
    /// it finds this piece's cell, at its goal cell or anywhere on the board by id, and applies the
    /// cell when it changed. It then places the piece at its start position and starts Animate and
    /// AnimateSquash. If the cell is gone the piece is recycled at once.
    /// </summary>
    public void UpdateState(BoardState state) {
        if (!this.gameObject.activeSelf) {
            return;
        }
        if (isDragging) {
            return;
        }
        if (isOver) {
            return;
        }
        // The cell at the piece's goal cell is the expected match; if it holds another id, the
        // cell is looked up by id across the whole board.
        Cell cell = state.GetCell(new Int3(goalPosition));
        if (cell.id != id) {
            int index = state.GetCellIndexById(id);
            // A negative index means the cell no longer exists: the piece is recycled, and
            // onCompleteAnimation still fires so whoever waits on it is told.
            if (index < 0) {
                Debug.LogError("Cell Missing " + cell.id);
                Kill();
                if (onCompleteAnimation != null) {
                    onCompleteAnimation(this);
                }
                return;
            }
            Cell other = state.GetCell(index);
            // If the cell found by id carries a different id, the piece explodes at its goal
            // instead of taking that data.
            if (other.id != id) {
                StartCoroutine(Explode(goalPosition));
                return;
            }
            equalSprite = EqualsExceptPosition(other);
            this.cell = other;
        } else {
            // An unchanged cell returns early, so no animation coroutines start for it.
            if (this.Equals(cell)) {
                this.CheckRenderers();
                return;
            }
            equalSprite = EqualsExceptPosition(cell);
            this.cell = cell;
        }
        var end = goalPosition;
        // A piece parented directly to the Game object is placed in local space on every update;
        // otherwise it is snapped in world space only when currentPosition changed.
        if (transform.parent != null && transform.parent.gameObject == Game.instance.gameObject) {
            transform.localPosition = currentPosition;
        } else if (positionChange) {
            transform.position = currentPosition;
        }

        SetOrder(0);
        // Animate applies the action and fires onCompleteAnimation, while AnimateSquash handles
        // the fall stretch and landing squash in parallel.
        StartCoroutine(this.Animate(end));
        StartCoroutine(this.AnimateSquash());
    }

    void SetOrder() {
        SetOrder(0);
    }

    /// <summary>
    /// The sorting order is offset + 20 - (x + y) + 20 per z layer, so pieces with smaller x + y
    /// draw on top: (3,2,0) gives 15 and (3,2,1) gives 35. Portals are then shifted 50 lower and
    /// duck and bunny exits 550 higher; MoveAndClear passes an offset of -20.
    /// </summary>
    void SetOrder(int offset) {
        int z = Mathf.RoundToInt(transform.position.z);
        spriteRenderer.sortingOrder = offset + Mathf.RoundToInt(20 - (transform.position.x + transform.position.y) + 20 * z);
        if (blockType == BlockType.Portal) {
            spriteRenderer.sortingOrder -= 50;
        } else if (blockType == BlockType.DuckExit) { 
            spriteRenderer.sortingOrder += 550;
        } else if (blockType == BlockType.BunnyExit) {
            spriteRenderer.sortingOrder += 550;
        }
    }

    void CheckRenderers() {
        if (Application.isPlaying && !stateChange) {
            return;
        }
    }



    /// <summary>
    /// Scales the piece while it moves and after it lands, with the axes swapped when gravity is
    /// horizontal; inSquash keeps a single copy running until the loop ends or Recycle clears the
    /// flag.
    /// </summary>
    IEnumerator AnimateSquash() {
        if (inSquash) {
            yield break;
        }

        float scaleF = 1;
        float scaleF2 = 1;

        inSquash = true;
        float f = 0;
        Transform trans = this.transform;
        // While moving, f eases toward 1 at a rate of 10 per second, so the piece stretches up to
        // 10% along the fall axis and narrows by the same amount: at f = 0.5 the scale is 0.95 by
        // 1.05.
        if (speed != 0) {
            while(speed != 0) {
                f = Mathf.Lerp(f, 1f, Time.deltaTime * 10);
                scaleF = Mathf.Lerp(1f, 1.1f, f);
                scaleF2 = 1f - Mathf.Abs(scaleF - 1f);
                Vector3 scale = new Vector3(scaleF2, scaleF, 1f);
                if (Game.instance.board.state.gravity.y == 0) {
                    scale = new Vector3(scaleF, scaleF2, 1f);
                } 
                trans.localScale = scale;
                yield return true;
                if (this.gameObject.layer == 11) {
                    yield break;
                }
            }
            // The landing sound plays once the motion ends, except for eating ducks and hidden
            // parts.
            if (action != CellActionType.EatSushi  && !Invisible() ) {
                AudioManager.instance.Land(this);
            }
        }
        // Nothing in this loop lowers stopTime; the squash runs until a later cell assignment
        // brings it to zero or below, or the piece is recycled. The curve is sampled at 0.3 minus
        // the remaining time scaled by ServerData.timeScale, and the cross axis widens by as much
        // as the main axis shrinks.
        while (stopTime > 0) {
            
            scaleF = LevelData.instance.squahCurve.Evaluate(0.3f - stopTime * ServerData.timeScale);
            scaleF2 = 1f + Mathf.Abs(1 - scaleF);
            Vector3 scale = new Vector3(scaleF2, scaleF, 1f);
            if (Game.instance.board.state.gravity.y == 0) {
                scale = new Vector3(scaleF, scaleF2, 1f);
            }
            trans.localScale = scale;
            yield return true;
            if (this.gameObject.layer == 11) {
                yield break;
            }
        }
        // Scale is restored and the guard cleared so the next fall can squash again.
        trans.localScale = Vector3.one;
        inSquash = false;
    }

    /// <summary>
    /// Keeps the animator on for 30 s and sets the flicker flag, which stays set until Recycle
    /// clears it.
    /// </summary>
    public void Flicker() {
        StartCoroutine(ActivateAnimator( 30f));
        anim.SetBool(flickerHash, true);
    }

    /// <summary>
    /// Plays the action of the newly applied cell and then fires onCompleteAnimation. It returns at
    /// once, without the callback, for a piece that is already collecting.
    /// </summary>
    IEnumerator Animate(Vector3 position) {
        if (collecting) {
            yield break;
        }

        // Actions with a delay still to run are skipped, except Dead; for them only the badabing
        // check and the completion callback below run.
        if (actionDelay <= 0 || action == CellActionType.Dead) {
            if (!equalSprite) {
                SetSprite();
            }
            // Pieces about to explode flicker, except Pizza.
            if (action == CellActionType.ExplodeWait  && blockType != BlockType.Pizza) {
                Flicker();
            }
            // Wrapping, every exploding action, Fade, a duck reaching its goal and a released
            // pizza each run a path that usually ends in Kill; Animate waits for that path, so
            // onCompleteAnimation fires only after it has finished.
            if (action == CellActionType.WrapThroughPortal) {
                yield return StartCoroutine(this.WrapThroughPortal());
            } else if (Cell.IsExploding(action)) {
                yield return StartCoroutine(this.Explode(position));
            } else if (action == CellActionType.Fade) {
                yield return StartCoroutine(this.Explode(position));
            } else if (action == CellActionType.DuckReachedGoal) {
                // A big duck and a small duck play different goal sounds.
                if (big) {
                    if (!Invisible()) {
                        AudioManager.instance.Play(SoundEvent.BigDuckReachGoal, 1f);
                    }
                } else {
                    AudioManager.instance.Play(SoundEvent.DuckReachGoal, 1f);
                }
                yield return StartCoroutine(this.Explode(position));
            } else if (action == CellActionType.PizzaReleased) {
                yield return StartCoroutine(this.Explode(position));
            } else if (action == CellActionType.ActivateSuperCandy) {
                if (blockType == BlockType.UberSuperCandy) {
                    yield return StartCoroutine(UberSuperCandyActivate(position, 0.1f));
                }
                else if (blockType == BlockType.SuperCandy) {
                    yield return StartCoroutine(SuperCandyActivate(position, 1f));
                } else {
                    yield return StartCoroutine(SuperCandyActivate(position, 0.1f));
                }
            }
        }

        // BadabingSpecial starts the extra-steps effect whatever the delay; BadabingCell lets it
        // run once per pooled life.
        if (action == CellActionType.BadabingSpecial) {
            StartCoroutine(BadabingCell());
        }

        // Fires for every call that got past the collecting check, including delayed actions that
        // did nothing above.
        if (onCompleteAnimation != null) {
            onCompleteAnimation(this);
        }
        yield return true;
    }

    IEnumerator BadabingCell() {
        if (inBadabing) {
            yield break;
        }
        inBadabing = true;
        HUD.instance.CreateExtraStepsEffect(this);
        yield break;
    }

    /// <summary>
    /// Slides from the current position to goalPosition over 0.1 s with the animator on for 0.3 s,
    /// then recycles the piece; isOver is set first so board updates during the slide are ignored.
    /// </summary>
    IEnumerator WrapThroughPortal() {
        Vector3 startPosition = transform.position;
        Vector3 target = goalPosition;
        float startTime = Time.time;
        float duration = 0.1f;
        StartCoroutine(ActivateAnimator(duration * 3));
        isOver = true;
        AudioManager.instance.Play(SoundEvent.WrapThroughPortal, 1f);
        while (Time.time - startTime < duration) {
            transform.position = Vector3.Lerp(startPosition, target, (Time.time - startTime) / duration); 
            yield return new WaitForEndOfFrame();
            if (this.gameObject.layer == 11) {
                yield break;
            }
        }
        this.transform.position = target;
        yield return true;
        Kill();
    }

    /// <summary>
    /// Takes a line effect from its pool, tinted with this piece's color, at the local position
    /// plus offset and 10 units forward on z; BigCross uses the offset for the rows and columns
    /// next to it.
    /// </summary>
    public void CreateVerticalStripeEffect(Vector3 offset = default(Vector3)) {
        LineEffect effect = (LineEffect)PoolManager.instance.verticalLinesPool.GetObject();
        effect.Go(color, transform.localPosition + offset + Vector3.forward * 10 );
    }

    public void CreateHorzontalStripeEffect(Vector3 offset = default(Vector3)) {
        LineEffect effect = (LineEffect)PoolManager.instance.horizontalLinesPool.GetObject();
        effect.Go(color, transform.localPosition + offset + Vector3.forward * 10);
    }

    /// <summary>
    /// The bomb and +3 effects take the camera's rotation so they are placed facing the view.
    /// </summary>
    public void CreateBomb() {
        BombEffect effect = (BombEffect)PoolManager.instance.bombEffectsPool.GetObject();
        effect.Go(transform.localPosition + Vector3.forward * 10, Game.instance.cam.transform.rotation);
    }

    public void CreatePlus3() {
        Plus3Effect effect = (Plus3Effect)PoolManager.instance.plus3EffectPool.GetObject();
        effect.Go(transform.localPosition + Vector3.forward * 10, Game.instance.cam.transform.rotation);
    }

    /// <summary>
    /// Plays a piece's removal. It locks out board updates, starts the elimination animation and
    /// spawns any type-specific effect, then raises onExplode. A letter then flies to the banner;
    /// other pieces go on to the goal flight or the move-and-clear path, then the fade, onScore and
    /// Die, which recycles the piece. Each wait is followed by a layer 11 check so a piece recycled
    /// midway stops.
    /// </summary>
    IEnumerator Explode(Vector3 position) {
        StartCoroutine(ActivateAnimator( 30f));
        isOver = true;
        StartCoroutine(Eliminate());
        bool skipFade = false;
        switch(blockType) {
            case BlockType.HorizontalStriped:
                // Under up or down gravity each stripe type shows its own line effect; under left
                // or right gravity the two effects swap.
                if (Game.instance.board.state.gravity == Int3.up || Game.instance.board.state.gravity == Int3.down) {
                    CreateHorzontalStripeEffect();
                } else {
                    CreateVerticalStripeEffect();
                }
                break;
            case BlockType.UberSuperCandy:
                break;
            case BlockType.VerticalStriped:
                if (Game.instance.board.state.gravity == Int3.up || Game.instance.board.state.gravity == Int3.down) {
                    CreateVerticalStripeEffect();
                } else {
                    CreateHorzontalStripeEffect();
                }
                break;
            case BlockType.PlusStriped:
                CreateVerticalStripeEffect();
                CreateHorzontalStripeEffect();
                break;
            // BigCross fades, fires three horizontal lines at once, then three vertical ones a
            // second later; the rows and columns one unit to each side get their own line.
            case BlockType.BigCross:
                anim.SetBool(fadeOutHash, true);
                CreateHorzontalStripeEffect();
                CreateHorzontalStripeEffect(Vector3.up);
                CreateHorzontalStripeEffect(Vector3.down);
                yield return new WaitForSeconds(1f);
                if (this.gameObject.layer == 11) {
                    yield break;
                }
                CreateVerticalStripeEffect();
                CreateVerticalStripeEffect(Vector3.left);
                CreateVerticalStripeEffect(Vector3.right);
                break;
            case BlockType.Bomb:
            case BlockType.ExplodingBomb:
                CreateBomb();
                break;
            case BlockType.SuperBomb:
                CreateBomb();
                break;
            // ExtraSteps first flies to the steps counter and only then shows the +3 effect.
            case BlockType.ExtraSteps:
                yield return StartCoroutine(ExtraStepsAnimate());
                CreatePlus3();
                break;
        }

        if (onExplode != null) {
            onExplode(this);
        }

        // Letters leave through the banner animation and return here without reaching Die.
        if (blockType == BlockType.Letter) {
            StartCoroutine(EliminateInLetterBanner());
            yield break;
        }

        // Goal pieces fly to their counter and skip the fade below, because the flight ends with
        // its own fade.
        if (Game.instance.board.state.IsGoalPiece(blockType, color)) {
            yield return StartCoroutine(this.EliminateInGoal());
            skipFade = true;
        }

        // Normal and Wrapped pieces with a value above 10 first move to the board position of
        // index value. EliminateInGoal and MoveAndClear each return at once when collecting is
        // already set, so whichever runs first is the only one that animates.
        if (this.ShouldMoveAndClear() && value > 10) {
            yield return StartCoroutine(this.MoveAndClear(Game.instance.board.state.IndexToPosition(value).v3));
            if (this.gameObject.layer == 11) {
                yield break;
            }
        }

        if (Game.instance.board.state.IsGoalPiece(blockType, color)) {
            yield return StartCoroutine(this.EliminateInGoal());
        }
        if (this.gameObject.layer == 11) {
            yield break;
        }

        // Pieces hit by a super candy fade with the color-bomb variant and draw 100 above their
        // neighbours; an UberSuperCandy and every other piece use the normal fade.
        if (!skipFade) {
            if (action == CellActionType.ExplodeFromSuperCandy || action == CellActionType.ExplodeFromSuperCandySpecial) {
                if (blockType != BlockType.UberSuperCandy) {
                    this.spriteRenderer.sortingOrder += 100;
                    anim.SetBool(fadeOutColorBombHash, true);
                } else {
                    anim.SetBool(fadeOutHash, true);
                }
            } else {
                anim.SetBool(fadeOutHash, true);
            }
        }

        // onScore fires 0.3 s after the fade starts, and Die begins 0.2 s after that.
        yield return new WaitForSeconds(0.3f);
        if (onScore != null) {
            onScore(this);
        }
        yield return new WaitForSeconds(0.2f);
        if (this.gameObject.layer == 11) {
            yield break;
        }
        StartCoroutine(Die());
    }

    /// <summary>
    /// Only Normal and Wrapped pieces take the MoveAndClear path in Explode.
    /// </summary>
    bool ShouldMoveAndClear() {
        switch(blockType) {
            case BlockType.Wrapped:
                return true;
            case BlockType.Normal:
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Runs once per pooled life. value is read as the target Colors entry: every cell of that
    /// color gets a slot in goals, left null when no descriptor exists for its id. The spawned
    /// SuperCandyEffectManager drives the effect, and this coroutine waits for it to finish.
    /// </summary>
    IEnumerator SuperCandyActivate(Vector3 position, float time) {
        if (superCandyActive) {
            yield break;
        }
        superCandyActive = true;

        List<int> cellsIds = Game.instance.board.state.GetCellsIdWithColor((Colors)value, false);
        CellDescriptor[] goals = new CellDescriptor[cellsIds.Count];
        for (var i = 0; i < cellsIds.Count; i++) {
            if (Game.instance.descriptors.ContainsKey((ushort)cellsIds[i])) {
                goals[i] = Game.instance.descriptors[(ushort)cellsIds[i]];
            }
        }

        GameObject go = Instantiate(LevelData.instance.superCandyEffect, transform.position, Quaternion.identity);
        SuperCandyEffectManager superCandyEffect = go.GetComponent<SuperCandyEffectManager>();
        yield return StartCoroutine(superCandyEffect.DoSuperCandyEffect(this, goals));
        if (this.gameObject.layer == 11) {
            yield break;
        }
    }

    /// <summary>
    /// Spawns the uber effect once per pooled life, facing the camera, and waits 0.4 s so Animate
    /// resumes after it.
    /// </summary>
    IEnumerator UberSuperCandyActivate(Vector3 position, float time) {
        if (superActivated) {
            yield break;
        }
        superActivated = true;
        Instantiate(LevelData.instance.uberSuperCandyEffect, transform.position, Game.instance.cam.transform.rotation);
        yield return new WaitForSeconds(0.4f);
        if (this.gameObject.layer == 11) {
            yield break;
        }
    }

    /// <summary>
    /// Raises onDie at once, keeps the animator on for 0.9 s and waits 1 s. It then turns the
    /// animator off, counts the piece as collected and recycles it; CollectVisual has no effect if
    /// the piece was already counted.
    /// </summary>
    IEnumerator Die() {
        if (onDie != null) {
            onDie(this);
        }
        StartCoroutine(ActivateAnimator(0.9f));
        yield return new WaitForSeconds(1f);
        anim.enabled = false;
        this.CollectVisual();
        this.Kill();
    }
    public void Hide() {
        spriteRenderer.enabled = false;
    }
   
    /// <summary>
    /// Flies the piece along a wavy path to the steps counter, fades it near the end and then
    /// starts the HUD's step animation. It runs once, while collecting is unset, and never for
    /// hidden parts. The sprite animator is off during the flight, so the fade switches it back on.
    /// </summary>
    IEnumerator ExtraStepsAnimate() {
        if (collecting) {
            yield break;
        }
        if (Invisible()) {
            yield break;
        }

        StartCoroutine(ActivateAnimator(3f));

        collecting = true;
        anim.enabled = false;
        if (HasShadow()) {
            spriteRenderer.material = LevelData.instance.alphaCutoffMaterial;
        }
        // offset is the gap from the sprite to the root; it is blended in as f goes to 1, so the
        // sprite rather than the root lands on the target.
        Vector3 offset = transform.position - spriteRenderer.transform.position;

        Vector3 target = HUD.instance.stepsViewPortPosition;

        if (trail != null) {
            trail.SetActive(true);
        }

        float startTime = Time.time;
        // The path is worked out in viewport space at a fixed depth of 100 and turned back into
        // world space each frame, so the target stays at the same screen point even if the camera
        // moves.
        Vector3 startPosition = (Game.instance.cam.WorldToViewportPoint(transform.position));
        target.z = 100;
        startPosition.z = 100;
        Vector3 direction = (target - startPosition).normalized;
        Vector3 reflected = Quaternion.AngleAxis(90, Vector3.forward) * direction;
        float magnitude = (target - startPosition).magnitude;
        // Example: a viewport distance of 0.5 gives a 1 s flight, unless DEAD_DELAY*2 is longer.
        // The sideways wobble starts at 0.05 to 0.15 and shrinks to zero, and the frequency is
        // ceil(1.5) = 2, one full sine period, on a randomly chosen side.
        float duration = Mathf.Max(LevelData.DEAD_DELAY * 2f, magnitude * 2);
        float sinScale = (magnitude * UnityEngine.Random.Range(0.1f, 0.3f));
        float side = 1f;
        if (UnityEngine.Random.Range(0, 100) > 50) {
            side = -1f;
        }
        float frequency = Mathf.Ceil(magnitude * 3) * side;
        bool fade = false;
        while (this != null) {
            yield return true;
            if (this.gameObject.layer == 11) {
                yield break;
            }
            var f =  Mathf.Min(1, (Time.time - startTime) / duration);
            f = MathfxUV.Coserp(0, 1, f);
            float sinScaleF = Mathf.Lerp(sinScale, 0, f);
            Vector3 position = Vector3.Lerp(startPosition, target, f) + reflected * Mathf.Sin(f * Mathf.PI * frequency) * sinScaleF;
            Vector3 worldPosition = Game.instance.cam.ViewportToWorldPoint(position) + Vector3.Lerp(Vector3.zero, offset, f);
            Vector3 moveDir = (transform.position - worldPosition).normalized;
            if (f > 0.05f) {
                // After the first 5% the piece turns gradually toward the rotation that maps the
                // gravity direction onto moveDir, which points back from the new position to the
                // previous one.
                transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.FromToRotation(Game.instance.board.state.gravity.v3, moveDir), Time.deltaTime * 10);
            }
            transform.position = worldPosition;
            // Big pieces shrink to half size and others to 0.75; Lerp clamps, so the final scale
            // is reached halfway through the flight.
            if (big) {
                transform.localScale = Vector3.one * Mathf.Lerp(1, 0.5f, f * 2f);
            } else {
                transform.localScale = Vector3.one * Mathf.Lerp(1, 0.75f, f * 2f);
            }
            // 50 ms before arrival the animator comes back on for the fade and the collect sound
            // plays; 0.1 s later CollectVisual counts the goal.
            if (!fade && Time.time - startTime > duration - 0.05f) {
                fade = true;
                anim.enabled = true;
                anim.SetBool(fadeOutHash, true);
                AudioManager.instance.Play(SoundEvent.GoalCollected, 1f);
                yield return new WaitForSeconds(0.1f);
                this.CollectVisual();
            }
            // On arrival the HUD step animation starts and the coroutine ends without recycling,
            // so Explode carries on with the +3 effect and the fade.
            if (Time.time - startTime > duration) {
                StartCoroutine(HUD.instance.AnimateSteps());
                yield break;
            }
        }
    }

    /// <summary>
    /// Every type except Jelly is treated as having a shadow and switches to the alpha-cutoff
    /// material while revolving or flying.
    /// </summary>
    bool HasShadow() {
        switch (blockType) {
            case BlockType.Jelly:
                return false;
        }
        return true;
    }

    /// <summary>
    /// The same flight as ExtraStepsAnimate, aimed at the PieceCounter slot for this type and
    /// color, with the sprite moved to layer 9 and a 2 s animator window. After arrival it waits
    /// another 0.1 s plus 0.3 s before Explode continues.
    /// </summary>
    IEnumerator EliminateInGoal() {
        if (collecting) {
            yield break;
        }
        if (Invisible()) {
            yield break;
        }

        StartCoroutine(ActivateAnimator(2f));

        collecting = true;
        spriteRenderer.gameObject.layer = 9;
        anim.enabled = false;
        if (HasShadow()) {
            spriteRenderer.material = LevelData.instance.alphaCutoffMaterial;
        }
        Vector3 offset = transform.position - spriteRenderer.transform.position;

        Vector3 target = PieceCounter.instance.GetViewportPosition(blockType, color);

        if (trail != null) {
            trail.SetActive(true);
        }

        float startTime = Time.time;
        Vector3 startPosition = (Game.instance.cam.WorldToViewportPoint(transform.position));
        target.z = 100;
        startPosition.z = 100;
        Vector3 direction = (target - startPosition).normalized;
        Vector3 reflected = Quaternion.AngleAxis(90, Vector3.forward) * direction;
        float magnitude = (target - startPosition).magnitude;
        float duration = Mathf.Max(LevelData.DEAD_DELAY * 2f, magnitude * 2);
        float sinScale = (magnitude * UnityEngine.Random.Range(0.1f, 0.3f));
        float side = 1f;
        if (UnityEngine.Random.Range(0, 100) > 50) {
            side = -1f;
        }
        float frequency = Mathf.Ceil(magnitude * 3) * side;
        bool fade = false;
        while (this != null) {
            yield return true;
            if (this.gameObject.layer == 11) {
                yield break;
            }
            var f =  Mathf.Min(1, (Time.time - startTime) / duration);
            f = MathfxUV.Coserp(0, 1, f);
            float sinScaleF = Mathf.Lerp(sinScale, 0, f);
            Vector3 position = Vector3.Lerp(startPosition, target, f) + reflected * Mathf.Sin(f * Mathf.PI * frequency) * sinScaleF;
            Vector3 worldPosition = Game.instance.cam.ViewportToWorldPoint(position) + Vector3.Lerp(Vector3.zero, offset, f);
            Vector3 moveDir = (transform.position - worldPosition).normalized;
            if (f > 0.05f) {
                transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.FromToRotation(Game.instance.board.state.gravity.v3, moveDir), Time.deltaTime * 10);
            }
            transform.position = worldPosition;
            if (big) {
                transform.localScale = Vector3.one * Mathf.Lerp(1, 0.5f, f * 2f);
            } else {
                transform.localScale = Vector3.one * Mathf.Lerp(1, 0.75f, f * 2f);
            }
            if (!fade && Time.time - startTime > duration - 0.05f) {
                fade = true;
                anim.enabled = true;
                anim.SetBool(fadeOutHash, true);
                AudioManager.instance.Play(SoundEvent.GoalCollected, 1f);
                yield return new WaitForSeconds(0.1f);
                this.CollectVisual();
            }
            if (Time.time - startTime > duration + 0.1f) {
                yield return new WaitForSeconds(0.3f);
                yield break;
            }
        }
    }

    /// <summary>
    /// Counts the piece toward the level goal and the piece counter once per pooled life; hidden
    /// parts of big pieces are marked as counted but not reported, so a big piece counts once.
    /// </summary>
    void CollectVisual() {
        if (visualCollected) {
            return;
        }
        visualCollected = true;
        if (Cell.IsInvisiblePartOfBig(connections, value)) {
            return;
        }
        Game.instance.board.state.goal.CollectedVisual(blockType, color);
        PieceCounter.instance.CollectVisual();
    }

    /// <summary>
    /// Flies a collected letter from the board to the middle of the screen and then into its slot
    /// in the word banner. It records the letter, refreshes and hides the banner, and keeps board
    /// commands off for the whole sequence. The piece is not recycled here.
    /// </summary>
    IEnumerator EliminateInLetterBanner() {
        // The current receiveCommands value is saved and restored at the end.
        bool freezeRotation = Game.instance.receiveCommands;
        Game.instance.receiveCommands = false;
        collecting = true;
        // Children and grandchildren move to layer 5 for the flight and to layer 11 once the
        // letter has landed; only the two levels below the root are changed.
        foreach (Transform child in transform) {
            child.gameObject.layer = 5;
            foreach (Transform grandson in child) {
                grandson.gameObject.layer = 5;
            }
        }
        // The letter's screen point under the game camera becomes a world point under the UI
        // camera, so the flight starts where the letter was on the board.
        transform.position = HUD.instance.uiCam.ScreenToWorldPoint(Game.instance.cam.WorldToScreenPoint(transform.position));
        float startTime = Time.time;
        float duration = 0.44f;
        Vector3 startPosition = transform.position;
        Vector3 target = HUD.instance.uiCam.ViewportToWorldPoint(new Vector2(0.5f, 0.55f));
        // The root gets a 180 degree Y turn plus a z turn chosen by gravity: 0 for down, 180 for
        // up, 90 for left and 270 for any other direction.
        if (Game.instance.board.state.gravity == Int3.down) {
            transform.localRotation = Quaternion.Euler(0, 180, 0);
        } else if(Game.instance.board.state.gravity == Int3.up) {
            transform.localRotation = Quaternion.Euler(0, 180, 180);
        } else if (Game.instance.board.state.gravity == Int3.left) {
            transform.localRotation = Quaternion.Euler(0, 180, 90);
        } else {
            transform.localRotation = Quaternion.Euler(0, 180, 270);
        }

        WaitForEndOfFrame wait = new WaitForEndOfFrame();
        // First phase: a straight 0.44 s move to viewport point (0.5, 0.55), after which the
        // banner is shown.
        while(Time.time - startTime < duration) {
            transform.position = Vector3.Lerp(startPosition, target, (Time.time - startTime) / duration); 
            yield return wait;
            if (this.gameObject.layer == 11) {
                yield break;
            }
        }
        WordOfTheDayBanner.GetInstance().Show();
        startTime = Time.time;
        duration = 0.36f;
        startPosition = transform.position;
        // The slot's position is read again on every frame of this 0.36 s phase, so a slot that
        // moves meanwhile is still reached.
        target = HUD.instance.uiCam.ViewportToWorldPoint(WordOfTheDayBanner.GetInstance().GetViewportPositionOfLetter(this.value));
        while(Time.time - startTime < duration) {
            target = HUD.instance.uiCam.ViewportToWorldPoint(WordOfTheDayBanner.GetInstance().GetViewportPositionOfLetter(this.value));
            transform.position = Vector3.Lerp(startPosition, target, (Time.time - startTime) / duration); 
            yield return wait;
            if (this.gameObject.layer == 11) {
                yield break;
            }
        }
        // The letter is recorded before the banner refreshes 0.7 s later; a completed word keeps
        // the banner up 1.5 s longer before it hides.
        DailyWordManager.GetInstance().CollectedLetter(this.value);
        transform.position = target;
        yield return new WaitForSeconds(0.7f);
        WordOfTheDayBanner.GetInstance().UpdateLetters();
        foreach (Transform child in transform) {
            child.gameObject.layer = 11;
            foreach (Transform grandson in child) {
                grandson.gameObject.layer = 11;
            }
        }
        yield return new WaitForSeconds(0.5f);
        if (DailyWordManager.GetInstance().IsWordCompleted()) {
            yield return new WaitForSeconds(1.5f);
        }
        WordOfTheDayBanner.GetInstance().Hide();
        Game.instance.receiveCommands = freezeRotation;
    }

    /// <summary>
    /// Each frame the piece covers 5*deltaTime of the remaining distance to target, about 8% at 60
    /// fps, for MOVE_AND_CLEAR_SPECIAL_TIME seconds and then snaps there; SetOrder(-20) draws it 20
    /// below its normal order meanwhile. Like the goal flight it runs only while collecting is
    /// unset.
    /// </summary>
    IEnumerator MoveAndClear(Vector3 target) {
        if (collecting) {
            yield break;
        }

        collecting = true;
        float startTime = Time.time;
        float duration = LevelData.MOVE_AND_CLEAR_SPECIAL_TIME;
        WaitForEndOfFrame wait = new WaitForEndOfFrame();
        while(Time.time - startTime < duration) {
            transform.position = Vector3.Lerp(transform.position, target, Time.deltaTime * 5); 
            SetOrder(-20);
            yield return wait;
            if (this.gameObject.layer == 11) {
                yield break;
            }
        }
        transform.position = target; 
        SetOrder(-20);
    }

    /// <summary>
    /// Turns the sprite so the piece matches a gravity direction, instantly or over time seconds.
    /// Fixed-orientation types are left alone: barriers, exits, ice, masks, barrier lines,
    /// spawners, plain pizzas, electricity cells and exits, and ducks with value 4 or more.
    /// </summary>
    public void Rotate(Vector3 direction, float time) {
        if(blockType == BlockType.Barrier || 
           blockType == BlockType.DuckExit || 
           blockType == BlockType.BunnyExit || 
           blockType == BlockType.Ice || 
           blockType == BlockType.ExpandingIce || 
           blockType == BlockType.Mask || 
           blockType == BlockType.BarrierLines ||
           blockType == BlockType.Spawner ||
           (blockType == BlockType.Pizza && color == Colors.Pizza) ||
           blockType == BlockType.ElectricityCell ||
           blockType == BlockType.ElectricityExit ||
           ((blockType == BlockType.Duck && value >= 4))) {
            return;
        }
        if (time > 0) {
            StartCoroutine(RotateToDo(direction, time));
        } else {
            // The direction is turned 90 degrees about z before taking its angle. Down (0,-1)
            // becomes (1,0), giving 0 degrees, and the final multiply adds a 180 degree turn about
            // Y, the same pose Recycle sets with euler (0,180,0).
            direction = Quaternion.Euler(0, 0, 90) * direction;
            float rot = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
            Quaternion rotation = Quaternion.AngleAxis(rot, Vector3.forward);
            rotateTransform.localRotation = rotation * new Quaternion(0f, 1f, 0f, 0f);
        }
    }


    /// <summary>
    /// Smoothly turns from the current rotation to the same target Rotate would set, over time
    /// seconds; a later call bumps serialRotate, and the older loop then stops without snapping.
    /// </summary>
    IEnumerator RotateToDo(Vector3 dir, float time) {
        int serial = ++serialRotate;
        dir = Quaternion.Euler(0, 0, 90) * dir;
        float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
        Quaternion startRotation = rotateTransform.localRotation;
        Quaternion rotation = Quaternion.AngleAxis(angle, Vector3.forward) * new Quaternion(0f, 1f, 0f, 0f) ;
        float startTime = Time.time;
        float duration = time;
        WaitForEndOfFrame wait = new WaitForEndOfFrame();
        while(Time.time - startTime < duration) {
            if (serial != serialRotate) {
                yield break;
            }

            rotateTransform.localRotation = Quaternion.Lerp(startRotation, rotation, MathfxUV.SmoothStep((Time.time - startTime) / duration, 0, 1));
            yield return wait;
            if (this.gameObject.layer == 11) {
                yield break;
            }
        }
        rotateTransform.localRotation = rotation; 
    }

    /// <summary>
    /// Moves the local position linearly to position over time seconds; a newer swipe cancels the
    /// older one through serialSwipe, and a cancelled swipe skips the final snap.
    /// </summary>
    public void SwipeTo(Vector3 position, float time) {
        StartCoroutine(SwipeToDo(position, time));
    }

    IEnumerator SwipeToDo(Vector3 position, float time) {
        int serial = ++serialSwipe;
        Vector3 startPosition = this.transform.localPosition;
        Vector3 goalPosition = position;
        float startTime = Time.time;
        float duration = time;
        while(Time.time - startTime < duration) {
            if (serial != serialSwipe) {
                yield break;
            }
            transform.localPosition = Vector3.Lerp(startPosition, goalPosition, (Time.time - startTime) / duration); 
            yield return true;
            if (this.gameObject.layer == 11) {
                yield break;
            }
        }
        transform.localPosition = position;
    }

    /// <summary>
    /// Directions map to hint values Up 3, Right 4, Down 1 and Left 2, and any other value leaves
    /// 0. Each call adds one to parentAnimCount, and each StopHint removes one.
    /// </summary>
    public void ShowHintDirection(Option.Direction direction) {
        parentAnimCount++;
        parentAnimator.enabled = true;
        int dir = 0;
        switch(direction) {
            case global::Option.Direction.Up:
                dir = 3;
                break;
            case global::Option.Direction.Right:
                dir = 4;
                break;
            case global::Option.Direction.Down:
                dir = 1;
                break;
            case global::Option.Direction.Left:
                dir = 2;
                break;
        }
        parentAnimator.SetInteger(hintDirectionHash, dir);
        inHint = true;
    }

    /// <summary>
    /// Hint value 5 is the idle hint; unlike ShowHintDirection it does not add to parentAnimCount.
    /// </summary>
    public void ShowHintIdle() {
        parentAnimator.enabled = true;
        parentAnimator.SetInteger(hintDirectionHash, 5);
        inHint = true;

    }
    /// <summary>
    /// Resets the hint value, lets idles resume and schedules StopParentAnim 2 s later. The count
    /// is never taken below zero.
    /// </summary>
    public void StopHint() {
        if (parentAnimCount > 0) {
            parentAnimCount--;
        }
        if (parentAnimator != null) {
            parentAnimator.SetInteger(hintDirectionHash, 0);
        }
        inHint = false;
        if (this != null) {
            StartCoroutine(StopParentAnim(2f));
        }
    }

    /// <summary>
    /// After the delay, disables the parent animator unless the piece was recycled, is collecting,
    /// or something still holds parentAnimCount above zero.
    /// </summary>
    IEnumerator StopParentAnim(float delay) {
        yield return new WaitForSeconds(delay);
        if (this.gameObject.layer == 11) {
            yield break;
        }
        if (collecting) {
            yield break;
        }
        if (parentAnimCount > 0) {
            yield break;
        }
        parentAnimator.enabled = false;
    }

    /// <summary>
    /// Lower bounds test the rounded coordinates and upper bounds the raw ones: x = -0.3 rounds to
    /// 0 and passes, -0.6 rounds to -1 and fails, and 8.45 fails against 8.4.
    /// </summary>
    public bool InBounds() {
        Vector3 p = this.transform.position;
        Vector3 p2 = new Vector3(Mathf.RoundToInt(p.x), Mathf.RoundToInt(p.y), Mathf.RoundToInt(p.z));
        if (p2.x < -0.4f || p.x > 8.4f) {
            return false;
        }
        if (p2.y < -0.4f || p.y > 8.4f) {
            return false;
        }
        return true;
    }

    /// <summary>
    /// False for electricity cells, barrier lines, exits and masks, and for any type Cell.IsMovable
    /// rejects.
    /// </summary>
    public bool effectEnabled {
        get {
            switch (blockType) {
                case BlockType.ElectricityCell:
                case BlockType.BarrierLines:
                case BlockType.DuckExit:
                case BlockType.Mask:
                case BlockType.BunnyExit:
                    return false;
                default:
                    if (!Cell.IsMovable(blockType)) {
                        return false;
                    }
                    return true;
            }
        }
    }

    /// <summary>
    /// Uses the animator's current color and state, so the elimination animation matches what the
    /// piece shows.
    /// </summary>
    IEnumerator Eliminate( ) {
        yield return StartCoroutine( Eliminate( anim.GetInteger(colorHash), anim.GetInteger(stateHash) ) );
    }

    /// <summary>
    /// Plays the elimination sound and then the parent animator's eliminate trigger with the given
    /// color and state. It holds parentAnimCount for 0.4 s afterwards so StopParentAnim leaves the
    /// animator running.
    /// </summary>
    IEnumerator Eliminate(int colorVal, int stateVal) {
        AudioManager.instance.Eliminate(blockType, action);
        if (blockType == BlockType.UberSuperCandy) {
            yield break;
        }
        parentAnimCount++;
        // Match explosions and spawner explosions get only the sound; explosions caused by a super
        // candy wait 0.2 s before the animation.
        switch (action) {
            case CellActionType.ExplodeMatchWrapped:
            case CellActionType.ExplodeMatchBomb:
            case CellActionType.ExplodeMatchStripe:
            case CellActionType.ExplodeMatchSupercandy:
            case CellActionType.ExplodeSpawner:
                yield break;
            case CellActionType.ExplodeFromSuperCandy:
            case CellActionType.ExplodeFromSuperCandySpecial:
                if (blockType == BlockType.UberSuperCandy) {
                    yield break;
                }
                yield return new WaitForSeconds(0.2f);
                break;
        }

        // Particle children take the sprite's rotation so their effect lines up with the piece's
        // orientation.
        foreach (Transform trans in particleSystems) {
            if (trans == null) {
                continue;
            }
            trans.rotation = spriteTransform.rotation;
        }
        if (parentAnimator != null) {
            parentAnimator.enabled = true;
            parentAnimator.SetTrigger(eliminateHash);
            parentAnimator.SetInteger(colorHash, colorVal);
            parentAnimator.SetInteger(stateHash, stateVal);
            yield return true;
            parentAnimator.enabled = true;
        }

        yield return new WaitForSeconds(0.4f);
        parentAnimCount--;
    }

    /// <summary>
    /// Recycling runs as a coroutine because the animator reset needs two frames.
    /// </summary>
    public void Kill() {
        StartCoroutine(Recycle());
    }

    /// <summary>
    /// On first use it finds the child parts. The parent animator is the first child's Animator.
    /// The grandson on layer 0 supplies the sprite renderer, sprite animator and rotate transform
    /// and subscribes OnAnimEvent. Layer 21 grandsons fill particleSystems, at most 9, and the
    /// layer 9 grandson becomes the trail.
    /// </summary>
    public override void InitInPool() {
        if (parentAnimator == null) {
            foreach (Transform child in transform) {
                if (parentAnimator == null) {
                    parentAnimator = child.gameObject.GetComponent<Animator>();
                }
                particleSystems = new Transform[9];

                int index = 0;
                foreach (Transform grandson in child) {
                    if (grandson.gameObject.layer == 0) {
                        spriteRenderer = grandson.gameObject.GetComponent<SpriteRenderer>();
                        spriteTransform = spriteRenderer.transform;
                        anim = grandson.gameObject.GetComponent<Animator>();
                        rotateTransform = grandson;
                        AnimEvent animEvent = grandson.gameObject.GetComponent<AnimEvent>();
                        if (animEvent != null) {
                            animEvent.onEvent += OnAnimEvent;
                        }

                    } else if (grandson.gameObject.layer == 21) {
                        particleSystems[index++] = grandson;
                    } else if (grandson.gameObject.layer == 9) {
                        trail = grandson.gameObject;
                    }
                }
            }
        }
        // Every call, later ones included, disables both animators and hides the sprite on layer
        // 11 until InitData and SetSprite show it again.
        anim.enabled = false;
        parentAnimator.enabled = false;
        spriteRenderer.gameObject.layer = 11;
        spriteRenderer.enabled = false;
    }

 
    /// <summary>
    /// Returns the piece to a blank state over two frames. It clears the cell data and resets both
    /// animators' parameters and triggers. It restores transforms, material and color, clears guard
    /// flags and callbacks, hides particles and trail, and puts the root and sprite on layer 11.
    /// onDispose is raised last.
    /// </summary>
    IEnumerator Recycle() {
        id = -1;
        color = Colors.Empty;
        blockType = BlockType.Empty;
        action = CellActionType.Dead;
        spriteRenderer.gameObject.layer = 11;
        anim.enabled = true;
        parentAnimator.enabled = true;
        // Both animators are switched on first so the reset and init triggers below can be
        // consumed.
        anim.SetInteger(colorHash, 100);
        anim.ResetTrigger(fadeInHash);
        anim.ResetTrigger(shellGrowHash);
        anim.ResetTrigger(longIdleHash);
        anim.ResetTrigger(shortIdleHash);
        anim.ResetTrigger(portalExpandHash);
        anim.ResetTrigger(duckEatHash);
        anim.SetInteger(stateHash, 0);
        anim.SetBool(fadeOutHash, false);
        anim.SetBool(fadeOutColorBombHash, false);
        anim.SetBool(flickerHash, false);
        anim.SetBool(appearHash, false);
        parentAnimator.ResetTrigger(revolveHash);
        parentAnimator.ResetTrigger(eliminateHash);
        parentAnimator.SetBool(bigHash, false);
        parentAnimator.SetInteger(hintDirectionHash, 0);
        parentAnimator.SetInteger (colorHash, 0);
        parentAnimator.SetInteger(stateHash, 4);
        parentAnimator.SetTrigger(resetHash);
        anim.SetTrigger(initHash);
        rotateTransform.localEulerAngles = new Vector3(0, 180, 0);
        stateChange = true;
        valueChange = true;
        positionChange = true;
        if (transform.localScale != Vector3.one) {
            transform.localScale = Vector3.one;
        }
        parentDescriptor = null;
        parentAnimCount = 0;
        superActivated = false;
        expandEffectActivated = false;
        // One frame lets the reset and init triggers play; they are then cleared so they cannot
        // fire on the next use, and after a second frame both animators are turned off.
        yield return true;
        parentAnimator.ResetTrigger(resetHash);
        anim.ResetTrigger(initHash);
        yield return true;
        anim.enabled = false;
        parentAnimator.enabled = false;
        revolve = false;
        equalSprite = false;
        inSquash = false;
        superCandyActive = false;
        inHint = false;
        foreach (Transform trans in particleSystems) {
            if (trans == null) {
                continue;
            }
            if (trans.gameObject.activeSelf) {
                trans.gameObject.SetActive(false);
            }
        }

        if (trail != null) {
            trail.SetActive(false);
        }

        onDie = null;
        onCompleteAnimation = null;
        initialized = false;
        inUse = false;

        collecting = false;
        isOver = false;
        visualCollected = false;
        inDuckEat = false;
        inBadabing = false;
        animatorEndTime = 0;
        // Layer 11 on the root is what the other coroutines check after each wait, so any still
        // running stop at their next check.
        this.gameObject.layer = 11;
        
        
        spriteRenderer.gameObject.layer = 11;
        spriteRenderer.sharedMaterial = LevelData.instance.spriteMaterial;
        recycleLoop++;
        transform.rotation = Quaternion.identity;
        transform.localScale = Vector3.one;
        spriteRenderer.transform.localScale = Vector3.one;
        spriteRenderer.color = Color.white;
        rotateTransform.localRotation = Quaternion.identity;
        isDragging = false;
        // onDispose is raised only after every field above has been reset.
        if (onDispose != null) {
            onDispose(this);
        }
    }

    /// <summary>
    /// In the scene view, a filled sphere at the lower left shows the sprite animator is running
    /// and a wire sphere at the lower right shows the parent animator is.
    /// </summary>
    void OnDrawGizmos() {
        if (anim == null) {
            return;
        }
        if (parentAnimator == null) {
            return;
        }

        if (anim.isActiveAndEnabled) {
            Gizmos.DrawSphere(this.transform.position + new Vector3(-0.2f, -0.2f, 0) , 0.2f);
        }

        if (parentAnimator.isActiveAndEnabled) {
            Gizmos.DrawWireSphere(this.transform.position + new Vector3(0.2f, -0.2f, 0) , 0.2f);
        }
    }
}
