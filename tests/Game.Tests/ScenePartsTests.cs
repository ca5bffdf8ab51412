/*
 * Plays the first mission, mows its rows, and checks that every debris item moved more than 0.1
 * from its start and that no exception was raised.
 */
using System;
using UnityEngine;
using Xunit;

public class ScenePartsTests
{
	[Fact]
	public void AMissionMownWithTheGardensDebrisFurnitureAndDebugObjectsRaisesNoException()
	{
		Mission.Play(0);
		DebrisItem[] leaves = UnityEngine.Object.FindObjectsOfType<DebrisItem>();
		Vector3[] starts = Array.ConvertAll(leaves, l => l.transform.position);

		Mission.MowRows();
		for (int i = 0; i < leaves.Length; i++)
			Assert.True((leaves[i].transform.position - starts[i]).magnitude > 0.1f);
		Assert.Equal(0, StandInPlayer.ExceptionCount);
	}
}
