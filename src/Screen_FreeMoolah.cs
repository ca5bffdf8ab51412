using UnityEngine;

/// <summary>
/// Free moolah for liking the game's web page or following it on Twitter: each opens the address
/// and pays the reward.
/// </summary>
public class Screen_FreeMoolah : ProjectScreenBase
{
	public string _webpageUrl = "https://www.facebook.com/";
	public string _twitterUrl = "https://twitter.com/";

	public GameObject _likeButtonRef;
	public GameObject _followButtonRef;

	private static Screen_FreeMoolah _instance;

	public static Screen_FreeMoolah Instance
	{
		get { return _instance; }
	}

	protected override void Awake()
	{
		base.Awake();
		_instance = this;
	}

	protected override void OnShowScreen()
	{
		base.OnShowScreen();
		RefreshButtons();
	}

	public void openMowerWebpage()
	{
		Application.OpenURL(_webpageUrl);
	}

	public void openMowerTwitter()
	{
		Application.OpenURL(_twitterUrl);
	}

	public void OnLikePressed()
	{
		PlaySoundGUINext();
		openMowerWebpage();
		playerProgressionFacade.Instance.OnFacebookLike();
		RefreshButtons();
	}

	public void OnFollowPressed()
	{
		PlaySoundGUINext();
		openMowerTwitter();
		playerProgressionFacade.Instance.OnTwitterFollow();
		RefreshButtons();
	}

	public void OnBackPressed()
	{
		PlaySoundGUIBack();
		Navigate("<<");
	}

	/// <summary>
	/// Each reward is offered until it has been taken.
	/// </summary>
	private void RefreshButtons()
	{
		_likeButtonRef.SetActive(!playerProgressionFacade.Instance._pHasLiked);
		_followButtonRef.SetActive(!playerProgressionFacade.Instance._pHasFollowed);
	}
}
