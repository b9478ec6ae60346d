// Stand-in for the SpriteStudio 5 player's animation root (Script_SpriteStudio_Root): a plain player
// that draws nothing but keeps the animation, frame, speed, play count and hide state, advances the
// frame through the engine's frame loop (Update), calls FunctionUserData for the user-data keys it
// passes and FunctionPlayEnd when the play ends (destroying the object when that returns false).
// ListAnimation is the animation data the prefab carries; an index without data plays one frame.
// A play runs from its start label to its end label ("_start" and "_end" are the first and last
// frames, other labels come from the data) plus the offsets. A root starts its animation on Start
// unless FlagAnimationStopInitial is set or a play was asked for before, as the player does.
using UnityEngine;

public class Script_SpriteStudio_Root : MonoBehaviour
{
	public enum PlayStyle
	{
		NO_CHANGE = -1,
		NORMAL = 0,
		PINGPONG = 1,
	}

	public Library_SpriteStudio.Data.Animation[] ListAnimation = new Library_SpriteStudio.Data.Animation[0];
	public Material[] TableMaterial = new Material[0];
	public Script_SpriteStudio_ManagerDraw InstanceManagerDraw;

	/// <summary>Plays of the animation before it ends; 0 plays it for ever.</summary>
	public int TimesPlay = 1;
	public float RateSpeed = 1.0f;
	public bool FlagAnimationStopInitial;

	public Library_SpriteStudio.FunctionCallBackPlayEnd FunctionPlayEnd;
	public Library_SpriteStudio.FunctionCallBackUserData FunctionUserData;

	private bool playRequested;
	private bool flagPingPong;
	private bool wayBack;
	private int timesLeft;
	private float frame;
	private int frameStart;
	private int frameEnd;

	public int IndexAnimation { get; private set; }
	public bool IsPlaying { get; private set; }
	public bool FlagHideForce { get; private set; }

	private void Start()
	{
		if (!playRequested && !FlagAnimationStopInitial)
		{
			AnimationPlay();
		}
	}

	/// <summary>
	/// Plays an animation: -1 (or 0.0 for the speed, NO_CHANGE for the style) keeps the current
	/// setting. The labels name the whole animation here.
	/// </summary>
	public bool AnimationPlay(int No = -1, int TimesPlay = -1, int FrameInitial = -1, float RateTime = 0.0f, PlayStyle KindStylePlay = PlayStyle.NO_CHANGE, string LabelStart = "", int FrameOffsetStart = int.MinValue, string LabelEnd = "", int FrameOffsetEnd = int.MaxValue)
	{
		if (No >= 0)
		{
			IndexAnimation = No;
		}
		if (TimesPlay >= 0)
		{
			this.TimesPlay = TimesPlay;
		}
		if (RateTime != 0.0f)
		{
			RateSpeed = RateTime;
		}
		if (KindStylePlay != PlayStyle.NO_CHANGE)
		{
			flagPingPong = KindStylePlay == PlayStyle.PINGPONG;
		}
		int count = CountFrame();
		frameStart = Mathf.Clamp(LabelFrame(string.IsNullOrEmpty(LabelStart) ? "_start" : LabelStart, count) + (FrameOffsetStart == int.MinValue ? 0 : FrameOffsetStart), 0, count - 1);
		frameEnd = Mathf.Clamp(LabelFrame(string.IsNullOrEmpty(LabelEnd) ? "_end" : LabelEnd, count) + (FrameOffsetEnd == int.MaxValue ? 0 : FrameOffsetEnd), frameStart, count - 1);
		frame = FrameInitial >= 0 ? Mathf.Clamp(frameStart + FrameInitial, frameStart, frameEnd) : frameStart;
		timesLeft = this.TimesPlay;
		wayBack = false;
		playRequested = true;
		IsPlaying = true;
		return true;
	}

	public void AnimationStop()
	{
		playRequested = true;
		IsPlaying = false;
	}

	public bool AnimationCheckPlay()
	{
		return IsPlaying;
	}

	public bool HideSetForce(int IDParts, bool FlagSwitch = false, bool FlagSetChild = false)
	{
		FlagHideForce = FlagSwitch;
		return true;
	}

	/// <summary>Puts a texture into the material table's slot; the slot's material gets it.</summary>
	public bool TextureChangeTableMaterial(int Index, Texture DataTexture)
	{
		if (TableMaterial == null || Index < 0 || Index >= TableMaterial.Length || TableMaterial[Index] == null)
		{
			return false;
		}
		TableMaterial[Index].mainTexture = DataTexture;
		return true;
	}

	private Library_SpriteStudio.Data.Animation Data()
	{
		if (ListAnimation != null && IndexAnimation >= 0 && IndexAnimation < ListAnimation.Length)
		{
			return ListAnimation[IndexAnimation];
		}
		return null;
	}

	private int LabelFrame(string label, int count)
	{
		if (label == "_start")
		{
			return 0;
		}
		if (label == "_end")
		{
			return count - 1;
		}
		Library_SpriteStudio.Data.Animation data = Data();
		if (data != null && data.Labels != null)
		{
			foreach (Library_SpriteStudio.Data.Label item in data.Labels)
			{
				if (item.Name == label)
				{
					return item.FrameNo;
				}
			}
		}
		return 0;
	}

	private int CountFrame()
	{
		Library_SpriteStudio.Data.Animation data = Data();
		return data == null ? 1 : Mathf.Max(1, data.CountFrame);
	}

	private void Update()
	{
		if (!IsPlaying)
		{
			return;
		}
		Library_SpriteStudio.Data.Animation data = Data();
		int fps = data == null ? 60 : data.FramePerSecond;
		float step = Time.deltaTime * fps * RateSpeed;
		float next = wayBack ? frame - step : frame + step;
		CallUserData(data, frame, next);

		// A play covers the frames frameStart..frameEnd, each shown for one frame time.
		if (!wayBack && next >= frameEnd + 1)
		{
			if (flagPingPong)
			{
				wayBack = true;
				frame = Mathf.Max(frameStart, 2 * frameEnd - next);
				return;
			}
			EndOfPlay(next - (frameEnd + 1));
			return;
		}
		if (wayBack && next < frameStart)
		{
			wayBack = false;
			EndOfPlay(frameStart - next);
			return;
		}
		frame = next;
	}

	/// <summary>One play is over: start the next one or end and call FunctionPlayEnd.</summary>
	private void EndOfPlay(float over)
	{
		if (TimesPlay == 0 || --timesLeft > 0)
		{
			frame = Mathf.Min(frameStart + over, frameEnd);
			return;
		}
		frame = flagPingPong ? frameStart : frameEnd;
		IsPlaying = false;
		if (FunctionPlayEnd != null)
		{
			if (!FunctionPlayEnd(this, null))
			{
				Destroy(gameObject);
			}
		}
	}

	private void CallUserData(Library_SpriteStudio.Data.Animation data, float from, float to)
	{
		if (FunctionUserData == null || data == null || data.UserData == null)
		{
			return;
		}
		float low = Mathf.Min(from, to);
		float high = Mathf.Max(from, to);
		foreach (Library_SpriteStudio.Data.AttributeUserData key in data.UserData)
		{
			// Keys between the last frame (exclusive, except at the play's start) and this one.
			bool passed = key.FrameNo > low && key.FrameNo <= high || key.FrameNo == (int)from && from == frameStart && !wayBack;
			if (passed)
			{
				FunctionUserData(this, key.PartsName, key.PartsID, IndexAnimation, key.FrameNo, key.FrameNo, key, wayBack);
			}
		}
	}
}
