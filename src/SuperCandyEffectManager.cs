using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SuperCandyEffectManager : MonoBehaviour
{
    /// <summary>
    /// Launches one pooled effect per goal and finishes only after each effect has reported
    /// arrival.
    /// </summary>
    public IEnumerator DoSuperCandyEffect(CellDescriptor source, CellDescriptor[] goals)
    {
        int count = 0;
        source.Flicker();
        for (int i = 0;i<goals.Length;i++)
        {
            // A cell with no descriptor leaves a null goal: no effect flies there or calls back.
            if (goals[i] == null) continue;
            count++;
            SuperCandyEffect effect = (SuperCandyEffect)PoolManager.instance.superCandyEffectPool.GetObject();
            // Every callback lowers the same local counter, so the wait below ends when all goals
            // are reached; an effect that never calls back leaves it waiting forever.
            effect.onComplete = () => { count--; };
            effect.Go(goals[i], transform.position);
        }

        // While counters are not empty, waiting
        while (count > 0)
            yield return true;
    }
}
