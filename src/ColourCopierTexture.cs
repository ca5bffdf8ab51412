/*
 * Each frame, copies a sprite's colour onto a texture whenever they differ.
 */
using UnityEngine;

public class ColourCopierTexture : MonoBehaviour
{
	public UISprite _copyFrom;
	public UITexture _copyTo;

	private void Update()
	{
		if (_copyFrom.color == _copyTo.color) return;
		_copyTo.color = _copyFrom.color;
	}
}
