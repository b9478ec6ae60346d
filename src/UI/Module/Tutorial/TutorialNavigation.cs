/*
 * Plays a scripted tutorial overlay. Play activates the object, points the Navigation canvas at
 * its own camera, and hands the script string to TutorialDataLoader; Run then walks the resulting
 * commands one at a time as a coroutine. Each command name becomes "Cmd" plus the name and is
 * dispatched by reflection to a Cmd method declared here, or else to a statically registered extra
 * method; names matching neither are skipped. The commands drive a dimming background, a focus
 * frame, an animated pointer, the navi character and sound effects, mostly through iTween. isWait
 * is shared state: CmdWaitTap sets it, Run holds after each command until OnTouchScreen or
 * OnClickFocus clears it, and Finish runs the finish callback and deactivates the object.
 */
using App;
using System;
using System.Collections;
using System.Collections.Generic;
using UI.Parts.Tutorial;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace UI.Module.Tutorial
{
    public class TutorialNavigation : ModuleBase
    {
        #region PublicMembers

        /// <summary>
        /// Set to true by Play before anything else runs, and back to false only at the very end of
        /// Finish.
        /// </summary>
        public bool IsPlaying { get; protected set; }

        #endregion

        #region LocalMembers

        /// <summary>
        /// Used both as the Navigation canvas's world camera in Initialize and for every
        /// screen-to-world conversion in the ScreenSpace helpers.
        /// </summary>
        [SerializeField]
        protected Camera naviCamera = null;

        [SerializeField]
        protected NaviManager naviManager = null;

        /// <summary>
        /// Full-screen image that gets dimmed by BgFadeIn, and whose raycastTarget is one of the
        /// three switches in SwitchColliders.
        /// </summary>
        [SerializeField]
        protected Image bg = null;

        [SerializeField]
        protected Focus focus = null;

        [SerializeField]
        protected Pointer pointer = null;

        /// <summary>
        /// The third raycast switch in SwitchColliders. Wait-on-focus commands turn it off for the
        /// length of the wait and turn it back on afterwards.
        /// </summary>
        [SerializeField]
        protected Image frontCollider = null;

        /// <summary>
        /// Parent for the invisible touch-blocking images made by AddCollider.
        /// </summary>
        [SerializeField]
        protected GameObject addColliderRoot = null;

        /// <summary>
        /// Parent for the focus clones made by AddFocus.
        /// </summary>
        [SerializeField]
        protected GameObject addFocusRoot = null;
        #endregion

        #region Commands

        /// <summary>
        /// Pulled lazily by Run: one MoveNext per command, so later commands are only read once the
        /// earlier ones have finished.
        /// </summary>
        protected IEnumerator<TutorialCommand> commands;

        /// <summary>
        /// Tracked so that ClearAddedColliders and ClearAddedFocuses can destroy what was added.
        /// Their Count also gives each new object its numeric name suffix.
        /// </summary>
        protected List<GameObject> addColliders = new List<GameObject>();
        protected List<GameObject> addFocuses = new List<GameObject>();

        #endregion

        #region Callbacks

        /// <summary>
        /// onSystemCallback receives the key string read by CmdSystemCallback and is awaited as a
        /// coroutine. onFinishCallback is awaited by Finish before the object is deactivated.
        /// </summary>
        public Func<string, IEnumerator> onSystemCallback;
        public Func<TutorialCommand, IEnumerator> onExtraCommandCallback;
        public Func<IEnumerator> onFinishCallback;

        #endregion

        #region Call from other

        /// <summary>
        /// Static, so every TutorialNavigation instance shares these registrations until
        /// ClearExtraCommandMethod is called. Run falls back to this list when no Cmd method of
        /// that name is declared on this class.
        /// </summary>
        protected static List<Func<TutorialCommand, IEnumerator>> extraCommandMethods 
            = new List<Func<TutorialCommand, IEnumerator>>();

        public static void AddExtraCommandMethod(Func<TutorialCommand, IEnumerator> func)
        {
            // Duplicates are found by delegate equality, so registering the same method on the
            // same target twice is a no-op.
            if(extraCommandMethods.Contains(func))
            {
                return;
            }

            extraCommandMethods.Add(func);
        }

        public static void ClearExtraCommandMethod()
        {
            extraCommandMethods.Clear();
        }

        #endregion

        protected TutorialCommand currentCommand;
        protected bool isWait;

        /// <summary>効果音</summary>
        protected AdxPlayData dlSe = null;
        protected string seCueName;


        /// <summary>
        /// Entry point. The object is activated before Initialize and UpdateView, because
        /// UpdateView starts the Run coroutine, and Unity cannot start a coroutine on an inactive
        /// GameObject.
        /// </summary>
        public void Play(string script)
        {
            IsPlaying = true;

            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }

            Initialize();
            UpdateView(script);
        }

        public override void Initialize()
        {
            // 後ろのアドレスに描画されているUIがナビゲーション上に来ないようにする
            var canvasRoot = SceneManager.Instance.GetCanvasRoot(CanvasLabel.Navigation);
            // In ScreenSpaceCamera mode the canvas is drawn by naviCamera, rather than as an
            // overlay.
            canvasRoot.canvas.renderMode = RenderMode.ScreenSpaceCamera;
            canvasRoot.canvas.worldCamera = naviCamera;

            // Starts every run with all three raycast targets on, so touches land on the overlay
            // instead of on the UI underneath.
            SwitchColliders(true, true, true);

            base.Initialize();           
        }
        /// <summary>
        /// Resets the visible state first (navi, transparent background, hidden focus and pointer),
        /// so a replay does not show leftovers from an earlier script.
        /// </summary>
        protected void UpdateView(string script)
        {
            naviManager.Init();

            bg.color = Color.clear;
            focus.gameObject.SetActive(false);
            pointer.gameObject.SetActive(false);

            // On a null or empty script no coroutine is started, so neither Run nor Finish
            // executes.
            if (string.IsNullOrEmpty(script))
            {
                Debug.LogError("script not found");
                return;
            }

            var loader = new TutorialDataLoader(script);
            commands = loader.Commands().GetEnumerator();

            StartCoroutine(Run());
        }

        /// <summary>
        /// Example: a command whose Command is "Wait" maps to "CmdWait", which is found by
        /// IsMethodExist and started by name with the command as its argument. Run waits for that
        /// coroutine, then for isWait to clear, and only then pulls the next command.
        /// </summary>
        protected IEnumerator Run()
        {
            currentCommand = null;
            while (commands.MoveNext())
            {
                currentCommand = commands.Current;
                var methodName = string.Format("Cmd{0}", currentCommand.Command);

                if (IsMethodExist(methodName))
                {
                    // Unity's string overload of StartCoroutine invokes the named method on this
                    // MonoBehaviour, passing currentCommand as its single argument.
                    yield return StartCoroutine(methodName, currentCommand);
                }
                else if (IsExtraCommandExist(methodName))
                {
                    yield return StartCoroutine(ExecuteExtraCommandMethod(methodName, currentCommand));
                }
                else
                {
                    // An unknown command also skips the isWait check below and goes straight to
                    // the next command.
                    continue;
                }

                // コマンド中に待ちを入れるため
                yield return new WaitUntil(() => !isWait);
            }
            // Cleared before Finish, so GetCurrentCommnad returns null once the script has run
            // out.
            currentCommand = null;
            yield return StartCoroutine(Finish());
        }

        /// <summary>
        /// Looks only at instance methods declared directly on TutorialNavigation, public or not,
        /// ignoring case. Methods declared only in a subclass or a base class are not found by this
        /// check.
        /// </summary>
        protected bool IsMethodExist(string methodName)
        {
            return typeof(TutorialNavigation).GetMethod(methodName,
                System.Reflection.BindingFlags.IgnoreCase |
                System.Reflection.BindingFlags.DeclaredOnly |
                System.Reflection.BindingFlags.Public |
                System.Reflection.BindingFlags.NonPublic |
                System.Reflection.BindingFlags.Instance)
                != null;
        }

        /// <summary>
        /// Matches by the registered delegate's target method name, compared in lower case. A
        /// function registered as, say, CmdShake therefore answers the script command "shake".
        /// </summary>
        protected bool IsExtraCommandExist(string methodName)
        {
            if(extraCommandMethods.Count <= 0)
            {
                return false;
            }
            foreach (var func in extraCommandMethods)
            {
                if(func.Method.Name.ToLower() == methodName.ToLower())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Runs only the first registered function whose method name matches, and waits for its
        /// coroutine to finish.
        /// </summary>
        protected IEnumerator ExecuteExtraCommandMethod(string methodName, TutorialCommand command)
        {
            if (!IsExtraCommandExist(methodName))
            {
                yield break;
            }

            foreach(var func in extraCommandMethods)
            {
                if (func.Method.Name.ToLower() == methodName.ToLower())
                {
                    yield return StartCoroutine(func(command));
                    break;
                }
            }

            yield break;
        }

        /// <summary>
        /// dlSe is dropped here, so the next script has to load its sound-effect sheet again with a
        /// LoadResource command.
        /// </summary>
        protected IEnumerator Finish()
        {
            //スクリプト再生終
            dlSe = null;

            // The finish callback completes before the object is deactivated, which would
            // otherwise stop coroutines started on it.
            if(onFinishCallback != null)
            {
                yield return StartCoroutine(onFinishCallback());
            }

            gameObject.SetActive(false);
            IsPlaying = false;

            yield break;

        }
        /// <summary>
        /// Releases a CmdWaitTap wait and turns all three raycast targets back on. It does not play
        /// the click sound that OnTouchScreen plays.
        /// </summary>
        public void OnClickFocus()
        {
            isWait = false;
            SwitchColliders(true, true, true);
        }
        /// <summary>
        /// A touch does only one thing. If a tap wait is pending it plays the click sound, releases
        /// the wait and returns, so the same touch never also advances the navi message.
        /// </summary>
        public void OnTouchScreen()
        {
            //コマンドで指定されたタップ
            if(isWait)
            {
                SoundManager.Instance.PlaySE(App.SeId.Click);
                isWait = false;
                return;
            }
            // With no tap wait pending, the touch goes to the active navi: while text is still
            // typing it skips to the full message, and once it is waiting for a tap it advances.
            if (naviManager.HasActiveNavi())
            {
                if (naviManager.GetActiveNavi().IsTypingWait)
                {
                    naviManager.GetActiveNavi().MessageSkip();
                }
                else if (naviManager.GetActiveNavi().IsTapWait)
                {
                    naviManager.GetActiveNavi().MessageTap();
                }
            }
        }
        /// <summary>
        /// Turns raycast catching on or off for the background, the focus image and the front
        /// image. Turning one off lets touches pass through that image to whatever lies behind it.
        /// </summary>
        public void SwitchColliders(bool bg, bool focus, bool front)
        {
            this.bg.raycastTarget        = bg;            
            this.focus.Image.raycastTarget = focus;           
            frontCollider.raycastTarget  = front;    
        }

        /// <summary>
        /// Clones the main focus object. The clone is kept inactive while it is set up, and its
        /// raycast is off so it never catches taps itself. Example: with two clones already added,
        /// the next one is named "addFocus2" and is placed at pos in addFocusRoot's local space.
        /// </summary>
        public void AddFocus(Vector2 size, Vector2 pos)
        {
            //現在の位置にFocusを生成して登録
            GameObject addFocusObj=GameObject.Instantiate(focus.gameObject);
            addFocusObj.SetActive(false);
            addFocusObj.name = "addFocus" + addFocuses.Count.ToString();
            Focus addFocus=addFocusObj.GetComponent<Focus>();

            addFocus.Image.raycastTarget = false;
            addFocus.Image.rectTransform.sizeDelta = size;

            ObjectUtil.AddChild(addFocusRoot, addFocusObj);
            addFocuses.Add(addFocusObj);

            addFocusObj.transform.localPosition = new Vector3(pos.x,pos.y,0);
            addFocusObj.SetActive(true);
        }
        /// <summary>
        /// Destroys every clone that has been added so far.
        /// </summary>
        public void ClearAddedFocuses()
        {
            foreach(var obj in addFocuses)
            {
                GameObject.Destroy(obj);
            }
        }

        /// <summary>
        /// Builds an invisible Image on the "Navigation" layer. Its colour is clear but
        /// raycastTarget is true, so it blocks touches over its rectangle without being seen.
        /// </summary>
        public void AddCollider(Vector2 size, Vector2 pos)
        {
            //現在の位置にColliderを生成して登録
            GameObject addColliderObj = new GameObject();
            addColliderObj.name = "addCollider" + addColliders.Count.ToString();
            addColliderObj.layer = LayerMask.NameToLayer("Navigation");
            Image addCollider=addColliderObj.AddComponent<Image>();

            addCollider.raycastTarget = true;

            addCollider.color = Color.clear;
            addCollider.rectTransform.sizeDelta = size;

            ObjectUtil.AddChild(addColliderRoot, addColliderObj);
            addColliders.Add(addColliderObj);

            addColliderObj.transform.localPosition = new Vector3(pos.x, pos.y, 0);
        }
        /// <summary>
        /// Destroys every added blocker image.
        /// </summary>
        public void ClearAddedColliders()
        {
            foreach (var obj in addColliders)
            {
                GameObject.Destroy(obj);
            }
        }

        #region Commands

        /// <summary>
        /// dl
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        private IEnumerator CmdLoadResource(TutorialCommand command)
        {
            // Argument 1 selects the resource kind, and only "se" (in any case) is supported;
            // argument 2 is the path.
            string type = command.GetString(1);
            string filename = command.GetString(2);

            switch (type.ToLower())
            {
                case "se":
                    {
                        // The path is split at the first slash only. For example, "Sheet/cue_a"
                        // gives cue sheet "Sheet" and cue "cue_a", and "A/b/c" gives "A" and
                        // "b/c". A path without a slash is logged and ignored.
                        var ss = filename.Split(new[] { '/' }, 2);
                        if (ss.Length != 2)
                        {
                            Debug.LogErrorFormat("invalid se filename:{0}", filename);
                            yield break;
                        }
                            
                        // The cue name is stored before any early return, so a later SePlay uses
                        // it even when the sheet was already loaded.
                        seCueName = ss[1];

                        // The download is skipped when the same cue sheet is already held, or when
                        // SoundManager already has it, in which case TryGetAdxData fills dlSe.
                        if (dlSe != null && dlSe.CueSheetName == ss[0])
                        {
                            yield break;
                        }
                        if (SoundManager.Instance.TryGetAdxData(ss[0], out dlSe))
                        {
                            yield break;
                        }
                        // Otherwise dlSe is assigned by the preload callback, and the command
                        // waits for SubDownload to finish.
                        var preloadData = CreatePreloadData.AdxSe(ss[0], (adxPlayData) =>
                        {
                            dlSe = adxPlayData;
                        });
                        yield return StartCoroutine(ResourceManager.Instance.AdxAssetLoader.SubDownload(preloadData));        
                    }
                    break;

                default:
                    Debug.LogErrorFormat("invalid dl type:{0}", type);
                    yield break;
            }
        }
        /// <summary>
        /// bgfadein
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        private IEnumerator CmdBgFadeIn(TutorialCommand command)
        {
            // The argument is in milliseconds. The fade is started without waiting, so the script
            // moves on right away while the background fades.
            float msec = command.GetFloatValue(1, 0);
            StartCoroutine(BgFadeIn(msec));

            yield break;
        }
        /// <summary>
        /// bgfadeout
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        private IEnumerator CmdBgFadeOut(TutorialCommand command)
        {
            float msec = command.GetFloatValue(1, 0);
            StartCoroutine(BgFadeOut(msec));

            yield break;
        }
        /// <summary>
        /// naviappear
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        private IEnumerator CmdNaviAppear(TutorialCommand command)
        {
            // Direction "0" means Left, and any other value, including a missing one, means Right.
            // Argument 2 is the x position and argument 3 is the animation type.
            var strDir = command.GetString(1, string.Empty);
            var strType = command.GetString(3,string.Empty);
            NaviManager.Direction dir = strDir == "0" ? NaviManager.Direction.Left : NaviManager.Direction.Right;
            int x = command.GetIntValue(2, 0);

            

            //アニメーションタイプ
            NaviManager.AnimationType animeType = NaviManager.AnimationType.None;
            int type;
            // A non-numeric or missing type keeps AnimationType.None. Enum.ToObject accepts any
            // integer, even one with no named member.
            if (Int32.TryParse(strType, out type))
            {
                animeType= (NaviManager.AnimationType)Enum.ToObject(typeof(NaviManager.AnimationType), type);
            }

            //名前フェードイン+メッセージ出現
            yield return StartCoroutine(NaviAppear(dir, x, animeType));
        }
        /// <summary>
        /// naviexit
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        private IEnumerator CmdNaviExit(TutorialCommand command)
        {
            // Same type parsing as in CmdNaviAppear. Unlike the pointer commands, this one waits
            // for the exit to finish.
            var strType = command.GetString(1, string.Empty);

            //アニメーションタイプ
            NaviManager.AnimationType animeType = NaviManager.AnimationType.None;
            int type;
            if (Int32.TryParse(strType, out type))
            {
                animeType = (NaviManager.AnimationType)Enum.ToObject(typeof(NaviManager.AnimationType), type);
            }

            //退場
            yield return StartCoroutine(NaviExit(animeType));
        }
        /// <summary>
        /// pointerappear
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        private IEnumerator CmdPointerAppear(TutorialCommand command)
        {
            // All pointer arguments are read as integers: duration in milliseconds, x, y and z
            // rotation in degrees. The fade-in is not awaited.
            float msec = command.GetIntValue(1, 0);
            int x = command.GetIntValue(2, 0);
            int y = command.GetIntValue(3, 0);
            int rotation = command.GetIntValue(4, 0);

            StartCoroutine(PointerAppear(new Vector3(x, y, 0), msec, rotation));
            yield break;

        }

        /// <summary>
        /// pointerappearonfocus
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        private IEnumerator CmdPointerAppearOnFocus(TutorialCommand command)
        {
           
            float msec = command.GetIntValue(1, 0);
            int x = command.GetIntValue(2, 0);
            int y = command.GetIntValue(3, 0);
            int rotation = command.GetIntValue(4, 0);
         
            // The x and y arguments are offsets from the main focus's local position; for example,
            // a focus at (100, 200) with offsets (0, -80) places the pointer at (100, 120).
            Vector3 pos = focus.transform.localPosition;

            StartCoroutine(PointerAppear(new Vector3(pos.x + x, pos.y + y, 0), msec, rotation));
            yield break;

        }

        /// <summary>
        /// pointerswipe
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        private IEnumerator CmdPointerSwipe(TutorialCommand command)
        {
            
            // Arguments: duration, start x and y, end x and y, rotation, then a loop code that
            // GetLoopTypeStr converts. Positions here are absolute local coordinates.
            float msec = command.GetIntValue(1, 0);
            int fromX = command.GetIntValue(2, 0);
            int fromY = command.GetIntValue(3, 0);
            int toX = command.GetIntValue(4, 0);
            int toY = command.GetIntValue(5, 0);
            int rotation = command.GetIntValue(6, 0);

            int loopType = command.GetIntValue(7, 0);

            StartCoroutine(PointerSwipe(new Vector3(fromX, fromY, 0), new Vector3(toX, toY, 0), msec, rotation, GetLoopTypeStr(loopType)));
            yield break;

        }

        /// <summary>
        /// pointerswiponfocus
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        private IEnumerator CmdPointerSwipeOnFocus(TutorialCommand command)
        {
            float msec = command.GetIntValue(1, 0);
            int fromX = command.GetIntValue(2, 0);
            int fromY = command.GetIntValue(3, 0);
            int toX = command.GetIntValue(4, 0);
            int toY = command.GetIntValue(5, 0);
            int rotation = command.GetIntValue(6, 0);

            int loopType = command.GetIntValue(7, 0);

            Vector3 pos = focus.transform.localPosition;

            // The start is offset from the focus, and the end is offset from that start. For
            // example, with the focus at (100, 200), from (10, 0) and to (0, -50), the pointer
            // swipes from (110, 200) to (110, 150).
            Vector3 from = new Vector3(pos.x + fromX, pos.y + fromY, 0);
            Vector3 to = new Vector3(from.x + toX, from.y + toY, 0);

            StartCoroutine(PointerSwipe(from,  to, msec, rotation, GetLoopTypeStr(loopType)));
            yield break;
        }

        /// <summary>
        /// Converts a script code into an iTween loop type name: 1 gives "pingpong", 2 gives
        /// "none", and 0 or any other value gives "loop".
        /// </summary>
        protected string GetLoopTypeStr(int loopType)
        {
            switch (loopType)
            {
                case 0:
                default:
                    return "loop";
                case 1:
                    return "pingpong";
                case 2:
                    return "none";
            }
        }

        /// <summary>
        /// pointerexit
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        private IEnumerator CmdPointerExit(TutorialCommand command)
        {
            // With the pointer already hidden there is nothing to fade, so the command does
            // nothing.
            if(!pointer.gameObject.activeSelf)
            {
                yield break;
            }
            float msec = command.GetIntValue(1, 0);
            StartCoroutine(PointerExit(msec));

            yield break;
        }

        /// <summary>
        /// wait
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        private IEnumerator CmdWait(TutorialCommand command)
        {
            // Example: an argument of 1500 waits 1.5 seconds. A missing argument waits zero
            // seconds.
            float msec = command.GetFloatValue(1, 0);
            yield return new WaitForSeconds(msec / 1000f);
        }

        /// <summary>
        /// sePlay
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        private IEnumerator CmdSePlay(TutorialCommand command)
        {
            // Needs both a sheet and a cue from an earlier LoadResource command; otherwise it
            // plays nothing.
            if(dlSe == null || string.IsNullOrEmpty(seCueName))
            {
                yield break;
            }
            SoundManager.Instance.PlaySE(dlSe, seCueName);

        }
        /// <summary>
        /// seStop
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        private IEnumerator CmdSeStop(TutorialCommand command)
        {
            // Stops whatever is on SoundManager's seSource, not just the cue started by SePlay.
            SoundManager.Instance.StopSE(SoundManager.Instance.seSource);
            yield break;
        }


        /// <summary>
        /// message
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        private IEnumerator CmdMessage(TutorialCommand command)
        {
            // Waits for the navi message coroutine, so the script only continues after the message
            // has finished.
            string text = command.GetString(1, String.Empty);
            int x = command.GetIntValue(2, 0);
            int y = command.GetIntValue(3, 0);
            yield return StartCoroutine(ShowMessage(text, x, y));
        }

        /// <summary>
        /// focus
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        private IEnumerator CmdFocus(TutorialCommand command)
        {
            // Arguments are width, height, x and y. ShowFocus applies them as sizeDelta and
            // anchoredPosition3D.
            int w = command.GetIntValue(1, 0);
            int h = command.GetIntValue(2, 0);
            int x = command.GetIntValue(3, 0);
            int y = command.GetIntValue(4, 0);

            ShowFocus(new Vector2(w, h), new Vector3(x, y, 0));
 
            yield break;
        }

        /// <summary>
        /// focusexit
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        private IEnumerator CmdFocusExit(TutorialCommand command)
        {
            HideFocus();

            yield break;
        }


        /// <summary>
        /// addfocus
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        private IEnumerator CmdAddFocus(TutorialCommand command)
        {
            int w = command.GetIntValue(1, 0);
            int h = command.GetIntValue(2, 0);
            int x = command.GetIntValue(3, 0);
            int y = command.GetIntValue(4, 0);

            AddFocus(new Vector2(w, h), new Vector2(x, y));

            yield break;
        }

        /// <summary>
        /// addedfocusexit
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        private IEnumerator CmdAddedFocusExit(TutorialCommand command)
        {
            ClearAddedFocuses();
            
            yield break;
        }

        /// <summary>
        /// focus上をタッチ
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        private IEnumerator CmdWaitFocusTap(TutorialCommand command)
        {
            // Without a visible focus there is nothing to tap, so the wait is skipped. Otherwise
            // the front image stops catching raycasts while focus.WaitTap runs, and all three
            // targets are restored afterwards.
            if(!focus.gameObject.activeSelf)
            {
                yield break;
            }
            SwitchColliders(true, true, false);
            yield return StartCoroutine(focus.WaitTap());

            SwitchColliders(true, true, true);
        }
        private IEnumerator CmdWaitFocusSwipe(TutorialCommand command)
        {
            if (!focus.gameObject.activeSelf)
            {
                yield break;
            }

            // Direction codes: 0 is up, 1 is down, 2 is left, 3 is right. Any other code leaves
            // the direction at zero, and the command returns without waiting.
            int swipeDirVal = command.GetIntValue(1, 0);

            Vector2 dir = Vector2.zero;

            switch (swipeDirVal)
            {
                case 0:
                    dir = Vector2.up;
                    break;

                case 1:
                    dir = Vector2.down;
                    break;

                case 2:
                    dir = Vector2.left;
                    break;

                case 3:
                    dir = Vector2.right;
                    break;

                default:

                    break;
            }

            if (dir == Vector2.zero)
            {
                yield break;
            }

            SwitchColliders(true, true, false);
            yield return StartCoroutine(focus.WaitSwipe(dir));

            SwitchColliders(true, true, true);
        }
        /// <summary>
        /// waittap
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        private IEnumerator CmdWaitTap(TutorialCommand command)
        {
            // The focus stops catching raycasts here. The actual waiting happens in Run's
            // WaitUntil, which holds until OnTouchScreen or OnClickFocus clears isWait.
            SwitchColliders(true, false, true);
            //ここではwaitせずにフラグのみ建ててコマンドの流れは止めない
            isWait = true;
            yield break;
        }
        /// <summary>
        /// call
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        private IEnumerator CmdSystemCallback(TutorialCommand command)
        {
            // Argument 1 is passed as the key. With no callback assigned, the command does
            // nothing.
            var actionKey = command.GetString(1, String.Empty);
            if(onSystemCallback!=null)
            {
                yield return StartCoroutine(onSystemCallback(actionKey));
            }
            yield break;
        }


        #endregion

        /// <summary>
        /// Returns the command that Run is currently executing, or null before the first command
        /// and after the last.
        /// </summary>
        public TutorialCommand GetCurrentCommnad()
        {
            return currentCommand;
        }

        #region Not Command

        // background

        /// <summary>
        /// 背景を暗くする
        /// </summary>
        public IEnumerator BgFadeIn(float msec)
        {
            // Resets to clear first, so every fade-in starts from fully transparent and ends at
            // half-transparent black.
            var isComplete = false;
            bg.color = Color.clear;
            Fade(bg.gameObject, msec, new Color(0.0f, 0.0f, 0.0f, 0.5f), "OnTweenFinishCallback", () => isComplete = true);

            yield return new WaitUntil(() => isComplete);
        }

        /// <summary>
        /// 背景を元の明るさに戻す
        /// </summary>
        public IEnumerator BgFadeOut(float msec)
        {
            // Fades from whatever colour the background has now back to fully clear.
            var isComplete = false;
            Fade(bg.gameObject, msec, Color.clear, "OnTweenFinishCallback", () => isComplete = true);

            yield return new WaitUntil(() => isComplete);
        }

        // Navi

        /// <summary>
        /// 説明者を表示
        /// </summary>
        public IEnumerator NaviAppear(NaviManager.Direction dir, int x, NaviManager.AnimationType animeType)
        {
            yield return StartCoroutine(naviManager.Appear(dir, x, animeType));
        }

        /// <summary>
        /// 説明者を非表示
        /// </summary>
        public IEnumerator NaviExit(NaviManager.AnimationType animeType)
        {
            yield return StartCoroutine(naviManager.Exit(animeType));
        }

        // Pointer

        /// <summary>
        /// タップポインタをフェードインさせる(独自のフェード処理)
        /// </summary>
        public IEnumerator PointerAppear(Vector3 pos, float msec, int rotation = 0)
        {
            // The pointer is made transparent before being shown, so it does not flash at full
            // opacity. pointer.Action runs only after the fade to white completes.
            pointer.Image.color = Color.clear;
            pointer.transform.localPosition = pos;
            pointer.transform.rotation = Quaternion.Euler(0f, 0f, rotation);
            pointer.gameObject.SetActive(true);
            var isComplete = false;
            Fade(pointer.gameObject, msec, Color.white, "OnTweenFinishCallback", () =>
            {
                pointer.Action();
                isComplete = true;
            });

            yield return new WaitUntil(() => isComplete);
        }

        /// <summary>
        /// タップポインタをフェードインさせる(独自のフェード処理)
        /// </summary>
        public IEnumerator PointerAppearScreenSpace(Vector3 screenPos, Vector2 offset ,float msec, int rotation = 0)
        {
            pointer.Image.color = Color.clear;
            // The screen point is converted through naviCamera, then the offset is added in local
            // space, and z is flattened to 0 so the pointer lies on the canvas plane.
            pointer.transform.position = naviCamera.ScreenToWorldPoint(screenPos);
            pointer.transform.localPosition = new Vector3(pointer.transform.localPosition.x + offset.x, pointer.transform.localPosition.y + offset.y, 0);

            pointer.transform.rotation = Quaternion.Euler(0f, 0f, rotation);
            pointer.gameObject.SetActive(true);
            var isComplete = false;
            Fade(pointer.gameObject, msec, Color.white, "OnTweenFinishCallback", () =>
            {
                pointer.Action();
                isComplete = true;
            });

            yield return new WaitUntil(() => isComplete);
        }

        /// <summary>
        /// スワイプ操作を促すポインタを出す
        /// </summary>
        public IEnumerator PointerSwipe(Vector3 fromPos, Vector3 toPos, float msec, int rotation = 0, string loopType = "loop")
        {
            // Shown at full opacity straight away with no fade. The move starts after a 0.5 second
            // delay and takes msec/1000 seconds, repeating according to loopType. The method
            // returns immediately, and the tween keeps running until PointerExit stops it.
            pointer.transform.localPosition = fromPos;
            pointer.transform.rotation = Quaternion.Euler(0f, 0f, rotation);
            pointer.gameObject.SetActive(true);
            pointer.Image.color = Color.white;

            iTween.MoveTo(pointer.gameObject, iTween.Hash(
                "position", toPos,
                "easeType", iTween.EaseType.easeInOutExpo,
                "loopType", loopType,
                "time", msec / 1000f,
                "delay", 0.5f,
                "isAnchors", true
                ));

            yield break;
        }

        /// <summary>
        /// スワイプ操作を促すポインタを出す
        /// </summary>
        public IEnumerator PointerSwipeScreenSpace(Vector3 screenPos, Vector3 offset, Vector3 move, float msec, int rotation = 0, string loopType = "loop")
        {
            pointer.transform.position = naviCamera.ScreenToWorldPoint(screenPos);
            pointer.transform.localPosition = new Vector3(pointer.transform.localPosition.x + offset.x, pointer.transform.localPosition.y + offset.y, 0);

            pointer.transform.rotation = Quaternion.Euler(0f, 0f, rotation);

            // The end point is the offset start position plus move, both in local space.
            Vector3 toPos = pointer.transform.localPosition + move;

            pointer.gameObject.SetActive(true);
            pointer.Image.color = Color.white;

            iTween.MoveTo(pointer.gameObject, iTween.Hash(
                "position", toPos,
                "easeType", iTween.EaseType.easeInOutExpo,
                "loopType", loopType,
                "time", msec / 1000f,
                "delay", 0.5f,
                "isAnchors",true
                ));

            yield break;
        }

        /// <summary>
        /// ポインタをフェードアウトさせる
        /// </summary>
        public IEnumerator PointerExit(float msec)
        {
            var isComplete = false;

            // Once the fade completes, the pointer is hidden, any swipe tween on it is stopped,
            // and its colour is reset to white.
            Fade(pointer.gameObject, msec, Color.clear, "OnTweenFinishCallback", () =>
            {
                pointer.gameObject.SetActive(false);
                iTween.Stop(pointer.gameObject, true);
                pointer.Image.color = Color.white;
                isComplete = true;
            });

            yield return new WaitUntil(() => isComplete);
        }

        public IEnumerator ShowMessage(string text, int x = 0, int y = 0)
        {
            yield return StartCoroutine(naviManager.Message(text, x, y));
        }

        public void ShowFocus(Vector2 size, Vector3 pos)
        {
            // anchoredPosition3D places the focus relative to its anchors, unlike the world-space
            // placement used by ShowFocusByScreenPos.
            var rectTransform = focus.GetComponent<RectTransform>();
            rectTransform.sizeDelta = size;
            rectTransform.anchoredPosition3D = pos;

            focus.gameObject.SetActive(true);
        }
        public void ShowFocusByScreenPos(Vector2 size, Vector3 screenPos)
        {
            var rectTransform = focus.GetComponent<RectTransform>();
            rectTransform.sizeDelta = size;
            // Converts a screen point through naviCamera, then zeroes the local z, as the pointer
            // ScreenSpace helpers do.
            rectTransform.position = naviCamera.ScreenToWorldPoint(screenPos);
            rectTransform.localPosition = new Vector3(rectTransform.localPosition.x, rectTransform.localPosition.y, 0);

            focus.gameObject.SetActive(true);
        }
        public void HideFocus()
        {
            focus.gameObject.SetActive(false);
        }

        #endregion

        #region iTween

        /// <summary>
        /// Milliseconds become iTween seconds, so 500 gives 0.5. The completion message is sent to
        /// this component's GameObject, and the Action is passed along as the message parameter.
        /// </summary>
        private void Fade(GameObject obj, float msec, Color color, string onComplete = null, Action onCompleteParams = null)
        {
            var ht = iTween.Hash(
                "color", color,
                "time", msec / 1000f);

            if (onComplete != null)
            {
                ht["oncomplete"] = onComplete;
                ht["oncompletetarget"] = gameObject;
            }
            if (onCompleteParams != null)
            {
                ht["oncompleteparams"] = onCompleteParams;
            }

            iTween.ColorTo(obj, ht);
        }

        /// <summary>
        /// Receives the Action passed through oncompleteparams, which is how each fade hands its
        /// completion flag back to the coroutine waiting on it.
        /// </summary>
        private void OnTweenFinishCallback(Action action)
        {
            if (action != null)
            {
                action();
            }
        }

        #endregion

    }
}
