/*
 * Shows one page of friends' scores at a time, with one page holding as many entries as there are
 * rows. OnShow and the up and down buttons set the start offset, hide the rows and request that
 * page from DatabaseManager. The reply fills the rows, resets the offset from the first row's
 * position and turns the buttons back on.
 */
using UnityEngine;

public class Leaderboard : MonoBehaviour
{	
	public LeaderboardRow[] _rows;
	public UIButton _upButton;
	public UIButton _downButton;

	private int _currentDisplayIndex;

	public void OnShow()
	{
		_currentDisplayIndex = 0;
		refreshButtons();

		makeFriendsScoresRequest();
	}
	
	public void OnUpPressed()
	{
		if (_currentDisplayIndex <= 0)
		{
			return;
		}
		
		moveOnCurrent(-_rows.Length);
	}

	public void OnDownPressed()
	{
		moveOnCurrent(_rows.Length);
	}

	private void moveOnCurrent(int indexChange)
	{			
		// Pages move by the row count and never below zero: with 5 rows, index 5 goes up to 0 and
		// down to 10.
		_currentDisplayIndex = Mathf.Max(0, _currentDisplayIndex+indexChange);
		
		clearRows();
		makeFriendsScoresRequest();
	}
	
	private void makeFriendsScoresRequest()
	{
		disableAll();
		// The buttons stay disabled until the reply comes back. refreshRows is passed for both
		// callbacks, so either reply path turns them back on.
		DatabaseManager.Instance.makeFriendsScoresRequest(_currentDisplayIndex, _rows.Length, refreshRows, refreshRows);
	}
	
	private void refreshButtons()
	{		
		_upButton.isEnabled = _currentDisplayIndex > 0;
		// Down is enabled only when the last row is showing, which happens only when a full page
		// came back.
		_downButton.isEnabled = _rows[_rows.Length - 1] != null && _rows[_rows.Length - 1].gameObject.activeInHierarchy;
	}
	
	private void disableAll()
	{
		_upButton.isEnabled   = false;
		_downButton.isEnabled = false;
	}

	public void clearRows()
	{
		if (_rows == null || _rows.Length == 0)
		{
			return;
		}
		
		for(int i = 0; i < _rows.Length; i++)
		{
			_rows[i].gameObject.SetActive(false);
		}
	}
	
	private void refreshRows(System.Collections.Generic.List<FormDataEntry[]> allPlayerData)
	{
		// A reply that arrives after the leaderboard has been hidden is ignored.
		if (!gameObject.activeInHierarchy || _rows == null || _rows.Length == 0)
		{
			return;
		}

		if (allPlayerData == null || allPlayerData.Count == 0)
		{
			Debug.LogWarning("Leaderboard: No player data");
			// On an empty reply the buttons follow the rows shown, so a page past the last one can
			// go back up.
			refreshButtons();
			return;
		}
				
		for (int i = 0; i < _rows.Length; i++)
		{				
			if (i >= allPlayerData.Count || allPlayerData[i] == null || allPlayerData[i].Length == 0)
			{
				_rows[i].gameObject.SetActive(false);
				continue;
			}

			_rows[i].gameObject.SetActive(true);
			_rows[i].populateBar(allPlayerData[i]);
		}

		// The index follows the data rather than the request: a first row at position 6 gives
		// index 5.
		_currentDisplayIndex = _rows[0]._position - 1;		
		refreshButtons();
	}
}
