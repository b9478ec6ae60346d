/*
 * Animates this object for screen transitions with iTween. Slide tweens its anchored x position.
 * The Fade methods tween a value from one alpha to another and write it into the RawImage through
 * UpdateImageAlphaCallback, with FadeIn going 0 to 1 and FadeOut 1 to 0. Callers can forward
 * completion as a method name on a target GameObject and, separately, pass an Action as
 * oncompleteparams.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

namespace UI.TransitionEffect
{
   public class RawImageTransitionEffect : MonoBehaviour
   {
      [SerializeField]
      private RawImage rawimage;

      /// <summary>
      /// イメージスライドアニメーション
      /// </summary>
      public void Slide(float moveX, float time, string onComplete = null, GameObject onCompletetarget = null, Action onCompleteParams = null)
      {
         Hashtable param = iTween.Hash(
            "x", moveX, "time", time, "easetype", iTween.EaseType.easeOutExpo,
            "isAnchors", true
         );

         // A completion callback is added only when both the method name and its target are given;
         // either one alone is ignored.
         if (onComplete != null && onCompletetarget != null)
         {
            param["oncomplete"] = onComplete;
            param["oncompletetarget"] = onCompletetarget;
         }

         if(onCompleteParams != null)
         {
            param["oncompleteparams"] = onCompleteParams;
         }

         iTween.MoveTo(this.gameObject, param);
      }

      /// <summary>
      /// イメージフェードインアニメーション
      /// </summary>
      public void FadeIn(string time, string onComplete = null, GameObject onCompletetarget = null, Action onCompleteParams = null)
      {
         this.Fade(time, 0f, 1f, onComplete, onCompletetarget, onCompleteParams);
      }

      /// <summary>
      /// イメージフェードアウトアニメーション
      /// </summary>
      public void FadeOut(string time, string onComplete = null, GameObject onCompletetarget = null, Action onCompleteParams = null)
      {
         this.Fade(time, 1f, 0f, onComplete, onCompletetarget, onCompleteParams);
      }

      /// <summary>
      /// イメージフェードアニメーション
      /// </summary>
      public void Fade(string time, float alphaFrom, float alphaTo, string onComplete = null, GameObject onCompletetarget = null, Action onCompleteParams = null)
      {
         var _time = 0f;
         // time is a string in milliseconds: "500" parses to 500 and the tween runs for 0.5 s. A
         // string that fails to parse logs an error and starts no tween.
         if(float.TryParse(time, out _time) == false)
         {
            Debug.LogError("parse float failed.");
            return;
         }
         // iTween calls UpdateImageAlphaCallback by name on this GameObject every frame with the
         // current value.
         var param = iTween.Hash(
            "from", alphaFrom, "to", alphaTo,
            "time", _time / 1000f,
            "onupdatetarget", this.gameObject,
            "onupdate", "UpdateImageAlphaCallback"
         );

         if (onComplete != null && onCompletetarget != null)
         {
            param["oncomplete"] = onComplete;
            param["oncompletetarget"] = onCompletetarget;
         }

         if (onCompleteParams != null)
         {
            param["oncompleteparams"] = onCompleteParams;
         }
         iTween.ValueTo(this.gameObject, param);
      }

      /// <summary>
      /// アルファ値を更新するコールバック
      /// </summary>
      /// <param name="alpha"></param>
      protected void UpdateImageAlphaCallback(float alpha)
      {
         // Keeps the current RGB and replaces only the alpha.
         var color = this.rawimage.color;
         this.rawimage.color = new UnityEngine.Color(
            color.r,
            color.g,
            color.b,
            alpha
         );
      }

   }

} //  end of UI.TransitionEffect
