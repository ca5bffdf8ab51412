using UnityEngine;

public class LoadingGrassMover : MonoBehaviour 
{	
	/*
	* This script gives a tiled texture a flow in any direction. After every elapsed amount of time a new random vector is
	* generated, which the flowing will follow so the texture flows in the random direction. For a smoother redirection a short
	* periode will blend from the old direction to the new one.
	*/
	public float _headingChangeTime = 2.0f;
	public float _scrollingSpeed = 1.0f;

	private Vector2 _targetHeading = Vector2.zero;
	private Vector2 _oldHeading = Vector2.zero;
	private Vector2 _currentHeading = Vector2.zero;
	private float _headingTimer = 0.0f;
	private UITexture _grassTexture;

	private void Start() 
	{
		// The timer starts at zero, so the first Update changes heading again and this first
		// target becomes the old heading.
		ChangeHeading();
	}

	private void ChangeHeading()
	{
		_oldHeading = _targetHeading;
		_targetHeading.x = Random.Range(-1.0f, 1.0f);
		_targetHeading.y = Random.Range(-1.0f, 1.0f);
	}

	private void Update() 
	{
		UpdateHeading();
		UpdateScrolling();
	}

	private void UpdateScrolling()
	{
		// Looked up lazily and retried every frame until the component exists.
		if (_grassTexture == null) 
		{
			_grassTexture = gameObject.GetComponent<UITexture>();
			if (_grassTexture == null)
				return;
		}
		
		Rect uv = _grassTexture.uvRect; 
		// Each heading component is in [-1, 1], so the UV offset moves at up to about 1.41 times
		// _scrollingSpeed per second.
		uv.x += _currentHeading.x * RealTime.deltaTime * _scrollingSpeed; 
		uv.y += _currentHeading.y * RealTime.deltaTime * _scrollingSpeed; 
		_grassTexture.uvRect = uv;
	}

	private void UpdateHeading()
	{
		if (_headingTimer > 0f)
		{
			_headingTimer -= RealTime.deltaTime;
		}
		else
		{
			ChangeHeading();
			_headingTimer = _headingChangeTime;
		}

		// When _headingChangeTime = 5 and _headingTimer = 1, then time = 0.8
		float time = 1f - Mathf.Clamp01(_headingTimer / _headingChangeTime);
		_currentHeading = Vector2.Lerp(_oldHeading, _targetHeading, time);
	}
}
