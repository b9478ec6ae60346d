/*
 * Base for pooled list rows: UpdateNode records the data index before the subclass draws, so
 * SelectNode reports the index of the data currently shown.
 */
using System;
using UnityEngine;

public abstract class ScrollListNode : MonoBehaviour
{
    public Action<int, ScrollListNode> onSelectNode;
    public int Index { get; private set; }

    public void UpdateNode(int index, object data)
    {
        Index = index;
        UpdateNodeInner(data);
    }

    protected abstract void UpdateNodeInner(object data);

    protected void SelectNode()
    {
        if (onSelectNode != null)
        {
            onSelectNode.Invoke(Index, this);
        }
    }
}
