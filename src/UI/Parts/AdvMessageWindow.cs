/*
 * Drives a dialogue message window with one message text, a name plate on the left or the right,
 * and a cursor that iTween fades, scales and sways. Initialize puts everything into its hidden
 * start state. DrawRightName and DrawLeftName show one plate at a time, and DrawMessage replaces
 * the text. ShowCursor and HideCursor animate between the hidden and shown cursor, and ShowCursor
 * hands off to OnFinishShowCursor through an iTween completion callback.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Parts
{
   public class AdvMessageWindow : MonoBehaviour
   {
      /// <summary>
      /// 右側キャラクター名
      /// </summary>
      [SerializeField]
      private GameObject rightNameObj;

      /// <summary>
      /// 左側キャラクター名
      /// </summary>
      [SerializeField]
      private GameObject leftNameObj;

      /// <summary>
      /// 右側キャラクター名
      /// </summary>
      [SerializeField]
      private Text rightNameText;


      /// <summary>
      /// 左側キャラクター名
      /// </summary>
      [SerializeField]
      private Text leftNameText;

      /// <summary>
      /// メッセージ
      /// </summary>
      [SerializeField]
      private Text messageText;

      /// <summary>
      /// クリック促す矢印
      /// </summary>
      [SerializeField]
      private Image cursorImage;

      /// <summary>
      /// メッセージプロパティ
      /// </summary>
      public string Message
      {
         get
         {
            return this.messageText.text;
         }
      }

      /// <summary>
      /// Start state: both plates hidden, message empty, and the cursor transparent at scale 2 so
      /// ShowCursor can fade and shrink it in. The window is anchored at (0, -150).
      /// </summary>
      public void Initialize()
      {
         this.rightNameObj.SetActive(false);
         this.leftNameObj.SetActive(false);
         this.leftNameText.text = string.Empty;
         this.leftNameText.text = string.Empty;
         this.messageText.text = string.Empty;
         this.cursorImage.color = new Color(1f, 1f, 1f, 0f);
         this.cursorImage.transform.localScale = new Vector3(2, 2);
         this.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(0f, -150);
      }

      /// <summary>
      /// ネームプレートを非表示にする
      /// </summary>
      public void HideName()
      {
         this.rightNameObj.SetActive(false);
         this.leftNameObj.SetActive(false);
      }

      /// <summary>
      /// キャラクター名を描画(右)
      /// </summary>
      /// <param name="charaname"></param>
      public void DrawRightName(string charaname)
      {
         this.rightNameText.text = charaname;
         // A null or empty name hides the right plate, and the left plate is always hidden, so
         // only one speaker name shows.
         this.rightNameObj.SetActive(!string.IsNullOrEmpty(charaname));
         this.leftNameObj.SetActive(false);
      }

      /// <summary>
      /// キャラクター名を描画(左)
      /// </summary>
      /// <param name="charaname"></param>
      public void DrawLeftName(string charaname)
      {
         this.leftNameText.text = charaname;
         // Same as DrawRightName with the sides swapped.
         this.leftNameObj.SetActive(!string.IsNullOrEmpty(charaname));
         this.rightNameObj.SetActive(false);
      }

      /// <summary>
      /// メッセージを描画
      /// </summary>
      /// <param name="message"></param>
      public void DrawMessage(string message)
      {
         this.messageText.text = message;
      }

      /// <summary>
      /// カーソルを表示
      /// </summary>
      public void ShowCursor()
      {
         this.cursorImage.gameObject.SetActive(true);
         // Fades to white and shrinks from scale 2 to 1 over 0.3 s. When the scale tween ends,
         // iTween calls OnFinishShowCursor by name on this GameObject.
         iTween.ColorTo(this.cursorImage.gameObject, UnityEngine.Color.white, 0.3f);
         iTween.ScaleTo(this.cursorImage.gameObject,
            iTween.Hash("x", 1, "y", 1, "time", 0.3f,
            "oncomplete", "OnFinishShowCursor",
            "oncompletetarget", this.gameObject));
      }

      /// <summary>
      /// Called only by name from ShowCursor's oncomplete, so renaming it breaks that callback.
      /// </summary>
      private void OnFinishShowCursor()
      {
         // Moves the cursor a small anchored x step back and forth in an endless ping-pong loop.
         iTween.MoveBy(this.cursorImage.gameObject,
            iTween.Hash("x", -0.1f, "time", 0.3f, "looptype", iTween.LoopType.pingPong,
                       "isAnchors", true));
      }

      /// <summary>
      /// カーソルを非表示にする
      /// </summary>
      public void HideCursor()
      {
         // Reverses ShowCursor's fade and scale over 0.2 s and leaves the cursor object active.
         iTween.ColorTo(this.cursorImage.gameObject, UnityEngine.Color.clear, 0.2f);
         iTween.ScaleTo(this.cursorImage.gameObject, iTween.Hash("x", 2, "y", 2, "time", 0.2f));
      }
   }

}  //  end of UI.Parts
