/*
 * Shows a damage or heal number that follows a world point on the battle canvas, scaling and
 * fading it through curves supplied by an attribute object, and removes itself once the animation
 * time has passed. SetData must be called first; Update does nothing until then. Time advances by
 * BattleGameTimeController's elapsed time, and registration with that controller is undone by
 * Remove or by OnDestroy. At Stop speed, iTween animations on the object are paused.
 */
using UnityEngine;

using UnityEngine.UI;
using BattleScene.Logic;
using App;
using BattleScene.UI;

public class UIBattleNumber : MonoBehaviour, IBattleGameTimeScalable
{
	[SerializeField]
	private Text					numText = null;
	[SerializeField]
	private Image					effectImage = null;

	private Color					numTextColor;
	private Outline					numTextOutline;
	private Color					numTextOutlineColor;
	private RectTransform			myRectTrans = null;
	private RectTransform			parentTrans = null;
	private Camera					canvasCamera = null;

	/// <summary>
	/// A world position read once in SetData; it is projected again every frame, so camera movement
	/// is followed but target movement is not.
	/// </summary>
	private Vector3					objPos;

	private AnimationCurve			scaleCurve = null;
	private AnimationCurve			alphaCurve = null;

	private float					animTime = 0.0f;

	private const float StandardFrameTime = 1f / 30f;
	private bool					paused = false;
	private float					time = 0.0f;
	private BattleGameTimeController timeController = null;
	private IUIBattleNumberTarget   target = null;
	private IUIBattleNumberAttribute attr = null;
	private bool					isInitialized = false;


	public enum DamageType
	{
		Damage,				// ダメージ
		Critical,			// クリティカル
		Heal,				// 回復
	}



	/// <summary>
	/// キャンバス上のポジションを取得.
	/// </summary>
	/// <returns></returns>
	private Vector2 GetCanvasPos()
	{
		// The projection returns a 3D value, and only x and y are used as the local canvas
		// position.
		var pos = BattleUIUtilitity.WorldToCanvasPos( objPos, this.parentTrans, this.canvasCamera, BattleManager.GetMain3DCamera() );
		return new Vector2( pos.x, pos.y );
	}

	/// <summary>
	/// 初期データの設定.
	/// </summary>
	public void SetData( IUIBattleNumberTarget target, IUIBattleNumberAttribute attr )
	{
		this.target = target;
		this.attr = attr;

		this.parentTrans = Singleton<BattleUIManager>.Instance.BattlePackageObj.transform as RectTransform;
		this.canvasCamera = Singleton<SceneManager>.Instance.UiCamera;

		this.objPos = this.target.GetNumberDisplayPos();

		this.myRectTrans = this.gameObject.GetComponent<RectTransform>();

		this.myRectTrans.localPosition = GetCanvasPos();
		this.myRectTrans.localRotation = Quaternion.identity;
		this.myRectTrans.localScale    = new Vector3( 1.0f, 1.0f, 1.0f );

		// テキスト関連
		numText.text  = attr.GetDisplayNumber().ToString();
		numText.color = attr.GetDisplayColor();

		// The base colours are saved so that Update can replace only the alpha each frame and keep
		// the original RGB.
		numTextColor = numText.color;

		numTextOutline = numText.gameObject.GetComponent<Outline>();
		numTextOutline.effectColor  = attr.GetDisplayOutlineColor();
		numTextOutlineColor = numTextOutline.effectColor;

		// 特効表示が必要か
		if( effectImage.gameObject.activeSelf != attr.IsEffective() )
		{
			effectImage.gameObject.SetActive(attr.IsEffective());

			float scale = attr.GetDisplayNumberBaseScale();
			effectImage.transform.localScale = new Vector3( scale, scale, 1.0f );
		}

		// 大きさのアニメ
		scaleCurve = attr.GetDisplayNumderAnimCurves( BattleEffect.CurveType.Scale );

		// 透明度のアニメ
		alphaCurve = attr.GetDisplayNumderAnimCurves( BattleEffect.CurveType.Alpha );

		// The start scale is taken from the curve at time 0, so the first rendered frame matches
		// the animation.
		float s = scaleCurve.Evaluate( 0 );
		numText.transform.localScale = new Vector3( s, s, 1.0f );

		// アニメ時間
		animTime = attr.GetDisplayNumberAnimTime();

		isInitialized = true;
		time = 0.0f;
		paused = false;
		this.timeController = Singleton<BattleGameTimeController>.Instance;
		this.timeController.AddScalableTarget( this );
	}
	
