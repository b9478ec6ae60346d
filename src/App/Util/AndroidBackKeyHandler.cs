/*
 * Turns the Escape key, which Android reports for the back button, into in-game navigation. Update
 * polls the key every frame. The handler does nothing unless Executable allows it. Otherwise it
 * closes the front popup if one is showing, or acts on the current scene.
 */
using UnityEngine;

namespace App.Util 
{
	public class AndroidBackKeyHandler : Singleton<AndroidBackKeyHandler>
	{
		void Update() {
			if (Input.GetKeyDown(KeyCode.Escape)) {
				// Runs at most once per key press, because GetKeyDown is true only on the frame
				// the key goes down.
				OnClickAndroidBackButton();
			}
		}

		void OnClickAndroidBackButton() {
			if (!Executable) {
				return;
			}
			var manager = Singleton<SceneManager>.Instance;
			// An open popup takes priority; only the front one closes, and scene handling is
			// skipped.
			if (manager.IsShowPopup()) {
				manager.ClosePopupForeFrontWithCloseButton ();
				return;
			}
			switch(manager.NowScene) {
			case SceneLabel.Battle:
				BattlePackage battlePackage = manager.GetCurrentPackageScript() as BattlePackage;
				battlePackage.OnClickBackKey ();
				break;
			case SceneLabel.Patrol:
				PatrolPackage patrolPackage = manager.GetCurrentPackageScript() as PatrolPackage;
				patrolPackage.OnClickClose ();
				break;
			case SceneLabel.Title:
			// Title and MyPage share the end-game prompt.
			case SceneLabel.MyPage:
				ShowGameEndPopup ();
				break;
			default:
				// Other scenes fall back to the scene manager's menu button action.
				manager.ExecuteMenuButton ();
				break;
			}
		}

		bool Executable {
			get {
				var packge = Singleton<SceneManager>.Instance.GetCurrentPackageScript ();
				// Every condition must hold: the game is initialised, no scene change, no tutorial
				// of either kind, a current package that enables the back key, no locked network
				// send and no webview showing.
				return Singleton<GameManager>.Instance.IsInitilaized
					   && !Singleton<SceneManager>.Instance.IsSceneChanging
					   && !TutorialManager.Instance.IsInTutorial
					   && !TutorialManager.Instance.IsInFuncTutorial
					   && packge != null
					   && packge.AndroidBackKeyEnabled ()
					   && !Service.SendWWW.Instance.IsLock
					   && !Singleton<SceneManager>.Instance.IsShowWebview;
			}
		}

		public void ShowGameEndPopup() {
			// The popup's callback is an empty lambda.
			Singleton<SceneManager>.Instance.ShowGameEndPopup (() => { });
		}
	}
}
