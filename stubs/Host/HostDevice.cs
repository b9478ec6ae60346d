// The host stand-in as the device (not Unity, not game code): the touches, typed text and back key a
// user gives, and the screen read out, one command a line. Each command runs once the frames before
// it have settled: no request in flight, no popup or module show/hide animation, no scene
// transition (but one waiting on an open popup), for QuietFrames frames running (at most
// SettleFrames frames are run for it).
//   tap <name or path>       a finger's touch on the first active object of that name on the screen,
//                            front to back (SceneManager's canvases by sorting order, in each the
//                            last sibling's subtree first), or on the path under a canvas (or the
//                            first object whose path ends with the one given), through
//                            the EventSystem stand-in: pointer down up its parents, a frame, pointer
//                            up, and the click when the same object takes it. Behind an open popup
//                            the touch lands on SceneManager's popup collider: nothing happens.
//   tap <Class>.<Method> [argument]   the touch a prefab's button gives where its persistent
//                            listener calls that public handler: it is called on the open (frontmost
//                            active) instance, unless a popup covers it. Refused where a line of
//                            src/ wires the handler itself (WiredBy): then the object is tapped. The
//                            scan is by name: in the files declaring the class or its bases, the
//                            method named as a method group, or called on a line that adds a
//                            listener or delegate (AddListener, +=, =>, delegate); in other files,
//                            the same with a receiver ("x.Method"); only a line handing it to an
//                            input (AddListener, or a member, call or control named before it for a
//                            touch: Click, Select, Button...), not one handing it to code for something
//                            else (an error callback) or to the smoke-test driver, which is no input.
//   tap <Class>.<Method> [argument] in <name or path>   the same, on the instance at or above that
//                            object: the one whose handler the prefab's button there calls (a list's
//                            node among its like).
//   drag <from> <to>|off      a finger pressed on from, moved (the drag begins on the drag handler at
//                            or above it) and lifted over to (its drop handler takes the drop) or over
//                            nothing; the drag then ends on the dragged object. No spaces in the names.
//   In a path, "name#n" is the n-th (from 0) child of that name (clones of one prefab share a name).
//   type <name or path> <text>   taps the InputField (a quoted name may hold spaces), then answers
//                            its touch keyboard with the text and Done; where the field opened no
//                            keyboard, the text is keyed in and ended with the Enter key.
//   back                     the Android back key: Input.GetKeyDown(KeyCode.Escape) for one frame.
//   wait <frames>            runs that many frames.
//   until <SceneLabel> [frames]   runs frames until that scene's package is open and settled.
//   restart                  the program closed and started anew on the same device (its folder:
//                            the platform account, downloads and stored settings (PlayerPrefs) it
//                            keeps), booted to the title.
//   device <name>            the program closed and started on the device of that name, against the
//                            same server, booted to the title: the first time a new phone (its own
//                            folder beside the first device's, so a new platform account through the
//                            boot), later that phone with its folder (account, downloads, settings),
//                            as restart. The first device (the folder the program started on, or a
//                            test's Begin on a folder no device names) is main (Devices).
//   screen                   the screen read out: the scene and its package, the popups and modules
//                            open, the BGM playing and the last SE, each active Text, InputField and
//                            Toggle and each button with whether it is interactable, back to front, by path.
//   maintenance on|off       the server's operators start or end a maintenance (HostStart.Server.Maintenance):
//                            meanwhile the server refuses the API requests.
//   support reset-token      the platform's support issues a reset token for the device's account (the
//                            account of its last sign-in: SollevikNative.IssueResetToken); the next
//                            sign-in carries it (after restart the title asks, ResetTokenPopup).
// The log (HostStart.Log) names each command, each scene change, what the command did and each cue
// the CRI stand-in plays (from the first command on);
// HostStart's report adds the packages opened, the server's requests and the frame loop's exceptions.
// Test API, after HostStart.Begin and HostStart.Run:
//   HostDevice.Run(command)      runs one command, returns its output (the lines it logged, or the
//                                read-out); a command that cannot be done (no such object, a refused
//                                handler, until not reached) throws HostDeviceException.
//   HostDevice.Screen()          the screen read-out as a string (runs no frames).
//   HostDevice.RunScript(reader) runs each line (blank lines and # comments skipped); false when a
//                                command failed (the rest are skipped).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using UI;
using UI.Module.Common.Popup;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace HostStandIn
{
	public class HostDeviceException : Exception
	{
		public HostDeviceException(string message) : base(message) { }
	}

	public static class HostDevice
	{
		/// <summary>Frames that must pass settled before a command runs.</summary>
		public static int QuietFrames = 5;
		/// <summary>Frames run at most to settle before a command.</summary>
		public static int SettleFrames = 6000;
		/// <summary>Frames `until` runs at most when its line names none.</summary>
		public static int UntilFrames = 12000;

		static StringBuilder output;
		static SceneLabel loggedScene;

		static HostDevice()
		{
			CriAtomSource.Played = LogCue;
		}

		/// <summary>Runs each command line of the script; false when one failed (the rest are skipped).</summary>
		public static bool RunScript(TextReader script)
		{
			string line;
			while ((line = script.ReadLine()) != null)
			{
				line = line.Trim();
				if (line.Length == 0 || line.StartsWith("#")) continue;
				try { Run(line); }
				catch (HostDeviceException e)
				{
					HostStart.Log("[device] FAILED: " + e.Message);
					return false;
				}
			}
			return true;
		}

		/// <summary>Runs one command once the frames before it have settled; returns what it printed.</summary>
		public static string Run(string command)
		{
			output = new StringBuilder();
			command = command.Trim();
			HostStart.Log("[device] > " + command);
			Settle();
			int space = command.IndexOf(' ');
			string verb = space < 0 ? command : command.Substring(0, space);
			string rest = space < 0 ? string.Empty : command.Substring(space + 1).Trim();
			switch (verb)
			{
				case "tap": Tap(rest); break;
				case "drag": Drag(rest); break;
				case "type": TypeText(rest); break;
				case "back": Back(); break;
				case "wait": if (rest.EndsWith("s")) Seconds(rest.TrimEnd('s')); else Frames(Count(rest)); break;
				case "until": Until(rest); break;
				case "restart": Restart(); break;
				case "device": Device(rest); break;
				case "screen":
					foreach (var line in Screen().TrimEnd('\n').Split('\n')) Print(line);
					break;
				case "maintenance": Maintenance(rest); break;
				case "support": Support(rest); break;
				default: throw new HostDeviceException("unknown command '" + verb + "' (tap, drag, type, back, wait, until, restart, device, screen, maintenance, support)");
			}
			return output.ToString();
		}

		static int Count(string frames)
		{
			int count;
			if (!int.TryParse(frames, out count) || count < 0) throw new HostDeviceException("'" + frames + "' is no count of frames");
			return count;
		}

		static void Say(string line)
		{
			Print("[device] " + line);
		}

		static void Print(string line)
		{
			HostStart.Log(line);
			if (output != null) output.AppendLine(line);
		}

		// ---- frames and the settling rule ----

		static SceneManager Scenes { get { return Singleton<SceneManager>.CachedInstance; } }

		static string CurrentPackageName()
		{
			try { return Scenes == null ? string.Empty : Scenes.GetCurrentPackageName(); }
			catch (NullReferenceException) { return string.Empty; }  // SceneManager.Init has not made its package list
		}

		/// <summary>Runs frames through HostStart (its report logs requests and exceptions) until done() or maxFrames pass.</summary>
		static bool RunFrames(Func<bool> done, int maxFrames)
		{
			return HostStart.RunUntil(() => { LogSceneChange(); return done(); }, maxFrames);
		}

		static void Frames(int count)
		{
			RunFrames(() => false, count);
			Say("ran " + count + " frames");
		}

		/// <summary>Frames run for seconds of the clock: the code that reads the time (AppTime.Now), not frames.</summary>
		static void Seconds(string seconds)
		{
			int count;
			if (!int.TryParse(seconds, out count) || count < 0) throw new HostDeviceException("'" + seconds + "' is no count of seconds");
			var end = DateTime.Now.AddSeconds(count);
			RunFrames(() => DateTime.Now >= end, int.MaxValue);
			Say("ran frames for " + count + " s");
		}

		static void LogSceneChange()
		{
			var sm = Scenes;
			if (sm == null) return;
			if (sm.NowScene != loggedScene)
			{
				HostStart.Log("[device] scene " + loggedScene + " -> " + sm.NowScene);
				loggedScene = sm.NowScene;
			}
		}

		static readonly FieldInfo coroutinesField = typeof(EngineLoop).GetField("s_Coroutines", BindingFlags.NonPublic | BindingFlags.Static);
		static readonly FieldInfo pendingIoField = typeof(EngineLoop).GetField("s_PendingIo", BindingFlags.NonPublic | BindingFlags.Static);
		static readonly Type sendWwwType = typeof(PackageBase).Assembly.GetType("App.Service.SendWWW");

		/// <summary>
		/// What keeps the screen from being settled, or null: a request in flight (SendWWW's lock, or
		/// a WWW not done), a popup or module show/hide animation (ModuleBase's coroutines), a scene
		/// transition (SceneManager.IsSceneChanging or its transition coroutine) unless a popup is
		/// open on it (the transition waits for the user: an error's retry, a confirmation). The
		/// engine stand-in's coroutine list and WWW count and SendWWW (internal to the game) are read
		/// by reflection.
		/// </summary>
		public static string Busy()
		{
			var sendWww = sendWwwType.GetField("mInstance", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			if (sendWww != null && (bool)sendWwwType.GetField("IsLock").GetValue(sendWww)) return "a request in flight";
			if ((int)pendingIoField.GetValue(null) > 0) return "a download in flight";
			string transition = Scenes != null && Scenes.IsSceneChanging ? "a scene transition" : null;
			foreach (var c in (System.Collections.IEnumerable)coroutinesField.GetValue(null))
			{
				if ((bool)Internal(c, "m_Done")) continue;
				var owner = (MonoBehaviour)Internal(c, "m_Owner");
				string routine = Internal(c, "m_Routine").GetType().Name;
				if (owner is SceneManager && (routine.StartsWith("<TransitionScene>") || routine.StartsWith("<ChangeUnityScene>")))
					transition = "a scene transition";
				if (owner is ModuleBase && (routine.StartsWith("<ShowCoroutine>") || routine.StartsWith("<HideCoroutine>")))
					return (owner is PopupBase ? "the popup " : "the module ") + owner.name + (routine.StartsWith("<Show") ? " showing" : " hiding");
			}
			return transition != null && !Scenes.IsShowPopup() ? transition : null;
		}

		static object Internal(object o, string field)
		{
			return o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
		}

		static void Settle()
		{
			int quiet = 0;
			string busy = null;
			bool settled = RunFrames(() =>
			{
				busy = Busy();
				quiet = busy == null ? quiet + 1 : 0;
				return quiet > QuietFrames;
			}, SettleFrames);
			if (!settled) Say("not settled after " + SettleFrames + " frames (" + busy + "); going on");
		}

		static void Until(string rest)
		{
			var parts = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			SceneLabel label;
			if (parts.Length == 0 || !Enum.TryParse(parts[0], true, out label))
				throw new HostDeviceException("until: no SceneLabel '" + rest + "'");
			int max = parts.Length > 1 ? Count(parts[1]) : UntilFrames;
			string package = SceneTable.GetSceneData(label).packageName;
			int quiet = 0;
			bool reached = RunFrames(() =>
			{
				bool there = Scenes != null && Scenes.NowScene == label && CurrentPackageName() == package && Busy() == null;
				quiet = there ? quiet + 1 : 0;
				return quiet > QuietFrames;
			}, max);
			if (!reached)
				throw new HostDeviceException("until " + label + ": not reached after " + max + " frames (scene " + (Scenes == null ? "-" : Scenes.NowScene.ToString()) +
					", package '" + CurrentPackageName() + "', " + (Busy() ?? "settled") + ")");
			Say("scene " + label + " open, package " + package);
		}

		// ---- finding what the finger touches ----

		static bool Active(GameObject go)
		{
			return go != null && go.activeInHierarchy;
		}

		/// <summary>
		/// The screen's canvases, front first (higher sorting order first): SceneManager's canvas
		/// roots (CanvasRoot, sorted by its canvas) and any other canvas with none above it.
		/// </summary>
		static List<Transform> Canvases()
		{
			var roots = UnityEngine.Object.FindObjectsOfType<CanvasRoot>().Select(r => r.transform)
				.Concat(UnityEngine.Object.FindObjectsOfType<Canvas>().Where(c => !AboveIs(c.transform.parent)).Select(c => c.transform))
				.Where(t => !AboveIs(t.parent)).Distinct().ToList();
			return roots.Select((t, i) => new { t, i }).OrderByDescending(x => SortingOrder(x.t)).ThenByDescending(x => x.i).Select(x => x.t).ToList();
		}

		/// <summary>
		/// The component of that type t holds, or null. GetComponent is not used to look: on a
		/// placeholder it adds what it looks for, as Transform.Find adds the child.
		/// </summary>
		static T Held<T>(Transform t) where T : Component
		{
			return t.gameObject.GetComponents<T>().FirstOrDefault();
		}

		/// <summary>The child at path (names split by '/') under t, or null; t itself for an empty path.</summary>
		static Transform Child(Transform t, string path)
		{
			foreach (var part in path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
			{
				// "name#n": the n-th (from 0) of the children of that name (clones of one prefab share it).
				string name = part;
				int nth = 0, hash = part.LastIndexOf('#');
				if (hash > 0 && int.TryParse(part.Substring(hash + 1), out nth)) name = part.Substring(0, hash);
				else nth = 0;
				Transform next = null;
				for (int i = 0; i < t.childCount && next == null; i++)
					if (t.GetChild(i).name == name && nth-- == 0) next = t.GetChild(i);
				if (next == null) return null;
				t = next;
			}
			return t;
		}

		/// <summary>True when t or an object above it is a canvas or a canvas root.</summary>
		static bool AboveIs(Transform t)
		{
			for (; t != null; t = t.parent)
				if (Held<CanvasRoot>(t) != null || Held<Canvas>(t) != null) return true;
			return false;
		}

		static long SortingOrder(Transform canvas)
		{
			var root = Held<CanvasRoot>(canvas);
			var c = root != null ? root.canvas : Held<Canvas>(canvas);
			if (c == null) return 0;
			// A screen space overlay canvas is drawn after the cameras, and Unity's event system sends
			// the touch to it first: in front of every camera's canvas, by its sorting order.
			if (c.renderMode == RenderMode.ScreenSpaceOverlay) return 2L * int.MaxValue + c.sortingOrder;
			// A canvas a camera of its own renders (TutorialNavigation's naviCamera, set so that the UI
			// behind never comes over the navigation) is drawn and touched in front of the canvases
			// SceneManager's UI camera renders.
			var sm = Scenes;
			if (sm != null && c.renderMode == RenderMode.ScreenSpaceCamera && c.worldCamera != null && c.worldCamera != sm.UiCamera) return int.MaxValue;
			return c.sortingOrder;
		}

		static IEnumerable<GameObject> Subtree(Transform t)
		{
			if (!t.gameObject.activeInHierarchy) yield break;
			yield return t.gameObject;
			for (int i = 0; i < t.childCount; i++)
				foreach (var go in Subtree(t.GetChild(i))) yield return go;
		}

		/// <summary>Active objects on the screen front to back: canvases by sorting order, in each the last sibling's subtree first.</summary>
		static IEnumerable<GameObject> FrontToBack()
		{
			foreach (var canvas in Canvases())
			{
				yield return canvas.gameObject;
				for (int i = canvas.childCount - 1; i >= 0; i--)
					foreach (var go in Subtree(canvas.GetChild(i))) yield return go;
			}
		}

		static GameObject Find(string nameOrPath)
		{
			if (nameOrPath.Contains("/"))
			{
				string path = nameOrPath.Trim('/');
				string first = path.Split('/')[0];
				string after = path.Substring(first.Length).Trim('/');
				foreach (var canvas in Canvases())
				{
					var t = Child(canvas, path);
					if (t == null && canvas.name == first) t = Child(canvas, after);
					if (t != null && Active(t.gameObject)) return t.gameObject;
				}
				// Else the first object front to back whose path ends with it.
				return FrontToBack().FirstOrDefault(go => PathOf(go).EndsWith("/" + path));
			}
			return FrontToBack().FirstOrDefault(go => go.name == nameOrPath);
		}

		/// <summary>go and the objects above it, nearest first.</summary>
		static IEnumerable<GameObject> Above(Transform t)
		{
			for (; t != null; t = t.parent) yield return t.gameObject;
		}

		static GameObject FindOrFail(string nameOrPath)
		{
			var go = Find(nameOrPath);
			if (go == null) throw new HostDeviceException("no active object '" + nameOrPath + "' on the screen");
			return go;
		}

		/// <summary>The path from the screen's canvas (or the root) down to go.</summary>
		static string PathOf(GameObject go)
		{
			var names = new List<string>();
			for (var t = go.transform; t != null; t = t.parent)
			{
				names.Add(t.name);
				if ((Held<CanvasRoot>(t) != null || Held<Canvas>(t) != null) && !AboveIs(t.parent)) break;
			}
			names.Reverse();
			return string.Join("/", names);
		}

		/// <summary>True when t is ancestor or lies under it.</summary>
		static bool Under(Transform t, Transform ancestor)
		{
			for (; t != null; t = t.parent) if (t == ancestor) return true;
			return false;
		}

		static Transform TopChild(Transform t, Transform canvas)
		{
			while (t.parent != null && t.parent != canvas) t = t.parent;
			return t;
		}

		/// <summary>
		/// What covers go, or null: SceneManager's popup collider (shown under an open popup) and its
		/// overlay collider while it takes touches (loading and hand-overs) catch every touch on what
		/// lies behind them: in a canvas sorted lower, or in their canvas under an earlier sibling.
		/// </summary>
		static string CoveredBy(GameObject go)
		{
			var sm = Scenes;
			if (sm == null) return null;
			var blockers = new List<Component>();
			var popupCollider = (RectTransform)typeof(SceneManager).GetField("popupCollider", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(sm);
			if (popupCollider != null && Active(popupCollider.gameObject)) blockers.Add(popupCollider);
			var overlay = (Image)typeof(SceneManager).GetField("overlayCollider", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(sm);
			if (overlay != null && Active(overlay.gameObject) && overlay.raycastTarget) blockers.Add(overlay);
			var canvases = Canvases();
			var canvas = canvases.FirstOrDefault(c => Under(go.transform, c));
			if (canvas == null) return null;
			foreach (var blocker in blockers)
			{
				var blockerCanvas = canvases.FirstOrDefault(c => Under(blocker.transform, c));
				if (blockerCanvas == null || Under(go.transform, blocker.transform)) continue;
				if (canvas != blockerCanvas && SortingOrder(canvas) < SortingOrder(blockerCanvas))
					return blocker.name;
				if (canvas == blockerCanvas && go.transform != canvas &&
					TopChild(go.transform, canvas).GetSiblingIndex() < TopChild(blocker.transform, canvas).GetSiblingIndex())
					return blocker.name;
			}
			return null;
		}

		// ---- tap ----

		static void Tap(string target)
		{
			if (target.Length == 0) throw new HostDeviceException("tap: name what to tap");
			if (TapHandler(target)) return;
			var go = FindOrFail(target);
			Touch(go, "tap " + PathOf(go));
		}

		/// <summary>A finger's touch on go: press, a frame, release and click, as Unity's touch input module sends them.</summary>
		static void Touch(GameObject go, string what)
		{
			string cover = CoveredBy(go);
			if (cover != null)
			{
				Say(what + ": the touch lands on " + cover + ", which covers it: nothing happened");
				return;
			}
			var eventSystem = EventSystem.current;
			var data = new PointerEventData(eventSystem) { button = PointerEventData.InputButton.Left };
			// Whether each control under the finger took touches when it was touched (its click may change that).
			var interactable = Above(go.transform).Select(o => Held<Selectable>(o.transform)).Where(b => b != null).ToDictionary(b => b, b => b.IsInteractable());
			// Press: a selection elsewhere is dropped, then pointer down goes up the parents to the first
			// that takes it (or the click handler, when none does).
			if (eventSystem != null && ExecuteEvents.GetEventHandler<ISelectHandler>(go) != eventSystem.currentSelectedGameObject)
				eventSystem.SetSelectedGameObject(null, data);
			var pressed = ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerDownHandler);
			if (pressed == null) pressed = ExecuteEvents.GetEventHandler<IPointerClickHandler>(go);
			RunFrames(() => false, 1);
			// Release: pointer up to the pressed object, and the click when the object under the finger
			// still has that one as its click handler.
			var clicked = Active(go) ? ExecuteEvents.GetEventHandler<IPointerClickHandler>(go) : null;
			if (pressed != null) ExecuteEvents.Execute(pressed, data, ExecuteEvents.pointerUpHandler);
			if (pressed != null && pressed == clicked)
				ExecuteEvents.Execute(pressed, data, ExecuteEvents.pointerClickHandler);
			else clicked = null;

			var button = clicked == null ? null : Held<Selectable>(clicked.transform);
			var handlers = clicked == null ? new Component[0] : clicked.GetComponents<Component>().Where(c => c is IPointerClickHandler).ToArray();
			if (pressed == null)
				Say(what + ": nothing there takes a touch");
			else if (button != null && !(interactable.ContainsKey(button) ? interactable[button] : button.IsInteractable()))
				Say(what + ": " + button.GetType().Name + " '" + button.name + "' is not interactable: nothing happened");
			else if (handlers.Length == 1 && handlers[0] is Button && Listeners(((Button)handlers[0]).onClick) == 0)
				Say(what + ": click on Button '" + clicked.name + "', which has no listener: its prefab's persistent listener is not here (tap <Class>.<Method>)");
			else
				Say(what + ": pointer down/up on " + pressed.name + (clicked == null ? ", no click" : ", click on " + clicked.name +
					" (" + string.Join(", ", handlers.Select(c => c.GetType().Name)) + ")"));
		}

		/// <summary>The listeners code added to the event (the UI stand-in's list, read by reflection).</summary>
		static int Listeners(UnityEngine.Events.UnityEventBase unityEvent)
		{
			var calls = typeof(UnityEngine.Events.UnityEventBase).GetField("m_Calls", BindingFlags.NonPublic | BindingFlags.Instance);
			return ((System.Collections.ICollection)calls.GetValue(unityEvent)).Count;
		}

		/// <summary>
		/// drag <from> <to>|off: a finger pressed on from, moved (the drag begins on the drag handler
		/// at or above it), and lifted over to (its drop handler takes the drop) or over nothing (off);
		/// then the drag ends on the dragged object, as Unity's input module sends them. Names or paths
		/// hold no spaces here.
		/// </summary>
		static void Drag(string rest)
		{
			var parts = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length != 2) throw new HostDeviceException("drag: name what to drag and where to (or off)");
			var from = FindOrFail(parts[0]);
			var to = parts[1] == "off" ? null : FindOrFail(parts[1]);
			string what = "drag " + PathOf(from) + " to " + (to == null ? "nothing" : PathOf(to));
			string cover = CoveredBy(from);
			if (cover != null)
			{
				Say(what + ": the touch lands on " + cover + ", which covers it: nothing happened");
				return;
			}
			var eventSystem = EventSystem.current;
			var data = new PointerEventData(eventSystem) { button = PointerEventData.InputButton.Left };
			if (eventSystem != null && ExecuteEvents.GetEventHandler<ISelectHandler>(from) != eventSystem.currentSelectedGameObject)
				eventSystem.SetSelectedGameObject(null, data);
			var pressed = ExecuteEvents.ExecuteHierarchy(from, data, ExecuteEvents.pointerDownHandler);
			var dragged = ExecuteEvents.GetEventHandler<IBeginDragHandler>(from);
			if (dragged == null) throw new HostDeviceException(what + ": nothing there takes a drag");
			data.pointerDrag = dragged;
			foreach (var h in dragged.GetComponents<IBeginDragHandler>()) h.OnBeginDrag(data);
			RunFrames(() => false, 1);
			foreach (var h in dragged.GetComponents<IDragHandler>()) h.OnDrag(data);
			// Lifted: the objects under the finger are to and those above it; the drop goes first, then the drag ends.
			if (to != null)
			{
				for (var t = to.transform; t != null; t = t.parent) data.hovered.Add(t.gameObject);
				var dropped = ExecuteEvents.GetEventHandler<IDropHandler>(to);
				if (dropped != null)
					foreach (var h in dropped.GetComponents<IDropHandler>()) h.OnDrop(data);
			}
			foreach (var h in dragged.GetComponents<IEndDragHandler>()) h.OnEndDrag(data);
			if (pressed != null) ExecuteEvents.Execute(pressed, data, ExecuteEvents.pointerUpHandler);
			RunFrames(() => false, 1);
			Say(what + ": dragged " + dragged.name + (to == null ? ", let go over nothing" : ", dropped on " + to.name));
		}

		/// <summary>
		/// tap Class.Method [argument]: true when target names a public handler of a component class;
		/// calls it on the open instance as the prefab's persistent listener would.
		/// </summary>
		static bool TapHandler(string target)
		{
			// "... in <name or path>": the instance at or above that object (the one its button's listener calls).
			GameObject within = null;
			int inAt = target.IndexOf(" in ");
			if (inAt > 0 && target.Substring(0, inAt).Trim().IndexOf('/') < 0)
			{
				string place = target.Substring(inAt + 4).Trim();
				target = target.Substring(0, inAt).Trim();
				within = FindOrFail(place);
			}
			int space = target.IndexOf(' ');
			string name = space < 0 ? target : target.Substring(0, space);
			string argument = space < 0 ? null : target.Substring(space + 1).Trim();
			int dot = name.LastIndexOf('.');
			if (dot <= 0 || name.Contains("/")) return false;
			string className = name.Substring(0, dot), methodName = name.Substring(dot + 1);
			var types = typeof(PackageBase).Assembly.GetTypes()
				.Where(t => (t.Name == className || t.FullName == className) && typeof(Component).IsAssignableFrom(t)).ToList();
			if (types.Count == 0) return false;
			var candidates = types.SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.Instance)
				.Where(m => m.Name == methodName && m.GetParameters().Length == (argument == null ? 0 : 1))).ToList();
			if (candidates.Count == 0)
				throw new HostDeviceException("tap " + name + ": " + className + " has no public " + methodName + " taking " + (argument == null ? "nothing" : "one argument"));

			var around = within == null ? FrontToBack() : Above(within.transform);
			var instance = around.SelectMany(go => go.GetComponents<Component>())
				.FirstOrDefault(c => types.Any(t => t.IsInstanceOfType(c)) && (!(c is Behaviour) || ((Behaviour)c).isActiveAndEnabled));
			if (instance == null) throw new HostDeviceException("tap " + name + ": no " + className + " is open" + (within == null ? "" : " at or above '" + PathOf(within) + "'"));
			var method = instance.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
				.First(m => m.Name == methodName && m.GetParameters().Length == (argument == null ? 0 : 1));
			string wiring = WiredBy(instance.GetType(), methodName);
			if (wiring != null)
				throw new HostDeviceException("tap " + name + " refused: " + wiring + " wires that handler in code, so its object is tapped instead (tap <name or path>)");

			string cover = CoveredBy(instance.gameObject);
			if (cover != null)
			{
				Say("tap " + name + ": the touch lands on " + cover + ", which covers '" + PathOf(instance.gameObject) + "': nothing happened");
				return true;
			}
			object[] args = argument == null ? new object[0] : new[] { Convert.ChangeType(argument, method.GetParameters()[0].ParameterType, System.Globalization.CultureInfo.InvariantCulture) };
			Say("tap " + name + (argument == null ? "" : " " + argument) + ": the prefab's persistent listener calls " + instance.GetType().Name + "." + methodName +
				"(" + (argument ?? "") + ") on '" + PathOf(instance.gameObject) + "' (no line of src/ wires it)");
			try { method.Invoke(instance, args); }
			catch (TargetInvocationException e) { EngineLoop.Exceptions.Add(e.InnerException); }
			RunFrames(() => false, 1);
			return true;
		}

		static List<KeyValuePair<string, string[]>> sources;

		/// <summary>The src/ files (path, lines) of the checkout the host runs from.</summary>
		static List<KeyValuePair<string, string[]>> Sources()
		{
			if (sources != null) return sources;
			string root = null;
			foreach (var start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
				for (var d = new DirectoryInfo(start); d != null && root == null; d = d.Parent)
					if (File.Exists(Path.Combine(d.FullName, "src", "Game.csproj"))) root = d.FullName;
			if (root == null) throw new HostDeviceException("tap Class.Method: no src/Game.csproj above " + AppContext.BaseDirectory + " to check the handler's wiring in");
			string src = Path.Combine(root, "src");
			sources = Directory.GetFiles(src, "*.cs", SearchOption.AllDirectories)
				.Where(f => !f.Contains(Path.DirectorySeparatorChar + "obj" + Path.DirectorySeparatorChar) && !f.Contains(Path.DirectorySeparatorChar + "bin" + Path.DirectorySeparatorChar))
				.OrderBy(f => f, StringComparer.Ordinal)
				.Select(f => new KeyValuePair<string, string[]>("src/" + Path.GetRelativePath(src, f).Replace('\\', '/'), File.ReadAllLines(f))).ToList();
			return sources;
		}

		static readonly Regex stringOrComment = new Regex("@\"(?:[^\"]|\"\")*\"|\"(?:[^\"\\\\]|\\\\.)*\"|'(?:[^'\\\\]|\\\\.)*'|//.*$");

		/// <summary>
		/// The classes of the project's smoke-test driver (src/SmokeTest): during an unattended run it
		/// calls a screen's handler itself after a delay, and does nothing otherwise. It is no input: a
		/// line handing it a handler wires that handler to nothing a user touches.
		/// </summary>
		static Regex SmokeTestDriver()
		{
			var names = Sources().Where(f => f.Key.StartsWith("src/SmokeTest/"))
				.SelectMany(f => f.Value.Select(l => Regex.Match(stringOrComment.Replace(l, ""), @"\bclass\s+(\w+)")).Where(x => x.Success).Select(x => x.Groups[1].Value)).ToList();
			return names.Count == 0 ? null : new Regex(@"\b(" + string.Join("|", names.Select(Regex.Escape)) + @")\b");
		}

		static readonly Regex localDeclaration = new Regex(@"^\s*(?!(?:else|return|yield|await|new)\b)(?:var|[\w.]+(?:<[\w.,\s<>]*>)?(?:\[\])?)\s+(\w+)\s*=(?!=)");

		/// <summary>
		/// The src/ line (file:line: text) that wires the handler to an input in code, or null. In the
		/// files that declare type or one of its bases: the method named as a method group
		/// ("AddListener(M)", "+= M", "= M;", an argument), or called on a line that adds a listener or a
		/// delegate ("() => M()"). In other files, the same with a receiver ("x.M"). Not a line that hands
		/// it to the smoke-test driver (SmokeTestDriver); a local variable given the handler wires it
		/// where a later line of its file passes the variable on (not to the driver).
		/// </summary>
		public static string WiredBy(Type type, string method)
		{
			var driver = SmokeTestDriver();
			var classNames = new List<string>();
			for (var t = type; t != null && t.Assembly == type.Assembly; t = t.BaseType) classNames.Add(t.Name);
			var declares = new Regex(@"\b(class|struct)\s+(" + string.Join("|", classNames.Select(Regex.Escape)) + @")\b");
			string m = Regex.Escape(method);
			// "this.M" and "base.M" count as bare: they name the file's own class.
			const string bare = @"(?<![\w.])(?:(?:this|base)\.)?";
			const string dotted = @"(?<!\b(?:this|base))\.";
			var bareGroup = new Regex(bare + m + @"\b(?!\s*\()");
			var dottedGroup = new Regex(dotted + m + @"\b(?!\s*\()");
			var bareCall = new Regex(bare + m + @"\s*\(");
			var dottedCall = new Regex(dotted + m + @"\s*\(");
			var delegateLine = new Regex(@"AddListener|\+=|=>|\bdelegate\b");
			foreach (var file in Sources())
			{
				bool own = file.Value.Any(l => declares.IsMatch(stringOrComment.Replace(l, "")));
				for (int i = 0; i < file.Value.Length; i++)
				{
					string line = stringOrComment.Replace(file.Value[i], "\"\"");
					if (!line.Contains(method) || (driver != null && driver.IsMatch(line))) continue;
					bool group = dottedGroup.IsMatch(line) || (own && bareGroup.IsMatch(line) && !Regex.IsMatch(line, @"\b(void|override|virtual|nameof)\b[^;]*\b" + m + @"\b"));
					bool call = delegateLine.IsMatch(line) && (dottedCall.IsMatch(line) || (own && bareCall.IsMatch(line)));
					if (!group && !call) continue;
					var local = localDeclaration.Match(line);
					if (!local.Success && !ToInput(line, method)) continue;
					if (!local.Success) return file.Key + ":" + (i + 1) + " (" + file.Value[i].Trim() + ")";
					var use = new Regex(@"(?<![\w.])" + Regex.Escape(local.Groups[1].Value) + @"\b");
					// The later lines of the variable's block.
					int depth = 0;
					for (int j = i + 1; j < file.Value.Length && depth >= 0; j++)
					{
						string later = stringOrComment.Replace(file.Value[j], "\"\"");
						if (use.IsMatch(later) && (driver == null || !driver.IsMatch(later)))
							return file.Key + ":" + (j + 1) + " (" + file.Value[j].Trim() + ", given " + method + " on line " + (i + 1) + ")";
						depth += later.Count(c => c == '{') - later.Count(c => c == '}');
					}
				}
			}
			return null;
		}

		/// <summary>Names that say a member takes a touch (a control's event, a click or select callback).</summary>
		static readonly Regex touchWord = new Regex("Click|Tap|Touch|Select|Press|Push|Drag|Drop|Button|Toggle|Submit|Listener|Pointer");

		/// <summary>
		/// True when the line hands the handler to an input: a listener added to a control's event, or a
		/// name before the handler that says it takes a touch: the member or call it goes to, or the
		/// control it is paired with ("icon.OnClickIconCallback = M", "item.SetOnSelectedTabButton(M)",
		/// "{ helpButton, M }"). Not a line handing it to code for something else ("list.onApiError = M":
		/// an error closes the popup as its close button does).
		/// </summary>
		static bool ToInput(string line, string method)
		{
			if (line.Contains("AddListener")) return true;
			var named = Regex.Matches(line, @"(?<![\w])" + Regex.Escape(method) + @"\b");
			string before = line.Substring(0, named.Count == 0 ? line.Length : named[named.Count - 1].Index);
			return Regex.Matches(before, @"\w+").Cast<Match>().Any(x => touchWord.IsMatch(x.Value));
		}

		// ---- type ----

		static void TypeText(string rest)
		{
			string target, text;
			if (rest.StartsWith("\""))
			{
				int close = rest.IndexOf('"', 1);
				if (close < 0) throw new HostDeviceException("type: no closing quote in '" + rest + "'");
				target = rest.Substring(1, close - 1);
				text = rest.Substring(close + 1).TrimStart();
			}
			else
			{
				int space = rest.IndexOf(' ');
				target = space < 0 ? rest : rest.Substring(0, space);
				text = space < 0 ? string.Empty : rest.Substring(space + 1);
			}
			var go = FindOrFail(target);
			var field = Held<InputField>(go.transform) ?? go.GetComponentsInChildren<InputField>().FirstOrDefault();
			if (field == null) throw new HostDeviceException("type: '" + PathOf(go) + "' has no InputField");
			Touch(field.gameObject, "type: tap " + PathOf(field.gameObject));
			// The field takes its focus (and opens its keyboard) in the next LateUpdate.
			RunFrames(() => false, 1);
			if (!field.isFocused)
			{
				Say("type: " + PathOf(field.gameObject) + " took no focus: nothing typed");
				return;
			}
			var keyboard = field.touchScreenKeyboard;
			if (keyboard != null)
			{
				keyboard.text = text;
				keyboard.done = true;
				RunFrames(() => false, 1);
				Say("type: the touch keyboard gave '" + text + "' and Done; the field holds '" + field.text + "'");
			}
			else
			{
				field.text = text;
				field.DeactivateInputField();
				Say("type: no touch keyboard opened (TouchScreenKeyboard.isSupported is false): keyed in '" + text + "' and Enter; the field holds '" + field.text + "'");
			}
		}

		// ---- restart ----

		/// <summary>A new process's start on the device: the SDK's statics anew, the host's Begin on the same folder, the boot run.</summary>
		static void Restart()
		{
			Start(HostStart.RunFolder, "restart");
			Say("restarted: " + HostStart.StopReason);
		}

		static void Start(string folder, string command)
		{
			Sollevik.Service.Initialize();
			HostStart.Begin(folder);
			if (!HostStart.Run(RestartFrames)) throw new HostDeviceException(command + ": the boot did not end (" + HostStart.StopReason + ")");
		}

		// ---- device ----

		/// <summary>The devices' folders by name: main, the folder the program started on, and the others beside it.</summary>
		public static readonly Dictionary<string, string> Devices = new Dictionary<string, string>();

		/// <summary>A new process's start on the named device: a new phone's own folder the first time (no account yet), later its folder.</summary>
		static void Device(string name)
		{
			if (!Regex.IsMatch(name, @"^\w+$")) throw new HostDeviceException("device: a name of letters and digits, not '" + name + "'");
			// The program started on a folder no device names (the program's start, a test's Begin): that device is main.
			if (!Devices.ContainsValue(HostStart.RunFolder))
			{
				Devices.Clear();
				Devices["main"] = HostStart.RunFolder;
			}
			string folder;
			bool known = Devices.TryGetValue(name, out folder);
			if (!known)
			{
				folder = Devices[name] = Devices["main"] + "-" + name;
				if (Directory.Exists(folder)) Directory.Delete(folder, true);
			}
			Start(folder, "device " + name);
			Say("device " + name + (known ? "" : " (a new phone)") + ", folder " + folder + ": started: " + HostStart.StopReason);
		}

		/// <summary>Frames the boot of a restart may take.</summary>
		public static int RestartFrames = 3000;

		// ---- back ----

		static void Back()
		{
			Input.keysDown = new[] { KeyCode.Escape };
			try { RunFrames(() => false, 1); }
			finally { Input.keysDown = new KeyCode[0]; }
			Say("back: the Android back key (Input.GetKeyDown(KeyCode.Escape) for one frame)");
		}

		// ---- maintenance ----

		static void Maintenance(string rest)
		{
			if (rest != "on" && rest != "off") throw new HostDeviceException("maintenance: on or off, not '" + rest + "'");
			HostStart.Server.Maintenance = rest == "on";
			Say("maintenance " + rest + ": the server " + (rest == "on" ? "refuses the API requests" : "answers again"));
		}

		// ---- the platform's support ----

		static void Support(string rest)
		{
			if (rest != "reset-token") throw new HostDeviceException("support: reset-token, not '" + rest + "'");
			var session = Sollevik.SollevikNative.CurrentSession;
			if (session == null) throw new HostDeviceException("support reset-token: no account has signed in on the device");
			Sollevik.SollevikNative.IssueResetToken(session.Guid);
			Say("support reset-token: the platform holds a reset token for the device's account " + session.Guid + "; its next sign-in carries it");
		}

		// ---- sound ----

		/// <summary>The log's line for a cue the CRI stand-in was told to play.</summary>
		static void LogCue(CriAtomSource source)
		{
			string what = "cue '" + source.cueName + "' of cue sheet '" + source.cueSheet + "'";
			if (source.status == CriAtomSource.Status.Error)
				Print("[sound] " + source.name + ": " + what + " does not play: " + source.playError);
			else
				Print("[sound] " + source.name + " plays " + what + " (" + AcbOf(source.cueSheet) + ")");
		}

		/// <summary>Where the cue sheet's cues come from: its ACB file, or none here (a built-in sheet, art not written: any cue plays).</summary>
		static string AcbOf(string cueSheet)
		{
			var sheet = CriAtom.GetCueSheet(cueSheet);
			if (sheet == null) return "no such cue sheet";
			string path = Path.IsPathRooted(sheet.acbFile) ? sheet.acbFile : Path.Combine(Application.streamingAssetsPath, sheet.acbFile);
			return File.Exists(path) ? "ACB " + Path.GetFileName(path) + " downloaded" : "built-in ACB " + sheet.acbFile + " not here: any cue plays";
		}

		/// <summary>The sound manager's BGM playing and its last SE, or null before there is one.</summary>
		static string Sound()
		{
			var sound = Singleton<App.SoundManager>.CachedInstance;
			if (sound == null || sound.bgmSource == null || sound.seSource == null) return null;
			Func<CriAtomSource, string> cue = source => source.status == CriAtomSource.Status.Playing
				? "'" + source.cueName + "' (cue sheet " + source.cueSheet + ")" : "none";
			return "BGM " + cue(sound.bgmSource) + ", last SE " + cue(sound.seSource);
		}

		// ---- screen ----

		/// <summary>The screen read out: scene and package, popups, modules, sound, then each active text, field, toggle and button, back to front.</summary>
		public static string Screen()
		{
			var text = new StringBuilder();
			var sm = Scenes;
			string package = CurrentPackageName();
			text.Append("screen: scene " + (sm == null ? "-" : sm.NowScene.ToString()) + ", package " +
				(package.Length == 0 ? "none" : package + " (" + sm.GetCurrentPackageScript().GetType().Name + ")") + "\n");
			// Back to front in drawing order: reverse the canvases and the sibling order, keep each subtree's order.
			var canvases = Canvases();
			canvases.Reverse();
			var ordered = new List<GameObject>();
			foreach (var canvas in canvases) ordered.AddRange(Subtree(canvas));
			var popups = ordered.Select(go => Held<PopupBase>(go.transform)).Where(p => p != null && p.isActiveAndEnabled && p.IsShow).ToList();
			text.Append("  popups: " + (popups.Count == 0 ? "none" : string.Join(", ", popups.Select(p => p.GetType().Name + " '" + PathOf(p.gameObject) + "'" +
				(string.IsNullOrEmpty(p.Title) ? "" : " \"" + p.Title + "\"")))) + "\n");
			var modules = ordered.Select(go => Held<ModuleBase>(go.transform)).Where(mod => mod != null && !(mod is PopupBase) && mod.isActiveAndEnabled).ToList();
			text.Append("  modules: " + (modules.Count == 0 ? "none" : string.Join(", ", modules.Select(mod => mod.GetType().Name + " '" + PathOf(mod.gameObject) + "'"))) + "\n");
			string sound = Sound();
			if (sound != null) text.Append("  sound: " + sound + "\n");
			foreach (var go in ordered)
			{
				foreach (var c in go.GetComponents<Component>())
				{
					var behaviour = c as Behaviour;
					if (behaviour != null && !behaviour.isActiveAndEnabled) continue;
					if (c is Text && ((Text)c).text.Length > 0)
						text.Append("  " + PathOf(go) + ": text \"" + ((Text)c).text.Replace("\n", "\\n") + "\"\n");
					else if (c is InputField)
						text.Append("  " + PathOf(go) + ": input \"" + ((InputField)c).text + "\"" + (((InputField)c).IsInteractable() ? "" : ", not interactable") + "\n");
					else if (c is Toggle)
						text.Append("  " + PathOf(go) + ": toggle " + (((Toggle)c).isOn ? "on" : "off") + (((Toggle)c).IsInteractable() ? "" : ", not interactable") + "\n");
					else if (c is Button)
						text.Append("  " + PathOf(go) + ": button, " + (((Button)c).IsInteractable() ? "interactable" : "not interactable") + "\n");
				}
			}
			return text.ToString();
		}
	}
}
