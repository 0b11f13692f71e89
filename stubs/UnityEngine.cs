// Stand-in for the Unity engine: plain objects, components that wake when added, the keys and the
// key input that the plug-in reads. Only what the plug-in and its host call.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public class Object {
		public string name;
	}

	public class Component : Object {
	}

	public class MonoBehaviour : Component {
	}

	public class GameObject : Object {
		readonly List<Component> components = new List<Component>();

		public GameObject(string name) => this.name = name;

		// As in Unity, a component added to an object gets its Awake call at once.
		public T AddComponent<T>() where T : Component, new() {
			T component = new T { name = name };
			components.Add(component);
			typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
			return component;
		}

		public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();
	}

	public enum KeyCode { None, F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12 }

	public static class Input {
		// The key that the host holds down for the current frame.
		public static KeyCode keyDown;

		public static bool GetKeyDown(KeyCode key) => key != KeyCode.None && key == keyDown;
	}

	public static class Mathf {
		public static int Max(int a, int b) => a > b ? a : b;
	}
}
