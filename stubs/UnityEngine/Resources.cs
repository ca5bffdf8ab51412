// Stand-in for the Unity engine (UnityEngine.Resources and TextAsset): assets are read from the data
// folder Resources/ beside the program (src/Resources, copied to the output).
using System;
using System.IO;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly string[] EXTENSIONS = { ".json", ".txt", ".bytes", "" };

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static T Load<T>(string path) where T : Object
		{
			return Load(path, typeof(T)) as T;
		}

		public static Object Load(string path, Type type)
		{
			foreach (string ext in EXTENSIONS)
			{
				string file = Path.Combine(Application.dataPath, path + ext);
				if (File.Exists(file) && type.IsAssignableFrom(typeof(TextAsset)))
				{
					TextAsset asset = new TextAsset(File.ReadAllText(file));
					asset.name = Path.GetFileName(path);
					return asset;
				}
			}
			return null;
		}
	}

	public class TextAsset : Object
	{
		string _text;

		public TextAsset()
			: this("")
		{
		}

		public TextAsset(string text)
		{
			_text = text;
		}

		public string text { get { return _text; } }
		public byte[] bytes { get { return System.Text.Encoding.UTF8.GetBytes(_text); } }
	}
}
