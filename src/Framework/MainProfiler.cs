namespace MirevexEngine
{
	/// <summary>
	/// The developer's on-screen profiler switch. There is no renderer here, so it only keeps
	/// whether it is shown.
	/// </summary>
	public class MainProfiler
	{
		private static readonly MainProfiler _instance = new MainProfiler();

		public static MainProfiler _pInstance
		{
			get { return _instance; }
		}

		public bool _pIsEnabled { get; set; }
	}
}
