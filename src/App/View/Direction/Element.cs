/*
 * Serializable entry pairing a texture with integer placement and size.
 */
using System;
using UnityEngine;

namespace App.View.Direction
{
	[Serializable]
	public class Element
	{
		public Texture2D texture;

		public int top;
		public int left;
		public int imageSizeX;
		public int imageSizeY;
	}
}
