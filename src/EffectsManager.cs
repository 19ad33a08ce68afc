/*
 * Adds ripple motion to board pieces and starts ripples on explosions and on a win. Awake
 * subscribes to the static explode event, and OnDestroy removes that subscription. Start
 * subscribes to the win event. Each frame before the camera culls, every piece that is not
 * dragged, dead, collecting or opted out is moved from its logical position by the ripple offset.
 */
using UnityEngine;

public class EffectsManager : MonoBehaviour {

	public RippleEffect rippleEffect;

    public Vector3[] gridPositions;
    public bool effectGrid;
    /// <summary>
    /// Damps the ripple offset: an offset of (1, 0.5, 0) moves a piece by (0.7, 0.35, 0).
    /// </summary>
    float scale = 0.7f;

	void Awake()
	{
		CellDescriptor.onExplode += OnExplode;
	}

	void OnDestroy()
	{
		CellDescriptor.onExplode -= OnExplode;
	}

	void Start()
	{
		Game.instance.onWin += OnWin;
	}

	void OnPreCull()
	{
		if (Game.instance == null) return;
		if (Game.instance.descriptors == null) return;
		
        // With no active ripples, pieces are left where their own code put them.
        if (rippleEffect.activeCount <= 0) return;
        
		foreach (var descriptor in Game.instance.descriptors.Values)
        {
            if (descriptor == null) continue;
            if (descriptor.isDragging)
            {
                continue;
            }

            if (descriptor.action == CellActionType.Dead)
            {
                continue;
            }

            if (descriptor.collecting)
            {
                continue;
            }


            if (!descriptor.effectEnabled)
            {
                continue;
            }

            // The offset is added to currentPosition rather than to the transform, so it does not
            // build up from frame to frame.
            descriptor.transform.position = descriptor.currentPosition + GetOffsetForPosition(descriptor.currentPosition) * scale;
        }
    }

	void OnExplode(CellDescriptor descriptor) {
        // No ripples at all when DeviceYear reports 2012 or earlier.
        if (UVUtil.DeviceYear() <= 2012) return;

        if (descriptor.blockType == BlockType.Bomb) {
			rippleEffect.EmitBomb(descriptor.goalPosition, 4);
		} else if (descriptor.blockType == BlockType.SuperBomb) {
			rippleEffect.EmitBomb(descriptor.goalPosition, 6);
		} else if (descriptor.action == CellActionType.ExplodeFromLine) {
			rippleEffect.EmitLine(descriptor.goalPosition, 3, Vector2.one);
		}
	}

	Vector3 GetOffsetForPosition(Vector3 position)
    {
        return rippleEffect.GetOffset(position);
    }

    void OnWin()
    {
        AudioManager.instance.Play(SoundEvent.Wobble);
        rippleEffect.EmitWave(new Vector2(4, 4));
    }
}
