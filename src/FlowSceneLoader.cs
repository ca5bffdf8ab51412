using LitJson;
using UnityEngine;

/// <summary>
/// Loads the scene that a flow location names ("scene": a scene name, or "$NAME" for the scene held in
/// the flow variable NAME), reporting progress to the loading screens shown, and then follows the
/// location's "onLoaded" link (Continue when it names none).
/// </summary>
public class FlowSceneLoader : MonoBehaviour, ILocationHandler
{
	public interface ILoadingScreen
	{
		void SetLoadingProgress(float progress);
		int _pLoadingStage { get; set; }
	}

	private const string LOG_TAG = "[FlowSceneLoader] ";

	/// <summary>
	/// Frames that each loading stage takes to report its progress.
	/// </summary>
	public int _framesPerStage = 10;

	private string _sceneToLoad;
	private string _onLoadedLink;
	private int _stage;
	private int _frame;

	int ILocationHandler.locationChangePriority
	{
		get { return 0; }
	}

	void ILocationHandler.ChangeLocation(string previous, ref string current, string linkName, JsonData linkData, JsonData currentLocationData)
	{
		string scene = currentLocationData.TryGetString("scene", null);
		if (scene == null)
			return;
		if (scene.StartsWith("$"))
		{
			JsonData variable = FlowFacade.GetFlowVariable(scene.Substring(1));
			scene = variable != null && variable.IsString ? (string)variable : null;
		}
		if (scene == null)
		{
			Debug.LogError(LOG_TAG + "Location " + current + " names no scene that is known");
			return;
		}
		_sceneToLoad = scene;
		_onLoadedLink = currentLocationData.TryGetString("onLoaded", "Continue");
		_stage = 0;
		_frame = 0;
	}

	void OnEnable()
	{
		FlowFacade.AddLocationHandler(this);
	}

	void OnDisable()
	{
		if (Facades<FlowFacade>.Instance != null)
			Facades<FlowFacade>.Instance.RemoveLocationChangeTarget(this);
	}

	/// <summary>
	/// Stage 0 waits for the game's initialisation, stage 1 loads the scene; each reports its progress.
	/// </summary>
	void Update()
	{
		if (_sceneToLoad == null)
			return;

		_frame++;
		float progress = Mathf.Clamp01((float)_frame / _framesPerStage);
		InitialisationRunner runner = InitialisationRunner._pInstance;
		if (_stage == 0 && runner != null)
			progress = Mathf.Min(progress, runner._pProgress);
		ReportProgress(progress);
		if (progress < 1.0f)
			return;

		if (_stage == 0)
		{
			_stage = 1;
			_frame = 0;
			return;
		}

		string scene = _sceneToLoad;
		_sceneToLoad = null;
		if (Application.loadedLevelName != scene)
		{
			Debug.Log(LOG_TAG + "Loading " + scene);
			Application.LoadLevel(scene);
		}
		Facades<FlowFacade>.Instance.FollowLink(_onLoadedLink);
	}

	private void ReportProgress(float progress)
	{
		foreach (ScreenBase screen in FindObjectsOfType<ScreenBase>())
		{
			ILoadingScreen loading = screen as ILoadingScreen;
			if (loading == null || !screen._pIsShowing)
				continue;
			loading._pLoadingStage = _stage;
			loading.SetLoadingProgress((_stage + progress) * 0.5f);
		}
	}
}
