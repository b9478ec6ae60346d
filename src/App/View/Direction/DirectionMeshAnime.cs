/*
 * A subclass of Effect.MeshAnime that adds no members.
 */
using UnityEngine;

namespace App.View.Direction
{
	/// <summary>
	/// Exists so the base class can be attached under this namespace.
	/// </summary>
	public class DirectionMeshAnime : Effect.MeshAnime
	{
	}
}
