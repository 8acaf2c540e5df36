// A plain stand-in for the Unity engine, not Unity: the scene, its objects and components, and the
// frame that the host (examples/Play) runs, each doing for the game's scripts what Unity does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public class Object {
		public virtual string name { get; set; }

		/// <summary>
		/// Clones the object with its components (field values copied, each pointing at the clone)
		/// into the scene at the given position.
		/// </summary>
		public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation) {
			GameObject clone = new GameObject(original.name) { tag = original.tag };
			clone.components.Clear();
			foreach (Component component in original.components) {
				Component copy = (Component) component.MemberwiseClone();
				copy.gameObject = clone;
				clone.components.Add(copy);
			}
			clone.transform = clone.GetComponent<Transform>();
			clone.transform.parent = null;
			clone.transform.position = position;
			clone.SetActive(original.activeSelf);
			return clone;
		}
	}

	public class GameObject: Object {
		internal readonly List<Component> components = new List<Component>();
		public string tag { get; set; } = "Untagged";
		public bool activeSelf { get; private set; } = true;
		public Transform transform { get; internal set; }

		/// <summary>
		/// A new object is in the scene, as in Unity; Engine.Prefab keeps one out of it.
		/// </summary>
		public GameObject(string name) {
			this.name = name;
			transform = AddComponent<Transform>();
			Engine.scene.Add(this);
		}

		public void SetActive(bool value) {
			activeSelf = value;
		}

		public T GetComponent<T>() where T: class {
			return components.OfType<T>().FirstOrDefault();
		}

		public T AddComponent<T>() where T: Component, new() {
			T component = new T { gameObject = this };
			components.Add(component);
			return component;
		}

		public static GameObject FindGameObjectWithTag(string tag) {
			return FindGameObjectsWithTag(tag).FirstOrDefault();
		}

		public static GameObject[] FindGameObjectsWithTag(string tag) {
			return Engine.scene.Where(o => o.activeSelf && o.tag == tag).ToArray();
		}
	}

	public class Component: Object {
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public string tag { get => gameObject.tag; set => gameObject.tag = value; }
		public override string name { get => gameObject.name; set => gameObject.name = value; }

		public T GetComponent<T>() where T: class {
			return gameObject.GetComponent<T>();
		}
	}

	public class Transform: Component {
		public Vector3 position;
		public Transform parent;
	}

	public class MonoBehaviour: Component {
		internal bool started;

		/// <summary>
		/// Runs the coroutine at once up to its first yield; later frames resume it.
		/// </summary>
		public void StartCoroutine(IEnumerator routine) {
			Stack<IEnumerator> stack = new Stack<IEnumerator>();
			stack.Push(routine);
			if (Engine.Step(stack)) {
				Engine.routines.Add(stack);
			}
		}
	}

	/// <summary>
	/// What the host calls, standing in for Unity's scene loading and player loop.
	/// </summary>
	public static class Engine {
		internal static readonly List<GameObject> scene = new List<GameObject>();
		internal static readonly List<Stack<IEnumerator>> routines = new List<Stack<IEnumerator>>();
		private static readonly string[] mouseMessages = { "OnMouseDown", "OnMouseUp", "OnMouseOver", "OnMouseExit" };
		private static GameObject pressed, hovered;
		private static bool wasHeld;

		/// <summary>
		/// Empties the scene and the input, as loading an empty scene does.
		/// </summary>
		public static void Clear() {
			scene.Clear();
			routines.Clear();
			pressed = hovered = null;
			wasHeld = Input.mouseHeld = false;
			Input.key = null;
		}

		/// <summary>
		/// An object that stays out of the scene, as a prefab does: nothing finds it, it gets no
		/// messages, and Instantiate clones it into the scene.
		/// </summary>
		public static GameObject Prefab(string name) {
			GameObject prefab = new GameObject(name);
			scene.Remove(prefab);
			return prefab;
		}

		/// <summary>
		/// One frame: Start, the mouse messages, Update, then the coroutines.
		/// </summary>
		public static void Frame() {
			List<MonoBehaviour> unstarted;
			while ((unstarted = Behaviours().Where(b => !b.started).ToList()).Count > 0) {
				foreach (MonoBehaviour behaviour in unstarted) {
					behaviour.started = true;
					Send(behaviour, "Start");
				}
			}

			Vector3 point = Camera.main.ScreenToWorldPoint(Input.mousePosition);
			GameObject hit = scene.FirstOrDefault(o => o.activeSelf
				&& Math.Abs(point.x - o.transform.position.x) <= 0.5f && Math.Abs(point.y - o.transform.position.y) <= 0.5f
				&& o.components.OfType<MonoBehaviour>().Any(b => mouseMessages.Any(m => Method(b, m) != null)));
			if (Input.mouseHeld && !wasHeld) {
				pressed = hit;
				Send(hit, "OnMouseDown");
			}
			if (!Input.mouseHeld && wasHeld) {
				Send(pressed, "OnMouseUp");
				pressed = null;
			}
			wasHeld = Input.mouseHeld;
			if (hovered != hit) {
				Send(hovered, "OnMouseExit");
				hovered = hit;
			}
			Send(hit, "OnMouseOver");

			foreach (MonoBehaviour behaviour in Behaviours().Where(b => b.started)) {
				Send(behaviour, "Update");
			}
			foreach (Stack<IEnumerator> routine in routines.ToList()) {
				try {
					if (!Step(routine)) {
						routines.Remove(routine);
					}
				} catch (Exception e) {
					Log(e);
					routines.Remove(routine);
				}
			}
			Input.key = null;
		}

		/// <summary>
		/// Resumes a coroutine up to its next wait, running a yielded IEnumerator within it; false
		/// once it has ended.
		/// </summary>
		internal static bool Step(Stack<IEnumerator> stack) {
			while (stack.Count > 0) {
				IEnumerator top = stack.Peek();
				if (!top.MoveNext()) {
					stack.Pop();
				} else if (top.Current is IEnumerator inner) {
					stack.Push(inner);
				} else {
					return true;
				}
			}
			return false;
		}

		private static List<MonoBehaviour> Behaviours() {
			return scene.Where(o => o.activeSelf).SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();
		}

		private static MethodInfo Method(MonoBehaviour behaviour, string message) {
			return behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
		}

		private static void Send(GameObject target, string message) {
			if (target != null && target.activeSelf) {
				foreach (MonoBehaviour behaviour in target.components.OfType<MonoBehaviour>().ToList()) {
					Send(behaviour, message);
				}
			}
		}

		/// <summary>
		/// Calls a behaviour's message method by name; as in Unity, an exception is logged and the
		/// frame goes on.
		/// </summary>
		private static void Send(MonoBehaviour behaviour, string message) {
			try {
				Method(behaviour, message)?.Invoke(behaviour, null);
			} catch (TargetInvocationException e) {
				Log(e.InnerException);
			}
		}

		private static void Log(Exception e) {
			Console.WriteLine(e.GetType().Name + ": " + e.Message);
		}
	}
}
