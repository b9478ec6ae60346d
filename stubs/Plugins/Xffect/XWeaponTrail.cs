// Stand-in for the Xffect effect system (namespace Xft): XWeaponTrail, a weapon trail between two
// points. Init builds the snapshot list, the spline over it and the (empty) trail mesh object;
// each frame takes a snapshot of the two points. Nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

namespace Xft
{
	public class XWeaponTrail : MonoBehaviour
	{
		public class Element
		{
			public Vector3 PointStart;
			public Vector3 PointEnd;

			public Vector3 Pos
			{
				get { return (PointStart + PointEnd) / 2f; }
			}

			public Element(Vector3 start, Vector3 end)
			{
				PointStart = start;
				PointEnd = end;
			}
		}

		public Transform PointStart;
		public Transform PointEnd;
		public int MaxFrame = 14;
		public Color MyColor = Color.white;

		protected bool mInited;
		protected GameObject mMeshObj;
		protected float mFadeT = 1f;
		protected float mTrailWidth;
		protected List<Element> mSnapshotList = new List<Element>();
		protected Spline mSpline = new Spline();

		public void Init()
		{
			if (mInited)
			{
				return;
			}
			mTrailWidth = (PointStart.position - PointEnd.position).magnitude;
			mSnapshotList.Clear();
			mSpline.ControlPoints.Clear();
			for (int i = 0; i < MaxFrame; i++)
			{
				Element element = new Element(PointStart.position, PointEnd.position);
				mSnapshotList.Add(element);
				mSpline.AddControlPoint(element.Pos, element.PointEnd - element.PointStart);
			}
			mMeshObj = new GameObject("_XWeaponTrailMesh: " + gameObject.name);
			mMeshObj.layer = gameObject.layer;
			mMeshObj.SetActive(true);
			MeshFilter meshFilter = mMeshObj.AddComponent<MeshFilter>();
			mMeshObj.AddComponent<MeshRenderer>();
			meshFilter.sharedMesh = new Mesh();
			mInited = true;
		}

		private void LateUpdate()
		{
			if (!mInited || PointStart == null || PointEnd == null || mSnapshotList.Count == 0)
			{
				return;
			}
			// The newest snapshot goes last; the oldest drops out.
			for (int i = 0; i < mSnapshotList.Count - 1; i++)
			{
				mSnapshotList[i].PointStart = mSnapshotList[i + 1].PointStart;
				mSnapshotList[i].PointEnd = mSnapshotList[i + 1].PointEnd;
			}
			Element last = mSnapshotList[mSnapshotList.Count - 1];
			last.PointStart = PointStart.position;
			last.PointEnd = PointEnd.position;
			for (int i = 0; i < mSnapshotList.Count; i++)
			{
				mSpline.ControlPoints[i].Position = mSnapshotList[i].Pos;
				mSpline.ControlPoints[i].Normal = mSnapshotList[i].PointEnd - mSnapshotList[i].PointStart;
			}
		}
	}

	public class SplineControlPoint
	{
		public Vector3 Position;
		public Vector3 Normal;
	}

	public class Spline
	{
		public readonly List<SplineControlPoint> ControlPoints = new List<SplineControlPoint>();

		public SplineControlPoint AddControlPoint(Vector3 pos, Vector3 up)
		{
			SplineControlPoint point = new SplineControlPoint { Position = pos, Normal = up };
			ControlPoints.Add(point);
			return point;
		}
	}
}
