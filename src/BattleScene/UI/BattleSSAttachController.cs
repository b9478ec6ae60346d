/*
 * Instantiates an effect prefab, looked up by name among the battle resource manager's loaded
 * assets, as a child of this object during Awake, and exposes its sprite animation root through
 * TargetSSRoot. The copy gets unit scale and the serialized local offset, and it can optionally
 * take a play count and a draw manager. OnDestroy clears both references.
 */
using UnityEngine;

namespace BattleScene.UI
{
	public class BattleSSAttachController : MonoBehaviour
	{
		[SerializeField]
		private string TargetPrefabName;

		[SerializeField]
		private Script_SpriteStudio_ManagerDraw DrawRoot;

		[SerializeField]
		private Vector3 position = Vector3.zero;

		[SerializeField]
		private int TimesPlay = -1;

		public Script_SpriteStudio_Root TargetSSRoot { get; private set; }

		private void Awake ()
		{
			if (!Singleton<ResourceManager>.Instance.EnableBatchAssetLoader ()) {
				Debug.LogWarning ("ResourceManager is not enabled.");
				return;
			}

			if (TargetSSRoot == null) {
				GameObject prefabFile = Singleton<BattleScene.Logic.BattleResourceManager>.Instance.GetLoadedAssets ().GetEffect (TargetPrefabName);
				BattleAssert.UnexpectedCheck<GameObject> (prefabFile, null);

				GameObject newObject = (GameObject)Instantiate (prefabFile);
				newObject.transform.SetParent (gameObject.transform, false);
				newObject.transform.localScale = Vector3.one;
				newObject.transform.localPosition = position;
				TargetSSRoot = newObject.GetComponent<Script_SpriteStudio_Root> ();
				if (TargetSSRoot != null) {
					// A value of -1 leaves the prefab's own play count as it is.
					if (TimesPlay != -1) {
						TargetSSRoot.TimesPlay = TimesPlay;
					}
					if (DrawRoot != null) {
						TargetSSRoot.InstanceManagerDraw = DrawRoot;
					}
				}
			}
		}

		private void OnDestroy ()
		{
			DrawRoot = null;
			TargetSSRoot = null;
		}
	}
}
