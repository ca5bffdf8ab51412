/*
 * Scrolls this object's UITexture sideways each frame by _scrollingSpeed UV units per second. It
 * wraps the x offset back by one after it passes 1.
 */
using UnityEngine;

public class NGUITextureScroller : MonoBehaviour
{
	UITexture _texture;
	public float _scrollingSpeed = 1.0f;
	// Update is called once per frame
	void Update ()
	{
		UpdateScrolling();
	}
	
	void UpdateScrolling()
	{
		if(_texture == null)
		{
			_texture = gameObject.GetComponent<UITexture>();
			if(_texture == null)
			{
				return;
			}
		}
		Rect r = _texture.uvRect;
		r.x += RealTime.deltaTime * _scrollingSpeed;
		if(r.x > 1.0f)
		{
			r.x -= 1.0f;
		}
		
		_texture.uvRect = r;
	}
}
