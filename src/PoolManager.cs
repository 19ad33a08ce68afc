using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The level's pools of effects (line, bomb, +3 and super candy trails). Each pool hands out a
/// free object or makes a new one from its prefab; an object comes back when it dies. A prefab
/// left empty is loaded from Resources/Prefabs/Level, or else made as a bare object with the
/// effect's component.
/// </summary>
public class PoolManager : MonoBehaviour
{
    public static PoolManager instance;

    public GameObject lineEffectPrefab;
    public GameObject bombEffectPrefab;
    public GameObject plus3EffectPrefab;
    public GameObject superCandyEffectPrefab;

    public Pool verticalLinesPool;
    public Pool horizontalLinesPool;
    public Pool bombEffectsPool;
    public Pool plus3EffectPool;
    public Pool superCandyEffectPool;

    /// <summary>A stack of free objects of one kind and the way to make more.</summary>
    public class Pool
    {
        readonly Func<Poolable> make;
        readonly Stack<Poolable> free = new Stack<Poolable>();

        public Pool(Func<Poolable> make)
        {
            this.make = make;
        }

        public Poolable GetObject()
        {
            Poolable poolable = null;
            // Objects destroyed with their scene are skipped.
            while (poolable == null && free.Count > 0) poolable = free.Pop();
            if (poolable == null)
            {
                poolable = make();
                poolable.onDispose = Return;
            }
            return poolable;
        }

        void Return(Poolable poolable)
        {
            free.Push(poolable);
        }
    }

    void Awake()
    {
        if (instance != null && instance != this) Debug.LogError("Singleton Violation PoolManager");
        instance = this;
        verticalLinesPool = new Pool(() => MakeLine(true));
        horizontalLinesPool = new Pool(() => MakeLine(false));
        bombEffectsPool = new Pool(() => Make<BombEffect>(bombEffectPrefab, "BombEffect"));
        plus3EffectPool = new Pool(() => Make<Plus3Effect>(plus3EffectPrefab, "Plus3Effect"));
        superCandyEffectPool = new Pool(() => Make<SuperCandyEffect>(superCandyEffectPrefab, "SuperCandyTrail"));
    }

    Poolable MakeLine(bool vertical)
    {
        LineEffect line = Make<LineEffect>(lineEffectPrefab, "LineEffect");
        line.vertical = vertical;
        return line;
    }

    T Make<T>(GameObject prefab, string name) where T : Poolable
    {
        if (prefab == null) prefab = Resources.Load<GameObject>("Prefabs/Level/" + name);
        GameObject go = prefab != null ? Instantiate(prefab) : new GameObject(name);
        go.transform.SetParent(transform, false);
        T effect = go.GetComponent<T>();
        if (effect == null) effect = go.AddComponent<T>();
        return effect;
    }
}
