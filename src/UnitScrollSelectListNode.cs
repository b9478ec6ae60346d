/*
 * List node for one UnitMaterial, which is either a unit or an item, in a scroll selection list.
 * UpdateNodeInner resets the icon, binds its click hooks and draws the unit or item. SetNode then
 * applies the base, material, protect, patrol, enable, level-shortage and emblem marks. These come
 * from queries on the owning UnitScrollSelectListController. Select, Remove, Enable, Disable and
 * Reset pass through to the base node and then mirror the state onto the icon.
 */
using System;

using UnityEngine;
using App.Model.UnitUpdate;
using App;
using UI.Parts.Common.Icon;
using UI.Module.Common;

public class UnitScrollSelectListNode : ScrollSelectListNode {

	[SerializeField]
	protected PowerupListIcon icon;

	protected UnitScrollSelectListController unitListConroller;

	public Action<UnitMaterial> onPreClickIconCallback;

	/// <summary>
	/// Caches the cast of the base controller. If the controller is not a
	/// UnitScrollSelectListController the cast yields null and is tried again on each access.
	/// </summary>
	protected UnitScrollSelectListController UnitListConroller { 
		get { 
			if (this.unitListConroller == null) {
				this.unitListConroller = this.controller as UnitScrollSelectListController;
			}
			return this.unitListConroller; 
		}
	}

	protected UnitMaterial UnitMaterial { get { return this.Data as UnitMaterial; } }

	protected override void UpdateNodeInner (object data)
	{
		base.UpdateNodeInner (data);

		// 各タグの初期化
		icon.Initialize ();
		icon.isMultipleSelect = this.controller.isMulti;
		icon.OnClickCallback = (obj) => { this.OnClickIconCallback (obj); };
		// The pre-callback's return value decides whether the icon goes on to its normal click.
		icon.OnClickPreCallback = (GameObject obj) => { return OnClickIconPreCallback(obj); };

		// ノードに対して情報を適用して行く
		if (this.UnitMaterial.IsUnit) {
			this.icon.SetIcon (this.UnitMaterial.unit);
		} else {
			this.icon.SetIcon (this.UnitMaterial.item.Item);
		}

		this.SetNode (this.UnitMaterial);
	}

	public void SetNode(UnitMaterial mat) {
		if (mat == null)
			return;

		if (mat.IsUnit) {
		    this.SetNodeUnit (mat);
		} else if (mat.IsItem){
		    this.SetNodeItem (mat);
		}
	}

	protected void SetNodeUnit(UnitMaterial mat) {
		// このユニットがベースであるか
		var is_base = this.UnitListConroller.IsBase (mat);
		// The base unit is never shown as selected.
		var selected = !is_base && this.controller.IsSelected (mat);
        var isShowPatrol = this.UnitListConroller.isShowPatrol;

		this.icon.SetBaseMark (is_base);
		this.icon.SetMaterialMark (selected);
		this.icon.SetSelect (selected);
		// Replaces the previous material mark with the controller's IsMaterial result.
		this.icon.SetMaterialMark(!is_base && this.UnitListConroller.IsMaterial(mat));
		this.icon.SetProtectedMark (mat.IsUnit && mat.unit.IsProtected ());
		
		// アイコンが素材ではない場合のみ行う
		if (!this.icon.isMaterial) {
			// If the icon is not a material, the mark is reused to show that the unit is in a
			// deck.
			this.icon.SetMaterialMark (!is_base && mat.unit.IsInDeck ());
		}
        
        var isInPatrol = mat.unit.IsInPatrol();
        if(isShowPatrol) {
            this.icon.SetVisiblePatrol(isInPatrol);
        }

		this.icon.SetEnable(!is_base && this.UnitListConroller.IsEffective(mat));

        if(!isShowPatrol) {
            this.icon.SetLevelShortageMark(this.UnitListConroller.IsLevelShortage(mat));
        }
        else {
            // When patrol is shown, units on patrol never show the level-shortage mark.
            this.icon.SetLevelShortageMark(!isInPatrol && this.UnitListConroller.IsLevelShortage(mat));
        }

        // The emblem effect plays only while the node is active in the hierarchy.
        if (this.gameObject.activeInHierarchy && mat.unit.HasExpirationEmblem())
        {
            this.icon.PlayExpirationEmblemEffect();
        }
        else
        {
            this.icon.StopExpirationEmblemEffect();
        }
		
	}

	protected void SetNodeItem(UnitMaterial mat) {
		this.icon.SetSelect (this.controller.IsSelected (mat));
		var enable = this.UnitListConroller.IsEffectiveItem (mat);
		// An item can be disabled and still accept clicks.
		var clickable = this.UnitListConroller.IsInvalidButAcceptClick (mat);
		this.icon.SetEnable (enable, clickable);
        this.icon.StopExpirationEmblemEffect();
	}
	
	protected bool OnClickIconPreCallback(GameObject obj) {
		if (this.onPreClickIconCallback != null) {
			var mat = data as UnitMaterial;
			// Runs only when a handler is set. An invalid-but-clickable material plays the cancel
			// sound, goes to the handler and blocks the normal click by returning false.
			if (this.UnitListConroller.IsInvalidButAcceptClick (mat)) {
				App.SoundManager.Instance.PlaySE(App.SeId.CancelOrBack);
				this.onPreClickIconCallback (mat);
				return false;
			}
		}
		return true;
	}

	protected void OnClickIconCallback(GameObject obj){
		// The sound follows the state before the click: deselecting plays the cancel sound, and
		// selecting plays the other sound and the select animation.
		if (this.controller.IsSelected (this.data)) {
			// 解除音を鳴らす
			App.SoundManager.Instance.PlaySE (App.SeId.CancelOrBack);
		} else {
			App.SoundManager.Instance.PlaySE ("SE", "SE0012");
			this.icon.SelectIconAnimation ();
		}

		// New!を外す
		if (UnitMaterial.IsUnit &&
			!GameManager.Instance.IsNewChecker.CheckIDExisted (UnitMaterial.unit.id.ToString ())) {
			GameManager.Instance.IsNewChecker.AddID (UnitMaterial.unit.id.ToString (), true);
		}
		this.icon.SetVisibleNew(false);
		this.OnClick ();
	}

	public override void Select ()
	{
		base.Select ();
		this.icon.SetSelect (true);
	}

	public override void Remove ()
	{
		base.Remove ();
		this.icon.SetSelect (false);
	}

	public override void Enable ()
	{
		// A node whose material is not effective stays disabled.
		if (!this.IsEnable ())
			return;

		base.Enable ();
		this.icon.SetEnable (true);
	}

	public override void Disable ()
	{
		// チュートリアル、ストーリーで使用するメッセージユニットはマテリアルにできないが開示演出を見れるように
		// 選択ボタンは押せるように
		var mat = data as UnitMaterial;
		bool isUseUnit = this.UnitListConroller.IsInvalidButAcceptClick (mat);

		base.Disable ();
		// The second argument keeps the icon clickable when IsInvalidButAcceptClick holds.
		this.icon.SetEnable (false, isUseUnit);
	}

	public override void Reset ()
	{
		base.Reset ();
        // Reapplies every mark from the current data after the base reset.
        this.SetNode (this.UnitMaterial);
    }

	public override bool IsEnable ()
	{
		return this.UnitListConroller.IsEffective (this.data as UnitMaterial);
	}

	public void SetExpirationEmblemEffectSyncer(LoopEffectSyncer effectSyncer)
	{
		this.icon.SetExpirationEmblemEffectSyncer(effectSyncer);
	}

}
