/*
 * Renders a sprite into a new Texture2D by showing it in a UI Image, pointing a dedicated camera
 * at a temporary RenderTexture sized to the sprite, and copying those pixels back with ReadPixels.
 * CaptchaRoutine does this as a coroutine that waits one frame and stores the result in Tex.
 * Captcha does the same work in a single call and returns the texture. Both leave the camera
 * disabled and its target cleared afterwards.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace App {

    public class CaptchaTexture : MonoBehaviour {

        /// <summary>
        /// Kept disabled between captures; its output goes to the temporary RenderTexture only
        /// while a capture runs.
        /// </summary>
        [SerializeField]
        Camera captchaCamera;
        [SerializeField]
        Image image;

        RenderTexture renderTexture;
        /// <summary>
        /// Null until CaptchaRoutine has finished, so read it only after the coroutine completes.
        /// </summary>
        public Texture2D Tex {
            get; private set;
        }
        /// <summary>
        /// Loads the prefab from Resources and returns its CaptchaTexture component from the new
        /// instance.
        /// </summary>
        public static CaptchaTexture Create() {
            var obj = UnityEngine.Resources.Load<GameObject>("Prefab/UI/CaptchaTexture");
            var go = Object.Instantiate(obj);
            return go.GetComponent<CaptchaTexture>();
        }
        void Awake() {
            // Captchaを取得するまでは、カメラは無効化しておく
            captchaCamera.enabled = false;
        }

        /// <summary>
        /// カメラに写ったスプライトのテクスチャを撮る
        /// </summary>
        public IEnumerator CaptchaRoutine(Sprite sprite) {
            image.sprite = sprite;            // カプチャを行うスプライトを指定
            image.SetNativeSize();          // カプチャを行うスプライトの大きさをイメージの大きさに合わせる
            // （イメージの大きさがスプライトの大きさと合っていないと、スプライトがぼやけた感じになる）

            // スプライトをテクスチャに焼き付ける
            var rTex = new RenderTexture(
                (int)sprite.rect.width, (int)sprite.rect.height, 0, RenderTextureFormat.ARGB32);
            captchaCamera.targetTexture = rTex; // カメラのターゲットを指定
            captchaCamera.enabled = true;       // カメラを有効化
            // Waits one frame between enabling the camera and rendering; Captcha renders without
            // this wait.
            yield return 0;
            captchaCamera.Render();             // カメラを描画（スプライトがt_rTargetに描画される）
            RenderTexture.active = rTex;        // アクティブなt_rTargetを選択
            // A 128x64 sprite rect gives a 128x64 RenderTexture and texture. A fractional width
            // such as 100.7 is truncated to 100 by the int cast.
            var tex = new Texture2D(rTex.width, rTex.height, TextureFormat.ARGB32, false);
            // ReadPixels copies from RenderTexture.active, so the assignment above must come
            // first.
            tex.ReadPixels(new Rect(0.0f, 0.0f, rTex.width, rTex.height), 0, 0);    // t_rTargetを読み込む
            tex.Apply();     // テクスチャを適用する
            captchaCamera.enabled = false;      // カメラを無効化
            RenderTexture.active = null;        // 描画先を元に戻しておく
            captchaCamera.targetTexture = null;
            rTex.Release();   // スプライト画像描画用につくったRenderTextureを解放
            Tex = tex;
        }

        /// <summary>
        /// Unlike CaptchaRoutine, it also destroys the RenderTexture and returns the texture
        /// directly instead of setting Tex.
        /// </summary>
        public Texture2D Captcha(Sprite sprite) {
            image.sprite = sprite;            // カプチャを行うスプライトを指定
            image.SetNativeSize();          // カプチャを行うスプライトの大きさをイメージの大きさに合わせる
                                            // （イメージの大きさがスプライトの大きさと合っていないと、スプライトがぼやけた感じになる）

            // スプライトをテクスチャに焼き付ける
            var rTex = new RenderTexture(
                (int)sprite.rect.width, (int)sprite.rect.height, 0, RenderTextureFormat.ARGB32);
            captchaCamera.targetTexture = rTex; // カメラのターゲットを指定
            captchaCamera.enabled = true;       // カメラを有効化
            captchaCamera.Render();             // カメラを描画（スプライトがt_rTargetに描画される）
            RenderTexture.active = rTex;        // アクティブなt_rTargetを選択
            var tex = new Texture2D(rTex.width, rTex.height, TextureFormat.ARGB32, false);
            tex.ReadPixels(new Rect(0.0f, 0.0f, rTex.width, rTex.height), 0, 0);    // t_rTargetを読み込む
            tex.Apply();     // テクスチャを適用する
            captchaCamera.enabled = false;      // カメラを無効化
            RenderTexture.active = null;        // 描画先を元に戻しておく
            captchaCamera.targetTexture = null;
            rTex.Release();   // スプライト画像描画用につくったRenderTextureを解放
            Destroy(rTex);

            return tex;
        }
    }
}
