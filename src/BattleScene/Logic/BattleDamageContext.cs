/*
 * Computes the damage one attack deals to one defender and stores the intermediate results for
 * later steps. The constructor fixes the attack's settings; when a fixed attribute is requested it
 * also looks up the matching attribute table. The caller then runs the steps in order: CalcDamage
 * picks a base damage from attack power, script value, state rate, attribute and critical roll,
 * and records the defender. CalcDefense recomputes Damage from that base. CalcEffectiveDamage
 * scales the current Damage. CheckDamageAssurance and SealDamage clamp it. Calling CalcDefense
 * after CalcEffectiveDamage would discard the effective multiplier, because CalcDefense starts
 * again from baseDamge.
 */
using UnityEngine;
using System.Collections.Generic;
using App.Model;

namespace BattleScene.Logic
{
	public class BattleDamageContext
	{
		/// <summary>
		/// 属性のタイプ
		/// </summary>
		public enum AttributeType
		{
			/// <summary>
			/// Values of 1 and above are also used as attribute ids: the constructor and
			/// GetAttribute cast the value back to int.
			/// </summary>
			NoAttribute = -1,
			OwnAttribute = 0,
			FixedAttribute = 1,
		}

		/// <summary>
		/// DamageType
		/// </summary>
		public enum DamageType
		{
			Normal = 0,
			SpecialAttack,
			SpecialAction,
		}

		/// <summary>
		/// DamageCalcType
		/// </summary>
		public enum DamageCalcType
		{
			Normal = 0,
			RateUp,
			Direct,
			FixedDamge,
		}

		/// <summary>
		/// 攻撃するもの
		/// </summary>
		public interface IAttacable
		{
			int GetCriticalRate();
			int GetAttackPower();
			int GetAttackWeight();
			SpecialSkill GetSpecialSkill();
			float GetAttackAttributeRate(int attr);
			int GetAttackAttribute();
			int GetBaseDamageRate(int baseRate, BattleDamageContext context);
			int GetEffectiveValue(BattleAbility.UniqueType uniqueType);
		}

		/// <summary>
		/// 防御するもの
		/// </summary>
		public interface IDefensabe
		{
			int GetDefensePower();
			int GetDefenseWeight();
			float GetCriticalAlleviationRate(int attr);
			int GetDefenseAttribute();
			float GetDamageDownRate(BattleDamageContext context);
			float GetEffectiveDamageUpRate(BattleAbility.UniqueType uniqueType, int value, BattleDamageContext context);
		}

		public enum CriticalType
		{
			NoCritical = -1,
			Critical = 0,
			FixedCritical = 1,
		}

		public enum KnockBackType
		{
			NoKnockBack = -1,
			KnockBack = 0,
			FxiedKnockBack = 1,
		}

		/// <summary>
		/// Critical chances are per ten thousand. A rate of 5000 is a 50% chance. CritialDamage
		/// adds 5000/10000 = 0.5 to the attack rate.
		/// </summary>
		private const int CriticalRateMax = 10000; // クリティカルレートは万。５千はクリティカル
		private const int CritialDamage = 5000;
		private const float DefenseRate = 1f;
		private const float KnockBackRate = 1f;
		private const int AssuranceDamage = 1;

		private readonly IAttacable contextOwner;	// あたる

		private readonly DamageType type;
		private readonly DamageCalcType calcType;

		private readonly int value;
		private readonly BattleStateRateManager.IBattleStateRateOwner battleStateRateOwner;
		private readonly int battleStateRateId;

		private readonly CriticalType criticalType;
		private readonly bool enableDefense;
		private readonly KnockBackType knockBackType;
		/// <summary>
		/// Damage before defense and the effective multiplier. CalcDefense always starts from this
		/// value, not from Damage.
		/// </summary>
		private int baseDamge;

		private readonly int stunTime;

		private AttributeType attributeType;
		public bool IsCritical { get; private set; }

		private UnitAttribute fixedAttackAttr = null;
		private IDefensabe contextReceiver = null;	// あたった
		public int Damage { get; private set; }
		public int AttackPower { get; private set; }
		public float AttackRate { get; private set; }

