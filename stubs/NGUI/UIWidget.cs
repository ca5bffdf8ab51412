// Stand-in for the NGUI library's widgets (UIWidget, UISprite, UILabel, UITexture): each keeps its state
// (text, sprite name, colour, alpha, size, depth); nothing is drawn.
using System;
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	/// <summary>
	/// One side's anchor: the offset in pixels from the anchoring point.
	/// </summary>
	[Serializable]
	public class AnchorPoint
	{
		public Transform target;
		public int absolute;
	}

	public Color color = Color.white;
	public int width = 100;
	public int height = 100;
	public int depth;
	public AnchorPoint bottomAnchor = new AnchorPoint();

	public float alpha
	{
		get { return color.a; }
		set { color.a = value; }
	}
}

public class UISprite : UIWidget
{
	public enum Flip
	{
		Nothing,
		Horizontally,
		Vertically,
		Both
	}

	public string spriteName = "";
	public float fillAmount = 1.0f;
	public Flip flip = Flip.Nothing;
}

public class UILabel : UIWidget
{
	public string text = "";

	/// <summary>
	/// Asks for the label to be redrawn; there is nothing to redraw.
	/// </summary>
	public void MarkAsChanged()
	{
	}
}

public class UITexture : UIWidget
{
	public Texture mainTexture;
	public Rect uvRect = new Rect(0, 0, 1, 1);
}
