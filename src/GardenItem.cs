using System;
using System.Collections.Generic;
using UnityEngine;
using MirevexPhysics;

/// <summary>
/// A thing in the garden with colliders (GardenCollider below it) and health. While something
/// overlaps one of its colliders it raises _pOnOverlapEvent: once with dt 0 when the overlap begins,
/// then every physics step with the step's length. It loses health as its damage type says: Mowing
/// while the mower's blade is over it, Collision when the mower's body runs into it; at no health it
/// is wrecked and goes from the garden until Reset.
/// </summary>
public class GardenItem : MonoBehaviour, GardenCollider.IOwner
{
	public enum EDamageReceiveType
	{
		Mowing,
		Collision,
		None
	}

	public float _healthMax = 100.0f;
	public EDamageReceiveType _damageReceiveType = EDamageReceiveType.Mowing;
	/// <summary>
	/// Health lost per second under the blade (Mowing), or per m/s of the mower's speed when it hits
	/// (Collision).
	/// </summary>
	public float _damageRate = 200.0f;

	private float _health;
	private GardenCollider[] _colliders = new GardenCollider[0];
	private ManagedInitTarget _managedInitTarget;
	private event Action<GardenItem, float, Collider2d> _onOverlapEvent;

	public GardenItem()
	{
		_managedInitTarget = new ManagedInitTarget(this, null, Initialize, null, Reset);
	}

	public event Action<GardenItem, float, Collider2d> _pOnOverlapEvent
	{
		add { _onOverlapEvent += value; }
		remove { _onOverlapEvent -= value; }
	}

	public float _pHealthMax { get { return _healthMax; } }
	public float _pHealth { get { return _health; } }
	public EDamageReceiveType _pDamageReceiveType { get { return _damageReceiveType; } }

	int GardenCollider.IOwner._pColliderCount { get { return _colliders.Length; } }

	GardenCollider GardenCollider.IOwner.GetCollider(int index)
	{
		return _colliders[index];
	}

	void Awake()
	{
		_health = _healthMax;
	}

	void OnDestroy()
	{
		_managedInitTarget.OnDestroy();
	}

	/// <summary>
	/// Sets up its colliders, before GardenInfo registers them.
	/// </summary>
	private void Initialize()
	{
		_colliders = GetComponentsInChildren<GardenCollider>(true);
		foreach (GardenCollider collider in _colliders)
		{
			collider.Initialize();
		}
		_health = _healthMax;
	}

	/// <summary>
	/// Back to full health and into the garden again.
	/// </summary>
	public void Reset()
	{
		_health = _healthMax;
		gameObject.SetActive(true);
	}

	void FixedUpdate()
	{
		if (!GardenItemDynamics.IsEnabled)
		{
			return;
		}
		foreach (GardenCollider collider in _colliders)
		{
			if (collider._pCollider == null)
			{
				continue;
			}
			foreach (Contact2d contact in new List<Contact2d>(collider._pCollider.ContactList))
			{
				OnOverlap(Time.fixedDeltaTime, contact.GetOtherCollider(collider._pCollider));
			}
		}
	}

	/// <summary>
	/// Called by its collider when something begins to overlap it.
	/// </summary>
	public void OnBeginContact(GardenCollider collider, Collider2d otherCollider)
	{
		OnOverlap(0.0f, otherCollider);
	}

	private void OnOverlap(float dt, Collider2d otherCollider)
	{
		if (otherCollider == null || _health <= 0.0f)
		{
			return;
		}

		MowerFacade mower = Facades<MowerFacade>.Instance;
		if (mower != null)
		{
			if (_damageReceiveType == EDamageReceiveType.Mowing && mower.IsMowerBladeCollider(otherCollider))
			{
				TakeDamage(_damageRate * dt);
			}
			else if (_damageReceiveType == EDamageReceiveType.Collision && dt == 0.0f && mower.IsMowerBodyCollider(otherCollider))
			{
				TakeDamage(_damageRate * mower._pMowerFlatSpeed);
			}
		}

		if (_onOverlapEvent != null)
		{
			_onOverlapEvent(this, dt, otherCollider);
		}
	}

	private void TakeDamage(float damage)
	{
		_health = Mathf.Max(0.0f, _health - damage);
		if (_health <= 0.0f)
		{
			gameObject.SetActive(false);
		}
	}
}
