/*
 * Runs a two-button menu that switches between a make mode and a power-up mode. Initialize finds
 * both buttons by name and attaches their click handlers. Each handler turns on the chosen
 * button's On image and text, turns off its Off image, and does the reverse for the other button.
 * It then passes the matching eState value, as an int, to the callback set through ButtonCallBack.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.Gasha
{
public class EmblemMenuModule : ModuleBase {

  //列挙体
  public enum eState
  {
    /// <summary>
    /// The callback receives these as ints: Make is 1 and PowerUp is 2. None is never sent by this
    /// class.
    /// </summary>
    None = 0,
    Make,
    PowerUp,
  }
  //ボタンパス
  private const string OnBtnPath = "Image/Global/ListConfirmBtn";
  private const string OffBtnPath = "Image/Global/ListBackBtn";

  /// <summary>
  /// Optional; clicks still switch the images when no callback is set.
  /// </summary>
  private CallbackEvent_Int buttonCallBack=null;
  public CallbackEvent_Int ButtonCallBack { set { this.buttonCallBack = value; } }
  //初期化
  public override void Initialize()
  {
    base.Initialize();

    GameObject go;
    go = findObject( "MakeButton" );
    AddBtnEventListener( go, onMakeButton );
    go = findObject( "PowerUpButton" );
    AddBtnEventListener( go, onPowerUpButton );
  }

  //作成ボタンクリック
  private void onMakeButton()
  {
    // Each path must exist under this module, since every lookup result is used directly without a
    // check.
    findObject("MakeButton/OnImg/Text").GetComponent<Text>().enabled = true;
    findObject("MakeButton/OnImg").GetComponent<Image>().enabled = true;
    findObject("MakeButton/OffImg/Text").GetComponent<Text>().enabled = false;
    findObject("MakeButton/OffImg").GetComponent<Image>().enabled = false;
    findObject("PowerUpButton/OnImg/Text").GetComponent<Text>().enabled = false;
    findObject("PowerUpButton/OnImg").GetComponent<Image>().enabled = false;
    findObject("PowerUpButton/OffImg/Text").GetComponent<Text>().enabled = true;
    findObject("PowerUpButton/OffImg").GetComponent<Image>().enabled = true;

    if ( this.buttonCallBack != null )
      this.buttonCallBack( (int)eState.Make );
  }
  //強化ボタンクリック
  private void onPowerUpButton()
  {
    findObject("MakeButton/OnImg/Text").GetComponent<Text>().enabled = false;
    findObject("MakeButton/OnImg").GetComponent<Image>().enabled = false;
    findObject("MakeButton/OffImg/Text").GetComponent<Text>().enabled = true;
    findObject("MakeButton/OffImg").GetComponent<Image>().enabled = true;
    findObject("PowerUpButton/OnImg/Text").GetComponent<Text>().enabled = true;
    findObject("PowerUpButton/OnImg").GetComponent<Image>().enabled = true;
    findObject("PowerUpButton/OffImg/Text").GetComponent<Text>().enabled = false;
    findObject("PowerUpButton/OffImg").GetComponent<Image>().enabled = false;

    if (this.buttonCallBack != null)
      this.buttonCallBack((int)eState.PowerUp);
  }
}
}
