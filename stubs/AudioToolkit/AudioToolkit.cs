// Stand-in for the ClockStone Audio Toolkit (global namespace, as its older versions): AudioController and AudioObject.
// Nothing is heard: each play and stop is one line of the log.
// A played sound is an AudioObject (with an AudioSource) on a new object. The clips are blank placeholders with no
// length, so a sound ends after AudioObject.clipLength seconds of game time unless it is music; music plays until stopped.
using System.Collections.Generic;
using UnityEngine;

public class AudioController : MonoBehaviour
{
	private static List<AudioObject> playing = new List<AudioObject>();

	private static AudioObject music;

	public static AudioObject Play(string audioID)
	{
		Debug.Log("Audio: play " + audioID);
		return Launch(audioID, AudioObject.clipLength);
	}

	public static AudioObject PlayMusic(string audioID)
	{
		Debug.Log("Audio: play " + audioID);
		if (music != null)
		{
			music.Stop();
		}
		music = Launch(audioID, 0f);
		return music;
	}

	private static AudioObject Launch(string audioID, float length)
	{
		GameObject go = new GameObject("AudioObject " + audioID);
		go.AddComponent<AudioSource>();
		AudioObject ao = go.AddComponent<AudioObject>();
		ao.audioID = audioID;
		if (length > 0f)
		{
			Object.Destroy(go, length);
		}
		playing.RemoveAll(a => a == null);
		playing.Add(ao);
		return ao;
	}

	public static void Stop(string audioID)
	{
		foreach (AudioObject ao in playing.ToArray())
		{
			if (ao != null && ao.audioID == audioID)
			{
				ao.Stop();
			}
		}
	}

	public static void StopAll(float fadeOutLength)
	{
		foreach (AudioObject ao in playing.ToArray())
		{
			if (ao != null)
			{
				ao.Stop(fadeOutLength);
			}
		}
	}

	public static void PauseCategory(string categoryName)
	{
		Debug.Log("Audio: pause " + categoryName);
	}

	public static void UnpauseCategory(string categoryName)
	{
		Debug.Log("Audio: unpause " + categoryName);
	}

	// There is no volume here.
	public static void SetCategoryVolume(string name, float volume)
	{
	}

	internal static void Stopped(AudioObject ao)
	{
		playing.Remove(ao);
	}
}

public class AudioObject : MonoBehaviour
{
	internal const float clipLength = 1f;

	internal string audioID;

	private bool stopped;

	// Fades the sound in over this many seconds: there is no volume to ramp here.
	public void FadeIn(float fadeInTime)
	{
	}

	public void Stop()
	{
		Stop(0f);
	}

	// Stops the sound; with a fade-out, its object goes when the fade would end.
	public void Stop(float fadeOutLength)
	{
		if (stopped || this == null)
		{
			return;
		}
		stopped = true;
		Debug.Log("Audio: stop " + audioID);
		AudioController.Stopped(this);
		Destroy(gameObject, fadeOutLength);
	}
}
