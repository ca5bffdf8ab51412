/*
 * Checks that a started wave moves at a steady rate, and that its size falls to zero and stays
 * there.
 */
using UnityEngine;
using Xunit;

public class MowerTailWaveTests
{
	[Fact]
	public void WaveMovesAtItsSpeedAndDecaysToZeroAndStays()
	{
		MowerTailWave wave = new MowerTailWave();
		wave.Start(new Vector3(0, 0, 3), 2.0f, 1.0f);

		wave.Update(1.0f);
		Assert.Equal(2.0f, wave.Position, 4);
		Assert.Equal(2.0f, wave.Size, 4);
		Assert.Equal(2.0f, wave.Impulse.z, 4);

		// Positions of 2 after one second and 12 after six fit a steady two units per second.
		wave.Update(5.0f);
		Assert.Equal(12.0f, wave.Position, 4);
		Assert.Equal(0.0f, wave.Size);
		wave.Update(1.0f);
		Assert.Equal(0.0f, wave.Size);
	}
}
