// Stand-in for the Unity engine: time, maths, colours, logging, sprites, preferences, sound and the application.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Time
	{
		internal static double now;
		public static float time => (float)now;
		public static float deltaTime { get; internal set; }
	}

	public static class Mathf
	{
		public static int FloorToInt(float f) => (int)Math.Floor(f);
	}

	public struct Color
	{
		public float r, g, b, a;
		public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public static Color white => new Color(1, 1, 1, 1);
	}

	public static class Debug
	{
		public static void Log(object message) => Console.Error.WriteLine(message);
	}

	/// <summary>A blank placeholder for the game's art, known by its name.</summary>
	public class Sprite
	{
		public string name;
	}

	public static class PlayerPrefs
	{
		static readonly Dictionary<string, int> ints = new Dictionary<string, int>();
		public static int GetInt(string key, int defaultValue = 0) => ints.TryGetValue(key, out var value) ? value : defaultValue;
		public static void SetInt(string key, int value) { ints[key] = value; }
	}

	public static class AudioListener
	{
		public static float volume = 1;
	}

	public class AudioClip { }

	/// <summary>
	/// A sound with no device behind it: it keeps its volume, whether it plays and how far in it is.
	/// Play starts the clip again from 0; a one-shot plays over it and leaves it as it is.
	/// </summary>
	public class AudioSource
	{
		public AudioClip clip;
		public float volume = 1;
		public bool isPlaying { get; private set; }
		double started;
		public float time => isPlaying ? (float)(Time.now - started) : 0;
		public void Play() { isPlaying = true; started = Time.now; }
		public void PlayOneShot(AudioClip clip) { }
		public void Stop() { isPlaying = false; }
	}

	public static class Application
	{
		/// <summary>Set by the start: builds the scene again after LoadLevel has ended the old one.</summary>
		public static Action Loader;
		public static string OpenedURL { get; private set; }
		public static bool HasQuit { get; private set; }
		public static int loadedLevel => 0;

		public static void OpenURL(string url) { OpenedURL = url; }
		public static void Quit() { HasQuit = true; }

		public static void LoadLevel(int level)
		{
			Engine.Clear();
			Loader();
		}
	}
}
