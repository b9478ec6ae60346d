/*
 * Runs one battle unit: it queues and applies movement, battle and stun states, times attacks and
 * guards as delayed actions, moves the model through knockback, and keeps the ability buffs that
 * feed the damage formulas. Each tick, OnUpdateState applies auto-heal and then either counts down
 * a stun or applies at most one queued state request. In Battle it runs BattleUpdate, which counts
 * down cooldowns, advances knockback, fires a reserved action or starts a new attack. Incoming
 * hits pass through OnCalcDamageWithDefense, which picks guarded or unguarded damage and then
 * applies knockback and stun. Buffs attached through OnAttachAbility are kept per unique type in
 * bufMap, and each read through GetBufValue consumes them. OnInitialize creates the battle model
 * that most methods use, and OnRelease destroys it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using BattleScene.UI;
using App;
using App.Model;

namespace BattleScene.Logic
{
    /// <summary>
    /// Base for battle units. GetCriticalRate, GetAttackPower and GetDefensePower throw
    /// NotImplementedException here, and OnFindTargets returns null, so a subclass must override
    /// them before the unit can attack or take computed damage.
    /// </summary>
    public class Character : BattleObject, BattleDamageContext.IAttacable, BattleStateRateManager.IBattleStateRateOwner
    {
        /// <summary>
        /// OnChangeState maps each value to animation and movement. FreeRun and RunForArea play a
        /// move animation, Battle enables attacking, Stun stops movement, and PhysicalKnockBack
        /// plays Critical while sliding. When movement completes, RunForArea becomes Battle and
        /// PhysicalKnockBack becomes FreeRun.
        /// </summary>
        public enum CharacterState
        {
            None,
            FreeRun,
            RunForArea,
            Battle,
            Stun,
            PhysicalKnockBack,
        }

        /// <summary>
        /// Any value other than Idle means an action is reserved, so DoBattleAction blocks new
        /// attacks. Attacked and SpecialAction also switch off guarding in OnCalcDamageWithDefense;
        /// Defenced does not.
        /// </summary>
        public enum AttackState
        {
            Idle,
            Attacked,
            Defenced,
            SpecialAction,
        }

        /// <summary>
        /// Cycle driven by KnockBackUpdate. KnockBack slides outward. KnockBacked holds at full
        /// length until the Move animation starts or is cancelled. KnockBackRecover shrinks back to
        /// None. KnockBacked and KnockBackRecover also block any new knockback.
        /// </summary>
        private enum KnockBackState
        {
            None,
            KnockBack,
            KnockBacked,
            KnockBackRecover,
        }

        public delegate void AbilityEventHandler(Character obj, IBattleAbilityInstance ability, bool bActive);
        /// <summary>
        /// Raised with bActive true from OnAttachAbility and false from OnDetachAbility. OnRelease
        /// unsubscribes every handler.
        /// </summary>
        public event AbilityEventHandler OnAbilityChanged;

        /// <summary>
        /// Created and registered in OnInitialize, released and nulled in OnRelease.
        /// </summary>
        protected RemainedHpRateProvider remainHpRateProvider;

        /// <summary>
        /// A queued state change. bUsePos tells CheckStateQueue whether to move the unit to pos
        /// before switching state.
        /// </summary>
        private class StateRequest
        {
            public readonly CharacterState state;
            public readonly Vector2 pos;
            public readonly bool bUsePos;
            public StateRequest(CharacterState state, Vector2 pos)
            {
                this.state = state;
                this.pos = pos;
                this.bUsePos = true;
            }
            /// <summary>
            /// Chains to the positioned constructor and then clears bUsePos, so the zero vector is
            /// never applied as a position.
            /// </summary>
            public StateRequest(CharacterState state)
                : this(state, Vector2.zero)
            {
                this.bUsePos = false;
            }

            /// <summary>
            /// Used after a request is applied, to drop the identical requests that follow it.
            /// Requests match only when state and bUsePos agree and the positions are equal, so two
            /// unpositioned FreeRun requests always match.
            /// </summary>
            public bool Compare(StateRequest request)
            {
                if (request.state != this.state)
                {
                    return false;
                }
                if (request.bUsePos != this.bUsePos)
                {
                    return false;
                }
                return request.pos == this.pos;
            }
        }
        /// <summary>
        /// FIFO queue read by CheckStateQueue. SetStateInterrupt pushes onto the front, so the
        /// interrupted state is requested again before older requests.
        /// </summary>
        private LinkedList<StateRequest> pendingStateQueue = new LinkedList<StateRequest>();

        /// <summary>
        /// Set false from stun start to stun heal, so requests stay queued but are not processed
        /// during a stun.
        /// </summary>
        private bool isStateQueueEnabled = true;

        /// <summary>
        /// Supplies this unit's remaining HP fraction to the BattleStateRateManager. It answers
        /// only for rates of type RemainedHpRate and only for owners in its list, which starts with
        /// the parent. Example: 300 of 1200 HP gives 0.25.
        /// </summary>
        protected class RemainedHpRateProvider : BattleStateRateManager.IBattleStateRateProvider
        {
            private Character parent;

            public RemainedHpRateProvider(Character parent)
            {
                this.parent = parent;
                this.availableOwnerList.Add(this.parent);
            }

            /// <summary>
            /// Must be called after construction to register with the manager; OnInitialize does
            /// this.
            /// </summary>
            public void Initilize()
            {
                Singleton<BattleStateRateManager>.Instance.RegisterProvider(this);
            }

            /// <summary>
            /// Clears the owner list first, so IsAvailable returns false from then on. It
            /// unregisters through CachedInstance and only when that is non-null.
            /// </summary>
            public void Release()
            {
                this.availableOwnerList.Clear();
                if (Singleton<BattleStateRateManager>.CachedInstance != null)
                {
                    Singleton<BattleStateRateManager>.CachedInstance.UnregisterProvider(this);
                }
            }

            private List<BattleStateRateManager.IBattleStateRateOwner> availableOwnerList = new List<BattleStateRateManager.IBattleStateRateOwner>();

            public void AddAvailableOwner(BattleStateRateManager.IBattleStateRateOwner owner)
            {
                this.availableOwnerList.Add(owner);
            }
            public bool IsAvailable(BattleStateRate rate, BattleStateRateManager.IBattleStateRateOwner owner)
            {
                if (this.availableOwnerList.Contains(owner) && rate.type == (int)BattleStateRate.Type.RemainedHpRate)
                {
                    return true;
                }
                return false;
            }
            /// <summary>
            /// Both filter arguments are ignored. The float casts keep the fraction from truncating
            /// to 0 or 1.
            /// </summary>
            public float GetBaseRate(int filter_type, long filter_value)
            {
                return (float)this.parent.GetHp() / (float)this.parent.GetMaxHp();
            }
        }

        /// <summary>
        /// Knockback offset grows by this much per unit of elapsedTime. Example: 0.1 per tick adds
        /// 0.3.
        /// </summary>
        private const float KnockBackSpeed = 3.0f;
        private const float KnockBackThreshold = 1.0f;

        /// <summary>
        /// Delay between starting the attack animation and the reserved damage action. It is read
        /// once from the battle constants in the constructor.
        /// </summary>
        protected readonly float AttackMotionLogicTime;
        /// <summary>
        /// Delay between starting the guard animation and the start of the defense cooldown.
        /// </summary>
        private readonly float DefenseMotionLogicTime;

        /// <summary>
        /// Scales the unit's cool times into elapsedTime units. Example: 1500 becomes 1.5.
        /// </summary>
        protected const float CoolingTimeScale = 0.001f;

        /// <summary>
        /// A step-back covers its distance in 80% of the animation length. Example: a distance of 4
        /// with a length of 2 gives speed 4 / 1.6 = 2.5.
        /// </summary>
        private const float StepBackSpeedScale = 0.8f;
        /// <summary>
        /// Same scaling as StepBackSpeedScale, applied to the Critical animation during
        /// PhysicalKnockBack.
        /// </summary>
        private const float PhysicalKnockBackAnimScale = 0.8f;

        /// <summary>
        /// GetBaseSpeed multiplies by this, so GetSpeed returns 0.002.
        /// </summary>
        private const float SpeedOffset = 0.002f;

        /// <summary>
        /// Priorities passed to BattleModel.SetState, from Appear at 8 down to Attack at 2. Defeat
        /// and retreat animations pass 10.
        /// </summary>
        protected const int AnimPriorityAppear = 8;
        protected const int AnimPriorityStunHeal = 7;
        protected const int AnimPriorityStun = 6;
        protected const int AnimPrioritySpecialAction = 5;
        protected const int AnimPriorityMove = 4;
        protected const int AnimPriorityDefense = 3;
        protected const int AnimPriorityAttack = 2;

        /// <summary>
        /// Assigned in SetupFormation; GetUnitInstanceID combines it with the tag.
        /// </summary>
        public int FormationNumber { get; private set; }

        /// <summary>
        /// While true, BattleUpdate still counts down cooldowns, moves knockback and runs reserved
        /// actions, but starts no new attack.
        /// </summary>
        private bool isStandBy = false;

        private readonly App.Model.Unit charUnit;

        /// <summary>
        /// Change only through SetState, so OnChangeState always sees the transition.
        /// </summary>
        private CharacterState state;

        /// <summary>
        /// Counted down only in BattleUpdate; attacking and guarding resume at zero. Entering
        /// Battle zeroes both.
        /// </summary>
        private float attackCoolTime;
        private float defenseCoolTime;

        /// <summary>
        /// The order matters: formation number and chip line first, then movement off and
        /// placement, and then FreeRun is only queued. The state actually changes on the next
        /// CheckStateQueue, which runs after OnSetupFormation.
        /// </summary>
        public void SetupFormation(BattleIndexes indexes)
        {
            FormationNumber = BattleAreaManager.GetFormationNumber(charUnit, indexes);
            chipLine = indexes.ConvertChipLine();
            SetMoveEnabled(false);
            SetPos(indexes.ToPosition(), true);
            RequestState(CharacterState.FreeRun);
            OnSetupFormation();
        }

        protected virtual void OnSetupFormation()
        {
        }

        /// <summary>
        /// Reads constants from the BattleUserState singleton, so that must exist first. It builds
        /// the buff maps and counter manager before any ability can attach. The battle model is not
        /// created here but in OnInitialize.
        /// </summary>
        protected Character(App.Model.Unit unit)
        {
            this.charUnit = unit;
            this.AttackMotionLogicTime = Singleton<BattleUserState>.Instance.Constant.GetAttackDelayTime();
            this.DefenseMotionLogicTime = Singleton<BattleUserState>.Instance.Constant.GetDefenseContinuousTime();
            this.bufMap = new Dictionary<BattleAbility.UniqueType, List<IBattleAbilityInstance>>();
            this.autoHealTimeMap = new Dictionary<IBattleAbilityInstance, float>();
            this.counterAbilityMgr = new CounterAbilityManager(this);
        }

        /// <summary>
        /// Only enqueues and always returns false. The change happens later, in CheckStateQueue,
        /// once OnRequestState allows it.
        /// </summary>
        public bool RequestState(CharacterState state)
        {
            pendingStateQueue.AddLast(new StateRequest(state));
            return false;
        }

        /// <summary>
        /// The destination is applied with SetPos right before the state switch, at the time the
        /// request is dequeued rather than now.
        /// </summary>
        public bool RequestState(CharacterState state, Vector2 destination)
        {
            pendingStateQueue.AddLast(new StateRequest(state, destination));
            return false;
        }

        protected void ClearRequestState()
        {
            this.pendingStateQueue.Clear();
        }

        /// <summary>
        /// No validation. OnChangeState runs even when the state does not change, and it handles
        /// that case itself.
        /// </summary>
        protected void SetState(CharacterState state)
        {
            var prev = this.state;
            this.state = state;
            OnChangeState(prev, state);
        }

        /// <summary>
        /// Pushes the current state, without a position, onto the front of the queue. After the
        /// interrupt, for example a stun that ends in OnStunHeal setting None, CheckStateQueue
        /// restores the earlier state first.
        /// </summary>
        protected void SetStateInterrupt(CharacterState state)
        {
            this.pendingStateQueue.AddFirst(new StateRequest(this.state));
            SetState(state);
        }

        public CharacterState GetState()
        {
            return this.state;
        }

        public bool IsStunned()
        {
            return GetState() == CharacterState.Stun;
        }

        /// <summary>
        /// Shared result buffer of FindTargetCharacters. Callers get this same instance back, and
        /// the next search clears it.
        /// </summary>
        private List<BattleObject> workList = new List<BattleObject>();

        private AttackState attackState = AttackState.Idle;

        /// <summary>
        /// Overwrites any earlier reservation. DoBattleAction invokes the action once
        /// battleInvokeOffset has counted down below epsilon.
        /// </summary>
        private void ReserveAction(AttackState attackState, Action action = null, float offset = 0)
        {
            this.attackState = attackState;
            this.battleAction = action;
            this.battleInvokeOffset = offset;
        }

        protected void UnReserveAction()
        {
            this.battleInvokeOffset = 0;
            this.battleAction = null;
            this.attackState = AttackState.Idle;
        }

        /// <summary>
        /// True only while the delay is still pending. Once the offset reaches zero it is false,
        /// even if the action has not run yet.
        /// </summary>
        private bool IsReserved(AttackState state)
        {
            return this.attackState == state && this.battleInvokeOffset > Mathf.Epsilon;
        }

        protected AttackState GetCurrentAttackState()
        {
            return this.attackState;
        }

        /// <summary>
        /// Reserves with no action and zero delay. DoBattleAction then keeps returning true and
        /// blocks attacks until UnReserveSpecialAction or entering Battle clears it.
        /// </summary>
        protected void ReserveSpecialAction()
        {
            this.ReserveAction(AttackState.SpecialAction);
        }

        /// <summary>
        /// Clears only a SpecialAction reservation and leaves a pending attack or guard untouched.
        /// </summary>
        protected void UnReserveSpecialAction()
        {
            if (this.attackState == AttackState.SpecialAction)
            {
                this.battleInvokeOffset = 0;
                this.battleAction = null;
                this.attackState = AttackState.Idle;
            }
        }

        private float battleInvokeOffset = 0;
        private Action battleAction = null;

        protected void SetAnimState(BattleModelAnim.AnimationType type, BattleModelAnim.OnAnimCallback action = null)
        {
            SetAnimState(type, 0, false, action);
        }

        /// <summary>
        /// Logs and returns when the model does not exist, that is, before OnInitialize or after
        /// OnRelease.
        /// </summary>
        protected void SetAnimState(BattleModelAnim.AnimationType type, int priority, bool bBackToIdle, BattleModelAnim.OnAnimCallback action = null)
        {
            if (battleModel == null)
            {
                Debug.LogErrorFormat("battleModel is null!");
                return;
            }
            battleModel.SetState(type, priority, action);
        }

        protected void ResetAnimState()
        {
            if (battleModel == null)
            {
                Debug.LogErrorFormat("battleModel is null!");
                return;
            }
            battleModel.ResetState();
        }

        /// <summary>
        /// knockBackOffset is the current displacement and knockBackLength its target. SetStun and
        /// the recover phase also write the length.
        /// </summary>
        private float knockBackLength;
        private float knockBackOffset;

        private KnockBackState knockBackState = KnockBackState.None;

        private BattleModel battleModel;

        /// <summary>
        /// Signs the displacement by facing: positive x when facing left, negative otherwise.
        /// Example: offset 1.5 facing right gives -1.5.
        /// </summary>
        protected float GetKnockBackOffset()
        {
            return this.knockBackOffset * (IsLeftDirection() ? 1.0f : -1.0f);
        }

        public override int GetMaxHp()
        {
            return charUnit.health;
        }

        /// <summary>
        /// Applies at most one request per call. If OnRequestState refuses the head, it stays at
        /// the front and blocks all later requests until it is allowed. Example: with queue
        /// FreeRun, FreeRun, Battle, the first FreeRun is applied, the duplicate is dropped, and
        /// Battle waits for the next tick.
        /// </summary>
        private void CheckStateQueue()
        {
            if (!isStateQueueEnabled)
            {
                return;
            }
            if (pendingStateQueue.Count > 0)
            {
                var request = pendingStateQueue.First.Value;
                // The current state is passed as prev, so refusals can depend on what is being
                // left.
                if (OnRequestState(state, request.state))
                {
                    pendingStateQueue.RemoveFirst();
                    if (request.bUsePos)
                    {
                        SetPos(request.pos, false);
                    }
                    SetState(request.state);

                    while (pendingStateQueue.Count > 0 && request.Compare(pendingStateQueue.First.Value))
                    {
                        pendingStateQueue.RemoveFirst();
                    }
                }
            }
        }

        protected void EnableStateQueue()
        {
            this.isStateQueueEnabled = true;
        }

        protected void DisableStateQueue()
        {
            this.isStateQueueEnabled = false;
        }

        /// <summary>
        /// Auto-heal runs first, so it ticks even while stunned. During a stun neither the queue
        /// nor BattleUpdate runs. When stunTime reaches zero, an Idle animation is requested and
        /// OnStunHeal runs only when it starts, so the state stays Stun until then.
        /// </summary>
        protected override void OnUpdateState(float elapsedTime)
        {
            base.OnUpdateState(elapsedTime);
            HpRecovery(elapsedTime);
            if (IsStunned())
            {
                if (this.stunTime > Mathf.Epsilon)
                {
                    this.stunTime = Mathf.Max(this.stunTime - elapsedTime, 0.0f);
                    // After this, stunTime is exactly 0, so the Idle animation is requested only
                    // once.
                    if (this.stunTime <= Mathf.Epsilon)
                    {
                        SetAnimState(BattleModelAnim.AnimationType.Idle, AnimPriorityStunHeal, false, (type, eventType, length) =>
                        {
                            if (type != BattleModelAnim.AnimationType.Idle)
                            {
                                return;
                            }
                            if (eventType == BattleModelAnim.AnimationEventType.Start)
                            {
                                OnStunHeal();
                            }
                        });
                    }
                }
            }
            else
            {
                // The switch reads the state after the queue step, so a Battle request applied
                // this tick starts battle updates in the same tick.
                CheckStateQueue();
                switch (GetState())
                {
                    case CharacterState.Battle:
                        BattleUpdate(elapsedTime);
                        break;
                }
            }
        }

        /// <summary>
        /// Step order sets priority. Knockback blocks everything after it, a pending reservation
        /// blocks new attacks, and standby blocks only attacking. OnBattleUpdate runs even on
        /// zero-time ticks, which return before any timer moves or attack starts.
        /// </summary>
        private void BattleUpdate(float elapsedTime)
        {
            OnBattleUpdate(elapsedTime);

            if (Mathf.Approximately(elapsedTime, 0.0f))
            {
                return;
            }

            this.attackCoolTime = Mathf.Max(this.attackCoolTime - elapsedTime, 0.0f);
            this.defenseCoolTime = Mathf.Max(this.defenseCoolTime - elapsedTime, 0.0f);
            this.battleInvokeOffset = Mathf.Max(this.battleInvokeOffset - elapsedTime, 0.0f);

            if (KnockBackUpdate(elapsedTime))
            {
                return;
            }

            if (DoBattleAction())
            {
                return;
            }

            if (isStandBy)
            {
                return;
            }

            DoAttack();
        }

        protected virtual void OnBattleUpdate(float elapsedTime)
        {
        }

        /// <summary>
        /// Needs battleModel, so it is valid only between OnInitialize and OnRelease.
        /// </summary>
        protected override void OnUpdateModel(float elapsedTime)
        {
            base.OnUpdateModel(elapsedTime);

            this.battleModel.Update(elapsedTime);
        }

        public void SetStandBy()
        {
            isStandBy = true;
        }

        public void UnSetStandBy()
        {
            isStandBy = false;
        }

        public void SetupSpecialSkill(BattleSpecialSkill.SetupTargetType type)
        {
            OnSetupSpecialSkill(type);
        }

        /// <summary>
        /// Leader, Supporter and Frined register this unit as the source, with the leader flag true
        /// only for Leader. Target registers it as the target with its model scale. Other values do
        /// nothing.
        /// </summary>
        protected virtual void OnSetupSpecialSkill(BattleSpecialSkill.SetupTargetType type)
        {
            BattleEffectSpecialBase special = Singleton<BattleUIManager>.Instance.BattleEffect.battleEffectSpecial;
            switch (type)
            {
                case BattleSpecialSkill.SetupTargetType.Leader:
                case BattleSpecialSkill.SetupTargetType.Supporter:
                case BattleSpecialSkill.SetupTargetType.Frined:
                    special.SetSourceCharacter(this.charUnit.resource_unit_id, type == BattleSpecialSkill.SetupTargetType.Leader);
                    break;
                case BattleSpecialSkill.SetupTargetType.Target:
                    special.SetTargetCharacter(this.charUnit.resource_unit_id, GetModelScale());
                    break;
            }
        }

        /// <summary>
        /// Keeps the model animating after defeat so the defeat or retreat animation can finish and
        /// set isDieAnimCompleted.
        /// </summary>
        protected override void OnDiedUpdateModel(float elapsedTime)
        {
            this.battleModel.Update(elapsedTime);
        }

        /// <summary>
        /// Called on the attacker. The order is: build the context, let the target apply guard,
        /// knockback, stun and hit effects, then apply the damage. Returns true only when the
        /// target was targetable before the hit and is defeated by it. A removed target takes no
        /// damage and yields false.
        /// </summary>
        public bool GainDamage(BattleObject target, BattleDamageContext context, EffectObjectController effect)
        {
            var bSpecialActionEnd = false;

            // Sampled before damage, because a defeated target is no longer targetable afterwards.
            var bTargetable = target.IsTargetable();

            if (!target.IsRemoved())
            {
                context = CalcDamage(context, target, effect);

                // 対象にダメージ通知とダメージの演算を行わせる必要がるため処理切り替え
                target.OnCalcDamageWithDefense(context);

                target.SetDamage(context);

                // ダメージ負担時に死亡判定なら、ターゲットにとっては超必直後死亡になる
                if (bTargetable && target.IsDefeat())
                {
                    // 超必終了
                    bSpecialActionEnd = true;
                }
            }
            return bSpecialActionEnd;
        }

        /// <summary>
        /// Returns true whenever any reservation exists, even while its delay is still counting.
        /// The action runs at most once and the state then returns to Idle.
        /// </summary>
        private bool DoBattleAction()
        {
            if (this.attackState != AttackState.Idle)
            {
                if (this.battleAction != null && this.battleInvokeOffset < Mathf.Epsilon)
                {
                    this.battleAction();
                    this.battleAction = null;
                    this.attackState = AttackState.Idle;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Blocked while the attack cools down or any knockback phase is active. The animation
        /// starts at once, and damage lands after AttackMotionLogicTime through the reserved
        /// action. If the attacker is stunned or defeated by then, no damage is dealt and no
        /// cooldown is set.
        /// </summary>
        private void DoAttack()
        {
            if (attackCoolTime > Mathf.Epsilon || knockBackState != KnockBackState.None)
            {
                return;
            }

            var targets = OnFindTargets();
            if (targets != null && targets.Count > 0)
            {
                // Created at the start of the swing so the same effect controller goes to every
                // target of this attack.
                var damageEffect = this.battleModel.CreateDamageEffect();

                SetAnimState(BattleModelAnim.AnimationType.Attack1, AnimPriorityAttack, false);
                ReserveAction(AttackState.Attacked, () =>
                {
                    if (IsStunned() || IsDefeat())
                    {
                        return;
                    }
                    var defeats = new List<BattleObject>();
                    foreach (var target in targets)
                    {
                        if (GainDamage(target, null, damageEffect))
                        {
                            defeats.Add(target);
                        }
                    }
                    // The cooldown starts when damage lands, not when the swing starts.
                    attackCoolTime = GetAttackCoolTime();

                    OnAttacked(targets, defeats);
                }, this.AttackMotionLogicTime);
            }
        }

        protected virtual void OnAttacked(List<BattleObject> targets, List<BattleObject> defeats)
        {
        }

        //超必では超必の終了がどちらかのModelのAnimationイベントが終了したとき
        public virtual void OnAttackSpecialSkill(List<BattleObject> targets, List<BattleObject> defeats)
        {
        }

        public virtual void OnAttackSpecialAction(List<BattleObject> targets, List<BattleObject> defeats)
        {

        }

        /// <summary>
        /// Shifts the unit's origin index by rangeAttackOffset toward its facing: subtracted when
        /// facing left, added otherwise. Example: IndexX 10, range index 1, facing left gives 7.
        /// </summary>
        protected BattleIndexes GetAttackLength()
        {
            var indexes = BattleAreaGauge.CalcOriginIndexes(this);
            if (!IsLeftDirection())
            {
                indexes.IndexX += rangeAttackOffset[(int)GetRange()];
            }
            else
            {
                indexes.IndexX -= rangeAttackOffset[(int)GetRange()];
            }
            return indexes;
        }

        /// <summary>
        /// Closer attackers get a higher value, using Manhattan distance. Example: distance 9.5918
        /// and detected priority 50 give (29.5918 - 9.5918) * 50 / 100 * 1000 = 10000. Distances
        /// beyond 29.5918 go negative, and a null unit gives 0.
        /// </summary>
        public virtual int GetAffectedPriority(Character affecter)
        {
            if (charUnit != null)
            {
                var affecterPos = affecter.GetPos();
                var charPos = GetPos();
                var distX = 1.0f;
                var distY = 1.0f;
                var dist = Mathf.Abs(affecterPos.x - charPos.x) * distX + Mathf.Abs(affecterPos.y - charPos.y) * distY; /* 三平方の定理は使わない */

                // 感知優先度により重みをかける
                var defaultDist = 29.5918f;
                var rate = defaultDist - dist;
                return Mathf.RoundToInt(rate * GetDetectedPriority() / 100 * 1000);
            }
            return 0;
        }

        protected virtual List<BattleObject> OnFindTargets()
        {
            return null;
        }

        /// <summary>
        /// Stunned targetable units are always included. Others must be at or beyond the attack
        /// index: IndexX &gt;= limit when facing left, &lt;= otherwise. Results are sorted by
        /// descending GetAffectedPriority, and up to GetConcurrentAttackCount of them are taken.
        /// With bUseCurrentAttack false the count never drops, so every match is taken when the
        /// count starts above zero.
        /// </summary>
        protected List<BattleObject> FindTargetCharacters<T>(bool bUseRandom = false, bool bUseCurrentAttack = true) where T : Character
        {
            this.workList.Clear();

            var indexes = GetAttackLength();

            var targets = Singleton<BattleObjectList>.Instance.Find<T>((target) =>
            {
                if (!target.IsTargetable())
                {
                    return false;
                }

                // 気絶時はとりあえず当たり判定を優先させる
                if (target.IsStunned())
                {
                    return true;
                }

                var indexes2 = BattleIndexes.CreateFrom(target.GetPos());

                return IsLeftDirection() ? indexes2.IndexX >= indexes.IndexX : indexes2.IndexX <= indexes.IndexX;
            });

            if (targets.Count > 0)
            {
                targets.Sort((targetA, targetB) =>
                {
                    if (targetB.GetAffectedPriority(this) == targetA.GetAffectedPriority(this))
                    {
                        // Random.Range with ints excludes the upper bound, so ties compare as -1,
                        // 0 or 1. Without randomness, ties put the smaller range first.
                        return bUseRandom ? UnityEngine.Random.Range(0, 3) - 1 : targetA.GetRange() - targetB.GetRange();
                    }
                    return targetB.GetAffectedPriority(this) - targetA.GetAffectedPriority(this);
                });

                var concurrentAttackCount = GetConcurrentAttackCount();
                foreach (var target in targets)
                {
                    if (concurrentAttackCount > 0)
                    {
                        this.workList.Add(target);
                        if (bUseCurrentAttack)
                        {
                            --concurrentAttackCount;
                        }
                    }
                }
            }

            return this.workList;
        }

        public override bool IsTargetable()
        {
            return base.IsTargetable() && !IsDefeat() && !IsRemovable() && IsAppeared();
        }

        public virtual bool IsAppeared()
        {
            return true;
        }

        /// <summary>
        /// A null context starts a fresh attack from this unit; otherwise a new context is derived
        /// from the given one. A non-null effect replaces the context's effect controller before
        /// damage is computed against the target.
        /// </summary>
        protected virtual BattleDamageContext CalcDamage(BattleDamageContext context, BattleObject target, EffectObjectController effect)
        {
            if (context == null)
            {
                context = new BattleDamageContext(this, IsForceCritical());
            }
            else
            {
                context = new BattleDamageContext(context, IsForceCritical());
            }

            if (effect != null)
            {
                context.EffectObjectController = effect;
            }

            context.CalcDamage(target);
            return context;
        }

        protected virtual bool IsForceCritical()
        {
            return false;
        }

        /// <summary>
        /// Additive. Example: concurrent_attack 2 plus a ConcurrentAttackUp buff of 1 gives 3
        /// targets. Reading the buff consumes it.
        /// </summary>
        protected virtual int GetConcurrentAttackCount()
        {
            return (charUnit.concurrent_attack + GetBufValue(new BattleAbility.UniqueType(AbilityDetail.Type.ConcurrentAttackUp)));
        }

        protected virtual float GetAttackCoolTime()
        {
            return (charUnit.AttackCoolTime() * Character.CoolingTimeScale);
        }

        protected virtual float GetDefenseCoolTime()
        {
            return (charUnit.DefenseCoolTime() * Character.CoolingTimeScale);
        }

        /// <summary>
        /// Percentage scaling through AddBufValue. Example: weight 50 with a +20 buff gives 60.
        /// </summary>
        protected virtual int GetWeight()
        {
            return AddBufValue(new BattleAbility.UniqueType(AbilityDetail.Type.WeightUp), charUnit.weight);
        }

        /// <summary>
        /// Ignored when defeated, not knockable, running, already physically knocked back, or in
        /// the KnockBacked or Recover phase. The guard roll uses Random.Range(0, 100), so a guard
        /// of 30 blocks 30% of hits. Resistance then shortens the length, but a raw length above 1
        /// never drops below 1.
        /// </summary>
        protected void KnockBacked(BattleDamageContext context)
        {
            if (IsDefeat())
            {
                return;
            }
            if (!context.IsEnableKnockBack())
            {
                return;
            }

            var curState = GetState();
            if ((curState == CharacterState.FreeRun)
                || (curState == CharacterState.RunForArea)
                || (curState == CharacterState.PhysicalKnockBack)
                )
            {
                return;
            }

            if ((this.knockBackState == KnockBackState.KnockBacked) || (knockBackState == KnockBackState.KnockBackRecover))
            {
                return;
            }

            var guard = GetBufValue(new BattleAbility.UniqueType(AbilityDetail.Type.KnockBackGuard));
            if (guard > 0)
            {
                if (UnityEngine.Random.Range(0, 100) < guard)
                {
                    OnKnockBackGuard(context);
                    return;
                }
            }

            var length = context.CalcKnockBackLength();
            var length2 = SubBufValue(new BattleAbility.UniqueType(AbilityDetail.Type.KnockBackResistant), length);
            // 勝ち前提の式
            if (length > length2)
            {
                // 1以上ならノックバックは発生する
                if (1.0f < length)
                {
                    length = Mathf.Max(1.0f, length2);
                }
            }
            else
            {
                length = length2;
            }

            // Keeps the larger of the new and the current target, so a second hit during KnockBack
            // can extend the slide but never shorten it.
            this.knockBackLength = Mathf.Max(length, this.knockBackLength);

            if (this.knockBackLength > Mathf.Epsilon)
            {
                // The start hook, and its AffectedKnockBack abilities, fire only on entry from
                // None, not on every extending hit.
                if (this.knockBackState == KnockBackState.None)
                {
                    OnKnockBackStart();
                }
                this.knockBackState = KnockBackState.KnockBack;
                OnKnockBacked(knockBackLength);
            }
            else
            {
                // A zero result plays only the Damage animation and leaves the knockback phase
                // unchanged.
                SetAnimState(BattleModelAnim.AnimationType.Damage);
            }
        }

        /// <summary>
        /// Activates the AffectedKnockBack abilities; OnKnockBackRecovered deactivates them.
        /// </summary>
        protected virtual void OnKnockBackStart()
        {
            Singleton<BattleAbilityList>.Instance.ActivateAbility(this, AbilityDetail.ConditionType.AffectedKnockBack, null);
        }

        /// <summary>
        /// Plays the guard effect only when the blocked hit would have knocked back.
        /// </summary>
        protected virtual void OnKnockBackGuard(BattleDamageContext context)
        {
            if (context.CalcKnockBackLength() > Mathf.Epsilon)
            {
                this.battleModel.PlayStatusGuardEffect();
            }
        }

        /// <summary>
        /// Moves only the model: prev is the display position with the old offset and curr with the
        /// new one, while GetPos is unchanged. Example: length 1.5 at 0.3 per tick reaches
        /// KnockBacked after 5 ticks and requests the Move animation. Recover shrinks the length
        /// and offset together down to 0. Returns true in every phase but None, which suspends
        /// actions and attacks.
        /// </summary>
        private bool KnockBackUpdate(float elapsedTime)
        {
            if (this.knockBackState != KnockBackState.None)
            {
                var curr = GetPos();
                var prev = curr;
                prev.x += GetKnockBackOffset();
                if (this.knockBackState == KnockBackState.KnockBack)
                {
                    knockBackOffset += KnockBackSpeed * elapsedTime;
                    // Clamps the offset to the target so the slide never overshoots.
                    if (knockBackOffset >= knockBackLength)
                    {
                        this.knockBackState = KnockBackState.KnockBacked;
                        this.knockBackOffset = knockBackLength;
                        OnKnockBackToRun();
                    }
                }
                else if (knockBackState == KnockBackState.KnockBackRecover)
                {
                    var speed = Singleton<BattleUserState>.Instance.Constant.GetKnockBackRecoverSpeed();
                    this.knockBackLength = Mathf.Max(knockBackLength - (speed * elapsedTime), 0.0f);
                    this.knockBackOffset = this.knockBackLength;
                    if (knockBackLength <= Mathf.Epsilon)
                    {
                        knockBackState = KnockBackState.None;
                        OnKnockBackRecovered();
                    }
                }

                curr.x += GetKnockBackOffset();
                OnChangePos(prev, curr);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Lengths below 1 play Damage and longer ones play Critical.
        /// </summary>
        protected virtual void OnKnockBacked(float length)
        {
            if (length < 1.0f)
            {
                SetAnimState(BattleModelAnim.AnimationType.Damage);
            }
            else
            {
                SetAnimState(BattleModelAnim.AnimationType.Critical);
            }
        }

        /// <summary>
        /// Move-animation callback set by OnKnockBackToRun. It switches KnockBacked to
        /// KnockBackRecover.
        /// </summary>
        private void OnKnockBackRun(BattleModelAnim.AnimationType type, BattleModelAnim.AnimationEventType eventType, float length)
        {
            if (type != BattleModelAnim.AnimationType.Move)
            {
                return;
            }
            // MEMO: Endはくるタイミングが想定外で使ってないのに発生することがある
            //       Cancelは期待通りのタイミングで発生する
            if (eventType == BattleModelAnim.AnimationEventType.Start
                || eventType == BattleModelAnim.AnimationEventType.Cancel)
            {
                this.knockBackState = KnockBackState.KnockBackRecover;
            }
        }

        protected virtual void OnKnockBackToRun()
        {
            SetAnimState(BattleModelAnim.AnimationType.Move, AnimPriorityMove, false, OnKnockBackRun);
        }

        /// <summary>
        /// Ends the cycle started in OnKnockBackStart by resetting the animation and deactivating
        /// the AffectedKnockBack abilities.
        /// </summary>
        protected virtual void OnKnockBackRecovered()
        {
            ResetAnimState();
            Singleton<BattleAbilityList>.Instance.DeactivateAbility(this, AbilityDetail.ConditionType.AffectedKnockBack, null);
        }


        public bool IsKnockBack()
        {
            return knockBackState == KnockBackState.None ? false : true;
        }

        /// <summary>
        /// Remaining stun time. It is counted down in OnUpdateState only while the state is Stun.
        /// </summary>
        private float stunTime = 0.0f;

        /// <summary>
        /// Same guard roll and resistance rule as KnockBacked. Example: stun 3 with 50% resistance
        /// gives 1.5, and Max(1, 1.5) keeps 1.5. Stun 3 with 80% resistance gives 0.6, raised to 1.
        /// </summary>
        private void Stun(BattleDamageContext context)
        {
            if (!(context.IsStunable()) || IsDefeat())
            {
                return;
            }

            var guard = GetBufValue(new BattleAbility.UniqueType(AbilityDetail.Type.StunGuard));
            if (guard > 0)
            {
                if (UnityEngine.Random.Range(0, 100) < guard)
                {
                    OnStunGaurd(context);
                    return;
                }
            }

            var length = context.GetStunTime();
            var length2 = SubBufValue(new BattleAbility.UniqueType(AbilityDetail.Type.StunResistant), length);
            // 勝ち前提の式
            if (length > length2)
            {
                // 1以上ならスタンは発生する
                if (1.0f < length)
                {
                    length = Mathf.Max(1.0f, length2);
                }
            }
            else
            {
                length = length2;
            }
            SetStun(length);
        }

        protected virtual void OnStunGaurd(BattleDamageContext context)
        {
            this.battleModel.PlayStatusGuardEffect();
        }

        /// <summary>
        /// Keeps the longer of the remaining and new stun. It sets the knockback target to the
        /// current displacement, so a slide in progress ends where it stopped once updates resume.
        /// OnStunStart runs only when not already stunned, so repeated stuns only extend.
        /// </summary>
        protected void SetStun(float stunTime, bool isContinue = false)
        {
            this.stunTime = Mathf.Max(this.stunTime, stunTime);
            this.knockBackLength = this.knockBackOffset;
            if (GetState() != CharacterState.Stun)
            {
                OnStunStart(isContinue);
            }
        }

        /// <summary>
        /// Pushes the current state so it resumes after the stun, then disables the queue so
        /// requests made during the stun wait. isContinue skips activating AffectedStun abilities.
        /// </summary>
        protected virtual void OnStunStart(bool isContinue)
        {
            SetStateInterrupt(CharacterState.Stun);

            // 気絶開始前に積まれたぶんは無効に
            DisableStateQueue();
            this.battleModel.CreateStunEffect(stunTime);

            if (!isContinue)
            {
                Singleton<BattleAbilityList>.Instance.ActivateAbility(this, AbilityDetail.ConditionType.AffectedStun);
            }
        }

        /// <summary>
        /// Sets None and re-enables the queue. On the next tick CheckStateQueue restores the state
        /// pushed by SetStateInterrupt.
        /// </summary>
        protected virtual void OnStunHeal()
        {
            SetState(CharacterState.None);

            EnableStateQueue();

            Singleton<BattleAbilityList>.Instance.DeactivateAbility(this, AbilityDetail.ConditionType.AffectedStun);
        }

        /// <summary>
        /// Called on the damaged unit. It takes full damage unless it is in Battle, the context
        /// allows defense, it is not attacking or in a special action, its defense cooldown is
        /// zero, it is not knocked back and it is not defeated. Otherwise defense is applied and a
        /// guard is reserved. Knockback and stun apply in both paths, and the returned value is the
        /// context's final damage.
        /// </summary>
        public override int OnCalcDamageWithDefense(BattleDamageContext context)
        {
            // バトル中ではない
            // 防御が効かない
            if ((GetState() != CharacterState.Battle)
                || (!context.IsEnableDefense())
                // 攻撃行動中 or 必殺技
                || (attackState == AttackState.Attacked)
                || (attackState == AttackState.SpecialAction)
                // クールタイム中
                || (defenseCoolTime > Mathf.Epsilon)
                // ノックバック中
                || (this.knockBackState != KnockBackState.None)

                || (IsDefeat()))
            {
                // The unit's fixed DamageUpUniqueTypeList is passed, so only those buff types can
                // raise damage here.
                context.CalcEffectiveDamage(DamageUpUniqueTypeList);

                if (!IsDefeat())
                {
                    KnockBacked(context);
                    Stun(context);
                }
                // A special attack shares one effect controller across its targets. Clearing
                // isMainTarget makes the hit effect play only on the first target that sees the
                // flag, while normal hits always play it.
                if (context.GetDamageType() == BattleDamageContext.DamageType.SpecialAttack)
                {
                    if (context.EffectObjectController.isMainTarget)
                    {
                        this.battleModel.PlayHitEffect(context.EffectObjectController);
                        context.EffectObjectController.isMainTarget = false;
                    }
                }
                else
                {
                    this.battleModel.PlayHitEffect(context.EffectObjectController);
                }

                return context.Damage;
            }
            if ((context.GetDamageType() == BattleDamageContext.DamageType.SpecialAttack) && (context.EffectObjectController.isMainTarget))
            {
                this.battleModel.PlayHitEffect(context.EffectObjectController);
                context.EffectObjectController.isMainTarget = false;
            }
            // Defense reduction is computed before the effective damage multipliers.
            context.CalcDefense();
            context.CalcEffectiveDamage(DamageUpUniqueTypeList);
            // A second hit during the pending guard motion does not restart the animation or delay
            // the cooldown. After the reserved action sets defenseCoolTime, hits go unguarded
            // until it counts down.
            if (!IsReserved(AttackState.Defenced))
            {
                this.battleModel.PlayGuardEffect(context.EffectObjectController);
                SetAnimState(BattleModelAnim.AnimationType.Defence, AnimPriorityDefense, false);
                ReserveAction(AttackState.Defenced, () =>
                {
                    defenseCoolTime = GetDefenseCoolTime();
                }, this.DefenseMotionLogicTime);
            }
            KnockBacked(context);
            Stun(context);
            return context.Damage;
        }

        /// <summary>
        /// Movement completion ends the two states that move to a target: RunForArea becomes Battle
        /// and PhysicalKnockBack becomes FreeRun. This bypasses the queue.
        /// </summary>
        protected override void OnChangePosComplated(Vector2 prev, Vector2 now)
        {
            // Moveアニメに貼り付けて移動しているので場所ついたらIdleに変更
            if (GetState() == CharacterState.RunForArea)
            {
                SetState(CharacterState.Battle);
            }
            else if (GetState() == CharacterState.PhysicalKnockBack)
            {
                SetState(CharacterState.FreeRun);
            }
        }

        /// <summary>
        /// Returns the speed last set by OnMoveAnim or OnPhysicalKnockBackAnim, 1.0 until then.
        /// </summary>
        protected override float GetMoveBackSpeed()
        {
            return this.stepBackSpeed;
        }

        private float stepBackSpeed = 1.0f;

        public override float GetSpeed()
        {
            return GetBaseSpeed(1.0f);
        }

        protected virtual int GetDetectedPriority()
        {
            return charUnit.detected_priority;
        }

        public static float GetBaseSpeed(float moveSpeed)
        {
            return (moveSpeed * SpeedOffset);
        }

        /// <summary>
        /// Set in SetupFormation. Its parity picks the column of the searchable-length tables.
        /// </summary>
        int chipLine = 0;
        public int GetChipLine()
        {
            return this.chipLine;
        }

        public App.Model.Unit.BattleRange GetRange()
        {
            return charUnit.BattleRangeByStyle();
        }

        public App.Model.Unit.BattleStyle GetStyle()
        {
            return (App.Model.Unit.BattleStyle)(charUnit.battle_style);
        }

        /// <summary>
        /// While PhysicalKnockBack, every request is refused and waits; only movement completion
        /// leaves that state. Leaving Battle to run is refused while an action is reserved or a
        /// knockback phase is active, and the request is retried each tick.
        /// </summary>
        protected virtual bool OnRequestState(CharacterState prev, CharacterState now)
        {
            if (prev == CharacterState.PhysicalKnockBack)
            {
                return false;
            }
            switch (now)
            {
                case CharacterState.FreeRun:
                case CharacterState.RunForArea:
                    if (prev == CharacterState.Battle)
                    {
                        if ((attackState != AttackState.Idle) || (knockBackState != KnockBackState.None))
                        {
                            return false;
                        }
                    }
                    break;
                case CharacterState.None:
                case CharacterState.Battle:
                case CharacterState.PhysicalKnockBack:
                    break;
            }

            return true;
        }

        /// <summary>
        /// Movement is enabled only when the Move or StepBack animation starts. For StepBack, the
        /// speed covers GetLengthForDest within 80% of the animation. Example: distance 3 over
        /// length 1.5 gives 2.5. A zero-length animation uses twice GetSpeed, 0.004.
        /// </summary>
        private void OnMoveAnim(BattleModelAnim.AnimationType type, BattleModelAnim.AnimationEventType eventType, float length)
        {
            if (type != BattleModelAnim.AnimationType.Move && type != BattleModelAnim.AnimationType.StepBack)
            {
                return;
            }
            if (eventType == BattleModelAnim.AnimationEventType.Start)
            {
                if (type == BattleModelAnim.AnimationType.StepBack)
                {
                    if (length > Mathf.Epsilon)
                    {
                        // アニメの移動距離が足りない
                        this.stepBackSpeed = GetLengthForDest() / (length * StepBackSpeedScale);
                    }
                    else
                    {
                        // 移動モーションないから2倍
                        this.stepBackSpeed = GetSpeed() * 2;
                    }
                }
                this.SetMoveEnabled(true);
            }
        }

        /// <summary>
        /// On the Critical animation start, it sets the slide speed so the destination is reached
        /// at 80% of the animation, then enables movement.
        /// </summary>
        private void OnPhysicalKnockBackAnim(BattleModelAnim.AnimationType type, BattleModelAnim.AnimationEventType eventType, float length)
        {
            if (type != BattleModelAnim.AnimationType.Critical)
            {
                return;
            }
            if (eventType == BattleModelAnim.AnimationEventType.Start)
            {
                this.stepBackSpeed = GetLengthForDest() / (length * PhysicalKnockBackAnimScale);
                this.SetMoveEnabled(true);
            }
        }

        /// <summary>
        /// FreeRun always clears the position, even on re-entry. Re-entering FreeRun or Battle
        /// returns before the animation reset, so running and cooldowns continue undisturbed, while
        /// other repeated states replay their setup. Entering Battle zeroes cooldowns and drops any
        /// reservation, so the first non-zero tick can attack.
        /// </summary>
        protected virtual void OnChangeState(CharacterState prev, CharacterState now)
        {
            if (now == CharacterState.FreeRun)
            {
                UnsetPos();
            }
            if (prev == now)
            {
                if (prev == CharacterState.FreeRun || prev == CharacterState.Battle)
                {
                    return;
                }
            }

            this.ResetAnimState();
            switch (now)
            {
                case CharacterState.FreeRun:
                case CharacterState.RunForArea:
                    if (!IsMoveToBack())
                    {
                        SetAnimState(BattleModelAnim.AnimationType.Move, AnimPriorityMove, false, OnMoveAnim);
                    }
                    else
                    {
                        SetAnimState(BattleModelAnim.AnimationType.StepBack, AnimPriorityMove, false, OnMoveAnim);
                    }
                    break;
                case CharacterState.PhysicalKnockBack:
                    SetAnimState(BattleModelAnim.AnimationType.Critical, AnimPriorityMove, false, OnPhysicalKnockBackAnim);
                    break;
                case CharacterState.Battle:
                    SetMoveEnabled(false);
                    this.attackCoolTime = 0.0f;
                    this.defenseCoolTime = 0.0f;
                    this.battleInvokeOffset = 0.0f;
                    this.battleAction = null;
                    this.attackState = AttackState.Idle;
                    break;
                case CharacterState.Stun:
                    SetMoveEnabled(false);
                    SetAnimState(BattleModelAnim.AnimationType.Stun, AnimPriorityStun, true);
                    break;
                case CharacterState.None:
                    break;
            }
        }

        /// <summary>
        /// Maps the logical 2D position onto the model's ground plane, with y becoming z.
        /// </summary>
        protected override void OnChangePos(Vector2 prev, Vector2 now)
        {
            battleModel.SetPos(new Vector3(now.x, 0.0f, now.y));
        }

        protected BattleModel GetBattleModel()
        {
            return this.battleModel;
        }

        public override Vector3 GetModelPos()
        {
            return this.battleModel.GetPos();
        }

        /// <summary>
        /// At most one number per unit; showing a new one removes the previous one first.
        /// </summary>
        private UIBattleNumber damageNumber = null;

        protected override void OnShowDamage(DamageRequest request)
        {
            if (battleModel != null)
            {
                if (damageNumber != null)
                {
                    damageNumber.Remove(battleModel);
                    damageNumber = null;
                }

                var colorType = Singleton<BattleUIManager>.Instance.BattleEffect.GetColorTypeByRate(request.Rate);
                damageNumber = Singleton<BattleUIManager>.Instance.BattleEffect.CreateDamageNumber(battleModel, this, colorType, request.IsCritical, request.IsEffective, request.Value);
            }
        }

        /// <summary>
        /// Negative values are self-damage: the OwnDamage color plus a poison effect for AutoHeal
        /// or an own-damage effect for Heal. Zero and positive values show the Heal color and the
        /// recover effect.
        /// </summary>
        protected override void OnShowHeal(DamageRequest request)
        {
            if (battleModel != null)
            {
                if (damageNumber != null)
                {
                    damageNumber.Remove(battleModel);
                    damageNumber = null;
                }

                damageNumber = Singleton<BattleUIManager>.Instance.BattleEffect.CreateDamageNumber(battleModel, this, (request.Value < 0) ? BattleEffect.DamageColorType.OwnDamage : BattleEffect.DamageColorType.Heal, false, false, request.Value);
                if (request.Value < 0)
                {
                    switch (request.Type)
                    {
                        case DamageRequest.DamageType.AutoHeal:
                            this.battleModel.CreatePoisonEffect();
                            break;

                        case DamageRequest.DamageType.Heal:
                            this.battleModel.CreateOwnDamageEffect();
                            break;
                    }
                }
                else
                {
                    this.battleModel.CreateRecoverHealEffect();
                }
            }
        }

        /// <summary>
        /// Only negative heals react, with the Damage animation.
        /// </summary>
        protected override void OnGainHeal(int healValue, EffectObjectController effect)
        {
            if (healValue < 0)
            {
                SetAnimState(BattleModelAnim.AnimationType.Damage);
            }
        }

        /// <summary>
        /// Area-limited abilities are registered only when value_2 equals the current stage's
        /// area_id. A null list registers nothing.
        /// </summary>
        protected void RegisterAbilities(BattleAbility.IOwner owner, List<AbilityDetail> list)
        {
            if (list == null)
            {
                return;
            }
            foreach (var ability in list)
            {
                if (ability.IsAreaLimitedAbility() && ability.value_2 != Singleton<BattleUserState>.Instance.Constant.Stage.area_id)
                {
                    continue;
                }
                if (IsRegistrableAbility(ability))
                {
                    Singleton<BattleAbilityList>.Instance.AddAbility(owner, ability, this);
                }
            }
        }

        protected virtual bool IsRegistrableAbility(AbilityDetail ability)
        {
            return true;
        }

        protected virtual long GetAbilityID()
        {
            return charUnit.ability_id;
        }

        /// <summary>
        /// Creates the model at (x, 0, y) with this facing, then registers the HP-rate provider. It
        /// loads the attack attribute rows and attribute chip, registers the ability details for
        /// argument 1, and adds other permanent skills. Everything that uses battleModel depends on
        /// this running first.
        /// </summary>
        protected override void OnInitialize()
        {
            var pos = GetPos();
            var modelPos = new Vector3(pos.x, 0.0f, pos.y);
            battleModel = new BattleModel(charUnit, modelPos, GetModelScale(), IsLeftDirection());

            // バトルステートレート用
            this.remainHpRateProvider = new RemainedHpRateProvider(this);
            this.remainHpRateProvider.Initilize();

            // 属性
            var attrID = this.GetAttackAttribute();
            var attrListFromTable = App.Data.UnitAttribute.GetByKey(attrID);
            if (attrListFromTable == null)
            {
                // Logs when the attribute table has no entry for the key.
                Debug.LogError("UnitAttribute Table is not found : id " + attrID);
            }

            // Pick the rows whose vs_type is DamageRate and CriticalRate; List.Find leaves null
            // when none matches. GetAttackAttributeRate and GetCriticalAlleviationRate read them.
            this.attackAttr = attrListFromTable.Find((App.Model.UnitAttribute attr) => { return attr.vs_type == (int)App.Model.UnitAttribute.UnitAttributeType.DamageRate; });
            this.criticalAttr = attrListFromTable.Find((App.Model.UnitAttribute attr) => { return attr.vs_type == (int)App.Model.UnitAttribute.UnitAttributeType.CriticalRate; });

            GetBattleModel().CreateAttributeChip(attrID);

            // アビリティ登録
            var ability = App.Data.Ability.GetByKey(GetAbilityID());
            var owner = new UnitAbilityOwner(this);
            // アビリティ
            if (ability != null)
            {
                this.RegisterAbilities(owner, ability.GetAbilityDetail(1));
            }
            Singleton<BattleAbilityList>.Instance.SetupOtherPermanentSkills(this);
        }

        /// <summary>
        /// Abilities are checked after base initialization and before HP is reset.
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();
            Singleton<BattleAbilityList>.Instance.CheckAbilities();
            ResetHp();
        }

        /// <summary>
        /// Receives a completion callback. When set, the unit becomes removable only after the
        /// handler invokes that callback.
        /// </summary>
        Action<Action> afterDefeatAnimation;
        public void SetAfterDefeatAnimation(Action<Action> action)
        {
            afterDefeatAnimation = action;
        }

        protected bool IsSetAfterDefeatAnimation()
        {
            return (afterDefeatAnimation != null);
        }

        protected virtual BattleModelAnim.AnimationType GetDefeatAnimType()
        {
            return BattleModelAnim.AnimationType.Defeat;
        }

        /// <summary>
        /// Notifies ability owners and hides the attribute chip at once. The rest waits on
        /// BattleManager.FrameWaitCoroutine with 1. Then there are three paths: an already
        /// removable unit calls the skip hook; a unit not retreated plays the defeat animation; a
        /// retreated unit plays the retreat animation and effect. The last two end by setting
        /// isDieAnimCompleted, which gates IsRemovable.
        /// </summary>
        protected override void OnDefeat()
        {
            Singleton<BattleAbilityList>.Instance.NotifyCharacterDefeatToOwner(this);


            this.battleModel.SetAttributeVisible(false);


            // エフェクト終了して消える予定
            BattleManager.FrameWaitCoroutine(() =>
            {
                if (IsRemovable())
                {
                    OnDefeatAnimSkip();
                    return;
                }
                if (!IsRetreated())
                {
                    SetAnimState(GetDefeatAnimType(), 10, false, (type, eventType, length) =>
                    {
                        if (eventType == BattleModelAnim.AnimationEventType.Start)
                        {
                            OnDefeatAnimStart(length);
                        }
                        else
                        {
                            if (afterDefeatAnimation != null)
                            {
                                afterDefeatAnimation(() =>
                                {
                                    isDieAnimCompleted = true;
                                });
                            }
                            else
                            {
                                isDieAnimCompleted = true;
                            }
                        }
                    });
                }
                else
                {
                    ResetAnimState();
                    RetreatAnimation(() =>
                    {
                        isDieAnimCompleted = true;
                    });
                }
            }, 1);
        }

        private bool isDieAnimCompleted = false;


        /// <summary>
        /// DefeatSelf abilities are activated and checked before the defeat itself is processed.
        /// </summary>
        protected override void OnPreDefeat()
        {
            Singleton<BattleAbilityList>.Instance.ActivateAbility(this, AbilityDetail.ConditionType.DefeatSelf);
            Singleton<BattleAbilityList>.Instance.CheckAbilities();
        }

        protected virtual void OnDefeatAnimStart(float length)
        {
        }

        protected virtual void OnDefeatAnimSkip()
        {
        }

        /// <summary>
        /// Plays StepBack at priority 10 with bBackToIdle true. Start calls OnRetreatAnimStart and
        /// any other event calls OnRetreatAnimComplete with the callback.
        /// </summary>
        protected void RetreatAnimation(Action callback)
        {
            SetAnimState(BattleModelAnim.AnimationType.StepBack, 10, true, (type, eventType, length) =>
            {
                if (eventType == BattleModelAnim.AnimationEventType.Start)
                {
                    OnRetreatAnimStart(length);
                }
                else
                {
                    OnRetreatAnimComplete(callback);
                }
            });
        }

        protected virtual void OnRetreatAnimStart(float length)
        {

        }

        /// <summary>
        /// The retreat effect plays at the model's position and scale and is handed the callback.
        /// </summary>
        protected virtual void OnRetreatAnimComplete(Action callback)
        {
            Singleton<BattleUIManager>.Instance.BattleEffect.PlayRetreatEffect(this.GetBattleModel().GetPos(), this.GetBattleModel().GetScaleVector(), callback);
        }


        /// <summary>
        /// A defeated unit stays in play until its defeat or retreat sequence sets
        /// isDieAnimCompleted.
        /// </summary>
        public override bool IsRemovable()
        {
            return base.IsRemovable() && isDieAnimCompleted;
        }

        protected override void OnPostDefeat()
        {
        }

        /// <summary>
        /// The order matters: release the provider, unsubscribe every ability handler, remove the
        /// damage number while the model still exists, then destroy the model. After this,
        /// model-dependent calls cannot run.
        /// </summary>
        protected override void OnRelease()
        {
            this.remainHpRateProvider.Release();
            this.remainHpRateProvider = null;

            // Abilityの初期化タイミング外れによる対策
            if (OnAbilityChanged != null)
            {
                // Iterates a snapshot from GetInvocationList, so unsubscribing inside the loop
                // does not disturb it.
                Delegate[] delegates = OnAbilityChanged.GetInvocationList();  // デリゲートのリストを取得
                int num = delegates.Length;            // デリゲートの個数を取得
                for (int j = 0; j < num; j++)
                {
                    OnAbilityChanged -= (AbilityEventHandler)delegates[j];                // デリゲートを削除
                }
            }

            if (damageNumber != null)
            {
                damageNumber.Remove(battleModel);
                damageNumber = null;
            }
            this.battleModel.Destory();
            this.battleModel = null;
        }

        /// <summary>
        /// Rows are indexed by BattleRange and columns by 1 - chipLine % 2, so even lines use the
        /// second column. Example: range index 0 on an even line gives 2 for characters and 3 for
        /// carriers.
        /// </summary>
        static int[,] SearchableCharacterLength = new int[,] { { 1, 2 }, { 3, 4 }, { 5, 6 }, };
        static int[,] SearchableCarrierLength = new int[,] { { 2, 3 }, { 4, 5 }, { 6, 7 }, };

        public bool SearchForCharacter(int indexX)
        {
            return Search(indexX, SearchableCharacterLength);
        }

        public bool SearchForCarrier(int indexX)
        {
            return Search(indexX, SearchableCarrierLength);
        }

        public int GetCharacterSearchableLength()
        {
            return GetSearchableLength(SearchableCharacterLength);
        }

        /// <summary>
        /// Facing left, a column qualifies when at or beyond own index minus the table value.
        /// Example: own index 10, range 1, odd line gives limit 7, so 8 passes and 6 fails. Facing
        /// right, the limit is own index plus the value and the test is &lt;=.
        /// </summary>
        private bool Search(int indexX, int[,] searchableLength)
        {
            var length = GetSearchableLength(searchableLength);
            return IsLeftDirection() ? indexX >= length : indexX <= length;
        }

        private int GetSearchableLength(int[,] searchableLength)
        {
            var range = charUnit.BattleRangeByStyle();
            var indexes = BattleIndexes.CreateFrom(GetPos());
            return (IsLeftDirection() ? indexes.IndexX - searchableLength[(int)range, 1 - (chipLine % 2)] : indexes.IndexX + searchableLength[(int)range, 1 - (chipLine % 2)]);
        }

        /// <summary>
        /// Indexed by BattleRange in GetAttackLength: 1, 3 and 5 columns for its three entries.
        /// </summary>
        static readonly int[] rangeAttackOffset = { 1, 3, 5 };
        protected void SetDefenseCoolTime(float coolTime)
        {
            defenseCoolTime = coolTime;
        }

        public int GetSeriesId()
        {
            return charUnit.series_id;
        }

        public int GetRarity()
        {
            return charUnit.rarity;
        }

        public bool IsVisible()
        {
            if(battleModel == null)
            {
                return false;
            }
            return battleModel.IsVisible();
        }

        #region BattleDamageContext.IAttacable

        public virtual BattleAbility.OwnerTag GetAbilityOwnerTag()
        {
            return BattleAbility.OwnerTag.User;
        }

        public virtual long GetAbilityOwnerTagId()
        {
            return charUnit.id;
        }

        /// <summary>
        /// Throws; a subclass must override it before this unit is used as an attacker.
        /// </summary>
        public virtual int GetCriticalRate()
        {
            throw new System.NotImplementedException();
        }

        public virtual int GetAttackPower()
        {
            throw new System.NotImplementedException();
        }

        public virtual int GetAttackWeight()
        {
            return GetWeight();
        }

        public virtual SpecialSkill GetSpecialSkill()
        {
            return null;
        }

        private App.Model.UnitAttribute attackAttr = null;
        private App.Model.UnitAttribute criticalAttr = null;

        /// <summary>
        /// Divides the table value by 10000. Example: 12000 gives 1.2.
        /// </summary>
        public virtual float GetAttackAttributeRate(int attr)
        {
            return App.Model.UnitAttribute.GetAttributeValue(this.attackAttr, attr) / 10000.0f;
        }

        public virtual int GetAttackAttribute()
        {
            return charUnit.attribute;
        }

        /// <summary>
        /// Scales only special-attack damage from a unit with a skill, starting at 100%. Each
        /// SpecialSkillUp subtype is added only when the skill's attack_range and attack_target
        /// match, and attack_range 4 selects only the random-target case. Example: base 1000 with
        /// All +20 and single-target +30 at attack_target 1 gives 1500. The rate floors at 0
        /// percent.
        /// </summary>
        public virtual int GetBaseDamageRate(int baseDamage, BattleDamageContext context)
        {
            if (context.GetDamageType() == BattleDamageContext.DamageType.SpecialAttack)
            {
                var skill = GetSpecialSkill();
                if (skill != null)
                {
                    var rate = 100.0f;
                    foreach (var type in SpecialSkillUpUniqueTypeList)
                    {
                        switch ((TypeInfoSpecialSkillUp.SubType)type.SubType)
                        {
                            case TypeInfoSpecialSkillUp.SubType.All:
                                // Conditions are tested before GetBufValue, so non-matching buffs
                                // are not read and therefore not consumed.
                                rate += GetBufValue(type);
                                break;

                            case TypeInfoSpecialSkillUp.SubType.AttackSingleTarget:
                                if ((skill.attack_range != 4) && (skill.attack_target == 1))
                                {
                                    rate += GetBufValue(type);
                                }
                                break;

                            case TypeInfoSpecialSkillUp.SubType.AttackAllTarget:
                                if ((skill.attack_range != 4) && (skill.attack_target == 0))
                                {
                                    rate += GetBufValue(type);
                                }
                                break;

                            case TypeInfoSpecialSkillUp.SubType.AttackRandomTarget:
                                if (skill.attack_range == 4)
                                {
                                    rate += GetBufValue(type);
                                }
                                break;

                            case TypeInfoSpecialSkillUp.SubType.Attack2Target:
                                if ((skill.attack_range != 4) && (skill.attack_target == 2))
                                {
                                    rate += GetBufValue(type);
                                }
                                break;

                            case TypeInfoSpecialSkillUp.SubType.Attack3Target:
                                if ((skill.attack_range != 4) && (skill.attack_target == 3))
                                {
                                    rate += GetBufValue(type);
                                }
                                break;

                            case TypeInfoSpecialSkillUp.SubType.Attack5Target:
                                if ((skill.attack_range != 4) && (skill.attack_target == 5))
                                {
                                    rate += GetBufValue(type);
                                }
                                break;

                            case TypeInfoSpecialSkillUp.SubType.Attack7Target:
                                if ((skill.attack_range != 4) && (skill.attack_target == 7))
                                {
                                    rate += GetBufValue(type);
                                }
                                break;
                        }
                    }
                    return Mathf.FloorToInt(baseDamage * Mathf.Max(0.0f, rate) / 100.0f);
                }
            }
            return baseDamage;
        }

        public virtual int GetEffectiveValue(BattleAbility.UniqueType uniqueType)
        {
            return GetBufValue(uniqueType);
        }

        #endregion

        #region BattleDamageContext.IAttackable

        /// <summary>
        /// Throws; a subclass must override it before this unit takes computed damage.
        /// </summary>
        public override int GetDefensePower()
        {
            throw new System.NotImplementedException();
        }

        public override int GetDefenseWeight()
        {
            return GetWeight();
        }

        /// <summary>
        /// Same 10000 scaling as GetAttackAttributeRate, applied to the CriticalRate row.
        /// </summary>
        public override float GetCriticalAlleviationRate(int attr)
        {
            return App.Model.UnitAttribute.GetAttributeValue(this.criticalAttr, attr) / 10000.0f;
        }

        public override int GetDefenseAttribute()
        {
            return charUnit.attribute;
        }

        /// <summary>
        /// Starts at 1.0 and subtracts each DamageDown percentage; NormalAttackOnly applies only to
        /// Normal damage. Example: 20 and 15 give 0.65. The result never goes below 0.
        /// </summary>
        public override float GetDamageDownRate(BattleDamageContext context)
        {
            var value = 1.0f;
            foreach (var type in DamageDownUniqueTypeList)
            {
                if (type.Type == AbilityDetail.Type.DamageDown)
                {
                    switch ((TypeInfoDamageDown.SubType)type.SubType)
                    {
                        case TypeInfoDamageDown.SubType.None:
                            value -= GetBufValue(type) / 100.0f;
                            break;

                        case TypeInfoDamageDown.SubType.NormalAttackOnly:
                            if ((context.GetDamageType() == BattleDamageContext.DamageType.Normal))
                            {
                                value -= GetBufValue(type) / 100.0f;
                            }
                            break;
                    }
                }
            }
            value = Mathf.Max(value, 0.0f);
            return value;
        }

        /// <summary>
        /// Every check tests this unit, as the damaged side: its style, its defense attribute, its
        /// stun, knockback, recovery and buff state. A match returns (100 + value) / 100, for
        /// example 25 gives 1.25. Any other type or unmatched subtype falls back to the base class.
        /// </summary>
        public override float GetEffectiveDamageUpRate(BattleAbility.UniqueType uniqueType, int value, BattleDamageContext context)
        {
            if (uniqueType.Type == AbilityDetail.Type.AttackDamageUp)
            {
                Func<bool> checkFunc = null;

                switch ((TypeInfoAttackDamageUp.SubType)uniqueType.SubType)
                {
                    case TypeInfoAttackDamageUp.SubType.None:
                        {
                            checkFunc = () =>
                            {
                                return true;
                            };
                        }
                        break;

                    case TypeInfoAttackDamageUp.SubType.TargetBattleStyle:
                        {
                            checkFunc = () =>
                            {
                                return GetStyle() == (App.Model.Unit.BattleStyle)uniqueType.SubTypeValue;
                            };
                        }
                        break;

                    case TypeInfoAttackDamageUp.SubType.TargetAttribute:
                        {

                            checkFunc = () =>
                            {
                                return GetDefenseAttribute() == uniqueType.SubTypeValue;
                            };
                        }
                        break;

                    case TypeInfoAttackDamageUp.SubType.TargetAffectedState:
                        {
                            switch ((TypeInfoAttackDamageUp.SubTypeValueTargetAffectedState)uniqueType.SubTypeValue)
                            {
                                case TypeInfoAttackDamageUp.SubTypeValueTargetAffectedState.None:
                                    {
                                        checkFunc = () =>
                                        {
                                            return true;
                                        };
                                    }
                                    break;

                                case TypeInfoAttackDamageUp.SubTypeValueTargetAffectedState.Stun:
                                    {
                                        checkFunc = () =>
                                        {
                                            return IsStunned();
                                        };
                                    }
                                    break;

                                case TypeInfoAttackDamageUp.SubTypeValueTargetAffectedState.KnockBack:
                                    {
                                        checkFunc = () =>
                                        {
                                            return IsKnockBack();
                                        };
                                    }
                                    break;

                                case TypeInfoAttackDamageUp.SubTypeValueTargetAffectedState.AutoRecover:
                                    {
                                        checkFunc = () =>
                                        {
                                            return IsHpRecovery(true);
                                        };
                                    }
                                    break;

                                case TypeInfoAttackDamageUp.SubTypeValueTargetAffectedState.Poison:
                                    {
                                        checkFunc = () =>
                                        {
                                            return IsHpRecovery(false);
                                        };
                                    }
                                    break;

                                case TypeInfoAttackDamageUp.SubTypeValueTargetAffectedState.Buf:
                                    {
                                        checkFunc = () =>
                                        {
                                            return IsBufState(AbilityDetail.BufType.Buf);
                                        };
                                    }
                                    break;

                                case TypeInfoAttackDamageUp.SubTypeValueTargetAffectedState.Debuf:
                                    {
                                        checkFunc = () =>
                                        {
                                            return IsBufState(AbilityDetail.BufType.Debuf);
                                        };
                                    }
                                    break;
                            }
                        }
                        break;

                    case TypeInfoAttackDamageUp.SubType.NormalAttackOnly:
                        {
                            checkFunc = () =>
                            {
                                return (context.GetDamageType() == BattleDamageContext.DamageType.Normal);
                            };
                        }
                        break;
                }

                if (checkFunc != null && checkFunc())
                {
                    return (100 + value) / 100.0f;
                }
            }
            return base.GetEffectiveDamageUpRate(uniqueType, value, context);
        }

        #endregion

        #region BattleAbility.IOwner

        /// <summary>
        /// Per unique type, the list of active ability instances sorted by priority. A second
        /// instance from the same source ability is chained behind the first with SetNext instead
        /// of being added.
        /// </summary>
        private Dictionary<BattleAbility.UniqueType, List<IBattleAbilityInstance>> bufMap;
        /// <summary>
        /// Time left until the next tick for each HpAutoRecovery instance present in bufMap.
        /// </summary>
        private Dictionary<IBattleAbilityInstance, float> autoHealTimeMap;

        /// <summary>
        /// Sorts by descending TotalPriority. The comparer never returns 0, so equal priorities get
        /// no stable order.
        /// </summary>
        private void SortBufMap(BattleAbility.UniqueType uniqueType)
        {
            var list = this.bufMap[uniqueType];

            // 優先順位に並び変える
            list.Sort((objA, objB) =>
            {
                if (objA.TotalPriority() > objB.TotalPriority())
                {
                    return -1;
                }
                return 1;
            });
        }

        /// <summary>
        /// Shows the status effect, clears buffs and debuffs for ClearBufDebuf, and applies
        /// one-time heals immediately. Continuous abilities are stored in bufMap, and a same-source
        /// instance is chained instead of added. Others are consumed at once. The change event is
        /// then raised and the counter manager updated.
        /// </summary>
        public virtual void OnAttachAbility(IBattleAbilityInstance ability)
        {
            if (battleModel == null)
            {
                Debug.LogWarning("battle model is disposed.");
            }
            // スキル演出登録(状態異常のみ)
            var EffectId = ability.GetSrcAbility().EffectId;
            if (EffectId != AbilityDetail.EffectId.NoEffect)
            {
                battleModel.AddStatusBufEffect(ability, EffectId);
            }
            if (ability.GetSrcAbility().GetUniqueType.Type == AbilityDetail.Type.ClearBufDebuf)
            {
                Singleton<BattleAbilityList>.Instance.RemoveInstancesClearBufDebuf(this, ability);
            }
            if (ability.GetSrcAbility().GetUniqueType.Equals(new BattleAbility.UniqueType(AbilityDetail.Type.HpRateRecovery))
                || ability.GetSrcAbility().GetUniqueType.Equals(new BattleAbility.UniqueType(AbilityDetail.Type.FixedHpRecovery)))
            {
                SetHealPoint(ability);
            }
            if (ability.GetSrcAbility().IsContinuousEffect())
            {
                if (!this.bufMap.ContainsKey(ability.GetSrcAbility().GetUniqueType))
                {
                    this.bufMap.Add(ability.GetSrcAbility().GetUniqueType, new List<IBattleAbilityInstance>());
                }
                var list = this.bufMap[ability.GetSrcAbility().GetUniqueType];

                // 先に入った中で最優先値(現状は数値比較)と同一アビリティで比較する
                var first = list.Find((obj) =>
                {
                    return obj.GetSrcAbility() == ability.GetSrcAbility();
                });
                if (first != null)
                {
                    first.SetNext(ability);
                }
                else
                {
                    list.Add(ability);
                    if (ability.GetSrcAbility().GetUniqueType.Equals(new BattleAbility.UniqueType(AbilityDetail.Type.HpAutoRecovery)))
                    {
                        // The timer starts at the full SecondValue interval, so the first tick
                        // waits one interval.
                        this.autoHealTimeMap.Add(ability, (float)ability.GetSrcAbility().SecondValue);
                    }
                }
                // 優先順位に並び変える
                SortBufMap(ability.GetSrcAbility().GetUniqueType);
            }
            else
            {
                ability.Consume();
            }

            // Abilityの初期化タイミング外れによる対策
            if (OnAbilityChanged != null)
            {
                OnAbilityChanged(this, ability, true);
            }

            //カウンター判定
            counterAbilityMgr.Add(ability);
        }

        /// <summary>
        /// When the detached instance is the list head, the head is removed and its next instance,
        /// if any, is added with a fresh heal timer. A chained instance is removed through the head
        /// with find.Remove. The event and counter manager update follow.
        /// </summary>
        public virtual void OnDetachAbility(IBattleAbilityInstance ability)
        {
            // スキル演出登録(状態異常のみ)
            if (battleModel != null)
            {
                battleModel.RemoveStatusBufEffect(ability);
            }
            else
            {
                UnityEngine.Debug.LogError("[" + GetName() + "] battleModel is null. Defeat[" + IsDefeat() + "] Remove[" + IsRemoved() + "] " + ability.ToString());
            }

            if (this.bufMap.ContainsKey(ability.GetSrcAbility().GetUniqueType))
            {
                var list = this.bufMap[ability.GetSrcAbility().GetUniqueType];
                if (list == null)
                {
                    UnityEngine.Debug.LogError("[" + GetName() + "] list is null. Defeat[" + IsDefeat() + "] Remove[" + IsRemoved() + "]" + ability.ToString());
                }
                var find = list.Find((obj) =>
                {
                    return obj.GetSrcAbility() == ability.GetSrcAbility();
                });
                if (find != null)
                {
                    if (find == ability)
                    {
                        list.Remove(find);
                        if (find.GetSrcAbility().GetUniqueType.Equals(new BattleAbility.UniqueType(AbilityDetail.Type.HpAutoRecovery)))
                        {
                            this.autoHealTimeMap.Remove(find);
                        }
                        if (find.GetNext() != null)
                        {
                            list.Add(find.GetNext());
                            if (find.GetSrcAbility().GetUniqueType.Equals(new BattleAbility.UniqueType(AbilityDetail.Type.HpAutoRecovery)))
                            {
                                this.autoHealTimeMap.Add(find.GetNext(), (float)find.GetNext().GetSrcAbility().SecondValue);
                            }
                        }
                    }
                    else
                    {
                        find.Remove(ability);
                    }
                }
                // 優先順位に並び変える
                SortBufMap(ability.GetSrcAbility().GetUniqueType);
            }

            // Abilityの初期化タイミング外れによる対策
            if (OnAbilityChanged != null)
            {
                OnAbilityChanged(this, ability, false);
            }

            //カウンター判定
            counterAbilityMgr.Remove(ability);
        }

        /// <summary>
        /// Every read calls Consume, so callers read once and keep the value, as KnockBacked and
        /// Stun do. If any instance uses UseMaxEffect, only the top-priority value is returned and
        /// consumed. Otherwise all values are summed and each instance consumed. Example: additive
        /// +10 and +15 give 25. An absent or empty type gives 0.
        /// </summary>
        protected int GetBufValue(BattleAbility.UniqueType uniqueType)
        {
            if (!this.bufMap.ContainsKey(uniqueType))
            {
                return 0;
            }
            var list = this.bufMap[uniqueType];

            if (list.Count == 0)
            {
                return 0;
            }

            // 優先順位に並び変える
            SortBufMap(uniqueType);

            var overlapType = list.Find((obj) =>
            {
                return obj.GetSrcAbility().OverlapAddition == AbilityDetail.OverlapAddition.UseMaxEffect;
            });

            if (overlapType != null)
            {
                //足してから消費する対策
                var total = list[0].TotalValue();
                list[0].Consume();
                return total;
            }
            else
            {
                int total = 0;
                list.ForEach((obj) =>
                {
                    total += obj.TotalValue();
                    obj.Consume();
                });
                return total;
            }
        }

        /// <summary>
        /// Treats the buff as a percentage bonus. Example: base 200 with +25 gives 250. Buffs at
        /// -100 or below give 0.
        /// </summary>
        public int AddBufValue(BattleAbility.UniqueType uniqueType, int baseValue)
        {
            var value = Mathf.Max(0, 100 + GetBufValue(uniqueType));
            return Mathf.FloorToInt(baseValue * value / 100.0f);
        }

        public float AddBufValue(BattleAbility.UniqueType uniqueType, float baseValue)
        {
            var value = Mathf.Max(0, 100 + GetBufValue(uniqueType));
            return baseValue * value / 100.0f;
        }

        /// <summary>
        /// Treats the buff as a percentage reduction. Example: 2.0 with 30 gives 1.4. Buffs of 100
        /// or more give 0, and negative buffs increase the value.
        /// </summary>
        public int SubBufValue(BattleAbility.UniqueType uniqueType, int baseValue)
        {
            var value = Mathf.Max(0, 100 - GetBufValue(uniqueType));
            return Mathf.FloorToInt(baseValue * value / 100.0f);
        }

        public float SubBufValue(BattleAbility.UniqueType uniqueType, float baseValue)
        {
            var value = Mathf.Max(0, 100 - GetBufValue(uniqueType));
            return baseValue * value / 100.0f;
        }

        /// <summary>
        /// True when any stored instance in any list has the given buff type; None is always false.
        /// </summary>
        public bool IsBufState(AbilityDetail.BufType bufType)
        {
            if (bufType == AbilityDetail.BufType.None)
            {
                return false;
            }
            foreach (var pair in this.bufMap)
            {
                for (int i = 0; i < pair.Value.Count; ++i)
                {
                    if (pair.Value[i].GetSrcAbility().GetBufType == bufType)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Each instance's timer drops by elapsedTime. When it falls below epsilon, the unit heals
        /// maxHp * value / 100 with integer division and the timer resets to SecondValue. Example:
        /// max HP 1234 at 5 heals 61. Negative values drain HP and show as poison. At most one tick
        /// per instance happens per call.
        /// </summary>
        private void HpRecovery(float elapsedTime)
        {
            if (autoHealTimeMap.Count == 0)
            {
                return;
            }
            // ループ中に処理を入れることがあるのでとりあえずコピーする
            var keyArray = new List<IBattleAbilityInstance>(autoHealTimeMap.Keys);
            foreach (var ability in keyArray)
            {
                autoHealTimeMap[ability] -= elapsedTime;
                if (autoHealTimeMap[ability] < Mathf.Epsilon)
                {
                    var heal = GetMaxHp() * ability.TotalValue() / 100;
                    SetHeal(heal, HealType.AutoHeal);
                    autoHealTimeMap[ability] = (float)ability.GetSrcAbility().SecondValue;
                }
            }
        }

        /// <summary>
        /// HpRateRecovery heals a percentage of max HP, for example 10 of 1200 gives 120.
        /// FixedHpRecovery heals the raw value.
        /// </summary>
        public void SetHealPoint(IBattleAbilityInstance ability)
        {
            if (ability.GetSrcAbility().GetUniqueType.Type == AbilityDetail.Type.HpRateRecovery)
            {
                var heal = GetMaxHp() * ability.TotalValue() / 100;
                SetHeal(heal, HealType.Heal);
            }
            else if (ability.GetSrcAbility().GetUniqueType.Type == AbilityDetail.Type.FixedHpRecovery)
            {
                SetHeal(ability.TotalValue(), HealType.Heal);
            }
        }

        /// <summary>
        /// With true, reports any auto-recovery instance with a positive value; with false, any
        /// with a negative value (poison).
        /// </summary>
        public bool IsHpRecovery(bool type)
        {
            if (autoHealTimeMap.Count == 0)
            {
                return false;
            }
            // ループ中に処理を入れることがあるのでとりあえずコピーする
            var keyArray = new List<IBattleAbilityInstance>(autoHealTimeMap.Keys);
            for (var i = 0; i < keyArray.Count; ++i)
            {
                if (type && keyArray[i].TotalValue() > 0)
                {
                    return true;
                }
                else if (!type && keyArray[i].TotalValue() < 0)
                {
                    return true;
                }
            }
            return false;
        }

        #endregion

        /// <summary>
        /// Example: tag 2 and formation 5 give 205. Distinct only while formation numbers stay
        /// below 100.
        /// </summary>
        public int GetUnitInstanceID()
        {
            int tag = this.GetTag();
            int index = this.FormationNumber;
            return tag * 100 + index;
        }

        public long GetResourceUnitID()
        {
            return this.charUnit.resource_unit_id;
        }

        /// <summary>
        /// Switches only the model's color between the enable and disable tints.
        /// </summary>
        public override void SetEnable(bool bEnable)
        {
            if (bEnable)
            {
                battleModel.SetEnableColor();
            }
            else
            {
                battleModel.SetDisableColor();
            }
        }

        /// <summary>
        /// Every damage-up type offered to CalcEffectiveDamage when this unit is hit: rival, lesser
        /// and boss bonuses, plus AttackDamageUp for each battle style, attributes 0 through 6,
        /// each affected state, and normal attacks only.
        /// </summary>
        static readonly List<BattleAbility.UniqueType> DamageUpUniqueTypeList = new List<BattleAbility.UniqueType>()
        {
            new BattleAbility.UniqueType(AbilityDetail.Type.RivalDamageUp),
            new BattleAbility.UniqueType(AbilityDetail.Type.LesserDamageUp),
            new BattleAbility.UniqueType(AbilityDetail.Type.BossDamageUp),
            new BattleAbility.UniqueType(AbilityDetail.Type.AttackDamageUp, (int)TypeInfoAttackDamageUp.SubType.None),
            new BattleAbility.UniqueType(AbilityDetail.Type.AttackDamageUp, (int)TypeInfoAttackDamageUp.SubType.TargetBattleStyle, (int)App.Model.Unit.BattleStyle.Shooter),
            new BattleAbility.UniqueType(AbilityDetail.Type.AttackDamageUp, (int)TypeInfoAttackDamageUp.SubType.TargetBattleStyle, (int)App.Model.Unit.BattleStyle.Atk),
            new BattleAbility.UniqueType(AbilityDetail.Type.AttackDamageUp, (int)TypeInfoAttackDamageUp.SubType.TargetBattleStyle, (int)App.Model.Unit.BattleStyle.Def),
            new BattleAbility.UniqueType(AbilityDetail.Type.AttackDamageUp, (int)TypeInfoAttackDamageUp.SubType.TargetBattleStyle, (int)App.Model.Unit.BattleStyle.Balance),
            new BattleAbility.UniqueType(AbilityDetail.Type.AttackDamageUp, (int)TypeInfoAttackDamageUp.SubType.TargetBattleStyle, (int)App.Model.Unit.BattleStyle.None),
            new BattleAbility.UniqueType(AbilityDetail.Type.AttackDamageUp, (int)TypeInfoAttackDamageUp.SubType.TargetAttribute, 0),
            new BattleAbility.UniqueType(AbilityDetail.Type.AttackDamageUp, (int)TypeInfoAttackDamageUp.SubType.TargetAttribute, 1),
            new BattleAbility.UniqueType(AbilityDetail.Type.AttackDamageUp, (int)TypeInfoAttackDamageUp.SubType.TargetAttribute, 2),
            new BattleAbility.UniqueType(AbilityDetail.Type.AttackDamageUp, (int)TypeInfoAttackDamageUp.SubType.TargetAttribute, 3),
            new BattleAbility.UniqueType(AbilityDetail.Type.AttackDamageUp, (int)TypeInfoAttackDamageUp.SubType.TargetAttribute, 4),
            new BattleAbility.UniqueType(AbilityDetail.Type.AttackDamageUp, (int)TypeInfoAttackDamageUp.SubType.TargetAttribute, 5),
            new BattleAbility.UniqueType(AbilityDetail.Type.AttackDamageUp, (int)TypeInfoAttackDamageUp.SubType.TargetAttribute, 6),
            new BattleAbility.UniqueType(AbilityDetail.Type.AttackDamageUp, (int)TypeInfoAttackDamageUp.SubType.TargetAffectedState, (int)TypeInfoAttackDamageUp.SubTypeValueTargetAffectedState.None),
            new BattleAbility.UniqueType(AbilityDetail.Type.AttackDamageUp, (int)TypeInfoAttackDamageUp.SubType.TargetAffectedState, (int)TypeInfoAttackDamageUp.SubTypeValueTargetAffectedState.Stun),
            new BattleAbility.UniqueType(AbilityDetail.Type.AttackDamageUp, (int)TypeInfoAttackDamageUp.SubType.TargetAffectedState, (int)TypeInfoAttackDamageUp.SubTypeValueTargetAffectedState.KnockBack),
            new BattleAbility.UniqueType(AbilityDetail.Type.AttackDamageUp, (int)TypeInfoAttackDamageUp.SubType.TargetAffectedState, (int)TypeInfoAttackDamageUp.SubTypeValueTargetAffectedState.AutoRecover),
            new BattleAbility.UniqueType(AbilityDetail.Type.AttackDamageUp, (int)TypeInfoAttackDamageUp.SubType.TargetAffectedState, (int)TypeInfoAttackDamageUp.SubTypeValueTargetAffectedState.Poison),
            new BattleAbility.UniqueType(AbilityDetail.Type.AttackDamageUp, (int)TypeInfoAttackDamageUp.SubType.TargetAffectedState, (int)TypeInfoAttackDamageUp.SubTypeValueTargetAffectedState.Buf),
            new BattleAbility.UniqueType(AbilityDetail.Type.AttackDamageUp, (int)TypeInfoAttackDamageUp.SubType.TargetAffectedState, (int)TypeInfoAttackDamageUp.SubTypeValueTargetAffectedState.Debuf),
            new BattleAbility.UniqueType(AbilityDetail.Type.AttackDamageUp, (int)TypeInfoAttackDamageUp.SubType.NormalAttackOnly),
        };

        /// <summary>
        /// The two DamageDown subtypes read by GetDamageDownRate.
        /// </summary>
        static readonly List<BattleAbility.UniqueType> DamageDownUniqueTypeList = new List<BattleAbility.UniqueType>()
        {
            new BattleAbility.UniqueType(AbilityDetail.Type.DamageDown, (int)TypeInfoDamageDown.SubType.None),
            new BattleAbility.UniqueType(AbilityDetail.Type.DamageDown, (int)TypeInfoDamageDown.SubType.NormalAttackOnly),
        };

        /// <summary>
        /// The SpecialSkillUp subtypes iterated by GetBaseDamageRate, one per target pattern.
        /// </summary>
        static readonly List<BattleAbility.UniqueType> SpecialSkillUpUniqueTypeList = new List<BattleAbility.UniqueType>()
        {
            new BattleAbility.UniqueType(AbilityDetail.Type.SpecialSkillUp, (int)TypeInfoSpecialSkillUp.SubType.All),
            new BattleAbility.UniqueType(AbilityDetail.Type.SpecialSkillUp, (int)TypeInfoSpecialSkillUp.SubType.AttackSingleTarget),
            new BattleAbility.UniqueType(AbilityDetail.Type.SpecialSkillUp, (int)TypeInfoSpecialSkillUp.SubType.AttackAllTarget),
            new BattleAbility.UniqueType(AbilityDetail.Type.SpecialSkillUp, (int)TypeInfoSpecialSkillUp.SubType.AttackRandomTarget),
            new BattleAbility.UniqueType(AbilityDetail.Type.SpecialSkillUp, (int)TypeInfoSpecialSkillUp.SubType.Attack2Target),
            new BattleAbility.UniqueType(AbilityDetail.Type.SpecialSkillUp, (int)TypeInfoSpecialSkillUp.SubType.Attack3Target),
            new BattleAbility.UniqueType(AbilityDetail.Type.SpecialSkillUp, (int)TypeInfoSpecialSkillUp.SubType.Attack5Target),
            new BattleAbility.UniqueType(AbilityDetail.Type.SpecialSkillUp, (int)TypeInfoSpecialSkillUp.SubType.Attack7Target),
        };

        /// <summary>
        /// Created in the constructor; OnAttachAbility adds to it and OnDetachAbility removes from
        /// it.
        /// </summary>
        private CounterAbilityManager counterAbilityMgr;

    }
}
