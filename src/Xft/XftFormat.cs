using UnityEngine;
using System;

namespace Xft
{
	///input class
	public enum COLLITION_TYPE
	{
		/// <summary>
		/// Collision shape used by particles.
		/// </summary>
		Sphere = 0,
		CollisionLayer = 1,
		Plane = 2
	}

	public enum WRAP_TYPE
	{
		/// <summary>
		/// CLAMP holds the last value, LOOP restarts and REVERSE runs back and forth.
		/// </summary>
		CLAMP = 0,
		LOOP = 1,
		REVERSE = 2
	}

	public enum AFFECTORTYPE
	{
		/// <summary>
		/// The explicit numbers are serialized in effect data, so add new affectors at the end
		/// only.
		/// </summary>
		RotateAffector = 0,
		UVAffector = 1,
		UVRotAffector = 2,
		ScaleAffector = 3,
		ColorAffector = 4,
		GravityAffector = 5,
		BombAffector = 6,
		AirFieldAffector = 7,
		JetAffector = 8,
		VortexAffector = 9,
		TurbulenceAffector = 10,
		DragAffector = 11,
		SineAffector = 12,
		UVScaleAffector = 13
	}

	public enum BOMBTYPE
	{
		/// <summary>
		/// Shape of the explosion force.
		/// </summary>
		Planar = 0,
		Spherical = 1,
		Cylindrical = 2
	}

	public enum BOMBDECAYTYPE
	{
		/// <summary>
		/// How the force falls off with distance.
		/// </summary>
		None = 0,
		Linear = 1,
		Exponential = 2
	}


	public enum ORIPOINT
	{
		/// <summary>
		/// Anchor point of the sprite; serialized by value.
		/// </summary>
		CENTER = 0,
		LEFT_UP = 1,
		LEFT_BOTTOM = 2,
		RIGHT_BOTTOM = 3,
		RIGHT_UP = 4,
		BOTTOM_CENTER = 5,
		TOP_CENTER = 6,
		LEFT_CENTER = 7,
		RIGHT_CENTER = 8
	}

	//the type of grad change ,can be constant or gradient 
	public enum COLOR_CHANGE_TYPE
	{
		/// <summary>
		/// Constant uses a single color; Gradient samples over time as set by COLOR_GRADUAL_TYPE.
		/// </summary>
		Constant = 0,
		Gradient

	}

	//the curve type in the Gradient mode , can be clamp,loop,pingpong
	public enum COLOR_GRADUAL_TYPE
	{
		CLAMP = 0,
		LOOP,
		REVERSE,
		CURVE
	}

	public enum UVTYPE
	{
		/// <summary>
		/// How the texture coordinates animate.
		/// </summary>
		None = 0,
		TextureSheetAnimation = 1,
		UVScroll = 2,
		UVScale = 3
	}

	public enum UV_STRETCH
	{
		Vertical = 0,
		Horizontal
	}

	public enum EMITTYPE
	{
		/// <summary>
		/// Shape the particles emit from; serialized by value.
		/// </summary>
		POINT = 0,
		BOX = 1,
		SPHERE = 2,
		CIRCLE = 3,
		LINE = 4,
		Mesh = 5,
		Spline = 6,
	}

	public enum DIRECTION_TYPE
	{
		Planar = 0,
		Cone,
		Sphere,
		Cylindrical,
		Spline,
	}

	public enum MESHEMIT_TYPE
	{
		/// <summary>
		/// ByVertex spawns particles at mesh vertices; ByTriangle spawns them on faces.
		/// </summary>
		ByVertex = 0, //依顶点发射
		ByTriangle,  //依三角面发射
	}

	public enum EEmitSplinePos
	{
		/// <summary>
		/// StartPoint uses the first control point, Random a random point along the normalized
		/// length, Uniformly spreads particles evenly.
		/// </summary>
		StartPoint = 0,	//发射点为spline的第一个控制点
		Random = 1,		//依据spline进行归一化后的长度进行随机，随机粒子为spline的一个点
		Uniformly= 2, //生成的粒子均匀分布在spline上
	}

	public enum EEmitWay
	{
		/// <summary>
		/// Whether emission is driven by time, by distance moved, or by a curve.
		/// </summary>
		ByRate = 0,
		ByDistance = 1,
		ByCurve =2,
	}

	public enum RENDER_TYPE
	{
		/// <summary>
		/// How particles are drawn.
		/// </summary>
		Sprite = 0,
		RibbonTrail = 1,
		Cone,
		CustomMesh,
		Rope,
		SphericalBillboard,
		SplineTrail,
	}

	//Curve,Curve01 can be switch each other in the editor
	public enum RSTYPE
	{
		/// <summary>
		/// CURVE and CURVE01 can be switched between each other in the editor.
		/// </summary>
		NONE = 0,
		SIMPLE,
		CURVE,
		CURVE01,
		RANDOM
	}

	public enum MAGTYPE
	{
		Fixed = 0,
		/// <summary>
		/// Kept only so existing serialized values still map to it; use MagCurve instead.
		/// </summary>
		Curve_OBSOLETE,	//  Use MagCurve  instead
		Curve01,
	}

	public enum STYPE
	{
		/// <summary>
		/// Billboard orientation for sprites.
		/// </summary>
		BILLBOARD = 0,
		BILLBOARD_SELF,
		XY,
		BILLBOARD_Y
	}

	public enum XftEventType
	{
		/// <summary>
		/// Events fired by an effect; the order sets the values, so append new ones.
		/// </summary>
		CameraShake = 0,		// カメラシェイク
		Sound,					// SE再生
		Light,					// ライト
		CameraRadialBlur,		// カメラに放射状ブラー
		CameraGlow,				// カメラにグロー
		CameraRadialBlurMask,	// カメラに放射状ブラー　マスク
		CameraColorInverse,		// カメラにカラー反転
		TimeScale,				// タイムスケール
	}

	public enum XEventType
	{
		/// <summary>
		/// Simpler set in which the separate camera events are merged into CameraEffect.
		/// </summary>
		CameraShake = 0,		// カメラシェイク
		Sound,					// SE再生
		Light,					// ライト
		CameraEffect,			// カメラエフェクト
		TimeScale,				// タイムスケール
	}

	public enum GAFTTYPE
	{
		/// <summary>
		/// Planar pushes in one direction; Spherical pushes outward over an area.
		/// </summary>
		Planar = 0,	//develop the force as one direction
		Spherical //develop the force as a sphere area

	}

	public enum DRAGTYPE
	{
		LinearDrag = 0,
		NewtonDrag,
	}

	public enum XCameraShakeType
	{
		Spring = 0,
		Curve,
	}

	/// <summary>
	/// Pixel rectangle of one frame; ushort limits each field to 0 to 65535.
	/// </summary>
	public struct EanFrame
	{
		public ushort X;
		public ushort Y;
		public ushort Width;
		public ushort Height;
	}
}
