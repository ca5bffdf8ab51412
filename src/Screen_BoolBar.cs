/*
 * One toggle row for a debug flag. The label shows the formatted enum name, and the texture's
 * active state is the on/off value. Reset reads the flag through Screen_DevDebugOptions, and
 * OnPress asks that screen to flip it.
 */
using UnityEngine;

public class Screen_BoolBar : MonoBehaviour
{
	public DebugGameButton.Id _barType;
	public UILabel _boolLabel;
	public UITexture _boolTexture;
	
	public bool _currentValue
	{
		get
		{
			// With no texture, the value reads false and setting it does nothing.
			return _boolTexture != null && _boolTexture.gameObject.activeInHierarchy;
		}
		
		set
		{
			if(_boolTexture == null)
			{
				return;
			}
			
			_boolTexture.gameObject.SetActive(value);
		}
	}
	
	void Awake()
	{
		Reset();
	}
	
	void setText()
	{
		if(_boolLabel == null)
		{
			return;
		}
		
		_boolLabel.text = ScreenBase.formatCamelCaseForDebug(_barType.ToString());
	}
	
	public void Reset()
	{
		setText();
		
		_currentValue = Screen_DevDebugOptions.GetDesiredToggleState(_barType);
	}
	
	public void OnPress()
	{
		if(Screen_DevDebugOptions.Instance == null)
		{
			return;
		}
		
		Screen_DevDebugOptions.Instance.flipBool(_barType);
	}
}
