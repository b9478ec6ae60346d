// Stand-in for the SpriteStudio 5 player for Unity: Library_SpriteStudio, the callback types, the
// user-data record and the part utilities the project uses. Nothing is drawn.
using UnityEngine;

public static partial class Library_SpriteStudio
{
	/// <summary>Called when a root ends its play; returning false destroys the root's object.</summary>
	public delegate bool FunctionCallBackPlayEnd(Script_SpriteStudio_Root InstanceRoot, GameObject ObjectControl);

	/// <summary>Called when the play passes a frame that carries user data.</summary>
	public delegate void FunctionCallBackUserData(Script_SpriteStudio_Root InstanceRoot, string PartsName, int PartsID, int AnimationNo, int FrameNoDecode, int FrameNoKeyData, Data.AttributeUserData Data, bool FlagWayBack);

	public static partial class Data
	{
		/// <summary>One user-data key of an animation: its frame and what it carries.</summary>
		public class AttributeUserData
		{
			public int FrameNo;
			public string PartsName = "";
			public int PartsID;
			public int Number;
			public bool IsText;
			public string Text = "";
		}

		/// <summary>A named frame of an animation.</summary>
		public class Label
		{
			public string Name = "";
			public int FrameNo;
		}

		/// <summary>One animation of a root: its name, length in frames, speed, labels and user-data keys.</summary>
		public class Animation
		{
			public string Name = "";
			public int CountFrame = 1;
			public int FramePerSecond = 60;
			public Label[] Labels = new Label[0];
			public AttributeUserData[] UserData = new AttributeUserData[0];
		}
	}

	public static partial class Utility
	{
		public static partial class Parts
		{
			/// <summary>The first Script_SpriteStudio_Root on the object or under it.</summary>
			public static Script_SpriteStudio_Root RootGetChild(GameObject InstanceGameObject)
			{
				if (InstanceGameObject == null)
				{
					return null;
				}
				Script_SpriteStudio_Root root = InstanceGameObject.GetComponent<Script_SpriteStudio_Root>();
				if (root != null)
				{
					return root;
				}
				return InstanceGameObject.GetComponentInChildren<Script_SpriteStudio_Root>(true);
			}
		}
	}
}
