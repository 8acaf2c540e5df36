// A plain stand-in for the Unity engine, not Unity: the values, the input, the camera and the log
// that the game's scripts use.
using System;

namespace UnityEngine {
	public record struct Vector3(float x, float y, float z);

	public record struct Vector4(float x, float y, float z, float w) {
		public float this[int index] => index switch { 0 => x, 1 => y, 2 => z, _ => w };
	}

	public struct Quaternion {
		public static Quaternion identity => new Quaternion();
	}

	public record struct Color(float r, float g, float b, float a) {
		public static Color red => new Color(1f, 0f, 0f, 1f);
		public static Color yellow => new Color(1f, 0.92f, 0.016f, 1f);
	}

	public static class Mathf {
		public static int Abs(int value) {
			return Math.Abs(value);
		}

		public static int FloorToInt(float value) {
			return (int) Math.Floor(value);
		}
	}

	public static class Debug {
		public static void Log(object message) {
			Console.WriteLine(message);
		}
	}

	/// <summary>
	/// The mouse and the keys; the host sets their state before each frame, and a key counts as
	/// pressed for that one frame.
	/// </summary>
	public static class Input {
		public static Vector3 mousePosition;
		public static bool mouseHeld;
		public static string key;

		public static bool GetKeyDown(string name) {
			return key == name;
		}

		public static bool GetMouseButton(int button) {
			return button == 0 && mouseHeld;
		}
	}

	public class Camera {
		public static Camera main { get; } = new Camera();

		/// <summary>
		/// A plain fixed mapping: 100 pixels a unit, pixel (0, 0) at the board's lower left corner
		/// (-4, -4), and z the distance in front of the camera, which stands at z = -10.
		/// </summary>
		public Vector3 ScreenToWorldPoint(Vector3 point) {
			return new Vector3(point.x / 100f - 4f, point.y / 100f - 4f, point.z - 10f);
		}
	}

	/// <summary>
	/// A blank placeholder for the art.
	/// </summary>
	public class Sprite: Object {
	}

	public class SpriteRenderer: Component {
		public Color color = new Color(1f, 1f, 1f, 1f);
		public Sprite sprite;
	}
}
