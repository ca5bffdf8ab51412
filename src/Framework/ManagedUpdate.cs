using System;
using System.Collections.Generic;

namespace MirevexEngine
{
	/// <summary>
	/// A list of update targets that its owner steps with one call, instead of each target having
	/// its own Update. Targets added or removed during a step take effect from the next step.
	/// </summary>
	public class ManagedUpdate
	{
		public interface ITarget
		{
			void OnUpdate(float dt);
		}

		/// <summary>
		/// A target that calls an action.
		/// </summary>
		public class Target : ITarget
		{
			private readonly Action<float> _onUpdate;

			private Target(Action<float> onUpdate)
			{
				_onUpdate = onUpdate;
			}

			public static ITarget Create(Action<float> onUpdate)
			{
				return new Target(onUpdate);
			}

			void ITarget.OnUpdate(float dt)
			{
				if (_onUpdate != null)
				{
					_onUpdate(dt);
				}
			}
		}

		private readonly List<ITarget> _targets = new List<ITarget>();

		public void AddTarget(ITarget target)
		{
			if (target != null && !_targets.Contains(target))
			{
				_targets.Add(target);
			}
		}

		public void RemoveTarget(ITarget target)
		{
			_targets.Remove(target);
		}

		public void OnUpdate(float dt)
		{
			foreach (ITarget target in _targets.ToArray())
			{
				target.OnUpdate(dt);
			}
		}
	}
}
