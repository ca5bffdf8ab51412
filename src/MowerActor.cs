using UnityEngine;

/// <summary>
/// The mower as a thing that gets hurt: a knock harder than _damageImpulseThreshold (m/s of speed
/// lost) costs it health, while the garden allows damage, and plays the crash sound.
/// </summary>
public class MowerActor : MonoBehaviour
{
	public float _damageImpulseThreshold = 1.0f;
	public float _damagePerImpulse = 10.0f;

	public void OnMowerCollisionImpulse(float impulse)
	{
		if (impulse <= _damageImpulseThreshold)
		{
			return;
		}
		if (!GardenInfo.Exists || GardenInfo.Instance._pIsDamageDisabled)
		{
			return;
		}
		MowerFacade mower = Facades<MowerFacade>.Instance;
		if (mower != null)
		{
			mower.ApplyDamage((impulse - _damageImpulseThreshold) * _damagePerImpulse);
			SFXTriggerManager.Instance.Fire("Mower_Crash");
		}
	}
}
