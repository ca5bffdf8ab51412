/*
 * Holds Inspector-set references to one goal row's widgets and shows or hides the whole row.
 */
using System;

using UnityEngine;

[Serializable]
public class GoalBar : MonoBehaviour
{
	public UIWidget _barWidget;
	public UILabel _goalLabel;
	public GameObject _ticked;
	public UISprite _iconRef;
	public UISprite _iconOverlayRef;
	public UISprite _starRef;

	public void changeVisibility(bool doShow)
	{
		gameObject.SetActive( doShow );
	}
}
