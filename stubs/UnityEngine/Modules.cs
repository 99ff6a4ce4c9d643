// A stand-in for the Unity engine: the physics, rendering, audio, animation, input and UI members that src/ calls.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public class Rigidbody2D : Component {
		public Vector2 velocity;

		public Vector2 position {
			get { return transform.position; }
			set { transform.position = value; }
		}
	}

	public class Collider2D : Behaviour {
		internal virtual Vector2 halfSize => Vector2.zero;
	}

	public class BoxCollider2D : Collider2D {
		public Vector2 size = Vector2.one;
		internal override Vector2 halfSize => size * 0.5f;
	}

	public class CircleCollider2D : Collider2D {
		public float radius = 0.5f;
		internal override Vector2 halfSize => new Vector2(radius, radius);
	}

	public class Collision2D {
		public GameObject gameObject;
		public ContactPoint2D[] contacts;
		public Transform transform => gameObject.transform;
	}

	public struct ContactPoint2D {
		public Vector2 normal;
	}

	public class SpriteRenderer : Component {
		public bool enabled = true;
	}

	public class Canvas : Behaviour {
	}

	public class CanvasGroup : Behaviour {
		public float alpha = 1f;
	}

	/// <summary>An orthographic camera; the play area is its view.</summary>
	public class Camera : Behaviour {
		public float orthographicSize = 5f;
		public float aspect = 1f;

		/// <summary>The active camera tagged "MainCamera".</summary>
		public static Camera main => Engine.objects.Where(o => o.activeSelf && o.tag == "MainCamera").Select(o => o.GetComponent<Camera>()).FirstOrDefault();

		public Vector3 WorldToViewportPoint(Vector3 position) {
			Vector3 p = position - transform.position;
			return new Vector3(p.x / (2f * orthographicSize * aspect) + 0.5f, p.y / (2f * orthographicSize) + 0.5f, p.z);
		}
	}

	public class AudioClip : Object {
	}

	/// <summary>Plays nothing: a one-shot is recorded in Engine.heard at the end of its frame unless its source is destroyed then, and Play and Stop set isPlaying.</summary>
	public class AudioSource : Behaviour {
		public bool loop;
		public bool isPlaying { get; private set; }

		public void PlayOneShot(AudioClip clip) {
			Engine.oneShots.Add((this, clip));
		}

		/// <summary>Played from a source of its own, which no destruction cuts off.</summary>
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position) {
			Engine.heard.Add(clip);
		}

		public void Play() {
			isPlaying = true;
		}

		public void Stop() {
			isPlaying = false;
		}
	}

	/// <summary>One clip: a bool turned on plays it for clipLength seconds; otherwise the state is tagged "None".</summary>
	public class Animator : Behaviour {
		public float clipLength;
		internal float clipLeft;
		private readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();

		public void SetBool(string name, bool value) {
			if (value && !bools.GetValueOrDefault(name)) {
				clipLeft = clipLength;
			}
			bools[name] = value;
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) {
			return new AnimatorStateInfo { tag = clipLeft > 0f ? "Intro" : "None" };
		}
	}

	public struct AnimatorStateInfo {
		internal string tag;

		public bool IsTag(string tag) {
			return this.tag == tag;
		}
	}

	public enum KeyCode { R, Escape }

	/// <summary>The host holds the Horizontal axis and presses keys; a key is down for one frame.</summary>
	public static class Input {
		public static float horizontal;
		internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

		public static void PressKey(KeyCode key) {
			keysDown.Add(key);
		}

		public static bool GetKeyDown(KeyCode key) {
			return keysDown.Contains(key);
		}

		public static float GetAxisRaw(string axisName) {
			return axisName == "Horizontal" ? horizontal : 0f;
		}
	}

	public static class Time {
		public static float deltaTime => 0.02f;
	}

	/// <summary>Quit only marks the game as quitting; the host then stops.</summary>
	public static class Application {
		public static bool isQuitting;

		public static void Quit() {
			isQuitting = true;
		}
	}
}

namespace UnityEngine.UI {
	public class Image : Behaviour {
		private float fill = 1f;

		public float fillAmount {
			get { return fill; }
			set { fill = Mathf.Clamp(value, 0f, 1f); }
		}
	}

	public class Text : Behaviour {
		public string text;
	}
}
