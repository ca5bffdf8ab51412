/*
 * Tests the flow facade that moves the game between named locations. After the splash, the flow
 * goes to intro loading and then to the daily reward. A link the current location lacks leaves the
 * location as it is. Going back returns to the previous location, and at the first location it
 * stays put. Added location handlers are called by ascending priority, each with the link's data
 * and the new location's data.
 */
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using Xunit;

public class FlowTests
{
	class RecordingHandler : ILocationHandler
	{
		public readonly List<string> _calls;
		readonly int _priority;

		public RecordingHandler(int priority, List<string> calls)
		{
			_priority = priority;
			_calls = calls;
		}

		public int locationChangePriority { get { return _priority; } }

		public void ChangeLocation(string previous, ref string current, string linkName, JsonData linkData, JsonData currentLocationData)
		{
			// Records, for example, "-5:Splash>IntroLoading", with " null data" added when either
			// data object is null.
			_calls.Add(_priority + ":" + previous + ">" + current + (linkData != null && currentLocationData != null ? "" : " null data"));
		}
	}

	[Fact]
	public void SplashGivesWayToIntroLoadingThenTitle()
	{
		FrontEnd.Start();
		Assert.Equal("Splash", FrontEnd.Location);
		Assert.True(FrontEnd.IsShowing("Screen_Splash2"));

		// The splash lasts less than 2.5 seconds of frames before it gives way to intro loading.
		StandInPlayer.Wait(2.5f);
		Assert.Equal("IntroLoading", FrontEnd.Location);
		Assert.True(FrontEnd.IsShowing("Screen_IntroLoading"));
		Assert.False(FrontEnd.IsShowing("Screen_Splash2"));

		// Once shown, the title offers a fresh save its first daily reward.
		StandInPlayer.Wait(1.0f);
		Assert.Equal("DailyReward", FrontEnd.Location);
		Assert.Equal("Menu", StandInPlayer.CurrentScene);
		Assert.Equal(0, StandInPlayer.ExceptionCount);
	}

	[Fact]
	public void UnknownLinkStaysAndBackReturnsToThePreviousLocation()
	{
		FrontEnd.Start();
		FlowFacade flow = Facades<FlowFacade>.Instance;
		// No link of that name exists from the splash, so the flow stays there.
		flow.FollowLink("NoSuchLink");
		Assert.Equal("Splash", FrontEnd.Location);

		flow.FollowLink("Continue");
		Assert.Equal("IntroLoading", FrontEnd.Location);
		flow.GoBack();
		Assert.Equal("Splash", FrontEnd.Location);
		// With no earlier location left, going back again stays at the splash.
		flow.GoBack();
		Assert.Equal("Splash", FrontEnd.Location);
	}

	[Fact]
	public void HandlersAreCalledInPriorityOrderWithData()
	{
		FrontEnd.Start();
		List<string> calls = new List<string>();
		RecordingHandler late = new RecordingHandler(50, calls);
		RecordingHandler early = new RecordingHandler(-5, calls);
		FlowFacade.AddLocationHandler(late);
		// The late handler is added first, yet the calls come out by priority: -5 before 50.
		FlowFacade.AddLocationHandler(early);

		Facades<FlowFacade>.Instance.FollowLink("Continue");
		// The handlers are removed so that no later location change records into the list.
		Facades<FlowFacade>.Instance.RemoveLocationChangeTarget(late);
		Facades<FlowFacade>.Instance.RemoveLocationChangeTarget(early);

		// Neither entry ends in " null data", so both handlers received the link data and the
		// location data.
		Assert.Equal(new[] { "-5:Splash>IntroLoading", "50:Splash>IntroLoading" }, calls);
	}
}
