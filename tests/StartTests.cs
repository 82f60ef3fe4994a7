/*
 * Starts the Splash scene and checks that Presents appears only after 59 frames, without
 * exceptions.
 */
using UnityEngine;
using Xunit;

public class StartTests
{
	[Fact]
	public void SplashShowsPresentsAfterTwoSeconds()
	{
		Play.Start("Splash");
		Play.Run("frames 59");
		Assert.Null(GameObject.Find("Presents"));
		// Two more frames bring the total to 61.
		Play.Run("frames 2");
		Assert.NotNull(GameObject.Find("Presents"));
		Assert.Empty(Engine.exceptions);
	}
}
