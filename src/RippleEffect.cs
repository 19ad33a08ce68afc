/*
 * Simulates up to four ripples at once and returns, for any point, the summed displacement they
 * cause. Update ages every droplet, drops those past their lifetime and, while dropInterval is
 * positive, emits random drops on a timer. Callers such as RippleTester read GetOffset each frame
 * to move objects. The Emit methods differ only in the curve, propagation speed and falloff they
 * give a new Droplet.
 */
using System.Collections.Generic;
using UnityEngine;

public class RippleEffect : MonoBehaviour
{
    [Range(0, 50)]
    public float decayRate;
    public Vector2 offsetScale;
    public AnimationCurve waveform = new AnimationCurve(
        new Keyframe(0.00f, 0.0f, 0.0f, 0.0f),
        new Keyframe(0.05f, -0.5f, 0.0f, 0.0f),
        new Keyframe(0.15f, 0.4f, 0.0f, 0.0f),
        new Keyframe(0.25f, -0.3f, 0.0f, 0.0f),
        new Keyframe(0.35f, 0.2f, 0.0f, 0.0f),
        new Keyframe(0.45f, -0.1f, 0.0f, 0.0f),
        new Keyframe(0.55f, 0.1f, 0.0f, 0.0f),
        new Keyframe(0.65f, -0.05f, 0.0f, 0.0f),
        new Keyframe(0.75f, 0.04f, 0.0f, 0.0f),
        new Keyframe(0.85f, -0.02f, 0.0f, 0.0f),
        new Keyframe(0.99f, 0.0f, 0.0f, 0.0f));

    public AnimationCurve bombWaveform = new AnimationCurve(
        new Keyframe(0.00f, 0.0f, 0.0f, 0.0f),
        new Keyframe(0.05f, -0.5f, 0.0f, 0.0f),
        new Keyframe(0.15f, 0.4f, 0.0f, 0.0f),
        new Keyframe(0.25f, -0.3f, 0.0f, 0.0f),
        new Keyframe(0.35f, 0.2f, 0.0f, 0.0f),
        new Keyframe(0.45f, -0.1f, 0.0f, 0.0f),
        new Keyframe(0.55f, 0.1f, 0.0f, 0.0f),
        new Keyframe(0.65f, -0.05f, 0.0f, 0.0f),
        new Keyframe(0.75f, 0.04f, 0.0f, 0.0f),
        new Keyframe(0.85f, -0.02f, 0.0f, 0.0f),
        new Keyframe(0.99f, 0.0f, 0.0f, 0.0f));

    public AnimationCurve lineWaveform = new AnimationCurve(
        new Keyframe(0.00f, 0.0f, 0.0f, 0.0f),
        new Keyframe(0.05f, -0.5f, 0.0f, 0.0f),
        new Keyframe(0.15f, 0.4f, 0.0f, 0.0f),
        new Keyframe(0.25f, -0.3f, 0.0f, 0.0f),
        new Keyframe(0.35f, 0.2f, 0.0f, 0.0f),
        new Keyframe(0.45f, -0.1f, 0.0f, 0.0f),
        new Keyframe(0.55f, 0.1f, 0.0f, 0.0f),
        new Keyframe(0.65f, -0.05f, 0.0f, 0.0f),
        new Keyframe(0.75f, 0.04f, 0.0f, 0.0f),
        new Keyframe(0.85f, -0.02f, 0.0f, 0.0f),
        new Keyframe(0.99f, 0.0f, 0.0f, 0.0f));

    [Range(-0.2f, 0.2f)]
    public float speed = 1f;
    [Range(0f, 5f)]
    public float dropInterval = 2f;
    [Range(0.1f, 2f)]
    public float timeScale = 0.5f;
    [Range(0.1f, 2f)]
    public float amplitude = 1f;

    private List<Droplet> droplets;
    private float timer = 0.0f;
    private int dropCount = 0;

    public int activeCount { get { return droplets.Count; } }

    void Awake()
    {
        droplets = new List<Droplet>();
    }

    private void Update()
    {
        if (dropInterval > 0)
        {
            timer += Time.deltaTime;

            // A loop rather than an if, so a long frame emits one drop per elapsed interval and
            // the timer keeps only the leftover.
            while (timer > dropInterval)
            {
                // Integer Random.Range excludes its upper bound, so drops land on whole
                // coordinates 0 to 8.
                Vector2 screenPosition = new Vector2(Random.Range(0, 9), Random.Range(0, 9));
                Emit(screenPosition);
                timer -= dropInterval;
            }
        }

        if (activeCount <= 0)
            return;

        // Expired droplets are collected and removed after the loop, so the list is not changed
        // while it is being indexed.
        List<Droplet> expiredDrops = null;

        for (int i = 0; i < droplets.Count; i++)
        {
            if (droplets[i] == null)
                continue;

            if (droplets[i].ShuoldDie())
            {
                if (expiredDrops == null)
                    expiredDrops = new List<Droplet>();
                expiredDrops.Add(droplets[i]);
            }
            else
            {
                droplets[i].Update();
            }
        }

        if (expiredDrops != null)
        {
            for (int i = 0; i < expiredDrops.Count; i++)
            {
                droplets.Remove(expiredDrops[i]);
            }
        }
    }

