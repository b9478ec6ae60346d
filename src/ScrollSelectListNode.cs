/*
 * Base for list nodes that hold one data object and report clicks to a ScrollSelectListController.
 * UpdateNodeInner stores the data, OnClick passes it to the controller and then marks the node,
 * and CanSelect asks the controller whether that data is already chosen.
 */
using UnityEngine;

/// <summary>
/// Canvas上のListに表示するノード
/// </summary>
public abstract class ScrollSelectListNode : ScrollListNode
{
    protected object data;
    protected ScrollSelectListController controller;

    public object Data
    {
        get { return data; }
    }

    protected override void UpdateNodeInner(object data)
    {
        this.data = data;
    }

    /// <summary>
    /// The controller is told about the selection before the node marks itself.
    /// </summary>
    public void OnClick()
    {
        controller.UpdateSelect(this.data);
        this.SelectNode();
    }

    public void SetController(ScrollSelectListController c)
    {
        this.controller = c;
    }

    /// <summary>
    /// UpdateNodeで選択状態にする
    /// </summary>
    public virtual void Select() { }

    /// <summary>
    /// UpdateNodeで非選択状態にする
    /// </summary>
    public virtual void Remove() { }

    /// <summary>
    /// UpdateNodeで選択可能にする
    /// </summary>
    public virtual void Enable()  { }

    /// <summary>
    /// UpdateNodeで選択不可にする
    /// </summary>
    public virtual void Disable() { }

    /// <summary>
    /// 次回UpdateNodeに備えて表示をリセットする
    /// </summary>
    public virtual void Reset() { }

    public virtual bool IsEnable()
    {
        return true;
    }

    /// <summary>
    /// SetController must have run first, because controller is read here. A subclass overriding
    /// IsEnable to return false blocks selection whatever the controller says.
    /// </summary>
    public virtual bool CanSelect()
    {
        return IsEnable() && !controller.IsSelected(this.Data);
    }
}
