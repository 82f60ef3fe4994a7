/// <summary>
/// Mutes and unmutes music and effects through AudioController, with a count for each. Each mute
/// adds one to its count, and each unmute takes one away, restoring sound only when the count
/// reaches zero, so nested mutes need the same number of unmutes. Music categories are paused and
/// unpaused, while effects are set to volume 0 and later restored to effectsVolume.
/// SetEffectsVolume saves the new volume and applies it only while effects are unmuted. ResetCounts
/// sets both counts to zero but does not restore any sound.
/// </summary>
public class SoundManager
{
	// ref count properties
	private static int muteMusicCount = 0;
	private static int muteEffectsCount;

	private static float effectsVolume;

	// static utility functions for controlling audio

	public static void ResetCounts()
	{
		muteMusicCount = 0;
		muteEffectsCount = 0;
	}

	public static void MuteMusic()
	{
		AudioController.PauseCategory("Music");
		AudioController.PauseCategory("MainMenuMusic");
		AudioController.PauseCategory("GalaxyMusic");
		muteMusicCount++;
	}

	public static void UnmuteMusic()
	{
		if(muteMusicCount > 0)
			muteMusicCount--;
		
		if(muteMusicCount <= 0)
		{
			AudioController.UnpauseCategory("Music");
			AudioController.UnpauseCategory("MainMenuMusic");
			AudioController.UnpauseCategory("GalaxyMusic");
		}
	}

	public static void MuteEffects()
	{
		AudioController.SetCategoryVolume("Effects", 0);
		AudioController.SetCategoryVolume("Custom", 0);
		NGUITools.soundVolume = 0;
		muteEffectsCount++;
	}

	public static void UnmuteEffects()
	{
		if(muteEffectsCount > 0)
			muteEffectsCount--;

		if(muteEffectsCount <= 0)
		{
			AudioController.SetCategoryVolume("Effects", effectsVolume);
			AudioController.SetCategoryVolume("Custom", effectsVolume);
			NGUITools.soundVolume = effectsVolume;
		}
	}

	public static void MuteAll()
	{
		MuteMusic();
		MuteEffects();
	}

	public static void UnmuteAll()
	{
		UnmuteMusic();
		UnmuteEffects();
	}

	public static void SetMusicVolume(float v)
	{
		AudioController.SetCategoryVolume("Music", v);
		AudioController.SetCategoryVolume("MainMenuMusic", v);
		AudioController.SetCategoryVolume("GalaxyMusic", v);
	}

	public static void SetEffectsVolume(float v)
	{
		effectsVolume = v;
		if(muteEffectsCount <= 0)
		{
			AudioController.SetCategoryVolume("Effects", v);
			AudioController.SetCategoryVolume("Custom", v);
			NGUITools.soundVolume = v;
		}
	}
}