    /// <summary>
    /// Sums every live droplet's offset at the point's x and y, and the z of the result is zero.
    /// </summary>
    public Vector3 GetOffset(Vector3 position)
    {
        Vector2 offset = Vector2.zero;
        foreach (var droplet in droplets)
        {
            if (droplet == null)
                continue;
            offset += droplet.GetOffset(new Vector2(position.x, position.y));
        }
        return new Vector3(offset.x, offset.y);
    }

    public void Emit(Vector2 position)
    {
        // Ignores the request without notice when four droplets are already active. The same cap
        // applies to every Emit method.
        if (activeCount >= 4)
            return;

        // creates the Droplet and adds it to the droplets list

        droplets.Add(new Droplet(position, waveform, speed, 4f, 0.6f, amplitude, decayRate, Vector2.one));
    }

    public void EmitRipple(Vector2 position)
    {
        if (activeCount >= 4)
            return;

        // creates the Droplet and adds it to the droplets list

        droplets.Add(new Droplet(position, waveform, speed, 4f, 0.6f, amplitude, decayRate, Vector2.one));
    }

    /// <summary>
    /// distance is passed as the droplet's decay rate, so the wave fades to nothing at that radius.
    /// </summary>
    public void EmitBomb(Vector2 position, float distance)
    {
        if (activeCount >= 4)
            return;

        // creates the Droplet and adds it to the droplets list

        droplets.Add(new Droplet(position, bombWaveform, 0.05f, 4f, 0.5f, 2f, distance, Vector2.one));
    }

    /// <summary>
    /// Works like EmitBomb, but offsetScale scales the x and y displacement separately. For
    /// example, (1, 0) gives only horizontal motion.
    /// </summary>
    public void EmitLine(Vector2 position, float distance, Vector2 offsetScale)
    {
        if (activeCount >= 4)
            return;

        // creates the Droplet and adds it to the droplets list

        droplets.Add(new Droplet(position, lineWaveform, 0.05f, 4f, 0.5f, 1f, distance, offsetScale));
    }

    public void EmitWave(Vector2 position)
    {
        if (activeCount >= 4)
            return;

        // A decay rate of 0 turns off distance attenuation, so this wave reaches every point at
        // full amplitude.
        droplets.Add(new Droplet(position, waveform, 0.035f, 4f, 0.5f, 1f, 0, Vector2.one));
    }

    //  tiny internal class that represents a single drop of the fluid.
    private class Droplet
    {
        private Vector2 position;
        private float time;

        private AnimationCurve waveform;
        private float speed;
        private float timeToLive;

        private float timeScale;
        private float amplitude;
        private float decayRate;
        private Vector2 offsetScale;

        /// <summary>
        /// The scale argument is stored as speed, the delay per unit of distance before the wave
        /// arrives at a point.
        /// </summary>
        public Droplet(Vector2 position, AnimationCurve waveform, float scale,
                        float timeToLive, float timeScale, float amplitude, float decayRate,
                        Vector2 offsetScale)
        {
            this.position = position;
            this.waveform = waveform;
            this.speed = scale;

            this.timeToLive = timeToLive;

            this.timeScale = timeScale;
            this.amplitude = amplitude;
            this.decayRate = decayRate;
            this.offsetScale = offsetScale;

            time = 0;
        }

        public void Reset(Vector2 position)
        {
            this.position = position;
            time = 0;
        }

        /// <summary>
        /// Ages the droplet by the frame time. RippleEffect removes the droplet once ShuoldDie is
        /// true.
        /// </summary>
        public void Update()
        {
            time += Time.deltaTime;
        }

        public bool ShuoldDie()
        {
            return time > timeToLive;
        }

        /// <summary>
        /// A point at distance d samples the curve at (time - d * speed) * timeScale, so farther
        /// points lag behind. Example: with speed 0.05, timeScale 0.5 and d = 4, at time 1 s the
        /// curve is sampled at 0.4.
        /// </summary>
        public Vector2 GetOffset(Vector2 currentPosition)
        {
            // use the distance to put the waveform on the right place
            Vector2 pq = currentPosition - position;

            float f = waveform.Evaluate((time - pq.magnitude * speed) * timeScale);

            float attenuation = 1f;
            if (decayRate > 0)
            {
                // Falloff is linear. With decayRate 4, a point at distance 1 gets attenuation 0.75
                // and a point at 4 or more gets 0.
                attenuation -= Mathf.Clamp(pq.magnitude / decayRate, 0, 1);
            }

            // The displacement points straight away from the drop centre and is signed by the
            // curve value. At the centre the normalized vector is zero, so the centre itself does
            // not move.
            pq = pq.normalized * f * amplitude * attenuation;
            pq.x *= offsetScale.x;
            pq.y *= offsetScale.y;

            return pq;
        }
    }
}