		public UI.EffectObjectController EffectObjectController { get; set; }

		public bool IsDefense { get; private set; }
		public bool IsEffective { get; private set; }

		private readonly float knockBackPowRate;    // ノックバック減衰用定数

		private readonly bool isForceCritical;

		public BattleDamageContext(
			IAttacable attacker,
			DamageType type,
			DamageCalcType calcType,
			int value,
			BattleStateRateManager.IBattleStateRateOwner battleStateRateOwner,
			int battleStateRateId,
			CriticalType criticalType,
			bool enableDefense,
			KnockBackType knockBackType,
			int stunTime,
			AttributeType attribute,
			bool isForceCritical = false)
		{
			this.contextOwner = attacker;

			this.type = type;
			this.calcType = calcType;

			this.value = value;
			this.battleStateRateOwner = battleStateRateOwner;
			this.battleStateRateId = battleStateRateId;

			this.criticalType = criticalType;
			this.enableDefense = enableDefense;
			this.knockBackType = knockBackType;

			this.stunTime = stunTime;

			this.attributeType = attribute;
			this.isForceCritical = isForceCritical;

			// attributeType values of 1 or more pick a fixed attack attribute. If no table row has
			// vs_type == 1, fixedAttackAttr stays null and the attacker's own attribute is used
			// instead.
			if (this.attributeType >= BattleDamageContext.AttributeType.FixedAttribute)
			{
				// 属性IDから属性テーブル取得
				var table = App.Data.UnitAttribute.GetByKey((int)this.attributeType);

				// もとのＩＤのタイプが強制なデータ取得
				this.fixedAttackAttr = table.Find(attr => attr.vs_type == (int)AttributeType.FixedAttribute);

				if (this.fixedAttackAttr == null)
				{
					Debug.LogError("Not found attribute table by the specified attribute (" + this.attributeType + ") ");
				}
			}

			// ノックバック減衰率
			this.knockBackPowRate = Singleton<BattleUserState>.Instance.Constant.GetKnockBackPowRate();
		}

		/// <summary>
		/// Defaults for a plain attack: no script value, a critical roll at the attacker's own
		/// rate, defense and knockback enabled, the attacker's own attribute, and no stun.
		/// </summary>
		public BattleDamageContext(IAttacable attacker, bool isForceCritical = false)
			: this(
				attacker,
				DamageType.Normal,
				DamageCalcType.Normal,
				0,
				null,
				0,
				CriticalType.Critical,
				true,
				KnockBackType.KnockBack,
				0,
				AttributeType.OwnAttribute,
				isForceCritical)
		{

		}

		/// <summary>
		/// Copies only the settings, not the results. IsCritical and Damage start fresh, and
		/// isForceCritical comes from the argument rather than from the source context.
		/// </summary>
		public BattleDamageContext(BattleDamageContext context, bool isForceCritical = false)
			: this(
				context.contextOwner,
				context.type,
				context.calcType,
				context.value,
				context.battleStateRateOwner,
				context.battleStateRateId,
				context.criticalType,
				context.enableDefense,
				context.knockBackType,
				context.stunTime,
				context.attributeType,
				isForceCritical)
		{

		}

		private bool IsFixedDamage()
		{
			return this.calcType == DamageCalcType.FixedDamge;
		}

		public bool IsEnableDefense()
		{
			return this.enableDefense;
		}

		public bool IsEnableKnockBack()
		{
			return this.knockBackType != KnockBackType.NoKnockBack;
		}

		private bool IsFixedKnockBack()
		{
			return this.knockBackType >= KnockBackType.FxiedKnockBack;
		}

		private float GetKnockBackLength()
		{
			// Fixed knockback stores its length in hundredths: a knockBackType of 150 gives 1.5.
			return (int)this.knockBackType / 100f;
		}

		public bool IsStunable()
		{
			return this.stunTime > 0;
		}

		public float GetStunTime()
		{
			// 1/1000 -> seconds
			return this.stunTime / 1000f;
		}

