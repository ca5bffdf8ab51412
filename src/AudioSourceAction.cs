/*
 * Lists what an audio source can be told to do, each with a display label.
 */
using UnityEngine;
using System.ComponentModel;

public enum AudioSourceAction
{
	/// <summary>
	/// None is zero, so an unset value means do nothing.
	/// </summary>
	[DescriptionAttribute("Do Nothing")]
	None = 0,
	
	[DescriptionAttribute("Play")]
	Play = 1,
	
	[DescriptionAttribute("PlayLoop")]
	PlayLoop = 2,

	[DescriptionAttribute("PlayCapped")]
	PlayCapped = 3,

	[DescriptionAttribute("Stop")]
	Stop = 4
}
