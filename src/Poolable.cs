using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Base of the objects kept in pools (cell visuals and effects): an object wakes in its pooled,
/// hidden state, is handed out by its pool, and goes back through onDispose when it dies. An
/// object marked not poolable is destroyed instead.
/// </summary>
public class Poolable : MonoBehaviour
{
    /// <summary>False for objects that can't be reused (letters, connected pieces).</summary>
    public bool poolable = true;
    /// <summary>Set by the pool: takes the object back.</summary>
    public Action<Poolable> onDispose;

    void Awake()
    {
        BaseAwake();
    }

    protected void BaseAwake()
    {
        InitInPool();
    }

    /// <summary>Puts the object in its pooled state; effects simply switch off.</summary>
    public virtual void InitInPool()
    {
        gameObject.SetActive(false);
    }

    /// <summary>Shows an effect at a board position (local to the Game object).</summary>
    protected void ShowOnBoard(Vector3 position)
    {
        if (Game.instance != null) transform.SetParent(Game.instance.transform, false);
        transform.localPosition = position;
        gameObject.SetActive(true);
    }

    /// <summary>Goes back to the pool once the effect has played.</summary>
    protected IEnumerator DieAfter(float seconds)
    {
        yield return new WaitForSeconds(seconds);
        BaseDie();
    }

    /// <summary>The end of a use: back to the pool, or destroyed when not poolable.</summary>
    protected void BaseDie()
    {
        if (!poolable)
        {
            Destroy(gameObject);
            return;
        }
        InitInPool();
        if (onDispose != null) onDispose(this);
    }
}