		/// <summary>
		/// NoCritical disables the roll. A criticalType of 1 or more is itself the chance.
		/// Otherwise the attacker's rate is scaled by the defender's alleviation, e.g. rate 1200 ×
		/// 0.5 = 600, a 6% chance. A forced critical still needs a positive rate to reach the roll.
		/// </summary>
		private int CalcCritialDamage(int criticalRate, float attributeRate)
		{
			int criticalDamage = 0;

			if (this.criticalType == CriticalType.NoCritical)
			{
				criticalRate = 0;
			}
			else if (this.criticalType >= CriticalType.FixedCritical)
			{
				criticalRate = (int)this.criticalType;
			}
			else
			{
				criticalRate = Mathf.FloorToInt(criticalRate * attributeRate);
			}

			if (criticalRate > 0)
			{
				// The int overload excludes the maximum, so hit falls in 0..9999.
				int hit = UnityEngine.Random.Range(0, CriticalRateMax);

				if (hit < criticalRate || this.isForceCritical)
				{
					criticalDamage = CritialDamage;
					this.IsCritical = true;
				}
			}

			return criticalDamage;
		}

		/// <summary>
		/// NoAttribute yields 0, meaning neutral. A fixed attribute with a found table yields its
		/// id. OwnAttribute, or a fixed attribute with no table, keeps the attacker's own
		/// attribute.
		/// </summary>
		private int GetAttribute()
		{
			int attribute = this.contextOwner.GetAttackAttribute();

            if (attributeType == AttributeType.NoAttribute)
			{
				attribute = 0;
			}
			else
			{
				if(fixedAttackAttr != null)
				{
					attribute = (int)this.attributeType;
				}
			}

			return attribute;
		}

		/// <summary>
		/// attackRate is passed by ref so CalcDamage can expose the attribute multiplier on its
		/// own. The return value adds the critical bonus: for example 1.2 + 5000/10000 = 1.7. If
		/// the table id mismatches, attackRate keeps the caller's value of 1.
		/// </summary>
		private float GetAttackDamageRate(int attackAttr, int defenseAttr, int criticalDamage, ref float attackRate)
		{
			if(attackAttr == 0)
			{
				attackRate = 1f;
			}
			else if (this.fixedAttackAttr != null)
			{
				var table = this.fixedAttackAttr;

				if(table.id == attackAttr)
				{
					// Table values are per ten thousand: 12000 becomes 1.2.
					attackRate = UnitAttribute.GetAttributeValue(table, defenseAttr) / 10000f;
				}
				else
				{
					Debug.LogError("Error attaribute is mismatched." + table.id + " != " + attackAttr);
				}
			}
			else
			{
				attackRate = this.contextOwner.GetAttackAttributeRate(defenseAttr);
			}

			return attackRate + criticalDamage / 10000f;
		}

		public void CalcDamage(IDefensabe defenser)
		{
			// Resets IsEffective so that a reused context does not carry over the flag set by an
			// earlier CalcEffectiveDamage.
			this.IsEffective = false;

			int attribute = this.GetAttribute();

			// クリティカル計算
			int criticalDamage = this.CalcCritialDamage(this.contextOwner.GetCriticalRate(), defenser.GetCriticalAlleviationRate(attribute));

			float attackPow = this.contextOwner.GetAttackPower();

			int scriptDamageValue = this.value;

			// ステートによる効果を適用
			if (battleStateRateId != 0 && this.battleStateRateOwner != null)
			{
				// The script value is scaled only when both a state id and a state owner are
				// given.
				scriptDamageValue = Mathf.FloorToInt(
					scriptDamageValue * Singleton<BattleStateRateManager>.Instance.GetStateRate(this.battleStateRateId, this.battleStateRateOwner)
				);
			}

			int baseRate = contextOwner.GetBaseDamageRate(scriptDamageValue, this);

			float attackRate = 1f;
			if (IsFixedDamage())
			{
				// Fixed damage takes baseRate as-is. It skips attack power, attribute, critical
				// bonus and variance, and AttackRate stays 1.
				this.baseDamge = baseRate;
			}
			else
			{
				switch (this.calcType)
				{
					case DamageCalcType.Direct:
						attackPow = baseRate;
						break;
					case DamageCalcType.RateUp:
						// baseRate is per ten thousand: 15000 multiplies attack power by 1.5.
						attackPow = attackPow * baseRate / 10000f;
						break;
				}

				// ダメージ計算
				int variance = Random.Range(0, 5);
				float attackDamage = this.GetAttackDamageRate(attribute, defenser.GetDefenseAttribute(), criticalDamage, ref attackRate);
				// variance 0..4 gives a factor of 0.98–1.02. For example, attackPow 200 × 1.7 ×
				// 100 / 100 = 340 when variance is 2.
				float value = (attackPow * attackDamage * (98 + variance)) / 100;
				this.baseDamge = Mathf.FloorToInt(Mathf.Max(value, 0));
			}

			this.AttackRate = attackRate;
			this.AttackPower = Mathf.FloorToInt(Mathf.Max(attackPow, 0));

			//特殊効果
			this.baseDamge = Mathf.FloorToInt(this.baseDamge * defenser.GetDamageDownRate(this));

			this.Damage = this.baseDamge;
			this.contextReceiver = defenser;
		}

