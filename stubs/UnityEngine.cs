// Stand-in for the Unity engine, with no renderer behind it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine
{
	public class Object
	{
		public string name;

		// The engine calls Start and Awake by name.
		internal void Send(string message) => GetType().GetMethod(message, BindingFlags.NonPublic | BindingFlags.Instance)?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);

		/// <summary>
		/// This is only a null check; Unity's operator also gives false for a destroyed object.
		/// </summary>
		public static implicit operator bool(Object obj) => obj != null;
	}

	public class GameObject : Object
	{
		readonly List<Component> components = new List<Component>();
		internal readonly List<GameObject> children = new List<GameObject>();

		public GameObject(string name)
		{
			this.name = name;
			transform = AddComponent<Transform>();
		}

		public readonly Transform transform;

		public T AddComponent<T>() where T : Component, new()
		{
			T component = new T { gameObject = this };
			components.Add(component);
			// Unity calls Awake on add and Start before the next frame; here Start runs at once
			// and Awake never runs.
			component.Send("Start");
			return component;
		}

		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

		public T[] GetComponentsInChildren<T>(bool includeInactive) => components.OfType<T>().Concat(children.SelectMany(child => child.GetComponentsInChildren<T>(includeInactive))).ToArray();
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
	}

	public class Transform : Component
	{
		/// <summary>
		/// Unity detaches the child from its old parent; this stub only adds it to the new one.
		/// </summary>
		public void SetParent(Transform parent) => parent.gameObject.children.Add(gameObject);
	}

	public class MonoBehaviour : Component { }

	public class Renderer : Component { }

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject, new()
		{
			T instance = new T();
			instance.Send("Awake");
			return instance;
		}
	}

	public class Shader : Object { }

	public class Material : Object
	{
		public Shader shader;
	}

	public class Mesh : Object { }

	public class Sprite : Object { }

	public class AssetBundle : Object
	{
		string[] paths;
		readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

		public static AssetBundle LoadFromStream(Stream stream) => new AssetBundle { paths = new StreamReader(stream).ReadToEnd().Replace('\\', '/').Split('\n', StringSplitOptions.RemoveEmptyEntries) };

		public T LoadAsset<T>(string name) where T : Object, new()
		{
			// Paths match without regard to case, with '\\' taken as '/'; each asset is made, blank, on its first load.
			string path = paths.FirstOrDefault(path => path.Equals(name.Replace('\\', '/'), StringComparison.OrdinalIgnoreCase));
			return path == null ? null : (T)(assets.GetValueOrDefault(path) ?? (assets[path] = new T { name = Path.GetFileNameWithoutExtension(path) }));
		}
	}
}

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode
	{
		On
	}
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
	public struct AsyncOperationHandle<T>
	{
		internal T result;

		public T WaitForCompletion() => result;
	}
}

namespace UnityEngine.AddressableAssets
{
	public static class Addressables
	{
		public static readonly Dictionary<object, Object> gameAssets = new Dictionary<object, Object>();

		public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key) where T : Object => new AsyncOperationHandle<T> { result = gameAssets.GetValueOrDefault(key) as T };
	}
}
