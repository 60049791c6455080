/*
 * Unity helpers for alpha changes on materials and GUI textures, a direct-child lookup, a capped
 * m:ss timer string and a ray-sphere hit test. Also holds PlayerPrefs key names with getters that
 * return a default for a missing key, and a camera-to-PNG capture.
 */
using System.IO;
using Assets.Scripts.Level.Unity;
using UnityEngine;

namespace Assets.Scripts
{
	public static class MyUtilities
	{
		/// <summary>
		/// Writes to sharedMaterial, so every renderer sharing that material changes too.
		/// </summary>
		public static void SetAlpha(PreAllocatedGameObject footprint, float alpha)
		{
			Renderer renderer = footprint.Renderer;

			Color color = renderer.sharedMaterial.color;
			renderer.sharedMaterial.color = new Color(color.r, color.g, color.b, alpha);
		}

		public static void SetAlpha(this GUITexture guiTexture, float alpha)
		{
			Color color = guiTexture.color;
			guiTexture.color = new Color(color.r, color.g, color.b, alpha);
		}

		/// <summary>
		/// Unlike SetAlpha, this uses renderer.material, which Unity gives each renderer as its own
		/// copy. It adds the modifier to the current alpha rather than replacing it.
		/// </summary>
		public static void ModifyAlpha(PreAllocatedGameObject footprint, float alphaModifier)
		{
			Renderer renderer = footprint.Renderer;

			Color color = renderer.material.color;
			renderer.material.color = new Color(color.r, color.g, color.b, color.a + alphaModifier);
		}

		/// <summary>
		/// Checks direct children only, not deeper descendants. Returns the first name match, or
		/// null.
		/// </summary>
		public static Transform FindChildTransform(this Transform transform, string nodeName)
		{
			for (int i = 0; i < transform.GetChildCount(); i++)
			{
				Transform child = transform.GetChild(i);
				if (child.name == nodeName)
				{
					return child;
				}
			}
			return null;
		}

		/// <summary>
		/// Formats as m:ss and caps at 9:59 so minutes stay one digit; e.g. 125 gives "2:05" and
		/// 600 gives "9:59".
		/// </summary>
		public static string MinutesAndSecondsString(this int totalSeconds)
		{
			int minutes = totalSeconds / 60;
			int seconds = totalSeconds % 60;

			if (minutes > 9)
			{
				minutes = 9;
				seconds = 59;
			}

			return minutes.ToString("0") + ":" + seconds.ToString("00");
		}

		// the nearest point ahead of the ray's origin where it meets the sphere centred on the origin
		public static bool RaySphereIntersect(Vector3 rayOrigin, Vector3 rayDirection, float radius, out Vector3 hit)
		{
			hit = Vector3.zero;
			// Solves a*t^2 + b*t + c = 0 for the point origin + t*direction on the sphere. The
			// direction need not be unit length.
			float a = Vector3.Dot(rayDirection, rayDirection);
			float b = 2f * Vector3.Dot(rayOrigin, rayDirection);
			float c = Vector3.Dot(rayOrigin, rayOrigin) - radius * radius;
			float discriminant = b * b - 4f * a * c;
			if (discriminant < 0f)
			{
				return false;
			}

			float root = Mathf.Sqrt(discriminant);
			// The nearer root is tried first. If it lies behind the origin, as when the origin is
			// inside the sphere, the farther root is used. Example: origin (0,0,-5), direction
			// (0,0,1) and radius 1 give a=1, b=-10, c=24 and discriminant 4, so t=4 and the hit is
			// (0,0,-1).
			float t = (-b - root) / (2f * a);
			if (t < 0f)
			{
				t = (-b + root) / (2f * a);
			}
			if (t < 0f)
			{
				return false;
			}

			hit = rayOrigin + rayDirection * t;
			return true;
		}
	}

	public static class PlayerPrefConstants
	{
		public const string SFX_ENABLED = "SfxEnabled";
		public const string MUSIC_ENABLED = "MusicEnabled";

		public const string FIRST_WORLD_STARS_COLLECTED = "World01StarsCollected";
		public const string WORLD_INDEX = "World{0}Index";//WorldIndex World1Index
		public const string CURRENT_WORLD = "CurrentWorld";
		public const string HAS_SEEN_HINTS = "HasSeenHints";

		public const string ACHIEVEMENTS = "Achievements";
		public const string UNREPORTED_LEADERBOARD_SCORES = "ULBS";

		/// <summary>
		/// HasKey separates a missing key from a stored value, so the default comes back only when
		/// nothing was saved.
		/// </summary>
		public static int GetIntOrDefault(string name, int defaultValue)
		{
			if (PlayerPrefs.HasKey(name))
			{
				return PlayerPrefs.GetInt(name);
			}
			else
			{
				return defaultValue;
			}
		}

		public static void SetInt(string name, int value)
		{
			PlayerPrefs.SetInt(name, value);
		}

		public static string GetStringOrDefault(string name, string defaultValue = null)
		{
			if (PlayerPrefs.HasKey(name))
			{
				return PlayerPrefs.GetString(name);
			}
			else
			{
				return defaultValue;
			}
		}

		public static void SetString(string name, string value)
		{
			PlayerPrefs.SetString(name, value);
		}
	}

	public static class ScreenShot
	{
		public static void TakeScreenshot(string filename, int width, int height, Camera camera)
		{
			// The PNG is written as filename.png under Application.dataPath.
			string fileName = string.Format("{0}/" + filename + ".png", Application.dataPath);
			RenderTexture originalRenderTexture = new RenderTexture(width, height, 24);
			camera.targetTexture = originalRenderTexture;
			Texture2D screenShot = new Texture2D(width, height, TextureFormat.RGB24, false);
			camera.Render();
			// ReadPixels copies from RenderTexture.active, so the render target must be made
			// active before reading.
			RenderTexture.active = originalRenderTexture;
			screenShot.ReadPixels(new Rect(0, 0, width, height), 0, 0);
			// The camera target and the active texture are cleared before the render texture is
			// destroyed, so the camera no longer renders into it.
			camera.targetTexture = null;
			RenderTexture.active = null;
			Object.Destroy(originalRenderTexture);
			byte[] bytes = screenShot.EncodeToPNG();
			Object.Destroy(screenShot);
			File.WriteAllBytes(fileName, bytes);
		}
	}
}
