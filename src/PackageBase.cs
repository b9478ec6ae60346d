using UnityEngine;
using System.Collections;
using App;

/// <summary>
/// Base for screens. Lifecycle hooks do nothing unless overridden, except pause and resume, which
/// toggle the GameObject.
/// </summary>
public class PackageBase : Controller
{
	protected bool androidBackKeyEnabled = true;

	public PackageBase() : base()
	{
	}

	/// <summary>
	/// コンストラクタ内の初期化に依存しない初期化処理をここに書く
	/// </summary>
	protected override void Awake()
	{
	}

	protected virtual void Start()
	{
	}

	protected virtual void Update()
	{
	}

	protected virtual void OnDestroy()
	{
	}

	/// <summary>
	/// シーン生成
	/// </summary>
	public virtual IEnumerator OnCreate()
	{
		yield break;
	}

	/// <summary>
	/// シーン生成（共通情報付き）
	/// </summary>
	public virtual IEnumerator OnCreate(Hashtable sceneParams)
	{
		yield break;
	}

	/// <summary>
	/// シーン開始
	/// </summary>
	public virtual void OnStart()
	{
	}
	public virtual void OnResume()
	{
		// Resume and pause just switch the whole screen object on and off. Coroutines running on
		// it stop when it is deactivated.
		this.gameObject.SetActive(true);
	}
	public virtual void OnPause()
	{
		this.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// シーン停止
	/// </summary>
	public virtual void OnStop()
	{
	}
	
	/// <summary>
	/// シーン終了
	/// </summary>
	public virtual void OnFinish()
	{
	}

	/// <summary>
	/// BGM再生
	/// </summary>
	public virtual void PlayBGM(SceneTable.SceneData data)
	{
		// Scenes with no BGM set keep whatever music is already playing.
		if (string.IsNullOrEmpty(data.bgm))
		{
			return;
		}
		SoundManager.Instance.PlayBGM("BGM_Game", data.bgm, false);
	}

	/// <summary>
	/// 画面イン演出
	/// </summary>
	public virtual IEnumerator InAnimation()
	{
		yield break;
	}

	/// <summary>
	/// 画面イン演出開始
	/// </summary>
	public virtual void OnStartInAnimation()
	{
	}

	/// <summary>
	/// 画面イン演出終了
	/// </summary>
	public virtual void OnFinishInAnimation()
	{
	}

	/// <summary>
	/// 画面アウト演出
	/// </summary>
	public virtual IEnumerator OutAnimation()
	{
		yield break;
	}

	/// <summary>
	/// 画面アウト演出開始
	/// </summary>
	public virtual void OnStartOutAnimation()
	{
	}

	/// <summary>
	/// 画面アウト演出終了
	/// </summary>
	public virtual void OnFinishOutAnimation()
	{
	}

	/// <summary>
	/// Androidの戻るキー有効
	/// </summary>
	/// <returns>true:有効 false無効</returns>
	public virtual bool AndroidBackKeyEnabled()
	{
		return this.androidBackKeyEnabled;
	}

	/// <summary>
	/// 次の日告知ポップアップ表示
	/// </summary>
	/// <returns>true:可能 false不可</returns>
	public virtual bool OnShowNextDayPopup()
	{
		// Default true lets the next-day notice popup appear on any screen that does not override
		// this.
		return true;
	}

	/// <summary>
	/// デバッグ用情報
	/// </summary>
	/// <returns>情報文字列</returns>
	public virtual string GetDebugInfo()
	{
		return string.Empty;
	}
}