	/// <summary>
	/// 更新.
	/// </summary>
	private void Update()
	{
		if (!this.isInitialized)
		{
			return;
		}

		this.myRectTrans.localPosition = GetCanvasPos();
		
		// 大きさのアニメ
		float s = scaleCurve.Evaluate( time );
		numText.transform.localScale = new Vector3( s, s, 1.0f );

		// 透明度のアニメ
		float a = alphaCurve.Evaluate( time );
		// Text, outline and badge all share the alpha from one curve, so they fade together.
		numText.color        = new Color( numTextColor.r,        numTextColor.g,        numTextColor.b,        a );
		numTextOutline.effectColor = new Color( numTextOutlineColor.r, numTextOutlineColor.g, numTextOutlineColor.b, a );

		effectImage.color = new Color( effectImage.color.r, effectImage.color.g, effectImage.color.b, a );

		// Time advances after the curves are evaluated, so the first Update shows time 0; if each
		// frame adds 1/30 and animTime is 1.0, removal happens after about 30 frames.
		time += this.timeController.ElapsedTime();
		if( animTime <= time )
		{
			Remove( this.target );
		}
	}

	public void Remove( IUIBattleNumberTarget target )
	{
		// Calls for another target, and repeated calls after removal, are ignored.
		if (!this.isInitialized || this.target != target)
		{
			return;
		}
		
		if( null != Singleton<BattleGameTimeController>.CachedInstance )
		{
			Singleton<BattleGameTimeController>.CachedInstance.RemoveScalableTarget( this );
		}

		BattleResourceManager.DestoryResource( this.gameObject );

		// Clearing the flag stops Update and makes OnDestroy skip the second unregistration.
		this.isInitialized = false;
	}

	private void OnDestroy()
	{
		// Unregisters only when Remove has not already done so.
		if (this.isInitialized)
		{
			if( null != this.timeController )
			{
				this.timeController.RemoveScalableTarget( this );
				this.timeController = null;
			}

			this.isInitialized = false;
		}

		this.effectImage	= null;
		this.numText		= null;
		this.numTextOutline	= null;
		this.myRectTrans	= null;
		this.parentTrans	= null;
		this.canvasCamera	= null;
		this.target			= null;
		this.attr			= null;
	}

	#region Implementation of IBattleGameTimeScalable
	public void OnSpeedChanged( BattleGameTimeController.GameSpeedType type, float gameSpeedScale)
	{
		if (type == BattleGameTimeController.GameSpeedType.Stop )
		{
			// The paused flag keeps repeated Stop, or repeated non-Stop, notices from pausing or
			// resuming iTween twice.
			if( false == this.paused )
			{
				iTween.Pause( this.gameObject, true );
				this.paused = true;
			}
		}
		else
		{
			if( true == this.paused )
			{
				iTween.Resume( this.gameObject, true );
				this.paused = false;
			}
		}
	}
	#endregion Implementation of IBattleGameTimeScalable


	/// <summary>
	/// Supplies the number, its colours, its animation curves, the badge scale and the duration
	/// read in SetData.
	/// </summary>
	public interface IUIBattleNumberAttribute
	{
		bool IsDisposed();

		int GetDisplayNumber();
		Color GetDisplayColor();
		Color GetDisplayOutlineColor();
		AnimationCurve GetDisplayNumderAnimCurves( BattleEffect.CurveType type );
		float GetDisplayNumberBaseScale();
		float GetDisplayNumberAnimTime();

		bool IsCritical();
		bool IsEffective();
	}

	public interface IUIBattleNumberTarget
	{
		/// <summary>
		/// Read once in SetData; the number does not follow later changes to this position.
		/// </summary>
		Vector3 GetNumberDisplayPos();
	}
}
