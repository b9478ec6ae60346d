/*
 * Keeps two collections: entries holds the one live effect under each key, and ending holds
 * effects that left entries and are playing their end phase. Add builds an effect through the
 * factory, picked by the group its id falls in. Update moves each entry from its start phase to
 * its loop phase, counts down its kill time and ends expired ones. It releases each ending effect
 * once its end phase completes.
 */
using System.Collections.Generic;
using UnityEngine;
using static App.Model.AbilityDetail;
using static BattleScene.Logic.BattleResourceManager;

namespace BattleScene.UI
{
	/// <summary>
	/// The buff effects shown on one battle model, each under the key its giver passed. An effect
	/// plays its start phase, loops until its kill time runs out (a negative time loops until the
	/// key is removed), then plays its end phase and is released.
	/// </summary>
	public class BattleEffectModelBufs
	{
		public enum BufGroup
		{
			Heal,
			AutoRecover,
			Stun,
			BufUpA,
			BufUpB,
			BufDownA,
			BufDownB,
			Aura,
		}

		private enum Phase
		{
			Start,
			Loop,
			End,
		}

		private class Entry
		{
			public readonly EffectId id;
			public readonly IBattleEffectModelBuf buf;
			public float killTime;
			public Phase phase;

			public Entry(EffectId id, IBattleEffectModelBuf buf, float killTime)
			{
				this.id = id;
				this.buf = buf;
				this.killTime = killTime;
				this.phase = Phase.Start;
			}
		}

		private readonly BattleEffectModelBufFactory factory;
		private readonly Dictionary<object, Entry> entries = new Dictionary<object, Entry>();
		private readonly List<Entry> ending = new List<Entry>();

		public BattleEffectModelBufs(Transform root, ShaderManager shaderManager)
		{
			factory = new BattleEffectModelBufFactory(root, shaderManager);
		}

		/// <summary>
		/// The range checks depend on the declared order of EffectId and come before the switch.
		/// Any id that is not in a range and is not Heal, AutoRecover or Stun falls to Aura.
		/// </summary>
		public static BufGroup GetBufGroup(EffectId id)
		{
			if (id >= EffectId.LoopEffectAUpOrange && id <= EffectId.LoopEffectAUpLightBlue) return BufGroup.BufUpA;
			if (id >= EffectId.LoopEffectADownOrange && id <= EffectId.LoopEffectADownLightBlue) return BufGroup.BufDownA;
			if (id >= EffectId.LoopEffectBUpOrange && id <= EffectId.LoopEffectBUpLightBlue) return BufGroup.BufUpB;
			if (id >= EffectId.LoopEffectBDownOrange && id <= EffectId.LoopEffectBDownLightBlue) return BufGroup.BufDownB;
			switch (id)
			{
				case EffectId.HealEffect: return BufGroup.Heal;
				case EffectId.AutoRecover: return BufGroup.AutoRecover;
				case EffectId.StunEffect: return BufGroup.Stun;
				default: return BufGroup.Aura;
			}
		}

		/// <summary>
		/// A key already showing an effect ends that one first.
		/// </summary>
		public void Add(object keyToken, EffectId effectId, float killTime)
		{
			if (effectId == EffectId.NoEffect)
			{
				return;
			}
			// Ending the old effect first keeps entries.Add from throwing on a duplicate key.
			Remove(keyToken);

			var buf = factory.CreateBuf(GetBufGroup(effectId), effectId);
			// On a null buf the key stays empty, since the old effect has already been ended.
			if (buf == null)
			{
				return;
			}
			buf.Create(effectId);
			buf.PlayStartEffect(effectId);
			entries.Add(keyToken, new Entry(effectId, buf, killTime));
		}

		public void Remove(object keyToken)
		{
			Entry entry;
			if (entries.TryGetValue(keyToken, out entry))
			{
				entries.Remove(keyToken);
				StartEnd(entry);
			}
		}

		private void StartEnd(Entry entry)
		{
			// Moving the entry to ending frees its key, so a new effect under the same key can
			// play while this one finishes.
			entry.phase = Phase.End;
			entry.buf.PlayEndEffect(entry.id);
			ending.Add(entry);
		}

		public void Update(float elapsedTime)
		{
			// Expired keys are removed after the loop, because changing the dictionary while
			// enumerating it throws.
			var expired = new List<object>();
			foreach (var pair in entries)
			{
				var entry = pair.Value;
				if (entry.phase == Phase.Start && entry.buf.IsStartEffectCompleted(entry.id))
				{
					entry.phase = Phase.Loop;
					entry.buf.PlayLoopEffect(entry.id);
				}
				// Example: a killTime of 0.5 with 0.3-second updates drops to 0.2, then to -0.1,
				// and expires on the second update.
				if (entry.killTime >= 0f)
				{
					entry.killTime -= elapsedTime;
					if (entry.killTime <= 0f)
					{
						expired.Add(pair.Key);
					}
				}
			}
			foreach (var key in expired)
			{
				Remove(key);
			}

			// Iterating backwards keeps RemoveAt from skipping the next item.
			for (int i = ending.Count - 1; i >= 0; i--)
			{
				if (ending[i].buf.IsEndEffectCompleted(ending[i].id))
				{
					ending[i].buf.Release(ending[i].id);
					ending.RemoveAt(i);
				}
			}
		}

		/// <summary>
		/// Releases every effect at once, with no end phase played.
		/// </summary>
		public void Destory()
		{
			foreach (var entry in entries.Values)
			{
				entry.buf.Release(entry.id);
			}
			entries.Clear();
			foreach (var entry in ending)
			{
				entry.buf.Release(entry.id);
			}
			ending.Clear();
		}
	}
}
