using UnityEngine;

namespace BattleScene.Logic
{
	/// <summary>
	/// Put on a one-shot Xffect effect: while the game time is stopped the effect's Xffect
	/// components stop advancing, and they run again when the time runs.
	/// </summary>
	public class BattleXffectTimeScaler : MonoBehaviour, IBattleGameTimeScalable
	{
		private bool isRegistered;

		void Start()
		{
			BattleGameTimeController.Instance.AddScalableTarget(this);
			isRegistered = true;
		}

		void OnDestroy()
		{
			if (isRegistered && BattleGameTimeController.CachedInstance != null)
			{
				BattleGameTimeController.CachedInstance.RemoveScalableTarget(this);
			}
			isRegistered = false;
		}

		public virtual void OnSpeedChanged(BattleGameTimeController.GameSpeedType type, float gameSpeedScale)
		{
			bool isStop = (type == BattleGameTimeController.GameSpeedType.Stop);
			foreach (var xffect in GetComponentsInChildren<Xft.XffectComponent>(true))
			{
				xffect.enabled = !isStop;
			}
		}
	}

	/// <summary>
	/// The same for a looping effect, which is also hidden while the game time is stopped.
	/// </summary>
	public class BattleXffectTimeScalerForLoop : BattleXffectTimeScaler
	{
		private readonly System.Collections.Generic.List<Renderer> hiddenRenderers = new System.Collections.Generic.List<Renderer>();

		public override void OnSpeedChanged(BattleGameTimeController.GameSpeedType type, float gameSpeedScale)
		{
			base.OnSpeedChanged(type, gameSpeedScale);
			if (type == BattleGameTimeController.GameSpeedType.Stop)
			{
				foreach (var renderer in GetComponentsInChildren<Renderer>(true))
				{
					if (renderer.enabled)
					{
						renderer.enabled = false;
						hiddenRenderers.Add(renderer);
					}
				}
			}
			else
			{
				// Only the renderers hidden by the stop are shown again.
				foreach (var renderer in hiddenRenderers)
				{
					if (renderer != null)
					{
						renderer.enabled = true;
					}
				}
				hiddenRenderers.Clear();
			}
		}
	}
}
