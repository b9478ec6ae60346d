/*
 * Shows a window of at most canUseObjectNum prefab nodes for a data list and recycles node
 * GameObjects through a hidden pool. CreateList fills the window from the start of the data. Prev
 * and Next, usually called from the paging listener through OnPagingCallback, add nodes at one
 * end, and once the window is full GetUnUseObject drops a node from the other end. firstIdx and
 * lastIdx track the window, so node ids run from firstIdx + 1 to lastIdx and map back to data with
 * id - 1. The list field mirrors listParent's child order, and dropped nodes go through
 * TrashObject, which either pools or destroys them.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

/// <summary>
/// リストに表示するコントローラークラス
/// 主にMessageのリストに使用
/// </summary>
[Serializable]
public class ListController<TData> : Controller where TData : class
{
    public delegate void OnClickNode(int id);
    public delegate void OnSelectNode(int id);

    /// <summary>
    /// リストの親に使うGameObject
    /// </summary>
    [SerializeField]
    protected Transform listParent;

    /// <summary>
    /// リストに表示するGameObject
    /// </summary>
    [SerializeField]
    protected GameObject prefabObject;

    /// <summary>
    /// 同時表示させられるGameObject数
    /// </summary>
    [SerializeField]
    protected int canUseObjectNum;

    /// <summary>
    /// リストに表示しているGameObject
    /// </summary>
    protected List<GameObject> list;

    /// <summary>
    /// データが登録されていない場合に表示リストの初期化で生成するオブジェクト数(0の場合生成しない)
    /// リスト表示の初期化処理を軽くするために使用する
    /// </summary>
    [SerializeField]
    protected int defaultContentNum;

    /// <summary>
    /// 削除したオブジェクトを保存しておくオブジェクトのプール
    /// thisのchildrenオブジェクトにしています
    /// </summary>
    [SerializeField]
    protected Transform objectPool;
    /// <summary>
    /// CreateList skips the scroll reset when this is unset, but OnPagingCallback reads it, and the
    /// scrollbar for its active axis, without checks.
    /// </summary>
    [SerializeField]
    public ScrollRect scrollRect;
    /// <summary>
    /// Initialize hooks its onPaging to OnPagingCallback, but only if it is assigned before the
    /// first Initialize call.
    /// </summary>
    [SerializeField]
    public ListPaginateDragListener paginateListner;

    [SerializeField]
    protected bool canClickNode = true;
    public bool CanClickNode
    {
        get
        {
            return this.canClickNode;
        }
    }
    /// <summary>
    /// Set at the end of the first Initialize and checked by the early return there.
    /// </summary>
    protected bool isInitialize;

    /// <summary>
    /// 表示するリスト
    /// </summary>
    protected List<TData> datas;

    /// <summary>
    /// 表示中の最初のindex
    /// </summary>
    protected int firstIdx;

    /// <summary>
    /// 表示中の最後のindex
    /// </summary>
    protected int lastIdx;

    /// <summary>
    /// Not invoked in this class; GetDataAtIndex expects the same 1-based ids that Add assigns
    /// through SetId.
    /// </summary>
    public OnClickNode onClickNode;
    public OnSelectNode onSelectNode;

    /// <summary>
    /// Builds the runtime lists and, when no pool is assigned, makes a hidden one. It pre-fills the
    /// pool with defaultContentNum clones so the first Add calls can reuse objects instead of
    /// instantiating.
    /// </summary>
    public override void Initialize()
    {
        if (this.isInitialize)
        {
            return;
        }

        // Initialize is idempotent: SetPrefab (once the prefab is set), CreateList and SetList all
        // call it, so the lists and pool are built once and later calls return early.
        this.list = new List<GameObject>();
        this.datas = new List<TData>();

        if (this.objectPool == null)
        {
            // The pool is created inactive and parented to this controller, so pooled clones stay
            // hidden and move with it.
            this.objectPool = (new GameObject()).transform;
            this.objectPool.name = "cacheObjects";
            this.objectPool.gameObject.SetActive(false);
            this.objectPool.SetParent(this.transform);
            this.objectPool.gameObject.AddComponent<RectTransform>();
        }

        // 初期値用のリスト生成
        if (this.defaultContentNum != 0)
        {
            // Needs prefabObject to be set already, which SetPrefab ensures by assigning it before
            // it calls Initialize.
            for (var i = 0; i < this.defaultContentNum; i++)
            {
                var obj = this.CreateNewObjectFromPrefab();
                obj.transform.SetParent(this.objectPool.transform, false);
            }
        }

        // ページング時のコールバック設定
        if (this.paginateListner != null)
        {
            this.paginateListner.onPaging = this.OnPagingCallback;
        }

        this.isInitialize = true;
    }

    public void SetPrefab(GameObject prefab)
    {
        // After initialization a new prefab only affects clones made from now on; objects already
        // in the pool keep the old prefab.
        this.prefabObject = prefab;
        this.Initialize();
    }

    /// <summary>
    /// リスト表示(データを入れたタイミングで呼び出してください)
    /// </summary>
    public void CreateList(List<TData> dataList)
    {
        // RemoveAll resets both indices and empties listParent. SetList then stores the caller's
        // list by reference, so later changes to dataList are what Prev, Next and HasNext see.
        this.Initialize();
        this.RemoveAll();
        this.SetList(dataList);
        this.firstIdx = 0;

        int count = 0;
        foreach (var data in dataList)
        {
            // With canUseObjectNum 0, IsFull is never true and every item gets a node. With a cap
            // of 5 and 12 items, five nodes with ids 1 to 5 are built and lastIdx ends at 5; Add
            // has already raised it, and the break assigns the same value.
            if (IsFull() == false)
            {
                Add(data);
            } else
            {
                lastIdx = count;
                break;
            }
            count++;
        }

        // ScrollRectの更新
        if (scrollRect != null)
        {
            scrollRect.verticalNormalizedPosition = 1f;
            scrollRect.horizontalNormalizedPosition = 0f;
        }
        
    }

    public bool IsCreated()
    {
        return this.list != null && this.list.Count > 0;
    }

    /// <summary>
    /// 指定のインデックスのデータを取得
    /// 指定indexがありませんでした場合、データnullを返す
    /// </summary>
    /// <returns></returns>
    public TData GetDataAtIndex(int idx)
    {
        var _idx = idx - 1;
        // Ids are 1-based: id 1 reads datas[0], while 0, negatives and ids past the count give
        // null.
        return _idx >= 0 && this.datas.Count > _idx ? this.datas[_idx] : null;
    }

    /// <summary>
    /// リストに項目追加
    /// </summary>
    /// <param name="data">表示させたいデータ</param>
    public void Add(TData data)
    {
        Add(data, AddDirection.LAST);
    }

    /// <summary>
    /// リストの目的位置に項目追加
    /// </summary>
    /// <param name="data">表示させたいデータ</param>
    public void Add(TData data, AddDirection dir)
    {
        // 先にオーバーかどうか判定をしないと、Scrollのpositionが狂う
        var isOverFlow = IsOverToAdd(1);

        // When the window is full this drops the child at the opposite end (the last child for
        // FIRST, the first for LAST) before handing back a pooled or new object.
        var content = this.GetUnUseObject(dir);
        var trs = content.GetComponent<RectTransform>();
        trs.SetParent(this.listParent, false);
        if (dir == AddDirection.FIRST)
        {
            // The sibling order here and the list insert below use the same end, which keeps
            // list[i] matching listParent child i; Remove(idx) relies on that.
            trs.SetAsFirstSibling();
        }
        else
        {
            trs.SetAsLastSibling();
        }
        

        // UIがおかしくならないように強制的にScale:1を入れる
        var scale = Vector3.one;
        content.transform.localScale = scale;

        // データの反映
        var node = content.GetComponent<IListNode<TData>>();
        // A prefab without an IListNode<TData> component is destroyed and the add stops before the
        // list or the indices change.
        if (node == null)
        {
            Debug.LogError("can't add List Node!");
            UnityEngine.Object.Destroy(content);
            return;
        }

        content.gameObject.SetActive(true);
        node.SetListController(this);
        node.OnAdd(data);

        if (dir == AddDirection.FIRST)
        {
            this.list.Insert(0, content);
        }
        else
        {
            this.list.Add(content);
        }

        // 表示中の先頭、末尾のインデックスを付与する
        int _idx = -1;
        // Example with a cap of 5 showing ids 4 to 8 (firstIdx 3, lastIdx 8): LAST with overflow
        // gives lastIdx 9, firstIdx 4 and id 9. FIRST with overflow gives lastIdx 7 and id 3, then
        // firstIdx 2. Without overflow only the end being added to moves.
        if (dir == AddDirection.LAST)
        {
            this.lastIdx++;
            if (isOverFlow)
            {
                this.firstIdx++;
            }
            _idx = this.lastIdx;
            content.name = "List_" + _idx;
        }
        else
        {
            if (isOverFlow)
            {
                this.lastIdx--;
            }
            _idx = this.firstIdx;
            content.name = "List_" + _idx;
            this.firstIdx--;
        }

        node.SetId(_idx);
    }

    /// <summary>
    /// ListContollerで使用するデータの設定
    /// </summary>
    /// <param name="dataList"></param>
    public void SetList(List<TData> dataList)
    {
        this.Initialize();
        // Only the reference changes; nodes already shown are not rebuilt.
        this.datas = dataList;
    }

    /// <summary>
    /// 表示する変数を再設定
    /// </summary>
    public void ResetIndex()
    {
        // Sets lastIdx to defaultContentNum, not to the number of nodes currently shown.
        var itemNum = this.defaultContentNum;
        this.firstIdx = 0;
        this.lastIdx = itemNum;
    }

    /// <summary>
    /// indexの目的の過去方向に表示先オブジェクト変更
    /// </summary>
    /// <param name="num"></param>
    /// <returns>実際に追加した数を返却</returns>
    public int Prev(int num)
    {
        if (this.HasPrev() == false)
        {
            return 0;
        }

        // 一時的にfirstIdxを使って処理したいので退避しておく
        var current = firstIdx;

        // 配列の添字＋１なので考慮しておく++
        var start = Mathf.Max(firstIdx - num, 0);

        var addItemNum = 0;
        // Walks from firstIdx down to start + 1 and puts datas[i - 1] in front. For example,
        // firstIdx 3 and num 2 give start 1, add datas[2] then datas[1] as ids 3 and 2, and return
        // 2.
        for(int i = current; i > start; i--)
        {
            // ※ ここでListにaddすると不具合が出るので注意しよう！！　※
            // スクロールさせたときに指定位置から見えない位置に追加されてしまう
            // 新規のオブジェクトを生成させるための処理
            this.Add(this.datas[i - 1], AddDirection.FIRST);

            addItemNum++;
        }

        return addItemNum;
    }

    /// <summary>
    /// indexの目的分だけ未来方向に表示先オブジェクト変更
    /// </summary>
    /// <returns></returns>
    public int Next(int num)
    {
        if (this.HasNext() == false)
        {
            return 0;
        }

        // 一時的にlastIdxを使って処理したいので退避しておく
        var current = this.lastIdx;

        // 配列の添字＋１なので考慮しておく++
        var end = Mathf.Min(lastIdx + num, this.datas.Count);

        var addItemNum = 0;
        // For example, lastIdx 5, num 3 and 7 items give end 7, so datas[5] and datas[6] become
        // ids 6 and 7 and 2 is returned; capping end at datas.Count keeps i in range.
        for (int i = current; i < end; i++)
        {
            // ※ ここでListにaddすると不具合が出るので注意しよう！！　※
            //  スクロールさせたときに指定位置から見えない位置に追加されてしまう
            // 新規のオブジェクトを生成させるための処理
            this.Add(this.datas[i], AddDirection.LAST);

            addItemNum++;
        }

        return addItemNum;
    }

    /// <summary>
    /// 過去方向にデータがリストに存在するか判定
    /// </summary>
    /// <returns>存在したらtrue</returns>
    public bool HasPrev()
    {
        // firstIdx counts the data items before the window, so any positive value means earlier
        // items exist.
        return 0 < this.firstIdx;
    }

    /// <summary>
    /// 未来方向にデータがリストに存在するか判定
    /// </summary>
    /// <returns>存在したらtrue</returns>
    public bool HasNext()
    {
        // lastIdx is the id of the last node, so data remains while the count is above it.
        return this.datas.Count > this.lastIdx;
    }

    /// <summary>
    /// リストの末尾の要素の削除
    /// </summary>
    public void Remove()
    {
        // With no children this passes -1, and Remove(int) returns before using it.
        this.Remove(this.listParent.childCount - 1);
    }

    /// <summary>
    /// リストの要素を削除
    /// </summary>
    public void Remove(int idx)
    {
        if (this.listParent.childCount <= 0)
        {
            return;
        }

        // idx is a child position, and the list entry at the same position is removed, so both
        // orders must match.
        var removeTrs = listParent.GetChild(idx);
        removeTrs.gameObject.SetActive(false);
        // Detaching frees the slot in listParent at once, so checks based on childCount, such as
        // IsFull, see the removal immediately.
        removeTrs.SetParent(null);
        list.RemoveAt(idx);

        // 表示されている情報のリセットを行う
        this.TrashObject(removeTrs);
    }

    /// <summary>
    /// リストの要素を全て削除
    /// </summary>
    public void RemoveAll()
    {
        var trs = this.listParent.transform;
        if (trs.childCount == 0)
        {
            return;
        }

        // Destroy is deferred to the end of the frame, so DetachChildren below is what empties
        // listParent now; these objects skip OnRemove and the pool.
        for (int i = 0; i < trs.childCount; i++)
        {
            UnityEngine.Object.Destroy(trs.GetChild(i).gameObject);
        }
        this.firstIdx = 0;
        this.lastIdx = 0;
        this.listParent.transform.DetachChildren();

        if(this.list != null) { this.list.Clear(); }
    }

    /// <summary>
    /// リスト一杯になったかどうか判定
    /// </summary>
    /// <returns></returns>
    public bool IsFull()
    {
        // A cap of 0 turns the limit off.
        return this.canUseObjectNum != 0 && this.listParent.childCount >= this.canUseObjectNum;
    }

    /// <summary>
    /// 指定数分加算すると、cacheすべきUIを超えるか判定
    /// </summary>
    /// <param name="addNum"></param>
    /// <returns></returns>
    public bool IsOverToAdd(int addNum)
    {
        // Same cap rule as IsFull: with a cap of 5 and 5 children, adding one more overflows,
        // while with 4 children it does not.
        return this.canUseObjectNum != 0 && (this.listParent.childCount + addNum) > this.canUseObjectNum;
    }

    /// <summary>
    /// 新規Prefabクローンを生成
    /// </summary>
    /// <returns></returns>
    protected GameObject CreateNewObjectFromPrefab()
    {
        return GameObject.Instantiate(this.prefabObject);
    }

    /// <summary>
    /// 未使用時用のオブジェクトを取得
    /// </summary>
    protected GameObject GetUnUseObject(AddDirection dir)
    {
        // Listが最大で表示数分あるか検査
        // 表示数分あったらremove
        var removeChildIdx = dir == AddDirection.FIRST ? this.listParent.transform.childCount - 1 : 0;
        if (this.canUseObjectNum != 0 && this.listParent.transform.childCount >= this.canUseObjectNum)
        {
            this.Remove(removeChildIdx);
        }

        GameObject obj = null;

        // Takes the first pooled child; Add then reparents it under listParent, which takes it out
        // of the pool.
        if (this.objectPool.transform.childCount > 0)
        {
            obj = this.objectPool.transform.GetChild(0).gameObject;
        }
        else
        {
            obj = this.CreateNewObjectFromPrefab();
        }

        return obj;
    }

    /// <summary>
    /// ゴミ箱オブジェクトに破棄しておく
    /// </summary>
    /// <param name="trs"></param>
    protected void TrashObject(Transform trs)
    {
        var node = trs.GetComponent<IListNode<TData>>();
        // Assumes the node component exists, which holds because Add destroys objects without it
        // before they join listParent.
        node.OnRemove();

        // objectPoolがthis.canUseObjectNum未満なら格納しておき、
        // objectPoolがthis.canUseObjectNum以上だったら削除してしまう
        if (this.objectPool.childCount < this.canUseObjectNum)
        {
            // With canUseObjectNum 0 this branch is never reached, so removed nodes are always
            // destroyed.
            this.MoveToPool(trs);
        }
        else
        {
            UnityEngine.Object.Destroy(trs.gameObject);
        }
    }

    /// <summary>
    /// オブジェクトをプールに移動する
    /// </summary>
    protected void MoveToPool(Transform target)
    {
        target.SetParent(this.objectPool);
    }

    /// <summary>
    /// 指定Indexのオブジェクトを返却
    /// </summary>
    /// <param name="idx">指定index</param>
    /// <returns>indexが範囲内だったらオブジェクト(範囲外はnull)</returns>
    public GameObject GetChild(int idx)
    {
        // For example, firstIdx 3 and id 5 give child 1, the second node shown.
        var _idx = idx - 1 - this.firstIdx;
        // The 1-based id is shifted by the window start to a child index, and the bound is checked
        // against the child count.
        return _idx >= 0 && _idx < this.listParent.childCount ? this.listParent.GetChild(_idx).gameObject : null;
    }

    /// <summary>
    /// 表示されている要素の取得
    /// </summary>
    /// <returns></returns>
    public IListNode<TData>[] GetChildren()
    {
        // Searches listParent and all its descendants and, by default, skips inactive objects, so
        // the count can differ from listParent.childCount.
        return this.listParent.GetComponentsInChildren<IListNode<TData>>();
    }

    /// <summary>
    /// 描画されているオブジェクトの数
    /// </summary>
    /// <returns>表示されている要素数</returns>
    public int GetChildCount()
    {
        var children = this.GetChildren();
        return children != null ? children.Length : 0;
    }

    public enum AddDirection
    {
        FIRST,
        LAST,
    }

    public void OnPagingCallback(bool isPrev, int perPage)
    {
        // When there is nothing to page in the requested direction, the scroll position is left
        // unchanged.
        if((isPrev && !HasPrev()) || (!isPrev && !HasNext()))
        {
            return;
        }

        var pagNum = isPrev ? Prev(perPage) : Next(perPage);
        // The scrollbar is set to the share of the window that was just added: adding 2 nodes to a
        // window of 5 gives 0.4 for next and 0.6 for prev.
        var pos = pagNum / (float)this.list.Count;
        var scrollPos = isPrev ? 1f - pos : pos;
        if (this.scrollRect.horizontal)
        {
            this.scrollRect.horizontalScrollbar.value = scrollPos;
        }
        else
        {
            this.scrollRect.verticalScrollbar.value = scrollPos;
        }
    }
}
