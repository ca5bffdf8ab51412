/*
 * Names where an audio clip is taken from: directly, from a sound manager, or from a group.
 */
using UnityEngine;

public enum ClipType
{
	AudioClip,
	ClipFromSoundManager,
	ClipFromGroup
}
