/*
 * Runs visual-novel script commands on a Unity UI stage that holds backgrounds, characters, an
 * object image, fade overlays, a message window, sound, screen shake and SpriteStudio effects.
 * Play starts PlayRoutine, which picks the handler by name ("Cmd" plus the command name), waits
 * while the stage is paused, then reports completion through the command's onFinishCommand.
 * Handlers share state: CmdLoadResource fills the dl fields and cue names, and later commands such
 * as CmdBgFade, CmdCharaAppear, CmdObjFadein, CmdBgmPlay, CmdSePlay and CmdEffectPlay read from
 * them. Initialize has to run first because it sizes the downloaded-texture arrays and registers
 * each serialized image's transition effect. The front overlay must be passed to SetFadeFrontImage
 * and registered with AddRawImageFadeTransitionEffect before front fades or Blackout, because
 * those look it up in the effect dictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using SmokeTest;
using UI.TransitionEffect;

namespace UI.Module.Adv
{
    /// <summary>
    /// ADVパートの背景、キャラクター、メッセージウィンドウなどを管理するステージモジュール。
    /// </summary>
    public class AdvStageModule : ModuleBase
    {
        /// <summary>
        /// Horizontal offset where characters sit off screen. Slide type "0" uses +960 and type "1"
        /// uses -960, both for appearing and exiting.
        /// </summary>
        private const float CharaHideX = 960f;
        /// <summary>
        /// Delay between message chunks in CmdMessage, so at most 20 chunks are drawn per second.
        /// </summary>
        private const float MessageFrameSec = 0.05f;

        /// <summary>
        /// ログに記録するときのイベントハンドラ
        /// </summary>
        /// <remarks>
        /// 第一引数：キャラ名、第二引数：メッセージ
        /// </remarks>
        public Action<string, string> onAddMessageLog;

        /// <summary>
        /// システムコールバックのイベントハンドラ。
        /// </summary>
        public Func<AdvCommand, IEnumerator> onSystemCallback;

        #region SerializeField Property
        /// <summary>
        /// フェード用画像
        /// </summary>
        [SerializeField]
        private RawImage fadeImage;

        /// <summary>
        /// 背景画像
        /// </summary>
        [SerializeField]
        private List<RawImage> backgroundImages;

        /// <summary>
        /// キャラクター画像
        /// </summary>
        [SerializeField]
        private List<RawImage> characterImages;

        /// <summary>
        /// 表情スプライト
        /// </summary>
        [SerializeField]
        private List<Sprite> emoticonSprites;

        /// <summary>
        /// オブジェクト画像
        /// </summary>
        [SerializeField]
        private RawImage objectImage;

        /// <summary>
        /// メッセージウィンドウ
        /// </summary>
        [SerializeField]
        private Parts.AdvMessageWindow messageWindow;

        /// <summary>
        /// スプライトスタジオ親
        /// </summary>
        [SerializeField]
        private GameObject spriteStudioRoot;
        #endregion SerializeField Property

        /// <summary>
        /// Overlay supplied from outside through SetFadeFrontImage. It is not in the serialized
        /// lists, so InitRawImageFadeTransitionEffect does not register it.
        /// </summary>
        private RawImage fadeFrontImage;

        /// <summary>
        /// ADX data for the BGM cue sheet last named by a "bgm" load. CmdLoadResource compares its
        /// CueSheetName to decide whether a download is needed.
        /// </summary>
        private App.AdxPlayData dlBgm;

        /// <summary>
        /// Cue part of the last "bgm" load argument. CmdBgmPlay plays this cue from dlBgm.
        /// </summary>
        private string bgmCueName;

        /// <summary>
        /// ADX data for the SE cue sheet last named by an "se" load. It is reused when the same
        /// sheet is requested again.
        /// </summary>
        private App.AdxPlayData dlSe;

        /// <summary>
        /// Cue part of the last "se" load argument, played by CmdSePlay.
        /// </summary>
        private string seCueName;

        /// <summary>
        /// One slot per background image, indexed by channel number. "bg" loads fill it and
        /// LoadBackground reads it.
        /// </summary>
        private Texture[] dlBgSprites;

        /// <summary>
        /// Has one more slot than there are character images. Load places therefore accept 0 to
        /// Count, while display places accepted by GetCharacter stop at Count-1.
        /// </summary>
        private Texture[] dlCharaSprites;

        /// <summary>
        /// Only one object texture is held. Each "obj" load replaces it, and CmdObjFadein shows it.
        /// </summary>
        private Texture dlObjSprite;

        /// <summary>
        /// Last downloaded effect prefab. CmdEffectPlay instantiates it only for effect names it
        /// has not seen before.
        /// </summary>
        private GameObject dlEffectPrefab;

        /// <summary>
        /// スクリプト停止中か
        /// </summary>
        private bool isWait;

        /// <summary>
        /// ログ表示中か
        /// </summary>
        private bool isLogActive;

        /// <summary>
        /// レンダーテクスチャトランジションエフェクトのキャッシュ
        /// </summary>
        protected Dictionary<RawImage, RawImageTransitionEffect> RawImageTransitionEffects = new Dictionary<RawImage, RawImageTransitionEffect>();
        
        /// <summary>
        /// スプライトスタジオのルートスクリプトのキャッシュ
        /// </summary>
        private Dictionary<string, Script_SpriteStudio_Root> ssRootScripts = new Dictionary<string, Script_SpriteStudio_Root>();

        /// <summary>
        /// ストップフラグ
        /// </summary>
        public bool IsStop
        {
            // PlayRoutine and CmdMessage poll this every frame, so either flag alone is enough to
            // hold the script.
            get
            {
                return this.isWait || this.isLogActive;
            }
        }

        /// <summary>
        /// 初期化関数。
        /// </summary>
        public override void Initialize()
        {
            // Guards against a second run, which would call Dictionary.Add again for the same
            // images and throw on the duplicate keys.
            if (this.IsInitialize)
            {
                return;
            }
            base.Initialize();

            foreach (var image in this.backgroundImages)
            {
                image.enabled = false;
                image.material.renderQueue = 1000;
            }
            // One downloaded-texture slot per background image, so a background channel number is
            // also its slot index.
            dlBgSprites = new Texture[backgroundImages.Count];

            foreach (var chara in this.characterImages)
            {
                chara.enabled = false;
            }
            // The extra slot lets a texture be loaded into index Count even though no character
            // image has that index.
            dlCharaSprites = new Texture[characterImages.Count + 1];

            this.objectImage.enabled = false;

            this.messageWindow.Initialize();

            // Registers the effects after the images are set up. A RawImage that appears twice
            // across the serialized fields would make Add throw here.
            InitRawImageFadeTransitionEffect();
        }

        /// <summary>
        /// Raw imageのフェードトランジションエフェクトを初期化
        /// </summary>
        protected void InitRawImageFadeTransitionEffect()
        {
            // Builds the list in this order: fade image, object image, every background, then
            // every character.
            var targets =
                new List<RawImage>() { fadeImage,objectImage }
                .Concat(backgroundImages)
                .Concat(characterImages);
            foreach (var t in targets)
            {
                // The stored value is whatever GetComponent returns, so an image without the
                // component maps to null and later fade calls on it fail.
                RawImageTransitionEffects.Add(t, t.gameObject.GetComponent<RawImageTransitionEffect>());
            }
        }

        /// <summary>
        /// Raw Imageのフェードトランジションエフェクトを追加
        /// </summary>
        public void AddRawImageFadeTransitionEffect(RawImage target)
        {
            // Safe to call repeatedly for the same image. Only images missing from the dictionary
            // get added, such as the front fade overlay.
            if (!RawImageTransitionEffects.ContainsKey(target))
            {
                RawImageTransitionEffects.Add(target, target.gameObject.GetComponent<RawImageTransitionEffect>());
            }
        }

        /// <summary>
        /// ダウンロード素材を解放。
        /// </summary>
        public void ReleaseDl()
        {
            // Drops the references to all downloaded assets. The cached SpriteStudio instances in
            // ssRootScripts stay.
            this.dlBgm = null;
            this.dlSe = null;
            // With the arrays null, SetDlBackground and SetDlCharacter return false. Within this
            // class only Initialize allocates the arrays.
            this.dlBgSprites = null;
            this.dlCharaSprites = null;
            this.dlObjSprite = null;
            this.dlEffectPrefab = null;
        }

        /// <summary>
        /// フェード用画像を設定する。
        /// </summary>
        /// <param name="image">セットするイメージ</param>
        public void SetFadeFrontImage(RawImage image)
        {
            // The overlay is kept hidden until CmdFrontFadein or Blackout activates it.
            this.fadeFrontImage = image;
            this.fadeFrontImage.gameObject.SetActive(false);
        }

        /// <summary>
        /// 表示アニメーションを行うコルーチン
        /// </summary>
        /// <returns>コルーチン</returns>
        protected override IEnumerator ShowAnimation()
        {
            // The message window slides up to anchored y 0 over 0.3 s with an overshooting ease.
            // The tween runs on its own while the base animation is awaited.
            iTween.MoveTo(this.messageWindow.gameObject, iTween.Hash("y", 0.0f, "time", 0.3f, "easetype", iTween.EaseType.easeOutBack, "isAnchors", true));
            yield return this.StartCoroutine(base.ShowAnimation());
        }

        /// <summary>
        /// 非表示アニメーションを行うコルーチン
        /// </summary>
        /// <returns>コルーチン</returns>
        protected override IEnumerator HideAnimation()
        {
            // The window slides down to anchored y -300 over 0.5 s while the base hide animation
            // runs.
            iTween.MoveTo(this.messageWindow.gameObject, iTween.Hash("y", -300.0f, "time", 0.5f, "isAnchors", true));
            yield return this.StartCoroutine(base.HideAnimation());
        }

        /// <summary>
        /// 一時停止を行う
        /// </summary>
        /// <param name="b">一時停止させることが有効か</param>
        public void Wait(bool b)
        {
            this.isWait = b;
        }

        /// <summary>
        /// ログの一時停止を行う
        /// </summary>
        /// <param name="b">一時停止させることが有効か</param>
        public void LogActive(bool b)
        {
            this.isLogActive = b;
        }

        /// <summary>
        /// ADVスクリプトを再生する。
        /// </summary>
        /// <param name="command">実行するコマンド</param>
        public void Play(AdvCommand command)
        {
            // Fire-and-forget. Callers learn that the command finished only through
            // command.onFinishCommand.
            this.StartCoroutine(this.PlayRoutine(command));
        }

        /// <summary>
        /// ADVスクリプトを再生するコルーチン
        /// </summary>
        /// <param name="command">実行するコマンド</param>
        private IEnumerator PlayRoutine(AdvCommand command)
        {
            // Starts the handler by name with the command as its single argument. For example,
            // command name "BgFade" runs CmdBgFade. Renaming any Cmd method changes which script
            // command reaches it.
            yield return this.StartCoroutine(string.Format("Cmd{0}", command.Command), command);

            // Even after the handler finishes, completion is held while Wait or the log view has
            // the stage paused.
            while (this.IsStop)
            {
                yield return new WaitForEndOfFrame();
            }

            // Reached only if the coroutine is not stopped. Skip calls StopAllCoroutines, so a
            // skipped command never reports completion here.
            if (command.onFinishCommand != null) {
                command.onFinishCommand(command);
            }
        }

        // DLした背景スプライトを設定する
        private bool SetDlBackground(string channel, Texture sprite)
        {
            // Null only after ReleaseDl. In that case the sprite is dropped and false is returned.
            if (dlBgSprites == null)
            {
                return false;
            }

            var index = 0;
            // For example, with three backgrounds, channel "2" stores into slot 2, while "3" or
            // "x" logs an error and stores nothing.
            if (!TryParseDlBackgroundChannel(channel, out index))
            {
                return false;
            }
            dlBgSprites[index] = sprite;

            return true;
        }

        // DLした背景スプライトを取得する
        private Texture GetDlBackground(string channel)
        {
            var index = 0;
            if (!TryParseDlBackgroundChannel(channel, out index))
            {
                return null;
            }

            // Returns null when nothing has been loaded into that slot, which gives the background
            // image a null texture.
            return dlBgSprites[index];
        }

        // 背景チャンネルのパース結果取得
        private bool TryParseDlBackgroundChannel(string channel, out int index) {
            // Non-numeric channels are rejected with a logged error. Only the upper bound is
            // checked after that.
            if (!int.TryParse(channel, out index))
            {
                Debug.LogError("background channel parse failed.");
                return false;
            }
            // The upper limit is the array length, which equals the number of background images.
            if (index >= dlBgSprites.Length)
            {
                Debug.LogErrorFormat("invalid background index:{0}.", index);
                return false;
            }
            return true;
        }

        // "255","128","0" 形式の RGB (0-255) のパース結果取得
        private bool TryParseRGBString(string rStr, string gStr, string bStr, out Color color)
        {
            // byte.TryParse rejects anything outside 0-255, such as "256" or "-1". The output is
            // then black and false is returned.
            byte r, g, b;
            if (!byte.TryParse(rStr, out r) || !byte.TryParse(gStr, out g) || !byte.TryParse(bStr, out b))
            {
                Debug.LogErrorFormat("rgb parse failed:{0},{1},{2}.", rStr, gStr, bStr);
                color = Color.black;
                return false;
            }
            // For example, "255","128","0" gives (1.0, about 0.502, 0.0) with alpha 1. The fade
            // callers then reset alpha to 0 themselves.
            color = new Color(r / 255f, g / 255f, b / 255f, 1.0f);
            return true;
        }

        // render textureの背景を設定して返す
        private RawImage LoadBackground(string channel)
        {
            var num = 0;
            // The channel is parsed separately from the texture lookup, so a bad channel logs
            // twice: once here and once in TryParseDlBackgroundChannel.
            if (!int.TryParse(channel, out num))
            {
                Debug.LogErrorFormat("channel parse error.channel:{0}.", channel);
                return null;
            }
            
            // A channel beyond the background list logs and yields null.
            if (num >= this.backgroundImages.Count)
            {
                Debug.LogError("channel out of range.");
                return null;
            }

            var image = this.backgroundImages[num];
            // The image takes the downloaded texture stored under the same channel number and is
            // enabled at once.
            image.texture = GetDlBackground(channel);
            image.enabled = true;
            return image;
        }

        // DLしたキャラクタースプライトを設定する
        private bool SetDlCharacter(string place, Texture sprite)
        {
            // Refuses the store after ReleaseDl, when the array is null.
            if (dlCharaSprites == null)
            {
                return false;
            }
            var index = 0;
            // The place is a slot index into dlCharaSprites, which can be up to
            // characterImages.Count.
            if (!TryParseDlCharacterPlace(place, out index))
            {
                return false;
            }
            dlCharaSprites[index] = sprite;

            return true;
        }

        // DLしたキャラクタースプライトを取得
        private Texture GetDlCharacter(string place)
        {
            // Returns null for an unparsable or too-large place, leaving the character image
            // without a texture.
            var index = 0;
            if (!TryParseDlCharacterPlace(place, out index)) {
                return null;
            }

            return dlCharaSprites[index];
        }

        /// <summary>
        /// キャラクター配置インデックスのパース取得
        /// </summary>
        /// <param name="place">配置</param>
        /// <param name="index">配置インデックス</param>
        /// <returns></returns>
        private bool TryParseDlCharacterPlace(string place, out int index)
        {
            // Non-numeric places fail with a logged error.
            if (!int.TryParse(place, out index))
            {
                Debug.LogError("character place parse failed.");
                return false;
            }

            // With three character images the array length is 4, so "3" is accepted and "4" is
            // rejected.
            if (index >= dlCharaSprites.Length)
            {
                Debug.LogErrorFormat("invalid chara index:{0}.", index);
                return false;
            }

            return true;
        }

        // キャラクター画像を置く
        private RawImage LoadCharacter(string place, string loadPlace)
        {
            // place picks the on-screen image and loadPlace picks the downloaded texture slot, and
            // the two can differ. For example, place "0" with loadPlace "2" draws slot 2's texture
            // in character image 0.
            var image = GetCharacter(place);
            image.texture = GetDlCharacter(loadPlace);
            // Resizes the image to the texture's own pixel size, so character art controls its own
            // layout size.
            image.SetNativeSize();

            // Starts fully transparent. CmdCharaAppear then decides whether it slides, fades or
            // snaps into view.
            image.color = Color.clear;
            image.enabled = true;
            return image;
        }

        // キャラクター画像を取得
        private RawImage GetCharacter(string place)
        {
            // Returns null, after logging, for a non-numeric or out-of-range place.
            var num = 0;
            if (!int.TryParse(place, out num))
            {
                Debug.LogErrorFormat("place parse error. place:{0}.", place);
                return null;
            }

            if (num >= this.characterImages.Count)
            {
                Debug.LogError("place out of range.");
                return null;
            }

            return this.characterImages[num];
        }

        // 表情スプライトを取得
        private Sprite GetEmoticon(string type)
        {
            // The type is a numeric index into emoticonSprites.
            var num = 0;
            if (!int.TryParse(type, out num))
            {
                Debug.LogErrorFormat("place parse error. type:{0}.", type);
                return null;
            }

            // A type beyond the sprite list logs and yields null.
            if (num >= this.emoticonSprites.Count)
            {
                Debug.LogError("type out of range.");
                return null;
            }

            return this.emoticonSprites[num];
        }

        /// <summary>
        /// 再生中の演出をスキップする。
        /// </summary>
        public void Skip()
        {
            // Cuts the SE playing on the manager's seSource.
            Singleton<App.SoundManager>.Instance.StopSE(Singleton<App.SoundManager>.Instance.seSource);
            // Stops every coroutine on this behaviour, including a running PlayRoutine and any
            // message typing loop. Their onFinishCommand and cursor handling never run.
            this.StopAllCoroutines();
        }

        /// <summary>
        /// 画面をブラックアウトする。
        /// </summary>
        /// <param name="msec">ブラックアウト時間（ミリ秒である事に注意）</param>
        public void Blackout(int msec = 500)
        {
            // Starts from transparent black so FadeIn brings the overlay up to black.
            var color = Color.black;
            color.a = 0;
            this.fadeFrontImage.color = color;
            this.fadeFrontImage.gameObject.SetActive(true);
            // FadeIn takes the duration as a string. Blackout passes its argument as-is, for
            // example 500 becomes "500".
            RawImageTransitionEffects[fadeFrontImage].FadeIn(msec.ToString());
        }

        /// <summary>
        /// サーバからリソースをロード
        /// </summary>
        private IEnumerator CmdLoadResource(AdvCommand command)
        {
            // Arguments: [1] asset kind (bgm, se, effect, bg, chara or obj, in any case) and [2]
            // file name. "bg" and "chara" also read [3] as the target slot.
            var type = command[1];
            var filename = command[2];

            switch (type.ToLower())
            {
                case "bgm":
                    {
                        // Splits at the first slash only. For example, "sheetA/cue1" gives sheet
                        // "sheetA" and cue "cue1", "a/b/c" gives "a" and "b/c", and a name with no
                        // slash is rejected.
                        var sheetCueNameData = filename.Split(new char[] { '/' }, 2);
                        if (sheetCueNameData.Length != 2)
                        {
                            Debug.LogErrorFormat("invalid bgm filename:{0}", filename);
                            yield break;
                        }

                        // The cue name is updated before the cache check, so a new cue from an
                        // already loaded sheet only changes the name.
                        bgmCueName = sheetCueNameData[1];

                        //キャッシュの存在確認
                        if (dlBgm != null && dlBgm.CueSheetName == sheetCueNameData[0]) {
                            yield break;
                        }
                        // Reuses data the sound manager already holds for this sheet. As an out
                        // argument, dlBgm is overwritten whichever way the call returns.
                        if (Singleton<App.SoundManager>.Instance.TryGetAdxData(sheetCueNameData[0], out dlBgm))
                        {
                            yield break;
                        }

                        // Otherwise the sheet is downloaded, and the callback assigns dlBgm when
                        // the data arrives.
                        var bgmData = App.CreatePreloadData.AdxBgm(sheetCueNameData[0],
                            (App.AdxPlayData adxPlayData) =>
                            {
                                dlBgm = adxPlayData;
                            });

                        // Awaited, so the script does not continue to the next command until the
                        // download coroutine ends.
                        yield return this.StartCoroutine(Singleton<ResourceManager>.Instance.AdxAssetLoader.SubDownload(bgmData));
                    }
                    break;

                case "se":
                    {
                        // Same "sheet/cue" rule as BGM, applied to sound effects.
                        var sheetCueNameData = filename.Split(new char[] { '/' }, 2);
                        if (sheetCueNameData.Length != 2)
                        {
                            Debug.LogErrorFormat("invalid se filename:{0}", filename);
                            yield break;
                        }

                        // Set before the cache checks, just as for BGM.
                        seCueName = sheetCueNameData[1];

                        //キャッシュの存在確認
                        if (dlSe != null && dlSe.CueSheetName == sheetCueNameData[0])
                        {
                            yield break;
                        }
                        // Prefers the sound manager's copy of the sheet over a new download. dlSe
                        // is overwritten by the out argument either way.
                        if (Singleton<App.SoundManager>.Instance.TryGetAdxData(sheetCueNameData[0], out dlSe))
                        {
                            yield break;
                        }

                        // The download callback fills dlSe.
                        var seData = App.CreatePreloadData.AdxSe(sheetCueNameData[0],
                            (App.AdxPlayData adxPlayData) =>
                            {
                                dlSe = adxPlayData;
                            });

                        yield return this.StartCoroutine(Singleton<ResourceManager>.Instance.AdxAssetLoader.SubDownload(seData));
                    }
                    break;

                case "effect":
                    {
                        // Also splits at the first slash. The two parts go to the SpriteStudio
                        // download service in order.
                        var filenameBundleData = filename.Split(new char[] { '/' }, 2);
                        if (filenameBundleData.Length == 2)
                        {
                            var downloadService = new Resource.SpriteStudioDownloadService();
                            // The callback stores the prefab. A later effect load replaces it.
                            yield return this.StartCoroutine(downloadService.Get(filenameBundleData[0], filenameBundleData[1],
                                (GameObject prefab) =>
                                {
                                    dlEffectPrefab = prefab;
                                }));
                        }
                        else
                        {
                            Debug.LogErrorFormat("invalid effect filename:{0}", filename);
                            yield break;
                        }
                    }
                    break;

                case "bg":
                    {
                        var downloadService = new Resource.AdvDownloadService();
                        // Downloads the background texture and stores it in the slot named by [3].
                        // A bad slot only logs, and the texture is discarded.
                        yield return this.StartCoroutine(downloadService.GetBg(filename,
                            (Texture sprite) =>
                            {
                                SetDlBackground(command[3], sprite);
                            }));
                    }
                    break;

                case "chara":
                    {
                        var downloadService = new Resource.AdvDownloadService();
                        // Stores the character texture under the load place in [3], which
                        // CmdCharaAppear later names as its loadPlace.
                        yield return this.StartCoroutine(downloadService.GetCharaTexture(filename,
                            (Texture sprite) =>
                            {
                                SetDlCharacter(command[3], sprite);
                            }));
                    }
                    break;

                case "obj":
                    {
                        var downloadService = new Resource.AdvDownloadService();
                        // Keeps only the latest object texture for CmdObjFadein.
                        yield return this.StartCoroutine(downloadService.GetObject(filename,
                            (Texture sprite) =>
                            {
                                dlObjSprite = sprite;
                            }));
                    }
                    break;

                default:
                    {
                        // Unknown kinds log an error and end the command without loading anything.
                        Debug.LogErrorFormat("invalid dl type:{0}", type);
                        yield break;
                    }
            }
        }

        /// <summary>
        /// ロードメーター表示
        /// </summary>
        private IEnumerator CmdShowLoading(AdvCommand command)
        {
            Singleton<SceneManager>.Instance.ShowLoadingMeter();

            yield break;
        }

        /// <summary>
        /// ロードメーターを隠す
        /// </summary>
        private IEnumerator CmdHideLoading(AdvCommand command)
        {
            Singleton<SceneManager>.Instance.HideLoadingMeter();

            yield break;
        }
        
        // フロントフェードインを行う
        private IEnumerator CmdFrontFadein(AdvCommand command)
        {
            // SetFadeFrontImage must have been called. Without it the command only logs.
            if (fadeFrontImage == null)
            {
                Debug.LogError("fadeFrontImage is null.");
                yield break;
            }

            // Arguments: [1] to [3] are the overlay colour as 0-255 strings, and [4] is the fade
            // duration string passed to FadeIn.
            var rStr = command[1];
            var gStr = command[2];
            var bStr = command[3];
            var second = command[4];

            Color color;
            if (!TryParseRGBString(rStr, gStr, bStr, out color))
            {
                yield break;
            }

            // Alpha is zeroed so the overlay fades in from transparent to the chosen colour.
            color.a = 0.0f;
            fadeFrontImage.color = color;
            fadeFrontImage.gameObject.SetActive(true);
            // Needs the overlay registered through AddRawImageFadeTransitionEffect, or the
            // dictionary lookup throws.
            RawImageTransitionEffects[fadeFrontImage].FadeIn(second);
        }

        // フロントフェードアウトを行う
        private IEnumerator CmdFrontFadeout(AdvCommand command)
        {
            if (fadeFrontImage == null)
            {
                Debug.LogError("fadeFrontImage is null.");
                yield break;
            }

            // [1] is the fade duration. Once the fade completes, the overlay's GameObject is
            // deactivated.
            var second = command[1];
            // The finish action comes back through a message to OnTweenFinishCallback on this
            // GameObject. That method name is passed as a string, so renaming it breaks the
            // callback.
            RawImageTransitionEffects[fadeFrontImage].FadeOut(second, "OnTweenFinishCallback", this.gameObject, () =>
            {
                fadeFrontImage.gameObject.SetActive(false);
            });
        }

        // 背景フェードインを行う
        private IEnumerator CmdBgFadein(AdvCommand command)
        {
            // Arguments: [1] background channel and [2] duration.
            var channel = command[1];
            var second = command[2];
            // This reveals a background by fading out the colour overlay left by CmdBgFadeout, not
            // by fading the background itself.
            var image = LoadBackground(channel);
            
            // The background is fully opaque before the overlay starts to lift.
            image.color = Color.white;
            image.transform.SetAsLastSibling();
            RawImageTransitionEffects[fadeImage].FadeOut(second);

            yield break;
        }

        // 背景フェードアウトを行う
        private IEnumerator CmdBgFadeout(AdvCommand command)
        {
            // Arguments: [1] to [3] overlay RGB (0-255) and [4] duration.
            var rStr = command[1];
            var gStr = command[2];
            var bStr = command[3];
            var second = command[4];

            Color color;
            if (!TryParseRGBString(rStr, gStr, bStr, out color))
            {
                yield break;
            }

            // The overlay starts transparent in the given colour and fades in to cover the stage.
            // CmdBgFadein later lifts it.
            color.a = 0.0f;
            fadeImage.color = color;
            RawImageTransitionEffects[fadeImage].FadeIn(second);
        }

        // 背景フェードコマンドを実行する
        private IEnumerator CmdBgFade(AdvCommand command)
        {
            // Arguments: [1] channel, [2] "0" to fade in or "1" to fade out, and [3] duration.
            var channel = command[1];
            var fadeType = command[2];
            var second = command[3];

            // LoadBackground runs for both fade types. It re-applies the downloaded texture and
            // enables the image even when it is about to fade out.
            var background = LoadBackground(channel);
            if (fadeType == "0")
            {
                // Fading in starts from clear with the background drawn after its siblings, so it
                // blends in on top.
                background.color = Color.clear;
                background.transform.SetAsLastSibling();
                RawImageTransitionEffects[background].FadeIn(second);
            }
            else if (fadeType == "1")
            {
                // Fading out disables the image once the tween reports completion.
                RawImageTransitionEffects[background].FadeOut(second, "OnTweenFinishCallback", this.gameObject, () =>
                {
                    background.enabled = false;
                });
            }
            else
            {
                // Any other fade type logs an error, but the background has already been loaded
                // and enabled.
                Debug.LogErrorFormat("invalid fadetype. type:{0}.", fadeType);
            }

            yield break;
        }

        // オブジェクトフェードインを行う
        private IEnumerator CmdObjFadein(AdvCommand command)
        {
            // [1] is the duration. The image restarts from transparent white each time.
            var second = command[1];

            objectImage.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
            // Uses the last texture loaded with "obj", sized to its native pixels.
            objectImage.texture = dlObjSprite;
            objectImage.SetNativeSize();
            objectImage.enabled = true;
            RawImageTransitionEffects[objectImage].FadeIn(second);

            yield break;
        }

        // オブジェクトフェードアウトを行う
        private IEnumerator CmdObjFadeout(AdvCommand command)
        {
            var second = command[1];

            // Only the colour fades. The image stays enabled with its texture.
            RawImageTransitionEffects[objectImage].FadeOut(second);

            yield break;
        }

        // キャラクター出現を行う
        private IEnumerator CmdCharaAppear(AdvCommand command)
        {
            // Arguments: [1] display place, [2] downloaded texture slot and [3] entrance type.
            // Type "0" slides in from the right, "1" slides in from the left, "2" fades in, and
            // "3" appears at once.
            var place = command[1];
            var loadPlace = command[2];
            var type = command[3].ToLower();
            var chara = LoadCharacter(place, loadPlace);
            if (type == "0" || type == "1")
            {
                var rectTrans = chara.GetComponent<RectTransform>();
                // The position is captured before the character is moved off screen, so the slide
                // ends at its laid-out x.
                var position = rectTrans.anchoredPosition3D;
                if (type == "0")
                {
                    // A Vector3 built from x and y only, so z becomes 0.
                    rectTrans.anchoredPosition3D = new Vector3(CharaHideX, position.y);
                }
                else
                {
                    rectTrans.anchoredPosition3D = new Vector3(-CharaHideX, position.y);
                }

                // Made opaque first, because LoadCharacter left it clear and the slide moves it
                // without fading.
                chara.color = Color.white;
                // The slide runs for 0.5 s back to the captured x.
                RawImageTransitionEffects[chara].Slide(position.x, 0.5f);
            }
            else if (type == "2")
            {
                // The fade-in starts from the clear colour that LoadCharacter set. The duration
                // string is "1000", fixed for every fade-in.
                RawImageTransitionEffects[chara].FadeIn("1000");
            }
            else if (type == "3")
            {
                chara.color = Color.white;
            }
            else
            {
                // Any other type logs an error, leaving the character enabled but transparent.
                Debug.LogErrorFormat("invalid type:{0}.", type);
            }

            yield break;
        }

        // キャラクター退場を行う
        private IEnumerator CmdCharaExit(AdvCommand command)
        {
            // Arguments: [1] place and [2] exit type, with the same codes as the entrance types.
            var place = command[1];
            var type = command[2].ToLower();
            var chara = GetCharacter(place);
            if (type == "0" || type == "1")
            {
                var rectTrans = chara.GetComponent<RectTransform>();
                // The original position is saved so it can be restored once the slide-out
                // finishes.
                var position = rectTrans.anchoredPosition3D;
                // "0" exits to the right (+960) and "1" exits to the left (-960).
                var x = type == "0" ? CharaHideX : -CharaHideX;
                RawImageTransitionEffects[chara].Slide(x, 0.5f, "OnTweenFinishCallback", this.gameObject, () =>
                {
                    chara.enabled = false;
                    // Restoring the laid-out position means a later slide-in ends at the right
                    // spot.
                    rectTrans.anchoredPosition3D = position;
                });
            }
            else if (type == "2")
            {
                // Fades out with a fixed "1000", then disables the image.
                RawImageTransitionEffects[chara].FadeOut("1000", "OnTweenFinishCallback", this.gameObject, () =>
                {
                    chara.enabled = false;
                });
            }
            else if (type == "3")
            {
                // Hides the character at once, with no tween.
                chara.color = Color.clear;
                chara.enabled = false;
            }
            else
            {
                Debug.LogErrorFormat("invalid type:{0}.", type);
            }

            yield break;
        }

        // キャラ有効か設定を行う
        private IEnumerator CmdCharaActive(AdvCommand command)
        {
            // Arguments: [1] place and [2] "1" to highlight. Any other value greys the character.
            var place = command[1];
            var type = command[2];
            var chara = GetCharacter(place);
            // Characters that are disabled or fully transparent are left alone, so hidden ones do
            // not pop into view.
            if (!chara.enabled || Mathf.Approximately(chara.color.a, 0.0f))
            {
                yield break;
            }

            if (type == "1")
            {
                chara.color = Color.white;
                yield break;
            }

            // Any type other than "1", such as "0", dims RGB to half while keeping full alpha.
            chara.color = new Color(0.5f, 0.5f, 0.5f, 1.0f);
        }

        // 表情エモートを表示する処理実行
        private IEnumerator CmdEmoticonPlay(AdvCommand command)
        {
            // Arguments: [1] place and [2] emoticon sprite index.
            var place = command[1];
            var type = command[2];
            var img = GetEmoticon(type);
            var chara = GetCharacter(place);
            
            // The emoticon is a UI Image on a child named "Emoticon" under the character image.
            var emo = findObject("Emoticon", chara.transform).GetComponent<UnityEngine.UI.Image>();
            emo.sprite = img;
            emo.enabled = true;

            yield break;
        }

        // 表情エモートを非表示にする
        private IEnumerator CmdEmoticonStop(AdvCommand command)
        {
            // [1] is the place. The character's Emoticon child image is hidden and its sprite is
            // left as it was.
            var place = command[1];
            var chara = GetCharacter(place);
            var emo = findObject("Emoticon", chara.transform).GetComponent<UnityEngine.UI.Image>();
            emo.enabled = false;

            yield break;
        }

        // メッセージ表示を行う
        private IEnumerator CmdMessage(AdvCommand command)
        {
            // Arguments: [1] speaker place, or "-1" for no speaker, [2] the displayed name and [3]
            // the message text.
            var place = command[1];
            var charaname = command[2];
            var message = command[3];

            // A speaker is forced opaque white, which also undoes any dimming from CmdCharaActive.
            if (place != "-1")
            {
                var chara = GetCharacter(place);
                chara.color = Color.white;

                // The name box side comes from the character GameObject's name. A name containing
                // neither "Left" nor "Right" leaves the name box unchanged.
                if (chara.name.Contains("Left"))
                {
                    this.messageWindow.DrawLeftName(charaname);
                }
                else if (chara.name.Contains("Right"))
                {
                    this.messageWindow.DrawRightName(charaname);
                }
            }
            else
            {
                this.messageWindow.HideName();
            }

            // The wait flag doubles as "still typing". The loop types chunks while the stage stays
            // paused, and clearing the pause with Wait(false) finishes the text.
            this.Wait(true);
            // Hands OnWaitOff and a 1-second value to the smoke-test manager's TrySimple.
            SmokeTestManager.GetInstance("SmokeTest").TrySimple(new Action(this.OnWaitOff), 1f);
            var messageData = new MessageTextData(message);
            var isSkip = false;
            while (true)
            {
                // Once the pause is cleared, skip() is applied and the next pop is drawn once
                // before the loop exits, so a single advance finishes the text.
                if (!this.IsStop)
                {
                    isSkip = true;
                    messageData.skip();
                }

                var data = messageData.pop();
                // A null chunk means the text is exhausted.
                if (data == null)
                {
                    break;
                }

                this.messageWindow.DrawMessage(data);

                if (isSkip) {
                    break;
                }

                // 0.05 s between chunks while the text is still being typed.
                yield return new WaitForSeconds(MessageFrameSec);
            }

            // The log receives the text as the window now holds it, not the raw argument.
            if (this.onAddMessageLog != null) {
                this.onAddMessageLog(charaname, this.messageWindow.Message);
            }

            // The cursor marks that the whole text is shown and the script waits for the reader.
            this.messageWindow.ShowCursor();

            // The stage is paused again, so the reader must clear it a second time before the
            // command ends.
            this.Wait(true);
            SmokeTestManager.GetInstance("SmokeTest").TrySimple(new Action(this.OnWaitOff), 1f);
            // Holds here until both the wait and the log flags are off.
            while (this.IsStop)
            {
                yield return new WaitForEndOfFrame();
            }
            
            this.messageWindow.HideCursor();
        }

        // メッセージ表示を非表示に設定する
        private IEnumerator CmdMessageHide(AdvCommand command)
        {
            this.messageWindow.HideName();
            // Clears the text by drawing an empty string and hides the name box.
            this.messageWindow.DrawMessage(string.Empty);
            yield break;
        }

        /// <summary>
        /// シェイク再生
        /// </summary>
        private IEnumerator CmdShakePlay(AdvCommand command)
        {
            // [1] is the shake duration in milliseconds.
            var timeStr = command[1];
            float time = 0.0f;
            if (!float.TryParse(timeStr, out time))
            {
                Debug.LogError("parse float failed.");
                yield break;
            }

            // A negative time shakes endlessly in ping-pong until CmdShakeStop.
            if (time < 0)
            {
                iTween.ShakePosition(this.gameObject, iTween.Hash("x", -1, "y", -1, "looptype", iTween.LoopType.pingPong));
            }
            else
            {
                // Otherwise the shake lasts time/1000 seconds, for example "500" gives 0.5 s.
                // iTween then sends OnShakeEnd by name to this GameObject.
                iTween.ShakePosition(this.gameObject, iTween.Hash("x", -1, "y", -1, "time", time / 1000f, "oncomplete", "OnShakeEnd", "oncompletetarget", this.gameObject));
            }

            yield break;
        }

        /// <summary>
        /// シェイク終了時コールバック
        /// </summary>
        private void OnShakeEnd() {
            // Puts the stage back at local (0,0,0) after a timed shake.
            base.transform.localPosition = new Vector3(0f, 0f);
        }

        // シェイクストップを行う
        private IEnumerator CmdShakeStop(AdvCommand command)
        {
            // Stops only this GameObject's shake tweens, then re-centres it, since an endless
            // shake never reaches OnShakeEnd.
            iTween.Stop(this.gameObject, "shake");
            transform.localPosition = new Vector3(0.0f, 0.0f);

            yield break;
        }

        /// <summary>
        /// BGM再生
        /// </summary>
        private IEnumerator CmdBgmPlay(AdvCommand command)
        {
            // Needs an earlier "bgm" load. Otherwise it only logs.
            if (dlBgm == null || string.IsNullOrEmpty(bgmCueName))
            {
                Debug.LogError("adx play data or cue name is null");
                yield break;
            }

            Singleton<App.SoundManager>.Instance.PlayBGM(dlBgm, bgmCueName);
            yield break;
        }

        /// <summary>
        /// BGM停止
        /// </summary>
        private IEnumerator CmdBgmStop(AdvCommand command)
        {
            Singleton<App.SoundManager>.Instance.StopBGM();
            yield break;
        }

        /// <summary>
        /// SE再生
        /// </summary>
        private IEnumerator CmdSePlay(AdvCommand command)
        {
            // Needs an earlier "se" load that set both the data and the cue name.
            if (dlSe == null || string.IsNullOrEmpty(seCueName))
            {
                Debug.LogError("adx play data or cue name is null");
                yield break;
            }

            // Logs the cue name reported by the returned source.
            var source = Singleton<App.SoundManager>.Instance.PlaySE(dlSe, seCueName);
            Debug.LogFormat("play se. cue name:{0}", source.cueName);
            yield break;
        }

        /// <summary>
        /// SE停止
        /// </summary>
        private IEnumerator CmdSeStop(AdvCommand command)
        {
            // Stops the manager's seSource, as Skip does.
            Singleton<App.SoundManager>.Instance.StopSE(Singleton<App.SoundManager>.Instance.seSource);
            yield break;
        }

        /// <summary>
        /// エフェクト再生
        /// </summary>
        private IEnumerator CmdEffectPlay(AdvCommand command)
        {
            // Arguments: [1] effect name used as the cache key, [2] animation index, [3] and [4]
            // local x and y, and [5] blend mode.
            var effectName = command[1];
            var animName = command[2];
            var xStr = command[3];
            var yStr = command[4];
            var blendMode = command[5];
            
            if (dlEffectPrefab == null)
            {
                Debug.LogError("effect prefab is null.");
                yield break;
            }

            Script_SpriteStudio_Root root;

            // On the first use of a name, a container object is created under spriteStudioRoot and
            // the prefab instance placed inside it. Later uses reuse the cached root, even if a
            // different prefab has since been loaded.
            if (!ssRootScripts.TryGetValue (effectName, out root)) {
                var obj = new GameObject ();
                var inst = UnityEngine.Object.Instantiate (dlEffectPrefab);

                addObject (obj, effectName, spriteStudioRoot.transform);
                addObject (inst, effectName, obj.transform);

                // Finds the SpriteStudio root script within the new instance. It is cached only if
                // found.
                root = Library_SpriteStudio.Utility.Parts.RootGetChild (inst);
                if (root == null) {
                    Debug.LogError ("sprite studio root script is null.");
                    yield break;
                }

                ssRootScripts.Add (effectName, root);
            }

            int animNameInt, blendModeInt;
            float xFloat, yFloat;

            // Failed parses leave 0, so a bad x or animation index silently becomes 0.
            float.TryParse (xStr, out xFloat);
            float.TryParse (yStr, out yFloat);
            int.TryParse (animName, out animNameInt);
            int.TryParse (blendMode, out blendModeInt);

            // Moves the root's parent rather than the root itself, keeping the effect's inner
            // layout intact.
            root.transform.parent.transform.localPosition = new Vector3 (xFloat, yFloat);
            Debug.LogFormat ("name:{0},x:{1},y:{2}", root.transform.root.transform.name, xStr, yStr);
            
            // Reactivated here because CmdEffectStop deactivates it.
            root.gameObject.SetActive(true);
            root.AnimationPlay(animNameInt, blendModeInt);

            yield break;
        }

        /// <summary>
        /// エフェクト停止
        /// </summary>
        private IEnumerator CmdEffectStop(AdvCommand command)
        {
            // [1] is the effect name given to CmdEffectPlay. Stopping keeps the cached instance
            // for reuse.
            var effectName = command[1];

            Script_SpriteStudio_Root root;
            if (ssRootScripts.TryGetValue(effectName, out root))
            {
                root.AnimationStop();
                root.gameObject.SetActive(false);
            }
            else
            {
                Debug.LogError("invalid filename or not played.");
            }

            yield break;
        }

        /// <summary>
        /// 一定時間停止
        /// </summary>
        private IEnumerator CmdWait(AdvCommand command)
        {
            // [1] is in milliseconds, for example "1500" pauses this command for 1.5 s.
            var time = command[1];
            float msec = 0.0f;
            if (!float.TryParse(time, out msec))
            {
                Debug.LogError("parse float failed.");
                yield break;
            }
            yield return new WaitForSeconds(msec / 1000.0f);
        }

        /// <summary>
        /// システムコールバック
        /// </summary>
        private IEnumerator CmdSystemCallback(AdvCommand command)
        {
            // Without a handler the command logs and ends immediately.
            if (onSystemCallback == null)
            {
                Debug.LogError("onSystemCallback is null.");
                yield break;
            }

            // The command ends only when the handler's coroutine does, so the outer code can hold
            // the script for its own work.
            yield return this.StartCoroutine(onSystemCallback(command));
        }

        /// <summary>
        /// トランスフォーム系トゥイーン終了時コールバック
        /// </summary>
        private void OnTweenFinishCallback(Action action)
        {
            // Receives the finish messages that transition effects send by name. It runs the
            // action those fades and slides supplied, and ignores null.
            if (action != null)
            {
                action();
            }
        }

        /// <summary>
        /// ウエイトフラグを降ろす
        /// </summary>
        private void OnWaitOff()
        {
        }
    }
}
