/*
 * Queues every coroutine of the game manager's third init sequence, then the coroutine
 * TutorialManager.DoneStep returns for the Download step.
 */
using System.Collections;

namespace App
{
	public class TutorialBatchAssetLoader : BatchAssetLoader
	{
		public override void Initialize(Hashtable sceneParams)
		{
			base.Initialize(sceneParams);

			foreach(var enumerator in Singleton<GameManager>.Instance.GetInitializeSequenceThird())
			{
					AddPreloadCoroutine(enumerator);
			}

			AddPreloadCoroutine(TutorialManager.Instance.DoneStep(TutorialManager.Step.Download));
		}
	}
}
