/*
 * Turns the scene's main camera on or off, looking it up once and caching it for later calls.
 */
using UnityEngine;
namespace App
{
	namespace Util
	{
		public class MainCamera
		{
			protected static Camera mainCamera;
			public static void Switch(bool isOn)
			{
				if (MainCamera.mainCamera == null)
				{
					MainCamera.mainCamera = Camera.main;
				}
				MainCamera.mainCamera.enabled = isOn;
			}
		}
	}
}
