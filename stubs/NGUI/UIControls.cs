// Stand-in for the NGUI library's controls and containers (UIButton, UIToggle, UIPopupList, UIPanel,
// UIRoot, UIGrid, UIDragObject, UIScrollView, UIProgressBar, UICamera): they keep their state; input
// comes from the host calling the handlers that NGUI's buttons would call (a button's onClick names them).
using System.Collections.Generic;
using UnityEngine;

public class UIButton : MonoBehaviour
{
	public bool isEnabled = true;
	public string normalSprite = "";
	public Color defaultColor = Color.white;
	public List<EventDelegate> onClick = new List<EventDelegate>();
}

public class UIToggle : MonoBehaviour
{
	public bool value;
}

public class UIPopupList : MonoBehaviour
{
	public List<string> items = new List<string>();
	public string value = "";
	public List<EventDelegate> onChange = new List<EventDelegate>();
}

public class UIPanel : MonoBehaviour
{
	public float alpha = 1.0f;

	public void Refresh()
	{
	}
}

public class UIRoot : MonoBehaviour
{
}

public class UIGrid : MonoBehaviour
{
	public bool repositionNow;
}

public class UIDragObject : MonoBehaviour
{
	/// <summary>
	/// Drops the momentum left from a drag; nothing is dragged here, so there is none.
	/// </summary>
	public void CancelMovement()
	{
	}
}

public class UIScrollView : MonoBehaviour
{
}

public class UIProgressBar : MonoBehaviour
{
	public float value;
}

public class UICamera : MonoBehaviour
{
	/// <summary>
	/// The camera that draws the UI: the first active camera that has a UICamera.
	/// </summary>
	public static Camera mainCamera
	{
		get
		{
			foreach (UICamera c in FindObjectsOfType<UICamera>())
			{
				Camera cam = c.GetComponent<Camera>();
				if (cam != null)
					return cam;
			}
			return null;
		}
	}
}
