/*
 * Shows one page of a tutorial strip, chosen by the current mission index. On each show it first
 * adjusts the current mission from the player's tutorial level, then activates the matching page
 * content and sets localised title and caption text. Continue follows the flow link Next.
 */
using System;
using System.Text;
using UnityEngine;

public class Screen_TutorialStrip : ScreenBase
{
	[Serializable]
	public class PageData
	{
		public string _titleText;
		public string _captionText;
		public UIWidget _content;
	}
	public PageData[] _pageData;
	
	public UILabel _titleLabel;
	public UILabel _captionLabel;
	
	
	
	protected override void OnShowScreen()
	{
		base.OnShowScreen();
		
		// This is a tweak to make re-running a tutorial level starts the first mission again.
		// Not hugely happy about this, but it will save me time.
		int tutLevel = playerProgressionFacade.Instance._pTutorialLevel;
		// Tutorial levels 0 to 2 force missions 0, 1 and 2, with level 0 using the two-argument
		// overload with 1. Past those levels, a leftover mission 0 with id 1 is reset to plain
		// mission 0.
		if (tutLevel == 0)
		{
			GameDefines.GlobalDefines.SetCurrentMission(0, 1);
		}
		else if (tutLevel == 1)
		{
			GameDefines.GlobalDefines.SetCurrentMission(1);
		}
		else if (tutLevel == 2)
		{
			GameDefines.GlobalDefines.SetCurrentMission(2);
		}
		else if(GameDefines.GlobalDefines._pCurrentMissionIndex == 0 && GameDefines.GlobalDefines._pCurrentMissionId == 1)
		{
			GameDefines.GlobalDefines.SetCurrentMission(0);
			
		}
		
		ShowPage(GameDefines.GlobalDefines._pCurrentMissionIndex);
	}
	
	
	public void OnContinuePressed()
	{
		Facades<FlowFacade>.Instance.FollowLink("Next");
	}
	
	
	/// <summary>
	/// Every page whose index differs from pageIndex is hidden. An out-of-range index hides all
	/// pages and leaves the labels unchanged, as do empty text keys.
	/// </summary>
	private void ShowPage(int pageIndex)
	{
		// Safety check.
		if (_pageData == null)
			return;
		
		// Show or hide panels.
		for (int i=0; i < _pageData.Length; i++)
		{
			if (_pageData[i] == null)
				continue;
			
			if (_pageData[i]._content == null)
				continue;
			
			_pageData[i]._content.gameObject.SetActive(i == pageIndex);
		}
		
		// Show text depending on page.
		if (0 <= pageIndex && pageIndex < _pageData.Length && _pageData[pageIndex] != null)
		{
			// Title.
			if (_titleLabel != null && _pageData[pageIndex]._titleText != null && _pageData[pageIndex]._titleText.Length > 0 && Facades<LocalisationFacade>.Instance != null)
			{
				_titleLabel.text = Facades<LocalisationFacade>.Instance.GetString(_pageData[pageIndex]._titleText);
			}
			
			// Caption.
			if (_captionLabel != null && _pageData[pageIndex]._captionText != null && _pageData[pageIndex]._captionText.Length > 0 && Facades<LocalisationFacade>.Instance != null)
			{
				_captionLabel.text = Facades<LocalisationFacade>.Instance.GetString(_pageData[pageIndex]._captionText);
			}
		}
	}
}
