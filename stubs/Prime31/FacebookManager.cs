// Stand-in for the Prime31 Facebook plug-in for Android (Prime31.FacebookManager): the events through
// which the plug-in reports the session and the dialogs. The stand-in raises them on the game's thread,
// a frame after the call that leads to them (FacebookAndroid).
using System;
using System.Collections.Generic;

namespace Prime31
{
	/// <summary>
	/// The plug-in's events; handlers are added and removed with += and -=.
	/// </summary>
	public static class FacebookManager
	{
		public static event Action sessionOpenedEvent;
		public static event Action<P31Error> loginFailedEvent;
		public static event Action<string> dialogCompletedWithUrlEvent;
		public static event Action<P31Error> dialogFailedEvent;
		public static event Action<object> graphRequestCompletedEvent;
		public static event Action<P31Error> graphRequestFailedEvent;
		public static event Action<Dictionary<string, object>> shareDialogSucceededEvent;
		public static event Action<P31Error> shareDialogFailedEvent;

		internal static void RaiseSessionOpened()
		{
			if (sessionOpenedEvent != null)
			{
				sessionOpenedEvent();
			}
		}

		internal static void RaiseDialogCompleted(string url)
		{
			if (dialogCompletedWithUrlEvent != null)
			{
				dialogCompletedWithUrlEvent(url);
			}
		}

		internal static void RaiseShareDialogSucceeded(Dictionary<string, object> result)
		{
			if (shareDialogSucceededEvent != null)
			{
				shareDialogSucceededEvent(result);
			}
		}
	}
}
