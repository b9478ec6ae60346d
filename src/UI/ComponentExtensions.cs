using System;
using UnityEngine;

namespace UI
{
	/// <summary>
	/// Null-safe access to serialized references that a prefab may leave unset: the action runs only
	/// when the component or object is there (Unity's null check, so destroyed objects count as
	/// missing).
	/// </summary>
	public static class ComponentExtensions
	{
		public static void SafeGetComponent<T>(this T component, Action<T> action) where T : Component
		{
			if (component != null)
			{
				action(component);
			}
		}

		public static void SafeGetGameObject(this Component component, Action<GameObject> action)
		{
			if (component != null)
			{
				action(component.gameObject);
			}
		}

		public static void SafeGetGameObject(this GameObject gameObject, Action<GameObject> action)
		{
			if (gameObject != null)
			{
				action(gameObject);
			}
		}
	}
}
