/*
 * Keeps the data list behind a ScrollList, which draws rows with a pool of node objects. The
 * ScrollList calls OnUpdateNode to bind a node to a data index, and node clicks return through
 * OnSelectNode with the data item attached. Every change to the list passes through SetList, which
 * keeps maxIndex and the ScrollList's maxCount equal to the item count. It is then followed by
 * ResetScroll or Refresh. Initialize wires the ScrollList callbacks, so it must run before the
 * other calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ScrollListController : MonoBehaviour
{
    [SerializeField]
    protected ScrollList scrollList;
    /// <summary>
    /// The caller's list is stored by reference; AddList, Remove, RemoveAtIndex and RemoveAll
    /// change that same list in place.
    /// </summary>
    private IList list;
    /// <summary>
    /// Holds count minus one: -1 for an empty or null list, so CheckIndex then rejects index 0 and
    /// above.
    /// </summary>
    private int maxIndex;

    public Action<int, object, ScrollListNode> onSelectNode;
    public Action<int> onMoveEnd;
    public Action<bool> onStartPullToRefresh;

    [HideInInspector]
    public bool isPullToRefresh;

    private void SetList(IList list)
    {
        var count = list == null ? 0 : list.Count;
        this.list = list;
        maxIndex = count - 1;
        scrollList.maxCount = count;
    }

    public virtual void Initialize(IList list = null)
    {
        SetList(list);

        scrollList.onUpdateNode = OnUpdateNode;
        scrollList.onPullToRefresh = OnPullToRefresh;
        scrollList.onMoveEnd = onMoveEnd;
        scrollList.Initialize();
    }

    /// <summary>
    /// Returns early only when both the new and the current list are empty. An empty or null list
    /// therefore still clears a list that has items. Otherwise it replaces the data and scrolls
    /// back to the start.
    /// </summary>
    public void UpdateList(IList list = null)
    {
        if (list == null || list.Count == 0)
        {
            if (this.list == null || this.list.Count == 0)
            {
                return;
            }
        }
        SetList(list);
        scrollList.ResetScroll();
    }

    /// <summary>
    /// When direction is true the items are appended; when it is false they are inserted at the
    /// front. The view is refreshed instead of reset.
    /// </summary>
    public void AddList<T>(List<T> addList, bool direction)
    {
        var tempList = list == null ? new List<T>() : list as List<T>;
        if (direction)
        {
            tempList.AddRange(addList);
        }
        else
        {
            tempList.InsertRange(0, addList);
        }
        SetList(tempList);
        scrollList.Refresh();
    }

    public void RemoveAll()
    {
        if (list == null)
        {
            return;
        }
        list.Clear();
        SetList(list);
        scrollList.ResetScroll();
    }

    public void RemoveAtIndex(int index)
    {
        if (!CheckIndex(index))
        {
            Debug.LogErrorFormat("index out of range. {0}/{1}", index, maxIndex);
            return;
        }
        list.RemoveAt(index);
        SetList(list);
        scrollList.Refresh();
    }

    /// <summary>
    /// Works only when the stored list is a List&lt;T&gt;. Otherwise, or when the item is absent,
    /// it logs and returns false.
    /// </summary>
    public bool Remove<T>(T item)
    {
        var temp = list as List<T>;
        if (temp == null || !temp.Remove(item))
        {
            Debug.Log("remove faild.");
            return false;
        }
        SetList(list);
        scrollList.Refresh();
        return true;
    }

    public List<T> GetList<T>()
    {
        return list as List<T>;
    }

    public IList GetList()
    {
        return list;
    }

    public int GetListCount()
    {
        return list == null ? 0 : list.Count;
    }

    /// <summary>
    /// Two null lists count as the same. Otherwise the counts must match, and the intersection of
    /// selector keys must be as large as this list. Intersect yields distinct keys, so keys {1,2}
    /// and {2,1} match, while keys {1,1} and {1,1} give an intersection of {1}, whose count 1 is
    /// not 2, so they don't match.
    /// </summary>
    public bool IsSameListElements<TSource, TSelectorResult>(List<TSource> list, Func<TSource, TSelectorResult> selector)
    {
        if (this.list == null && list == null)
        {
            return true;
        }
        if (this.list == null || list == null)
        {
            return false;
        }
        if (this.list.Count != list.Count)
        {
            return false;
        }
        var same = GetList<TSource>().Select(selector).Intersect(list.Select(selector));
        return same != null && same.ToList().Count == this.list.Count;
    }

    public T GetDataAtIndex<T>(int index) where T : class
    {
        return GetDataAtIndex(index) as T;
    }

    public object GetDataAtIndex(int index)
    {
        if (!CheckIndex(index))
        {
            Debug.LogErrorFormat("index out of range. {0}/{1}", index, maxIndex);
            return null;
        }
        return list[index];
    }

    public T GetScrollListNodeAtIndex<T>(int index) where T : ScrollListNode
    {
        // Matches the node whose Index equals index modulo instantateNodeCount. For example, with
        // 10 pooled nodes, index 23 looks for a node with Index 3.
        return GetNodeList<T>().FirstOrDefault(n => n.Index == index % scrollList.instantateNodeCount);
    }

    public List<T> GetNodeList<T>() where T : Component
    {
        var list = new List<T>();
        foreach (RectTransform child in scrollList.NodeList)
        {
            var node = child.GetComponent<T>();
            if (node != null)
            {
                list.Add(node);
            }
        }
        return list;
    }

    public void PushScrollPos()
    {
        scrollList.PushScrollPosition();
    }

    public void PopScrollPos()
    {
        scrollList.PopScrollPosition();
    }

    public float GetScrollPos()
    {
        return scrollList.GetScrollPosition();
    }

    public void SetScrollPos(float pos)
    {
        scrollList.SetScrollPosition(pos);
    }

    public void Reset()
    {
        scrollList.ResetScroll();
    }

    public void Refresh()
    {
        scrollList.Refresh();
    }

    public void Restart()
    {
        scrollList.Restart();
    }

    public void AdjustToCurrentPosition()
    {
        scrollList.AdjustToCurrentNode();
    }

    public void MoveToIndexPosition(int index, float moveTime = 0.2f, bool isMoveOnly = false)
    {
        if (CheckIndex(index))
        {
            scrollList.MoveToNodeIndex(index, moveTime, isMoveOnly);
        }
    }

    private bool CheckIndex(int index)
    {
        return index <= maxIndex;
    }

    /// <summary>
    /// Ignored when nobody listens or a refresh is already running. isPullToRefresh stays true
    /// until the caller clears it, so further pulls are dropped until then.
    /// </summary>
    private void StartPullToRefresh(bool direction)
    {
        if (onStartPullToRefresh == null)
        {
            return;
        }
        if (isPullToRefresh)
        {
            return;
        }
        isPullToRefresh = true;
        onStartPullToRefresh.Invoke(direction);
    }

    /// <summary>
    /// An index past the end of the data hides the pooled node. The select callback is set on every
    /// bind because the same node object serves different indices over time.
    /// </summary>
    protected virtual void OnUpdateNode(int index, GameObject obj)
    {
        if (!CheckIndex(index))
        {
            obj.SetActive(false);
            return;
        }
        var node = obj.GetComponent<ScrollListNode>();
        if (node == null)
        {
            Debug.LogError("invalid list node.");
            return;
        }
        obj.SetActive(true);
        node.onSelectNode = OnSelectNode;
        node.UpdateNode(index, list[index]);
    }

    /// <summary>
    /// The data item is looked up when the click happens, so it reflects the list as it is at that
    /// moment.
    /// </summary>
    private void OnSelectNode(int index, ScrollListNode node)
    {
        if (!CheckIndex(index))
        {
            Debug.LogErrorFormat("index out of range. {0}/{1}", index, maxIndex);
            return;
        }
        if (onSelectNode != null)
        {
            onSelectNode.Invoke(index, list[index], node);
        }
    }

    private void OnPullToRefresh(bool direction)
    {
        StartPullToRefresh(direction);
    }
}
