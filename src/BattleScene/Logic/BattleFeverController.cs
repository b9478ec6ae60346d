/*
 * Tracks the rider count and treats exactly seven as fever mode. SetRiderCount compares the new
 * count with the stored one to find entry into or exit from fever, switches BGM and SE, tells the
 * tutorial and OnChangeFeverMode subscribers, then sends the count to the header and footer fever
 * UI. Initilize links the header's fever-loop-start event to the footer's fever animation, and
 * Release removes that link and every OnChangeFeverMode subscriber.
 */
using BattleScene.Logic;
using BattleScene.UI;
using App.Model;

namespace BattleScene.Logic
{
public class BattleFeverController : Singleton<BattleFeverController>
{
	public delegate void FeverEventHandler( bool isFeverMode );
	public event FeverEventHandler OnChangeFeverMode;
	private const float FeverSEDelayTime = 1.788f;
	/// <summary>
	/// Starts at zero, so a first SetRiderCount(7) counts as entering fever.
	/// </summary>
	private int currentRiderCount = 0;

	// 初期化
	public void Initilize()
	{
		// フィーバーループ開始時に、フィーバーを始める
		Singleton<BattleUIManager>.Instance.HeaderModule.GetSSFeverController().OnStartFeverLoopAnimation += Singleton<BattleUIManager>.Instance.FooterModule.GetSSFeverController().PlayFeverAnimation;
	}

	// 開放処理
	public void Release()
	{
		Singleton<BattleUIManager>.Instance.HeaderModule.GetSSFeverController().OnStartFeverLoopAnimation -= Singleton<BattleUIManager>.Instance.FooterModule.GetSSFeverController().PlayFeverAnimation;

		if( this.OnChangeFeverMode != null )
		{
			// Removes each subscriber one by one from the invocation list, leaving the event null.
			foreach( var d in OnChangeFeverMode.GetInvocationList() )
			{
				OnChangeFeverMode -= (FeverEventHandler)d;
			}
		}
	}

	/// <summary>
	/// ライダーの数を指定
	/// </summary>
	public void SetRiderCount( int count )
	{
		// For example 6 to 7 enters fever, 7 to 7 changes nothing, and 7 to 3 leaves it; the UI
		// gets the count in every case.
		if( this.currentRiderCount != 7 && count == 7 )
		{
			OnEnterFeverMode();
		}
		else if( this.currentRiderCount == 7 && count != 7 )
		{
			OnLeaveFeverMode();
		}
		Singleton<BattleUIManager>.Instance.HeaderModule.GetSSFeverController().SetRiderNum( count );
		Singleton<BattleUIManager>.Instance.FooterModule.GetSSFeverController().SetRiderNum( count );
		// Stored only after the comparison, since the checks above need the previous count.
		currentRiderCount = count;
	}

	/// <summary>
	/// フィーバー中かどうか、true：フィーバー中
	/// </summary>
	public bool IsFeverMode()
	{
		return currentRiderCount == 7;
	}

	/// <summary>
	/// フィーバー開始時の処理
	/// </summary>
	private void OnEnterFeverMode()
	{
		// The current BGM is stopped before the fever BGM is scheduled with the delay.
		Singleton<BattleResourceManager>.Instance.StopBGM();
		Singleton<BattleResourceManager>.Instance.PlayFeverBGM( FeverSEDelayTime );
		Singleton<BattleResourceManager>.Instance.PlaySE( BattleResourceManager.SystemAndBattleCommonSEId.BattleFever );

		// チュートリアル処理
		Singleton<BattleTutorialManager>.Instance.OnEnterFever();

		if( this.OnChangeFeverMode != null )
		{
			this.OnChangeFeverMode( true );
		}
	}

    /// <summary>
    /// フィーバー終了時の処理
    /// </summary>
    private void OnLeaveFeverMode()
    {
        App.BattleLoadedAssets battleLoadedAssets = Singleton<BattleResourceManager>.Instance.GetLoadedAssets();
		// Returns to the normal battle BGM using the cue name from the loaded battle assets.
		Singleton<BattleResourceManager>.Instance.PlayBGM( battleLoadedAssets.BgmCueName ,- 1f ); // 通常のバトルBGM

		if( this.OnChangeFeverMode != null )
		{
			this.OnChangeFeverMode( false );
		}
	}
}
}
