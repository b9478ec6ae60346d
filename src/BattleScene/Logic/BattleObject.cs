/*
 * Base battle unit that tracks hit points, position along x, a per-frame queue of damage and heal
 * displays, and the defeat or retreat lifecycle. Initialize notifies creation, resets HP, runs the
 * subclass hooks and registers the object in the global object list. SetDamage and SetHeal change
 * HP at once and record a display request. Update then shows at most one queued request per call,
 * moves toward the destination and runs the state and model hooks. Defeat happens when HP reaches
 * zero or on retreat. Remove flushes pending requests, fires post-defeat notices, releases the
 * object and drops all event subscribers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using App.Model;
using BattleScene.UI;

namespace BattleScene.Logic
{
    public class BattleObject : BattleDamageContext.IDefensabe
	{
		#region Event
		public delegate void BattleObjectEventHandler(BattleObject obj);
		public delegate void BattleObjectHpChangeEventHandler(BattleObject obj, int prevHp, int nowHp);
		public event BattleObjectEventHandler OnPreDefeatEvent;
		public event BattleObjectEventHandler OnDefeatEvent;
		public event BattleObjectEventHandler OnPostDefeatEvent;
        public event BattleObjectHpChangeEventHandler OnHpChangeEvent;
		#endregion

        #region Constructor
		protected BattleObject() {
			this.isDied = false;
			this.isRetreated = false;
		}
        #endregion

		#region Operation
        private int hp;
        
        protected void SetName(string name)
        {
            this.name = name;
        }

        protected string GetName() { return this.name; }

        public virtual int GetMaxHp() { return 0; }

        public int GetHp() { return this.hp; }
        /// <summary>
        /// Caps at the current max but sets no lower bound.
        /// </summary>
        protected void SetHp(int hp) { this.hp = Mathf.Min(hp, this.GetMaxHp()); }

        /// <summary>
        /// Last max HP seen, so that OnUpdateState can detect a change in max HP.
        /// </summary>
        private int prevMaxHp;
        /// <summary>
        /// Damage beyond the HP that remained. Later hits on an already defeated object add to it.
        /// </summary>
        private int overkillDamage;
        public int GetOverkillDamage() { return overkillDamage; }
        /// <summary>
        /// Refills HP to max, records that max, clears overkill and notifies listeners with the old
        /// and new values.
        /// </summary>
        protected void ResetHp()
        { 
            var prev = this.hp;
            this.hp = this.GetMaxHp();
            this.prevMaxHp = this.GetMaxHp();
            this.overkillDamage = 0;
            this.NotifyHpChangeEvent(prev, this.hp);
        }

        private void NotifyHpChangeEvent(int prev, int current)
        {
            if (null != OnHpChangeEvent) {
                OnHpChangeEvent(this, prev, current);
            }
        }

		#region Position
		private Vector2 pos = new Vector2(0, 0);
		private Vector2 destPos;
		private bool destSet;

        /// <summary>
        /// Sets the destination only. With immediatly the object jumps there and fires both
        /// position hooks; otherwise Update walks it there.
        /// </summary>
        public void SetPos(Vector2 xz, bool immediatly)
		{
			if (this.destPos != xz) {
				this.destPos = xz;
			}

			this.destSet = true;
            if (immediatly) {
                this.ApplyPos();
            }
        }

		public void UnsetPos() { this.destSet = false; }
		public bool IsRunToDest() { return this.destSet; }

		/// <summary>
		/// Snaps to the destination and fires OnChangePos before OnChangePosComplated.
		/// </summary>
		private void ApplyPos()
		{
			var prev = this.pos;
			this.pos = destPos;

			this.OnChangePos(prev, this.pos);
			this.OnChangePosComplated(prev, this.pos);
		}

		protected virtual void OnChangePos(Vector2 prev, Vector2 now) {}
		protected virtual void OnChangePosComplated(Vector2 prev, Vector2 now) {}
		#endregion

		#region Reward
		public virtual IBattleReward GetReward() { return null; }
		#endregion

		#region Destroy

		/// <summary>
		/// Order matters: creation is announced before HP exists, OnInitialize runs before the
		/// object joins the global list, and OnInitialized runs after it.
		/// </summary>
		protected void Initialize()
		{
			Singleton<BattleConditionNotifier>.Instance.NotifyStateCallback(BattleConditionNotifier.BattleObjectStateType.ObjectCreated, this);
			this.ResetHp();
			OnInitialize();
			Singleton<BattleObjectList>.Instance.AddObject(this);
			OnInitialized();
			Singleton<BattleConditionNotifier>.Instance.NotifyStateCallback(BattleConditionNotifier.BattleObjectStateType.ObjectInitialized, this);
		}

		protected virtual void OnInitialize() {}
		protected virtual void OnInitialized() {}
		#endregion


		#region Update
		private const float ModelDefaultScale = 1.0f;

		public virtual float GetSpeed() { return 0; }
		protected virtual float GetMoveBackSpeed() { return this.GetSpeed(); }
		public virtual bool IsLeftDirection() { return false; }
		
		/// <summary>
		/// Back means against the facing direction. Facing right with pos.x 5 and a destination of
		/// 2 gives true, so Update uses GetMoveBackSpeed.
		/// </summary>
		protected bool IsMoveToBack()
		{
			if (!this.destSet || this.GetLengthForDest() <= Mathf.Epsilon)
				return false;

			if (this.IsLeftDirection())
				return this.destPos.x > this.pos.x;
			else
				return this.destPos.x < this.pos.x;
		}

		protected float GetLengthForDest()
		{
			return Mathf.Abs(this.destPos.x - this.pos.x);
		}

        public void Update(float elapsedTime, bool isUpdateOnlyModel = false)
		{
            // Runs even for defeated objects, so queued numbers still appear after defeat.
            this.ShowDamage();
			// A defeated object only updates its death model; it does not move and its state hook
			// does not run.
			if (this.IsDefeat())
			{
				this.OnDiedUpdateModel(elapsedTime);
				return;
			}
			
			if (this.isMoveEnabled) {
				var prevPos = this.pos;
				if (this.destSet) {
					float moveSpeed = (this.IsMoveToBack()) ? this.GetMoveBackSpeed() : this.GetSpeed();
					float moveValue = moveSpeed * elapsedTime;

					// The step is clamped so it never overshoots. With pos.x 4, destination 10,
					// speed 2 and elapsed 0.5, the step is 1 and x becomes 5.
					if (this.destPos.x - this.pos.x < 0)
						this.pos.x = Mathf.Max(this.pos.x - moveValue, this.destPos.x);
					else
						this.pos.x = Mathf.Min(this.pos.x + moveValue, this.destPos.x);

					// destSet stays true after arrival, so until UnsetPos is called each Update
					// snaps again and fires the completion hook.
					if (this.GetLengthForDest() < Mathf.Epsilon)
						this.ApplyPos();
					else
					{
						OnChangePos(prevPos, this.pos);
					}
				}
				else {
					// With no destination the object keeps walking in its facing direction at
					// GetSpeed.
					var direction = (this.IsLeftDirection()) ? -1 : 1;
					
					var moveValue = this.GetSpeed() * elapsedTime * direction;
					this.pos.x += moveValue;
					
					OnChangePos(prevPos, this.pos);
				}
			}
			// With isUpdateOnlyModel the state hook, including the max HP check, is skipped while
			// the model still updates.
			if (!isUpdateOnlyModel) {
				this.OnUpdateState(elapsedTime);
			}
			this.OnUpdateModel(elapsedTime);
		}

		protected void SetMoveEnabled(bool bEnabled) { this.isMoveEnabled = bEnabled; }
		#endregion

		
		#region Targetable
		public virtual bool IsTargetable() { return true; }
		
		/// <summary>
		/// When max HP changes, HP above the new max is refilled to it: 120 HP with max dropping
		/// from 150 to 100 ends at 100, and overkill is cleared. Otherwise listeners receive the
		/// unchanged HP so they can redraw against the new max.
		/// </summary>
		protected virtual void OnUpdateState(float frameTime) {
			var nowMax = this.GetMaxHp();
			
			if (this.prevMaxHp != nowMax) {
				this.prevMaxHp = nowMax;
				if (this.GetHp() > nowMax)
				{
					this.ResetHp();
				}
				else
				{
					this.NotifyHpChangeEvent(this.GetHp(), this.GetHp());
				}
			}
		}
		protected virtual void OnUpdateModel(float elapsedTime) {}
		protected virtual void OnDiedUpdateModel(float elapsedTime) {}
		#endregion

		#region Damage
		public void SetDamage(BattleDamageContext context)
		{
			context.CheckDamageAssurance();
			{
                // A retreated object records no display request and no overkill, but its HP is
                // still reduced below.
                if (false == this.IsRetreated())
                { 
                    this.damageRequestsOnFrame.Add(new DamageRequest(context, (context.GetDamageType() == BattleDamageContext.DamageType.SpecialAttack)
                                                                                                        ? DamageRequest.DamageType.Special : DamageRequest.DamageType.Damage));
                    // Once defeated, damage only adds to overkill. HP is left unchanged and the
                    // defeat check is skipped.
                    if (this.IsDefeat())
                    {
                        this.overkillDamage += context.Damage;
                        return;
                    }

                    // With 30 HP and a hit of 50, overkill becomes 20 and HP ends at 0.
                    if (context.Damage > this.hp)
                    {
                        this.overkillDamage = (context.Damage - this.hp);
                    }
                }
				var prev = this.hp;
				this.hp = System.Math.Max(0, this.hp - context.Damage);
                Singleton<BattleConditionNotifier>.Instance.NotifyStateCallback(BattleConditionNotifier.BattleObjectStateType.ObjectHpChanged, this);
                this.NotifyHpChangeEvent(prev, this.hp);
            }

			this.CheckDefeat(context);
		}

		/// <summary>
		/// isDied gates this, so the defeat sequence runs at most once. The order is OnPreDefeat,
		/// the pre-defeat event, marking as died, OnDefeat and then the defeat event. The context
		/// is not used.
		/// </summary>
		private void CheckDefeat(BattleDamageContext context) {
			if (!this.IsDefeat()) {
				if (this.hp <= 0 || this.IsRetreated()) {
					this.OnPreDefeat();
					if (this.OnPreDefeatEvent != null)
						this.OnPreDefeatEvent(this);

					this.isDied = true;
					
					this.OnDefeat();
					if (this.OnDefeatEvent != null)
						this.OnDefeatEvent(this);
				}
			}
		}

        /// <summary>
        /// Requests recorded during the current frame; ShowDamage or FlushDamage moves them into
        /// the display queue.
        /// </summary>
        private List<DamageRequest> damageRequestsOnFrame = new List<DamageRequest>();    
        protected class DamageRequest
        {
            public enum DamageType
            {
                Damage,
                Heal,
                AutoHeal,
                Special
            }
            public readonly float Rate;
            public readonly bool IsCritical;
            public readonly bool IsEffective;
            public readonly int Value;
            public readonly DamageType Type;

            public DamageRequest(int value, float rate, bool isCritical, bool isEffective, DamageType type)
            {
                this.Value = value;
                this.Rate = rate;
                this.IsCritical = isCritical;
                this.IsEffective = isEffective;
                this.Type = type;
            }

            public DamageRequest(BattleDamageContext context, DamageType type)
                        : this(context.Damage, context.AttackRate, context.IsCritical, context.IsEffective, type)
            {}

            /// <summary>
            /// Returns null when no request matches the filter. Otherwise values are summed, the
            /// highest rate is kept, and the critical and effective flags are OR-ed. For example,
            /// 100 at rate 1.2 and 50 at rate 1.5 critical combine to 150 at rate 1.5, critical.
            /// </summary>
            public static DamageRequest Combine(List<DamageRequest> damages, DamageType filter)
            {
                var filteredDamages = damages.FindAll((DamageRequest _damage) => { return (_damage.Type == filter); });
                if (0 == filteredDamages.Count)
                    return null;

                int value = filteredDamages[0].Value;
                float rate = filteredDamages[0].Rate;
                bool isCritical = filteredDamages[0].IsCritical;
                bool isEffective = filteredDamages[0].IsEffective;

                for (int n = 1; n < filteredDamages.Count; ++n)
                {
                    value += filteredDamages[n].Value;
                    rate = Mathf.Max(rate, filteredDamages[n].Rate);
                    isCritical |= filteredDamages[n].IsCritical;
                    isEffective |= filteredDamages[n].IsEffective;
                }

                Debug.Log("Combine Damages :" + value + "[" + filteredDamages.Count + "]");
                return new DamageRequest(value, rate, isCritical, isEffective, filter);
            }

            public bool IsHeal()
            {
                switch (Type)
                {
                    case DamageType.Heal:
                    case DamageType.AutoHeal:
                        return true;

                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Requests waiting to be shown across frames.
        /// </summary>
        private Queue<DamageRequest> damageRequests = new Queue<DamageRequest>();
        private void FlushDamageRequestOnFrame()
        {
            if (this.damageRequestsOnFrame.Count > 0)
            {
                // All special hits of a frame become one request, queued ahead of that frame's
                // other requests, which keep their order.
                var specialDamage = DamageRequest.Combine(this.damageRequestsOnFrame, DamageRequest.DamageType.Special);
                if (null != specialDamage)
                { 
                    this.damageRequests.Enqueue(specialDamage);
                }
                var normalDamages = this.damageRequestsOnFrame.FindAll((DamageRequest damage) => { return (damage.Type != DamageRequest.DamageType.Special); });
                foreach (var normal in normalDamages)
                {
                    this.damageRequests.Enqueue(normal);
                }
                this.damageRequestsOnFrame.Clear();
            }
        }

        /// <summary>
        /// Only one request is shown per call, so several hits are displayed over successive
        /// updates.
        /// </summary>
        private void ShowDamage()
        {
            this.FlushDamageRequestOnFrame();
            if (this.damageRequests.Count > 0)
            {
                var damage = this.damageRequests.Dequeue();
                if (false == damage.IsHeal())
                {
                    this.OnSetDamage(damage);
                    this.OnShowDamage(damage);
                }
                else
                { 
                    this.OnSetHeal(damage);
                    this.OnShowHeal(damage);
                }
            }
        }

        /// <summary>
        /// Applies every pending request through the set hooks without the show hooks. This happens
        /// only when a BattleUserState instance is cached; otherwise the queue is left as it is.
        /// </summary>
        private void FlushDamage()
        {
            this.FlushDamageRequestOnFrame();
            if (null != Singleton<BattleUserState>.CachedInstance)
            {
                while (this.damageRequests.Count > 0)
                {
                    var damage = this.damageRequests.Dequeue();
                    if (false == damage.IsHeal())
                    {
                        this.OnSetDamage(damage);
                    }
                    else
                    {
                        this.OnSetHeal(damage);
                    }
                }
            }
        }

        protected virtual void OnSetDamage(DamageRequest request) { }
        protected virtual void OnShowDamage(DamageRequest request) {}
        protected virtual void OnSetHeal(DamageRequest request) { }
        protected virtual void OnShowHeal(DamageRequest request) {}

        protected enum HealType
        {
            Heal,
            AutoHeal

        }
        protected void SetHeal(int healPoint, HealType type)
        {
            // Requires a targetable object with HP above zero, so a heal cannot revive.
            if (this.IsTargetable() && 0 < this.GetHp())
            {
                int prev = this.hp;
                // Clamped to the range 0 to max. The display request carries the requested amount
                // rather than the amount restored: at 90 of 100 HP, a heal of 30 ends at 100 but
                // shows 30.
                this.hp = Mathf.Clamp(this.hp + healPoint, 0, this.GetMaxHp());
                Singleton<BattleConditionNotifier>.Instance.NotifyStateCallback(BattleConditionNotifier.BattleObjectStateType.ObjectHpChanged, this);
                this.NotifyHpChangeEvent(prev, this.hp);

                var damageType = DamageRequest.DamageType.Heal;
                switch (type)
                {
                    case HealType.Heal:
                        damageType = DamageRequest.DamageType.Heal;
                        break;

                    case HealType.AutoHeal:
                        damageType = DamageRequest.DamageType.AutoHeal;
                        break;

                    default:
                        break;
                }
                var healRequest = new DamageRequest(healPoint, 1.0f, false, false, damageType);
                damageRequestsOnFrame.Add(healRequest);
                // Passing null is accepted because CheckDefeat ignores its context. A negative
                // heal point can bring HP to 0 here.
                this.CheckDefeat(null);
            }
        }

        public void GainHeal(int healValue, EffectObjectController effect)
        {
            if (this.IsTargetable())
            {
                this.SetHeal(healValue, HealType.Heal);
                this.OnGainHeal(healValue, effect);  
            }
        }
        protected virtual void OnGainHeal(int healValue, EffectObjectController effect) { }


		/// <summary>
		/// Retreat defeats the object at once through CheckDefeat. It returns false if the object
		/// is already defeated or already retreated.
		/// </summary>
		public virtual bool SetRetreat() {
			if (!this.IsDefeat() && !this.IsRetreated()) { 
				this.isRetreated = true;
				this.CheckDefeat(null);
				return true;
			}

			return false;
		}

		protected virtual void OnPreDefeat() {}
		protected virtual void OnDefeat() {}

		/// <summary>
		/// The base applies no defense; the damage passes through unchanged.
		/// </summary>
		public virtual int OnCalcDamageWithDefense(BattleDamageContext context)
		{
			return context.Damage;
		}
		#endregion

		#region Removable
		private bool isDied;
		private bool isRetreated;
		private bool isRemoved;

		public bool IsDefeat() { return this.isDied; }
		public bool IsRemoved() { return this.isRemoved; }
		public bool IsRetreated() { return this.isRetreated; }
		
		public virtual bool IsRemovable() {
			return this.IsDefeat();
		}

		/// <summary>
		/// Post-defeat notices fire only for a defeated object and only when the call does not come
		/// from OnDestory. Release and subscriber clearing happen in every case, and the method
		/// always returns true.
		/// </summary>
		public bool Remove(bool isFromOnDestory = false) {
			this.FlushDamage();
			if(!isFromOnDestory && IsDefeat()) {
				if(OnPostDefeatEvent != null)
					this.OnPostDefeatEvent(this);
				
				this.OnPostDefeat();
				if (null != Singleton<BattleConditionNotifier>.CachedInstance)
                { 
                    Singleton<BattleConditionNotifier>.Instance.NotifyStateCallback(BattleConditionNotifier.BattleObjectStateType.ObjectDefeated, this);
                }
            }
			
			this.OnRelease();

			// Removing each delegate from the invocation list leaves the event with no
			// subscribers, so listeners cannot keep the object alive.
			if (null != this.OnPreDefeatEvent) {
				foreach (var ev in this.OnPreDefeatEvent.GetInvocationList()) {
					this.OnPreDefeatEvent -= (BattleObject.BattleObjectEventHandler)ev;
				}
			}

			if (null != this.OnDefeatEvent) {
				foreach (var ev in this.OnDefeatEvent.GetInvocationList()) {
					this.OnDefeatEvent -= (BattleObject.BattleObjectEventHandler)ev;
				}
			}

			if (null != this.OnPostDefeatEvent) {
				foreach (var ev in this.OnPostDefeatEvent.GetInvocationList()) {
					this.OnPostDefeatEvent -= (BattleObject.BattleObjectEventHandler)ev;
				}
			}

            if (null != this.OnHpChangeEvent)
            {
                foreach (var ev in this.OnHpChangeEvent.GetInvocationList())
                {
                    this.OnHpChangeEvent -= (BattleObject.BattleObjectHpChangeEventHandler)ev;
                }

            }
            this.isRemoved = true;
			return true;
		}

		protected virtual void OnPostDefeat() {}
		protected virtual void OnRelease() {}
		#endregion

        #region GetterSetter
		public Vector2 GetPos() { return this.pos; }
		public virtual Vector3 GetModelPos() { return Vector3.zero; }
		public virtual float GetModelScale() { return ModelDefaultScale; }

		public virtual int GetTag() { return 0; }

		public virtual void SetEnable(bool bEnable) {}
		#endregion

		#region Paramer
		private string name = "Unknown";

		public virtual int GetDefensePower() { return 0; }
		public virtual int GetDefenseWeight() { return 0; }
		public virtual float GetCriticalAlleviationRate(int attr) { return 1.0f; }
		public virtual int GetDefenseAttribute() { return 0; }
		public virtual float GetDamageDownRate(BattleDamageContext context) { return 1.0f; }
		public virtual float GetEffectiveDamageUpRate(BattleAbility.UniqueType uniqueType, int value, BattleDamageContext context) { return 1.0f; }

		private bool isMoveEnabled = true;
		#endregion
		
		protected void BattleLog(string obj)
		{
		}

		public override string ToString () {
			return this.GetName();
		}
        #endregion
	}
}
