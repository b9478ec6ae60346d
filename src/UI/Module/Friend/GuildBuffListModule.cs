using System.Collections.Generic;
using App.Model;
using UnityEngine;

namespace UI.Module.Friend
{
	/// <summary>
	/// The guild's active buffs (abilities) as a list; expired ones are left out and an empty
	/// notice is shown when none remain.
	/// </summary>
	public class GuildBuffListModule : ModuleBase
	{
		[SerializeField]
		private ScrollListController scrollListController = null;

		[SerializeField]
		private GameObject emptyNotice = null;

		public override void Initialize()
		{
			if (IsInitialize)
			{
				return;
			}
			base.Initialize();
			scrollListController.Initialize(null);
		}

		public void SetGuildBuff(List<GuildAbility> abilities)
		{
			var active = abilities == null ? new List<GuildAbility>() : abilities.FindAll(a => !a.IsExpired());
			scrollListController.UpdateList(active);
			if (emptyNotice != null)
			{
				emptyNotice.SetActive(active.Count == 0);
			}
		}
	}
}
