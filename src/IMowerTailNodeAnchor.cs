/*
 * Contract for a point a mower tail node attaches to: its pose, directions and velocity.
 */
using UnityEngine;

public interface IMowerTailNodeAnchor 
{
	Vector3 	Position{get;}	
	Quaternion 	Rotation{get;}
	Vector3 	Up{get;}
	Vector3 	Forward{get;}	
	Vector3		Velocity{get;}
}
