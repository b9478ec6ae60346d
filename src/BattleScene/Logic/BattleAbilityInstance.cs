/*
 * Represents one ability applied to a target character, linked into a singly linked chain with
 * other instances that share the same source ability. Activate runs the subclass hook, attaches
 * the instance to the target and marks it active, and Terminate reverses this only while it is
 * active. Consume, TotalValue and TotalPriority are called on the head of a chain and pass along
 * it through next. Save data holds the ability key and the target's instance id, plus any fields a
 * subclass adds in OnWrite; Read reports success without reading anything.
 */
using App.Model;
using Detail = App.Model.AbilityDetail;
using UnityEngine;

namespace BattleScene.Logic
{
    public class BattleAbilityInstance : IBattleAbilityInstance, IBattleSaveDataReadWriter
    {
        public BattleAbility SrcAbility {get;private set;}
        public Character Target {get;private set;}
        
        public BattleAbilityInstance(BattleAbility ability, Character target) {
            this.SrcAbility = ability;
            this.Target = target;
            // A new instance starts as the tail of its own chain; SetNext links more instances
            // after it.
            this.next = null;
        }
        
        private IBattleAbilityInstance next;
        private bool bActive;

        /// <summary>
        /// bActive is set only after the target has been told of the attach, and Terminate checks
        /// it, so the detach happens at most once per activation.
        /// </summary>
        public void Activate()
        {
            this.OnActivate();
            this.Target.OnAttachAbility(this);
            this.bActive = true;
        }
        
        protected virtual void OnActivate() { }
        /// <summary>
        /// The base defaults report not available and already terminated; subclasses override both.
        /// </summary>
        public virtual bool IsAvailable() { return false; }
        public virtual bool IsTerminated() { return true; }
        public bool IsTargetLost() { return (this.Target == null || this.Target.IsDefeat() || this.Target.IsRemovable()); }
        
        public void Terminate()
        {
            if (this.bActive)
            {
                this.OnTerminate();
                this.Target.OnDetachAbility(this);
                this.bActive = false;
            }
        }
        
        protected virtual void OnTerminate() { }

        #region Consume
        /// <summary>
        /// The hook runs on this instance before the call is forwarded, so consuming the head
        /// consumes every linked instance in order.
        /// </summary>
        public void Consume()
        {
            OnConsume();
            
            if (next != null) {
                this.next.Consume();
            }
        }
        
        protected virtual void OnConsume() {}
        
        #endregion

        #region Ability Chain
        public BattleAbility GetSrcAbility()
        {
            return this.SrcAbility;
        }

        /// <summary>
        /// Appends at the tail by recursing down the chain. A different source ability only logs an
        /// error; the instance is still linked.
        /// </summary>
        public void SetNext(IBattleAbilityInstance nextInstance)
        {
            if (this.SrcAbility != nextInstance.GetSrcAbility())
            {
                Debug.LogError("other instance is chained.");
            }

            if (this.next != null) {
                this.next.SetNext(nextInstance);
            }
            else {
                this.next = nextInstance;
            }
        }

        public IBattleAbilityInstance GetNext()
        {
            return this.next;
        }

        /// <summary>
        /// Unlinks only the direct successor of this instance. Deeper instances and the head itself
        /// are not reached by this call.
        /// </summary>
        public void Remove(IBattleAbilityInstance remove)
        {
            if (this.next != null && this.next == remove)
            {
                this.next = remove.GetNext();
            }
        }

        /// <summary>
        /// With IsOverlapSelf, values add up along the chain: three linked instances of value 10
        /// give 30. Without it only the head counts, giving 10.
        /// </summary>
        public int TotalValue()
        {
            if (this.next == null || false == SrcAbility.IsOverlapSelf)
                {
                    return GetValue();
                }
                else
                {
                    return GetValue() + next.TotalValue();
                }
        }
        /// <summary>
        /// FirstValue is scaled by the state rate when a rate id is set, then floored: FirstValue
        /// 50 at rate 1.5 gives 75, at rate 0.33 gives 16. Target must implement the owner
        /// interface or the cast throws.
        /// </summary>
        private int GetValue() {
            int value = SrcAbility.FirstValue;
            if (SrcAbility.BattleStateRateId != 0)
            {
                value = Mathf.FloorToInt(Singleton<BattleStateRateManager>.Instance.GetStateRate(SrcAbility.BattleStateRateId, (BattleStateRateManager.IBattleStateRateOwner)Target) * (float)value);
            }
            return value;
        }

        public float TotalPriority()
        {
            if (this.next == null || false == SrcAbility.IsOverlapSelf)
            {
                return GetPriority();
            }
            else
            {
                return GetPriority() + next.TotalPriority();
            }
        }
        
        private float GetPriority()
        {
            // HpAutoRecovery is ranked per unit of SecondValue, so value 30 with SecondValue 3
            // gives priority 10; other types rank by their value.
            switch (SrcAbility.GetUniqueType.Type)
            {
                case Detail.Type.HpAutoRecovery:
                    return (float)GetValue() / (float)SrcAbility.SecondValue;

                default:
                    return GetValue();
            }
        }

        #endregion

        #region SaveData
        public bool Read(BattleSaveData data)
        {
            return true;
        }
		
        public bool Write(BattleSaveData data)
        {
            BattleSaveData.AbilityInstanceInfo info = new BattleSaveData.AbilityInstanceInfo();
            info.abilityUKey = SrcAbility.GetUniqueKey();
            info.charId = Target.GetUnitInstanceID();
            // OnWrite lets a subclass fill extra fields before the entry is added to the save
            // list.
            this.OnWrite(info);
            data.abilityInstanceInfo.Add(info);

            return true;
        }
        protected virtual void OnWrite(BattleSaveData.AbilityInstanceInfo info)
        { }

        #endregion
    }
}
