using UnityEngine;

/// <summary>
/// Developer screen for choosing the left and right boost types and each one's upgrade level.
/// </summary>
public class Screen_DevBoostOptions : ScreenBase
{
	
	
    public UIPopupList    _dropDownBoostLeft;     // popup list for selection of booster type
    public UIPopupList    _dropDownBoostRight;    // popup list for selection of booster type
    public UIPopupList    _dropDownLevelLeft;     // popup list for selection of booster type upgrade level
    public UIPopupList    _dropDownLevelRight;    // popup list for selection of booster type upgrade level
	
	/// <summary>
	/// Both boost drop-downs share one list, and both level drop-downs share the other.
	/// </summary>
	System.Collections.Generic.List<string> _boostStrings;
	System.Collections.Generic.List<string> _levelStrings;
	
	bool    _levelDirtyLeft = true;    // flag to trigger the update of the left drop down
    bool    _levelDirtyRight = true;   // flag to trigger the update of the right drop down
	
	protected override void Awake()
	{
		base.Awake();
		
		// fill out possible boost types
		_boostStrings = new System.Collections.Generic.List<string>((int)GameDefines.EBoostType.NUM_BOOST_TYPES);
		// Uses the names of the first nine boost types, in enum order.
		for (int i = 0; i < (int)GameDefines.EBoostType.NUM_BOOST_TYPES; i++)
		{
			_boostStrings.Insert(i, ((GameDefines.EBoostType)i).ToString());
		}
		
		// fill out the DropDown Boxes
		if(_dropDownBoostLeft != null)
		{
			// The drop-down shows these enum names, and GetBoostTypeFromString turns the choice
			// back into a type.
			_dropDownBoostLeft.items = _boostStrings;
		}
		if(_dropDownBoostRight != null)
		{
			_dropDownBoostRight.items = _boostStrings;
		}
		
		
		// fill out possible upgrade levels
		_levelStrings = new System.Collections.Generic.List<string>(10);
		// Levels 1 to 10 are stored as text, so OnChangeLevel can pass the value straight to
		// int.Parse.
		for (int i = 1; i <= 10; i++)
		{
			_levelStrings.Insert(i-1, i.ToString());
		}

		// fill out the DropDown Boxes
		if(_dropDownLevelLeft != null)
		{
			_dropDownLevelLeft.items = _levelStrings;
		}
		if(_dropDownLevelRight != null)
		{
			_dropDownLevelRight.items = _levelStrings;
		}

	}
	
	
	protected override void Update()
	{
		base.Update();
		
		// force an update of the drop downs
		if(_levelDirtyLeft){
            _levelDirtyLeft = false;
			if(_dropDownLevelLeft != null){
            	_dropDownLevelLeft.value = 
                ManagerBoost._pInstance.GetBoostUpgradeLevel(GameDefines.GlobalDefines._pBoostLeft).ToString();
			}
        }		
		else if(_levelDirtyRight)
		{
			_levelDirtyRight = false;
			if(_dropDownLevelRight != null){
	            _dropDownLevelRight.value = 
	                ManagerBoost._pInstance.GetBoostUpgradeLevel(GameDefines.GlobalDefines._pBoostRight).ToString();
			}
		}
	}
	
		
	  //--------------------
 	 //---== Button Handlers
	//--------------------

	// Call back from a button. Just goes back to the previous screen
	public void OnPressedBack()
	{
		Navigate("<<");
	}
	
	// Call back from a button. Skip to next screen
	public void OnPressedPlay()
	{
		Navigate("InGame");
	}


    public void OnChangeBoostLeft()
    {
		if(_dropDownBoostLeft == null){
			return;
		}
		
        // Marks the level as out of date so Update shows the saved level of the newly chosen
        // boost.
        GameDefines.GlobalDefines._pBoostLeft = GameDefines.GlobalDefines.GetBoostTypeFromString(_dropDownBoostLeft.value);
        _levelDirtyLeft = true;
    }

    public void OnChangeBoostRight()
    {
		if(_dropDownBoostRight == null){
			return;
		}

        GameDefines.GlobalDefines._pBoostRight = GameDefines.GlobalDefines.GetBoostTypeFromString(_dropDownBoostRight.value);
        _levelDirtyRight = true;
    }

    public void OnChangeLevelLeft()
    {
		if(_dropDownLevelLeft == null){
			return;
		}

        // Writing the level assumes the drop-down holds a number from its own items; other text
        // makes int.Parse throw.
        ManagerBoost._pInstance.SetBoostUpgradeLevel(GameDefines.GlobalDefines._pBoostLeft, int.Parse(_dropDownLevelLeft.value));
    }

    public void OnChangeLevelRight()
    {
		if(_dropDownLevelRight == null){
			return;
		}

        ManagerBoost._pInstance.SetBoostUpgradeLevel(GameDefines.GlobalDefines._pBoostRight, int.Parse(_dropDownLevelRight.value));
    }
	
	/// <summary>
	/// Shows the current boost types and levels each time the screen opens, because they can change
	/// elsewhere.
	/// </summary>
	protected override void OnShowScreen()
	{
		base.OnShowScreen();
		
		if(_dropDownBoostLeft != null){
        	_dropDownBoostLeft.value = GameDefines.GlobalDefines._pBoostLeft.ToString();
		}
		if(_dropDownBoostRight != null){
        	_dropDownBoostRight.value = GameDefines.GlobalDefines._pBoostRight.ToString();
		}

		if(_dropDownLevelLeft != null){
        	_dropDownLevelLeft.value = ManagerBoost._pInstance.GetBoostUpgradeLevel(GameDefines.GlobalDefines._pBoostLeft).ToString();
		}
		if(_dropDownLevelRight != null){
        	_dropDownLevelRight.value = ManagerBoost._pInstance.GetBoostUpgradeLevel(GameDefines.GlobalDefines._pBoostRight).ToString();
		}

	}
	
}