		public void CalcDefense()
		{
			if (this.contextReceiver == null)
			{
				Debug.LogError("defense target is not set.");
				return;
			}

			int defPah = this.contextReceiver.GetDefensePower();

			// マイナス防御は防げないのでスルー
			if (defPah < 0)
			{
				defPah = 0;
			}

			this.IsDefense = true;
			// defPah is a percentage: with 30 and a base of 340, Damage becomes 70 × 340 / 100 =
			// 238. Defense above 100 would go negative and is clamped to 0.
			this.Damage = Mathf.Max(Mathf.FloorToInt((100 - defPah) * this.baseDamge / 100f), 0);
		}

		public void CalcEffectiveDamage(List<BattleAbility.UniqueType> uniqueTypeList)
		{
			if (this.contextReceiver == null)
			{
				Debug.LogError("damage target is not set.");
				return;
			}

			// Bonuses add rather than multiply: rates 1.5 and 1.2 give 0.5 + 0.2 + 1 = 1.7. Only
			// unique types where the attacker has a non-zero value count.
			float effectiveRate = 0;

			foreach (var uniqueType in uniqueTypeList)
			{
				int value = this.contextOwner.GetEffectiveValue(uniqueType);

				if (value != 0)
				{
					effectiveRate += this.contextReceiver.GetEffectiveDamageUpRate(uniqueType, value, this) - 1;
				}
			}

			effectiveRate += 1;
			effectiveRate = Mathf.Max(effectiveRate, 0.0f);

			this.Damage = Mathf.FloorToInt(this.Damage * effectiveRate);

			this.IsEffective |= effectiveRate > 1;
		}

		public float CalcKnockBackLength()
		{
			if (this.contextReceiver == null)
			{
				Debug.LogError("defense target is not set.");
				return 0;
			}

			// Only a weight advantage pushes. For example, 50 against 30 gives dist 20, and an
			// exponent of 1 gives 20 / 100 = 0.2. A fixed knockback replaces this result.
			int dist = Mathf.Max(0, this.contextOwner.GetAttackWeight() - this.contextReceiver.GetDefenseWeight());
			float len = KnockBackRate * Mathf.Pow(dist, knockBackPowRate) / 100;

			if (IsFixedKnockBack())
			{
				len = GetKnockBackLength();
			}

			len = Mathf.Max(len, 0);

			return len;
		}

		public void CheckDamageAssurance()
		{
			// Guarantees at least 1 damage, including after defense or a zero multiplier.
			this.Damage = Mathf.Max(this.Damage, AssuranceDamage);
		}

		public int SealDamage(int hp)
		{
			// Caps damage at the remaining hp so the reported amount never exceeds what can be
			// lost.
			this.Damage = Mathf.Min(this.Damage, hp);
			return this.Damage;
		}

		public DamageType GetDamageType()
		{
			return this.type;
		}
	}
}
