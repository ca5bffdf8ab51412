/*
 * Marks a checkpoint as hit the first time the mower overlaps this object's garden item; a
 * directional checkpoint counts only when the mower moves along its forward axis. The overlap
 * handler is subscribed in Start, so an object without a GardenItem is never hit, and the flag
 * stays set until Reset.
 */
using UnityEngine;

public class MowerCheckpoint : MonoBehaviour
{
	#region " Serialized configurable member variables "

	public bool _isDirectional;

	#endregion

	#region " Private members "

	private bool _isHit;

	#endregion

	#region " Public properties "

	public bool IsHit { get { return _isHit; } }

	#endregion

	#region " Private methods "

	void Start()
	{
		GardenItem gardenItem = gameObject.GetComponent<GardenItem>();
		if (gardenItem != null)
		{
			gardenItem._pOnOverlapEvent += _OnGardenItemOverlap;
		}
	}
	#endregion

	#region " Public methods "

	public void Reset()
	{
		_isHit = false;
	}

	#endregion

	#region " Private methods "
	private void _OnGardenItemOverlap(GardenItem item, float dt, MirevexPhysics.Collider2d otherCollider)
	{
		if (Facades<MowerFacade>.Instance != null)
		{
			if (Facades<MowerFacade>.Instance.IsMowerCollider(otherCollider))
			{
				if (_isHit == false)
				{
					if (_isDirectional)
					{
						_isHit = _CheckHitDirectional();
					}
					else
					{
						_isHit = true;
					}
				}
			}
		}
	}

	private bool _CheckHitDirectional()
	{
		if (Facades<MowerFacade>.Instance != null)
		{
			Vector3 mowerVelocity = Facades<MowerFacade>.Instance._pMowerVelocity;
			float moveAmount = Vector3.Dot(mowerVelocity, transform.forward);
			// A zero or negative dot product, as from a mower crossing sideways or backwards,
			// leaves the checkpoint unhit, so a later overlap can still set it.
			if (moveAmount > 0.0f)
			{
				return true;
			}
		}
		return false;
	}

	#endregion
}
