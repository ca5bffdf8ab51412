// Stand-in for the Unity engine (UnityEngine.AudioSource and AudioClip): they keep their state and make
// no sound.
namespace UnityEngine
{
	public class AudioClip : Object
	{
		public float length { get { return 0.0f; } }
	}

	public class AudioSource : Behaviour
	{
		bool _isPlaying;

		public AudioClip clip;
		public float panLevel = 1.0f;
		public bool playOnAwake = true;
		public bool loop;
		public bool mute;
		public float volume = 1.0f;
		public float pitch = 1.0f;

		public bool isPlaying { get { return _isPlaying; } }

		public void Play()
		{
			_isPlaying = clip != null;
		}

		public void Stop()
		{
			_isPlaying = false;
		}
	}
}
