// Stand-in for the Unity engine: renderer, particle system, animation, rigidbody and colliders. They
// keep their state; nothing is drawn, animated or simulated by them.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0;

		public RequireComponent(Type requiredComponent)
		{
			m_Type0 = requiredComponent;
		}
	}

	public class Renderer : Component
	{
		public bool enabled = true;

		/// <summary>
		/// The box that the object's transform spans.
		/// </summary>
		public Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }
	}

	[RequireComponent(typeof(Renderer))]
	public class ParticleSystem : Component
	{
		bool _isPlaying;

		public bool isPlaying { get { return _isPlaying; } }
		public bool isStopped { get { return !_isPlaying; } }

		/// <summary>
		/// No particles are simulated, so none are alive.
		/// </summary>
		public int particleCount { get { return 0; } }

		public void Play()
		{
			_isPlaying = true;
		}

		public void Stop()
		{
			_isPlaying = false;
		}
	}

	public class Animation : Behaviour
	{
		string _playing;

		public bool isPlaying { get { return _playing != null; } }

		public bool Play(string animation)
		{
			_playing = animation;
			return true;
		}

		public void Stop()
		{
			_playing = null;
		}
	}

	public class Rigidbody : Component
	{
		public float mass = 1.0f;
		public Vector3 velocity;
		public bool isKinematic;
	}

	public class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;
	}

	public class SphereCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;
		public float height = 2.0f;
		public int direction = 1;
	}
}
