/*
 * Lists the events that can trigger an audio source action, each with a display label.
 */
using UnityEngine;
using System.ComponentModel;

public enum AudioSourceStandardEvent
{
	[Description("OnStart")]
	OnStart = 0,
	
	[Description("WhenVisible")]
	OnVisible = 1,
	
	[Description("WhenInvisible")]
	OnInvisible = 2,
	
	[Description("WhenEnter")]
	OnCollisionEnter = 3,
	
	[Description("WhenExit")]
	OnCollisionExit = 4,
	
	/// <summary>
	/// The trigger events reuse the labels of the matching collision events, so by label alone
	/// OnTriggerEnter and OnCollisionEnter look the same, as do the two exit events.
	/// </summary>
	[Description("WhenEnter")]
	OnTriggerEnter = 5,
	
	[Description("WhenExit")]
	OnTriggerExit = 6,
	
	[Description("WhenMouseEnter")]
	OnMouseEnter = 7,
	
	[Description("WhenMouseClick")]
	OnMouseClick = 8,

	[Description("OnEnable")]
	OnEnable = 9,
	
	[Description("OnDisable")]
	OnDisable = 10,
	
	/// <summary>
	/// The 2D collision and trigger events carry their own names as labels, unlike the 3D ones.
	/// </summary>
	[Description("OnCollisionEnter2D")]
	OnCollisionEnter2D = 11,
	
	[Description("OnCollisionExit2D")]
	OnCollisionExit2D = 12,
	
	[Description("OnTriggerEnter2D")]
	OnTriggerEnter2D = 13,
	
	[Description("OnTriggerExit2D")]
	OnTriggerExit2D = 14,

	[Description("WhenParticleCollision")]
	OnParticleCollision = 15
}
