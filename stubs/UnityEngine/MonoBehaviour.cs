// Stand-in for the engine's objects, coroutines and input. Whoever plays the engine's part sets
// the input and calls Engine.Step() once a frame.
namespace UnityEngine {
	using System.Collections;
	using System.Collections.Generic;

	public enum HideFlags {
		None,
		HideAndDontSave
	}

	public enum KeyCode {
		None,
		Escape
	}

	public class Object {
		public HideFlags hideFlags { get; set; }

		public static void DontDestroyOnLoad(Object target) {}

		public static void Destroy(Object obj) {}
	}

	public class GameObject : Object {
		public GameObject(string name) {
		}

		/// <summary>
		/// Like the engine, refuses the base MonoBehaviour type itself and returns null.
		/// </summary>
		public T AddComponent<T>() where T : MonoBehaviour, new() {
			return typeof(T) == typeof(MonoBehaviour) ? null : new T();
		}
	}

	public class MonoBehaviour : Object {
		/// <summary>
		/// Runs the routine to its first yield; Engine.Step() resumes it from then on.
		/// </summary>
		public Coroutine StartCoroutine(IEnumerator routine) {
			var coroutine = new Coroutine(routine);
			if (coroutine.MoveNext()) {
				Engine.s_Running.Add(coroutine);
			}
			return coroutine;
		}
	}

	public sealed class Coroutine {
		private readonly IEnumerator m_Routine;

		internal Coroutine(IEnumerator routine) {
			m_Routine = routine;
		}

		internal object current {
			get { return m_Routine.Current; }
		}

		internal bool MoveNext() {
			return m_Routine.MoveNext();
		}
	}

	public sealed class WaitForEndOfFrame {
	}

	public static class Engine {
		internal static readonly List<Coroutine> s_Running = new List<Coroutine>();

		/// <summary>
		/// One frame: game time advances by deltaTime times timeScale, coroutines waiting for a
		/// frame or for a finished WWW resume, then those waiting for the end of the frame. Input
		/// set for this frame is cleared at its end.
		/// </summary>
		public static void Step(float deltaTime = 1.0f / 60) {
			Time.time += deltaTime * Time.timeScale;
			Resume(false);
			Resume(true);
			Input.Clear();
		}

		private static void Resume(bool endOfFrame) {
			foreach (var coroutine in s_Running.ToArray()) {
				var current = coroutine.current;
				var www = current as WWW;
				if ((current is WaitForEndOfFrame) != endOfFrame || (www != null && !www.isDone)) {
					continue;
				}
				if (!coroutine.MoveNext()) {
					s_Running.Remove(coroutine);
				}
			}
		}
	}

	public static class Input {
		private static bool s_MouseButtonDown;
		private static KeyCode s_KeyDown;

		public static Vector3 mousePosition { get; private set; }

		public static bool GetMouseButtonDown(int button) {
			return button == 0 && s_MouseButtonDown;
		}

		public static bool GetKeyDown(KeyCode key) {
			return s_KeyDown == key;
		}

		/// <summary>
		/// A press of the left mouse button at position, for the next frame.
		/// </summary>
		public static void PressMouseButton(Vector3 position) {
			mousePosition = position;
			s_MouseButtonDown = true;
		}

		public static void PressKey(KeyCode key) {
			s_KeyDown = key;
		}

		internal static void Clear() {
			s_MouseButtonDown = false;
			s_KeyDown = KeyCode.None;
		}
	}
}
