using UnityEngine;

public class RotaryWashingLine : MonoBehaviour
{
	#region " Serialized configurable member variables "

	public Animation _animation;
	public string _spinLeftAnim;
	public string _spinRightAnim;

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

	// Receive overlap event - assumes isCollision test happens elsewhere
	private void _OnGardenItemOverlap(GardenItem item, float dt, MirevexPhysics.Collider2d otherCollider)
	{
		// Only overlap events with zero dt trigger a spin, so continuous overlap does not replay
		// it every step.
		if (dt == 0.0f && GardenInfo.Instance != null)
		{
			// Event test param, we need a reraised OnCollision here really
			// because it's more convenient to have the hit position:
			_TriggerAnim(
				GardenInfo.Instance.CollisionToScenePoint(otherCollider.Position),
				GardenInfo.Instance.CollisionToSceneDirection(otherCollider.Velocity));
		}		
	}

	private void OnCollisionEvent(GardenItem item, float hitMass, float hitSpeed, Vector2 hitDir, Vector2 hitPos, MirevexPhysics.Collider2d otherCollider)
	{
		if (GardenInfo.Instance == null)
			return;

		Vector3 sceneHitPos = GardenInfo.Instance.CollisionToScenePoint(hitPos);
		Vector3 sceneHitVel = hitSpeed * GardenInfo.Instance.CollisionToSceneDirection(hitDir);

		_TriggerAnim(sceneHitPos, sceneHitVel);
	}

	private void _TriggerAnim(Vector3 srcPos, Vector3 srcVel)
	{
		if (_animation != null)
		{
			// Work out animation direction based on relative position of hit:
			srcPos -= this.transform.position;
			Vector3 perpVel = Vector3.Cross(Vector3.up, srcVel);
			// A hit passing exactly through the pole, giving a dot product of 0, spins left.
			if (Vector3.Dot(srcPos, perpVel) > 0.0f)
			{
				// Spin right:
				if (_spinRightAnim != null)
				{
					_animation.Play(_spinRightAnim);
				}
			}
			else
			{
				// Spin left:
				if (_spinLeftAnim != null)
				{
					_animation.Play(_spinLeftAnim);
				}
			}
		}
	}
	
	#endregion
}
