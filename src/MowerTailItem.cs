using UnityEngine;

/// <summary>
/// A node of the mower's tail that is a thing the mower drags along (a trailer, a load), with a mass,
/// colliding in the garden's world as a sphere of the tail's node radius.
/// </summary>
public class MowerTailItem : MowerTailNode
{
	public float _mass = 20.0f;

	protected override void OnAwake()
	{
		_bodyMass = _mass;
	}

	protected override void OnUpdate(float dt)
	{
	}

	protected override void OnRefreshTailParams()
	{
		RefreshCollider();
	}

	protected override void OnRefreshCollider()
	{
		if (GardenInfo.Exists && isActiveAndEnabled)
		{
			GardenInfo.Instance.AddCollider(_collider);
		}
	}

	void OnDisable()
	{
		if (GardenInfo.Exists)
		{
			GardenInfo.Instance.RemoveCollider(_collider);
		}
	}
}
