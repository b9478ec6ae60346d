// Stand-in for the iTween tweening plug-in (with this project's "isAnchors" option, which moves a
// RectTransform's anchoredPosition). Each call adds an iTween component to the target that moves
// the value from its start to its end over "time" seconds (after "delay") in the engine's frame
// loop, eased by "easetype", looping by "looptype", sending "onupdate" with the value (ValueTo) and
// "oncomplete" (with "oncompleteparams") to their targets by message when it ends. Hash keys are
// case-insensitive, as in iTween. Colors are applied to UI Graphics and Renderer materials.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class iTween : MonoBehaviour
{
	public enum EaseType
	{
		easeInQuad, easeOutQuad, easeInOutQuad,
		easeInCubic, easeOutCubic, easeInOutCubic,
		easeInQuart, easeOutQuart, easeInOutQuart,
		easeInQuint, easeOutQuint, easeInOutQuint,
		easeInSine, easeOutSine, easeInOutSine,
		easeInExpo, easeOutExpo, easeInOutExpo,
		easeInCirc, easeOutCirc, easeInOutCirc,
		linear, spring,
		easeInBounce, easeOutBounce, easeInOutBounce,
		easeInBack, easeOutBack, easeInOutBack,
		easeInElastic, easeOutElastic, easeInOutElastic,
		punch
	}

	public enum LoopType
	{
		none,
		loop,
		pingPong
	}

	private enum Kind { Move, Scale, Rotate, Color, Value, Shake }

	private const float DefaultTime = 1f;
	private const EaseType DefaultEase = EaseType.easeOutExpo;

	private Kind kind;
	private string method;
	private Hashtable args;
	private float time;
	private float delay;
	private EaseType easeType;
	private LoopType loopType;
	private bool ignoreTimeScale;
	private bool isLocal;
	private bool isAnchors;
	private float elapsed;
	private float delayLeft;
	private bool running;
	private bool paused;
	private bool disposed;
	private bool reverse;

	// Start and end values; Move/Scale/Rotate/Shake use Vector3, Color uses Color, Value uses
	// float, Vector2, Vector3 or Color.
	private object from;
	private object to;
	private Vector3 shakeOrigin;
	private Vector3 fromOrigin;
	private bool relative;
	private Vector3 applied;
	private System.Random shakeRandom;
	private readonly List<object> colorTargets = new List<object>();

	public static Hashtable Hash(params object[] args)
	{
		if (args.Length % 2 != 0)
		{
			Debug.LogError("Tween Error: Hash requires an even number of arguments!");
			return null;
		}
		Hashtable hashTable = new Hashtable(args.Length / 2);
		for (int i = 0; i < args.Length - 1; i += 2)
		{
			hashTable.Add(args[i], args[i + 1]);
		}
		return hashTable;
	}

	// ---- the calls ----

	public static void Init(GameObject target)
	{
		MoveBy(target, Vector3.zero, 0f);
	}

	public static void MoveBy(GameObject target, Vector3 amount, float time)
	{
		MoveBy(target, Hash("amount", amount, "time", time));
	}

	public static void MoveTo(GameObject target, Hashtable args) { Launch(target, args, Kind.Move, "to"); }
	public static void MoveFrom(GameObject target, Hashtable args) { Launch(target, args, Kind.Move, "from"); }
	public static void MoveBy(GameObject target, Hashtable args) { Launch(target, args, Kind.Move, "by"); }
	public static void ScaleTo(GameObject target, Hashtable args) { Launch(target, args, Kind.Scale, "to"); }
	public static void ScaleTo(GameObject target, Vector3 scale, float time) { ScaleTo(target, Hash("scale", scale, "time", time)); }
	public static void ScaleFrom(GameObject target, Hashtable args) { Launch(target, args, Kind.Scale, "from"); }
	public static void RotateTo(GameObject target, Hashtable args) { Launch(target, args, Kind.Rotate, "to"); }
	public static void RotateAdd(GameObject target, Hashtable args) { Launch(target, args, Kind.Rotate, "add"); }
	public static void ShakePosition(GameObject target, Hashtable args) { Launch(target, args, Kind.Shake, "position"); }
	public static void ValueTo(GameObject target, Hashtable args) { Launch(target, args, Kind.Value, "to"); }

	public static void ColorTo(GameObject target, Hashtable args)
	{
		args = Clean(args);
		bool includeChildren = !args.ContainsKey("includechildren") || (bool)args["includechildren"];
		if (includeChildren)
		{
			foreach (Transform child in target.transform)
			{
				Hashtable childArgs = (Hashtable)args.Clone();
				childArgs.Remove("oncomplete");
				childArgs.Remove("oncompletetarget");
				childArgs.Remove("oncompleteparams");
				ColorTo(child.gameObject, childArgs);
			}
		}
		Launch(target, args, Kind.Color, "to");
	}

	public static void ColorTo(GameObject target, Color color, float time)
	{
		ColorTo(target, Hash("color", color, "time", time));
	}

	public static void FadeTo(GameObject target, float alpha, float time)
	{
		FadeTo(target, Hash("alpha", alpha, "time", time));
	}

	public static void FadeTo(GameObject target, Hashtable args)
	{
		args = Clean(args);
		if (args.ContainsKey("amount"))
		{
			args["a"] = args["amount"];
		}
		else if (args.ContainsKey("alpha"))
		{
			args["a"] = args["alpha"];
		}
		ColorTo(target, args);
	}

	public static void Stop(GameObject target)
	{
		foreach (iTween tween in target.GetComponents<iTween>())
		{
			if (!tween.disposed)
			{
				tween.Dispose();
			}
		}
	}

	/// Stops the target's tweens of one kind ("move", "scale", "shake"...).
	public static void Stop(GameObject target, string type)
	{
		foreach (iTween tween in target.GetComponents<iTween>())
		{
			// Only a whole kind name such as "move" or "color" matches here. iTween matches the
			// tween's type followed by its method against the given string as a prefix, so
			// "moveto" or "colorto" also stops tweens there, while here they match nothing.
			if (!tween.disposed && string.Equals(tween.kind.ToString(), type, System.StringComparison.OrdinalIgnoreCase))
			{
				tween.Dispose();
			}
		}
	}

	public static void Stop(GameObject target, bool includechildren)
	{
		Stop(target);
		if (includechildren)
		{
			foreach (Transform child in target.transform)
			{
				Stop(child.gameObject, true);
			}
		}
	}

	public static void Pause(GameObject target, bool includechildren)
	{
		foreach (iTween tween in target.GetComponents<iTween>())
		{
			tween.paused = true;
		}
		if (includechildren)
		{
			foreach (Transform child in target.transform)
			{
				Pause(child.gameObject, true);
			}
		}
	}

	public static void Resume(GameObject target, bool includechildren)
	{
		foreach (iTween tween in target.GetComponents<iTween>())
		{
			tween.paused = false;
		}
		if (includechildren)
		{
			foreach (Transform child in target.transform)
			{
				Resume(child.gameObject, true);
			}
		}
	}

	// ---- set-up ----

	private static Hashtable Clean(Hashtable args)
	{
		Hashtable clean = new Hashtable(args.Count);
		foreach (DictionaryEntry item in args)
		{
			object value = item.Value;
			if (value is int || value is double || value is long)
			{
				value = Convert.ToSingle(value);
			}
			clean[item.Key.ToString().ToLower()] = value;
		}
		return clean;
	}

	private static void Launch(GameObject target, Hashtable args, Kind kind, string method)
	{
		iTween tween = target.AddComponent<iTween>();
		tween.Setup(Clean(args), kind, method);
	}

	private void Setup(Hashtable args, Kind kind, string method)
	{
		this.args = args;
		this.kind = kind;
		this.method = method;
		// The "speed" and "path" keys are never read here, so the time is the given "time" or one
		// second; iTween works out the time from "speed" when that key is given, and MoveTo with a
		// "path" follows the path.
		time = args.ContainsKey("time") ? (float)args["time"] : DefaultTime;
		delay = args.ContainsKey("delay") ? (float)args["delay"] : 0f;
		easeType = args.ContainsKey("easetype") ? ReadEase(args["easetype"]) : (kind == Kind.Shake ? EaseType.linear : DefaultEase);
		loopType = args.ContainsKey("looptype") ? ReadLoop(args["looptype"]) : LoopType.none;
		ignoreTimeScale = args.ContainsKey("ignoretimescale") && (bool)args["ignoretimescale"];
		isLocal = args.ContainsKey("islocal") && (bool)args["islocal"];
		isAnchors = args.ContainsKey("isanchors") && (bool)args["isanchors"];
		delayLeft = delay;
		if (method == "from")
		{
			// As in iTween, the object jumps to the given values at once and tweens back.
			Vector3 current = Read();
			Write(Target(current));
			fromOrigin = current;
		}
	}

	private static EaseType ReadEase(object value)
	{
		if (value is EaseType)
		{
			return (EaseType)value;
		}
		// A name that is not an EaseType makes Enum.Parse throw here, while iTween logs a warning
		// and uses the default ease.
		return (EaseType)Enum.Parse(typeof(EaseType), value.ToString(), true);
	}

	private static LoopType ReadLoop(object value)
	{
		if (value is LoopType)
		{
			return (LoopType)value;
		}
		// A name that is not a LoopType makes Enum.Parse throw here, while iTween logs a warning
		// and uses the default of no looping.
		return (LoopType)Enum.Parse(typeof(LoopType), value.ToString(), true);
	}

	/// <summary>Takes the start values and stops older running tweens of the same kind.</summary>
	private void Begin()
	{
		running = true;
		if (kind != Kind.Value)
		{
			foreach (iTween other in GetComponents<iTween>())
			{
				if (other != this && other.running && !other.disposed && other.kind == kind)
				{
					other.Dispose();
				}
			}
		}
		switch (kind)
		{
			case Kind.Move:
			case Kind.Scale:
			case Kind.Rotate:
			{
				if (method == "by" || method == "add")
				{
					// As in iTween, MoveBy and RotateAdd move by the amount step by step
					// (Translate/Rotate in "space", Self by default), not to a fixed end.
					relative = true;
					applied = Vector3.zero;
					from = Vector3.zero;
					to = Amount(Vector3.zero);
					break;
				}
				Vector3 current = Read();
				from = current;
				to = method == "from" ? fromOrigin : Target(current);
				break;
			}
			case Kind.Shake:
				shakeOrigin = Read();
				from = Vector3.zero;
				to = Amount(Vector3.zero);
				shakeRandom = new System.Random(GetInstanceID());
				break;
			case Kind.Color:
			{
				colorTargets.Clear();
				Color current = Color.white;
				bool found = false;
				foreach (Graphic graphic in GetComponents<Graphic>())
				{
					colorTargets.Add(graphic);
					if (!found) { current = graphic.color; found = true; }
				}
				// Only renderer.material, the first material, is tinted here; iTween tints each of
				// the renderer's materials.
				Renderer renderer = GetComponent<Renderer>();
				if (renderer != null && renderer.material != null)
				{
					colorTargets.Add(renderer);
					if (!found) { current = renderer.material.color; found = true; }
				}
				Color target = args.ContainsKey("color") ? (Color)args["color"] : current;
				if (args.ContainsKey("r")) target.r = (float)args["r"];
				if (args.ContainsKey("g")) target.g = (float)args["g"];
				if (args.ContainsKey("b")) target.b = (float)args["b"];
				if (args.ContainsKey("a")) target.a = (float)args["a"];
				from = current;
				to = target;
				break;
			}
			case Kind.Value:
				from = args["from"];
				to = args["to"];
				break;
		}
	}

	private Vector3 Read()
	{
		switch (kind)
		{
			case Kind.Scale:
				return transform.localScale;
			case Kind.Rotate:
				return isLocal ? transform.localEulerAngles : transform.eulerAngles;
			default:
				if (isAnchors && transform is RectTransform)
				{
					return ((RectTransform)transform).anchoredPosition3D;
				}
				return isLocal ? transform.localPosition : transform.position;
		}
	}

	private void Write(Vector3 value)
	{
		switch (kind)
		{
			case Kind.Scale:
				transform.localScale = value;
				break;
			case Kind.Rotate:
				if (isLocal) transform.localEulerAngles = value; else transform.eulerAngles = value;
				break;
			default:
				if (isAnchors && transform is RectTransform)
				{
					((RectTransform)transform).anchoredPosition3D = value;
				}
				else if (isLocal)
				{
					transform.localPosition = value;
				}
				else
				{
					transform.position = value;
				}
				break;
		}
	}

	private void Step(Vector3 delta)
	{
		Space space = args.ContainsKey("space") ? (Space)args["space"] : Space.Self;
		if (kind == Kind.Rotate)
		{
			transform.Rotate(delta, space);
		}
		else if (isAnchors && transform is RectTransform)
		{
			((RectTransform)transform).anchoredPosition3D += delta;
		}
		else
		{
			transform.Translate(delta, space);
		}
	}

	private Vector3 Amount(Vector3 start)
	{
		Vector3 amount = args.ContainsKey("amount") ? (Vector3)args["amount"] : start;
		if (args.ContainsKey("x")) amount.x = (float)args["x"];
		if (args.ContainsKey("y")) amount.y = (float)args["y"];
		if (args.ContainsKey("z")) amount.z = (float)args["z"];
		return amount;
	}

	private Vector3 Target(Vector3 current)
	{
		string key = kind == Kind.Move ? "position" : (kind == Kind.Scale ? "scale" : "rotation");
		Vector3 target = current;
		if (args.ContainsKey(key))
		{
			object value = args[key];
			if (value is Transform)
			{
				Transform t = (Transform)value;
				target = kind == Kind.Move ? t.position : (kind == Kind.Scale ? t.localScale : t.eulerAngles);
			}
			else
			{
				target = (Vector3)value;
			}
		}
		if (args.ContainsKey("x")) target.x = (float)args["x"];
		if (args.ContainsKey("y")) target.y = (float)args["y"];
		if (args.ContainsKey("z")) target.z = (float)args["z"];
		return target;
	}

	// ---- the frame loop ----

	private void Update()
	{
		if (paused || disposed)
		{
			return;
		}
		float delta = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
		if (!running)
		{
			// Tweens start in the frame after the call (iTween's Start), once the delay is over.
			if (delayLeft > 0f)
			{
				delayLeft -= delta;
				return;
			}
			// No "onstart" callback is sent here; iTween sends it by message when a tween begins.
			Begin();
		}
		elapsed += delta;
		if (elapsed >= time)
		{
			Finish();
			return;
		}
		Apply(elapsed / time);
	}

	private void Apply(float percentage)
	{
		float t = Ease(easeType, reverse ? 1f - percentage : percentage);
		switch (kind)
		{
			case Kind.Move:
			case Kind.Scale:
			case Kind.Rotate:
				if (relative)
				{
					Vector3 value = Lerp((Vector3)from, (Vector3)to, t);
					Step(value - applied);
					applied = value;
				}
				else
				{
					Write(Lerp((Vector3)from, (Vector3)to, t));
				}
				break;
			case Kind.Shake:
			{
				Vector3 amount = (Vector3)to;
				float decay = 1f - percentage;
				Vector3 offset = new Vector3(
					amount.x * decay * (float)(shakeRandom.NextDouble() * 2 - 1),
					amount.y * decay * (float)(shakeRandom.NextDouble() * 2 - 1),
					amount.z * decay * (float)(shakeRandom.NextDouble() * 2 - 1));
				Write(percentage >= 1f ? shakeOrigin : shakeOrigin + offset);
				break;
			}
			case Kind.Color:
				SetColor(LerpColor((Color)from, (Color)to, t));
				break;
			// Only Value tweens send "onupdate" here, carrying the value. iTween also sends it
			// each frame for move, scale, rotate, colour and shake tweens, with "onupdateparams"
			// as the value.
			case Kind.Value:
				CallBack("onupdate", LerpValue(from, to, t));
				break;
		}
	}

	private void SetColor(Color color)
	{
		foreach (object target in colorTargets)
		{
			Graphic graphic = target as Graphic;
			if (graphic != null)
			{
				graphic.color = color;
			}
			else
			{
				((Renderer)target).material.color = color;
			}
		}
	}

	private void Finish()
	{
		Apply(1f);
		if (loopType == LoopType.none)
		{
			Dispose();
		}
		else
		{
			// A loop restarts in the same frame here, while iTween waits out the "delay" again
			// before each repeat.
			elapsed = 0f;
			if (loopType == LoopType.pingPong)
			{
				reverse = !reverse;
			}
		}
		CallBack("oncomplete", args.ContainsKey("oncompleteparams") ? args["oncompleteparams"] : null);
	}

	private void CallBack(string name, object value)
	{
		if (!args.ContainsKey(name))
		{
			return;
		}
		string methodName = args[name] as string;
		if (methodName == null)
		{
			Debug.LogError("iTween Error: Callback method references must be passed as a String!");
			return;
		}
		GameObject target = args.ContainsKey(name + "target") ? (GameObject)args[name + "target"] : gameObject;
		if (target != null)
		{
			target.SendMessage(methodName, value, SendMessageOptions.DontRequireReceiver);
		}
	}

	private void Dispose()
	{
		running = false;
		disposed = true;
		loopType = LoopType.none;
		Destroy(this);
	}

	// ---- interpolation ----

	private static Vector3 Lerp(Vector3 a, Vector3 b, float t)
	{
		return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
	}

	private static Color LerpColor(Color a, Color b, float t)
	{
		return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
	}

	private static object LerpValue(object a, object b, float t)
	{
		if (a is Vector2)
		{
			Vector2 va = (Vector2)a, vb = (Vector2)b;
			return new Vector2(va.x + (vb.x - va.x) * t, va.y + (vb.y - va.y) * t);
		}
		if (a is Vector3)
		{
			return Lerp((Vector3)a, (Vector3)b, t);
		}
		if (a is Color)
		{
			return LerpColor((Color)a, (Color)b, t);
		}
		if (a is Rect)
		{
			Rect ra = (Rect)a, rb = (Rect)b;
			return new Rect(ra.x + (rb.x - ra.x) * t, ra.y + (rb.y - ra.y) * t, ra.width + (rb.width - ra.width) * t, ra.height + (rb.height - ra.height) * t);
		}
		float fa = (float)a, fb = (float)b;
		return fa + (fb - fa) * t;
	}

	/// <summary>The eased share (0 at the start, 1 at the end) of a tween at share t of its time.</summary>
	private static float Ease(EaseType ease, float t)
	{
		const float Pi = (float)Math.PI;
		switch (ease)
		{
			case EaseType.easeInQuad: return t * t;
			case EaseType.easeOutQuad: return -t * (t - 2f);
			case EaseType.easeInOutQuad: return t < 0.5f ? 2f * t * t : -1f + (4f - 2f * t) * t;
			case EaseType.easeInCubic: return t * t * t;
			case EaseType.easeOutCubic: { float u = t - 1f; return u * u * u + 1f; }
			case EaseType.easeInOutCubic: return t < 0.5f ? 4f * t * t * t : (t - 1f) * (2f * t - 2f) * (2f * t - 2f) + 1f;
			case EaseType.easeInQuart: return t * t * t * t;
			case EaseType.easeOutQuart: { float u = t - 1f; return 1f - u * u * u * u; }
			case EaseType.easeInOutQuart: { if (t < 0.5f) return 8f * t * t * t * t; float u = t - 1f; return 1f - 8f * u * u * u * u; }
			case EaseType.easeInQuint: return t * t * t * t * t;
			case EaseType.easeOutQuint: { float u = t - 1f; return 1f + u * u * u * u * u; }
			case EaseType.easeInOutQuint: { if (t < 0.5f) return 16f * t * t * t * t * t; float u = t - 1f; return 1f + 16f * u * u * u * u * u; }
			case EaseType.easeInSine: return 1f - (float)Math.Cos(t * Pi / 2f);
			case EaseType.easeOutSine: return (float)Math.Sin(t * Pi / 2f);
			case EaseType.easeInOutSine: return -0.5f * ((float)Math.Cos(Pi * t) - 1f);
			case EaseType.easeInExpo: return t <= 0f ? 0f : (float)Math.Pow(2, 10 * (t - 1f));
			case EaseType.easeOutExpo: return t >= 1f ? 1f : 1f - (float)Math.Pow(2, -10 * t);
			case EaseType.easeInOutExpo:
				if (t <= 0f || t >= 1f) return t;
				return t < 0.5f ? 0.5f * (float)Math.Pow(2, 20 * t - 10) : 1f - 0.5f * (float)Math.Pow(2, -20 * t + 10);
			case EaseType.easeInCirc: return 1f - (float)Math.Sqrt(1f - t * t);
			case EaseType.easeOutCirc: { float u = t - 1f; return (float)Math.Sqrt(1f - u * u); }
			case EaseType.easeInOutCirc:
				return t < 0.5f ? 0.5f * (1f - (float)Math.Sqrt(1f - 4f * t * t)) : 0.5f * ((float)Math.Sqrt(1f - (2f * t - 2f) * (2f * t - 2f)) + 1f);
			case EaseType.easeInBounce: return 1f - Bounce(1f - t);
			case EaseType.easeOutBounce: return Bounce(t);
			case EaseType.easeInOutBounce: return t < 0.5f ? 0.5f * (1f - Bounce(1f - 2f * t)) : 0.5f * Bounce(2f * t - 1f) + 0.5f;
			case EaseType.easeInBack: { const float s = 1.70158f; return t * t * ((s + 1f) * t - s); }
			case EaseType.easeOutBack: { const float s = 1.70158f; float u = t - 1f; return u * u * ((s + 1f) * u + s) + 1f; }
			case EaseType.easeInOutBack:
			{
				const float s = 1.70158f * 1.525f;
				if (t < 0.5f) { float u = 2f * t; return 0.5f * u * u * ((s + 1f) * u - s); }
				float v = 2f * t - 2f; return 0.5f * (v * v * ((s + 1f) * v + s) + 2f);
			}
			case EaseType.easeInElastic:
				if (t <= 0f || t >= 1f) return t;
				return -(float)(Math.Pow(2, 10 * (t - 1f)) * Math.Sin((t - 1.075f) * 2 * Math.PI / 0.3f));
			case EaseType.easeOutElastic:
				if (t <= 0f || t >= 1f) return t;
				return (float)(Math.Pow(2, -10 * t) * Math.Sin((t - 0.075f) * 2 * Math.PI / 0.3f)) + 1f;
			case EaseType.easeInOutElastic:
				if (t <= 0f || t >= 1f) return t;
				return t < 0.5f ? 0.5f * Ease(EaseType.easeInElastic, 2f * t) : 0.5f * Ease(EaseType.easeOutElastic, 2f * t - 1f) + 0.5f;
			case EaseType.spring:
				return (float)((Math.Sin(t * Math.PI * (0.2f + 2.5f * t * t * t)) * Math.Pow(1f - t, 2.2f) + t) * (1f + 1.2f * (1f - t)));
			case EaseType.punch:
				if (t <= 0f || t >= 1f) return 0f;
				return (float)(Math.Pow(2, -10 * t) * Math.Sin((t - 0.075f) * 2 * Math.PI / 0.3f));
			default:
				return t;
		}
	}

	private static float Bounce(float t)
	{
		if (t < 1f / 2.75f) return 7.5625f * t * t;
		if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
		if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
		t -= 2.625f / 2.75f; return 7.5625f * t * t + 0.984375f;
	}
}
