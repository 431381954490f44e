/*
 * Runs coroutines for static code by lazily creating one hidden GameObject with a private
 * MonoBehaviour and starting coroutines on it.
 */
namespace UnityEngine.Cloud {
    using System.Collections;

    internal static class CoroutineManager {
        internal static GameObject s_GameObject;
        internal static MonoBehaviour s_CoroutineHost;

        internal static MonoBehaviour coroutineHost {
            get {
                // Unity's overloaded null check treats a destroyed host as null, so a new host is
                // built if the old one was destroyed.
                if (s_CoroutineHost != null)
                    return s_CoroutineHost;

                var gameObject = new GameObject("Unity CloudRegistration Coroutine Host");
                gameObject.hideFlags = HideFlags.HideAndDontSave;
                s_GameObject = gameObject;
                s_CoroutineHost = s_GameObject.AddComponent<CoroutineHost>();
                // Keeps the host alive across scene loads, so a scene change does not stop running
                // coroutines.
                Object.DontDestroyOnLoad(s_GameObject);
                return s_CoroutineHost;
            }
        }

        internal static Coroutine StartCoroutine(IEnumerator enumerator) {
            return coroutineHost.StartCoroutine(enumerator);
        }

        // The engine adds only classes derived from MonoBehaviour, not the base type itself.
        private class CoroutineHost : MonoBehaviour {
        }
    }
}
