// Stand-in for the NGUI library's helpers (RealTime, NGUIMath, UIAtlas with UISpriteData): the clock is
// the engine stand-in's unscaled clock; an atlas holds a blank texture and the sprites set on it.
using System.Collections.Generic;
using UnityEngine;

public static class RealTime
{
	public static float time { get { return Time.realtimeSinceStartup; } }
	public static float deltaTime { get { return Time.unscaledDeltaTime; } }
}

public static class NGUIMath
{
	/// <summary>
	/// A rectangle in pixels converted to texture coordinates (0..1), with y counted from the bottom.
	/// </summary>
	public static Rect ConvertToTexCoords(Rect rect, int width, int height)
	{
		if (width == 0 || height == 0)
			return rect;
		return new Rect(rect.x / width, 1.0f - (rect.y + rect.height) / height, rect.width / width, rect.height / height);
	}
}

public class UISpriteData
{
	public string name = "";
	public int x;
	public int y;
	public int width;
	public int height;
}

public class UIAtlas : MonoBehaviour
{
	public Texture texture = new Texture2D(512, 512);
	public List<UISpriteData> spriteList = new List<UISpriteData>();

	public UISpriteData GetSprite(string name)
	{
		return spriteList.Find(s => s.name == name);
	}
}
