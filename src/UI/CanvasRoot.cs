/*
 * Holds inspector references to a canvas, its scaler and a controller.
 */
using UnityEngine;
using UnityEngine.UI;

using App.Util;

namespace UI
{
	public class CanvasRoot : MonoBehaviour
	{
		public Canvas canvas;
		public CanvasScaler scaler;
		public Controller controller;
	}
}
