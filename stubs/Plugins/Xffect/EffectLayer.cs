// Stand-in for the Xffect effect system (namespace Xft): EffectLayer, one emitter of an effect,
// with its settings (start time, emit rate, colour), its live nodes and its vertex pool. Nothing is
// emitted or drawn.
using UnityEngine;

namespace Xft
{
	public class EffectLayer : MonoBehaviour
	{
		public float StartTime;
		public float EmitRate = 20f;
		public Color Color1 = Color.white;

		public EffectNode[] ActiveENodes = new EffectNode[0];
		public VertexPool Vertexpool;

		private float emitRateAtStart = -1f;

		public bool Emitting { get; private set; }

		public void Reset()
		{
			if (emitRateAtStart >= 0f)
			{
				EmitRate = emitRateAtStart;
			}
			Emitting = true;
		}

		public void StopEmit()
		{
			if (emitRateAtStart < 0f)
			{
				emitRateAtStart = EmitRate;
			}
			Emitting = false;
		}
	}

	/// <summary>One live particle of a layer.</summary>
	public class EffectNode
	{
		public Color Color = Color.white;
		public Color StartColor = Color.white;
	}

	/// <summary>The vertices a layer draws with; LateUpdate hands them to the mesh.</summary>
	public class VertexPool
	{
		public Vector3[] Vertices = new Vector3[0];
		public Mesh Mesh;

		public void LateUpdate()
		{
			if (Mesh != null)
			{
				Mesh.vertices = Vertices;
			}
		}
	}
}
