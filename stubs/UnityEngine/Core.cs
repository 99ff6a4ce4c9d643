// A stand-in for the Unity engine: objects, components, transforms and the maths types that src/ calls.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public class Object {
		public string name;

		/// <summary>The object leaves the world at the end of the frame.</summary>
		public static void Destroy(Object obj) {
			Engine.destroyed.Add(obj);
		}

		/// <summary>Copies the object and each of its components with their field values, puts the copy in play and awakens it.</summary>
		public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation) {
			GameObject copy = (GameObject)original.MemberwiseClone();
			copy.name = original.name + "(Clone)";
			copy.components = original.components.Select(c => (Component)c.MemberwiseClone()).ToList();
			foreach (Component c in copy.components) {
				c.gameObject = copy;
			}
			copy.transform = copy.GetComponent<Transform>();
			copy.transform.position = position;
			Engine.objects.Add(copy);
			foreach (Component c in copy.components) {
				Engine.Send(c, "Awake");
			}
			return copy;
		}
	}

	public class GameObject : Object {
		public string tag = "Untagged";
		public bool activeSelf = true;
		public Transform transform;
		internal List<Component> components = new List<Component>();

		/// <summary>A new object is in play, with a Transform.</summary>
		public GameObject(string name) {
			this.name = name;
			transform = AddComponent<Transform>();
			Engine.objects.Add(this);
		}

		/// <summary>Awake comes with the next frame; a RectTransform takes the Transform's place.</summary>
		public T AddComponent<T>() where T : Component, new() {
			T component = new T { gameObject = this };
			if (component is Transform t) {
				components.Remove(transform);
				transform = t;
			}
			components.Add(component);
			Engine.awaiting.Add(component);
			return component;
		}

		public void SetActive(bool value) {
			activeSelf = value;
		}

		public T GetComponent<T>() {
			return components.OfType<T>().FirstOrDefault();
		}
	}

	public class Component : Object {
		public GameObject gameObject;
		public Transform transform => gameObject.transform;

		public T GetComponent<T>() {
			return gameObject.GetComponent<T>();
		}

		public T[] GetComponents<T>() {
			return gameObject.components.OfType<T>().ToArray();
		}

		public T GetComponentInParent<T>() {
			for (Transform t = transform; t != null; t = t.parent) {
				T found = t.GetComponent<T>();
				if (found != null) {
					return found;
				}
			}
			return default;
		}
	}

	public class Behaviour : Component {
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour {
		/// <summary>Runs the routine to its first yield at once; the frame resumes it from there.</summary>
		public Coroutine StartCoroutine(IEnumerator routine) {
			Coroutine c = new Coroutine { owner = this, routine = routine };
			Engine.coroutines.Add(c);
			Engine.Step(c);
			return c;
		}

		public void StopAllCoroutines() {
			foreach (Coroutine c in Engine.coroutines.Where(c => c.owner == this)) {
				c.done = true;
			}
		}
	}

	public class Coroutine {
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal Coroutine waitingFor;
		internal int frame;
		internal bool done;
	}

	/// <summary>No rotation or scale: a child's position is its parent's plus its localPosition.</summary>
	public class Transform : Component {
		public Transform parent;
		public Vector3 localPosition;

		public Vector3 position {
			get { return parent == null ? localPosition : parent.TransformPoint(localPosition); }
			set { localPosition = parent == null ? value : value - parent.position; }
		}

		public Vector3 TransformPoint(Vector3 point) {
			Vector3 p = position;
			return new Vector3(p.x + point.x, p.y + point.y, p.z + point.z);
		}
	}

	public class RectTransform : Transform {
		public Rect rect;
	}

	public struct Rect {
		public float width;
		public float height;
	}

	public struct Quaternion {
		public static Quaternion identity => new Quaternion();
	}

	public struct Vector2 {
		public float x;
		public float y;

		public Vector2(float x, float y) {
			this.x = x;
			this.y = y;
		}

		public static Vector2 zero => new Vector2(0f, 0f);
		public static Vector2 one => new Vector2(1f, 1f);

		public void Set(float newX, float newY) {
			x = newX;
			y = newY;
		}

		public static Vector2 Reflect(Vector2 inDirection, Vector2 inNormal) {
			float twiceDot = 2f * (inDirection.x * inNormal.x + inDirection.y * inNormal.y);
			return inDirection - twiceDot * inNormal;
		}

		public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
		public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
		public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
		public static Vector2 operator *(float d, Vector2 a) => new Vector2(a.x * d, a.y * d);
		public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
		public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0f);
	}

	public struct Vector3 {
		public float x;
		public float y;
		public float z;

		public Vector3(float x, float y, float z) {
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public Vector3 normalized {
			get {
				float length = Mathf.Sqrt(x * x + y * y + z * z);
				return length > 0f ? this * (1f / length) : new Vector3();
			}
		}

		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
	}

	public static class Mathf {
		public const float PI = (float)System.Math.PI;

		public static float Clamp(float value, float min, float max) {
			return value < min ? min : value > max ? max : value;
		}

		public static float Sin(float f) => (float)System.Math.Sin(f);
		public static float Cos(float f) => (float)System.Math.Cos(f);
		internal static float Sqrt(float f) => (float)System.Math.Sqrt(f);
	}
}
