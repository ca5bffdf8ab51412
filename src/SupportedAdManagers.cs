/*
 * Names the ad providers that can be selected, including a debug one.
 */
using UnityEngine;

public enum SupportedAdManagers
{	
	DEBUG,
	CHARTBOOST,
	ADMOB,
	IAD
}
