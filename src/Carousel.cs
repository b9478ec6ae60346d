/*
 * Carousel of pages laid side by side inside a content rect, one page width apart, which slides
 * the content with iTween to show the page at currentIndex. Initialize creates a fixed pool of
 * hidden nodes and fills each one through onUpdateCarouselNode, which it calls without a null
 * check, so the callback must be assigned first. When the pool is smaller than maxCount, Move
 * recycles nodes from one end of the list to the other and has the callback refill them for their
 * new page number. Page width comes from this object's RectTransform. Moves come from the arrow
 * buttons, public calls or a coroutine that advances every three seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Carousel : Controller {
    public System.Action<int, GameObject> onUpdateCarouselNode;
    public System.Action<int, int> onMove;

    [SerializeField]
    private RectTransform content;

    // （非表示状でインスタンス化する）Node の Prefab
    [SerializeField]
    private RectTransform nodePrefab;

    /// <summary>
    /// Size of the node pool; below maxCount, nodes are recycled as the carousel moves.
    /// </summary>
    public int instantateNodeCount = 0;

    // 実際に表示させるオブジェクトの数（循環するので、端の要素は空でなくてもよい）
    public int maxCount;

    [SerializeField]
    private Button leftButton;
    [SerializeField]
    private Button rightButton;

    [SerializeField]
    private bool isRepeat = false;

    [SerializeField]
    private bool isAutoMove = false;
    private float autoMoveDeltaTime = 0f;
    private const float AutoMoveTime = 3f; // 何秒で自動遷移するか

    List<RectTransform> nodeList = new List<RectTransform>();

    // ------------------------------------------------------------
    private int MaxIndex {
        // Last valid page index, never below zero, so a maxCount of 0 still yields 0.
        get { return maxCount - 1 >= 0 ? maxCount - 1 : 0; }
    }

    private int currentIndex = 0; // 現在の index
    private float diffPosition = 0f; // 真ん中以外から始まる時のオフセット位置
    /// <summary>
    /// Page number of the leftmost node in nodeList; GetCarouselNodeDictionary numbers its keys
    /// from here.
    /// </summary>
    private int nodeNo = 0;

    // ------------------------------------------------------------
    public override void Initialize() {
        base.Initialize();

        if(null != leftButton) {
            leftButton.onClick.AddListener(OnMovePrev);
        }
        if(null != rightButton) {
            rightButton.onClick.AddListener(OnMoveNext);
        }

        var parent = content.transform;

        for(int n = 0; n < instantateNodeCount; ++n) {
            var node = GameObject.Instantiate(nodePrefab.gameObject).GetComponent<RectTransform>();
            node.gameObject.SetActive(false);
            node.SetParent(parent, false);
            node.name = string.Format("Node{0}", n);
            // Node n starts at x = width * n, matching page n before any recycling.
            node.anchoredPosition = new Vector2(RectTransform.sizeDelta.x * n, 0f);
            nodeList.Add(node);
            onUpdateCarouselNode(n, node.gameObject);
        }

        UpdateButtonInteractable();
    }

    public void Reset() {
        autoMoveDeltaTime = 0f;
        currentIndex = 0;
        nodeNo = 0;
        diffPosition = 0f;

        // Sorting by name puts the nodes back in their creation order before their positions are
        // reset.
        nodeList.Sort((RectTransform a, RectTransform b) => { return string.Compare(a.name, b.name); });

        int n = 0;
        foreach(var node in nodeList) {
            node.anchoredPosition = new Vector2(RectTransform.sizeDelta.x * n++, 0f);
        }

        content.anchoredPosition = new Vector2(0f, 0f);

        UpdateButtonInteractable();
    }

    public void UpdateCarouselNodeList() {
        foreach(var m in GetCarouselNodeDictionary()) {
            onUpdateCarouselNode(m.Key, m.Value);
        }
    }

    public Dictionary<int, GameObject> GetCarouselNodeDictionary() {
        int no = 0;
        Dictionary<int, GameObject> dict = new Dictionary<int, GameObject>();
        foreach(var node in nodeList) {
            // Keys are page numbers: with nodeNo 3 and three nodes, the keys are 3, 4 and 5.
            dict.Add(nodeNo + no++, node.gameObject);
        }
        return dict;
    }

    // ------------------------------------------------------------
    private void UpdateButtonInteractable() {
        if(null == leftButton || null == rightButton) {
            return;
        }

        // In repeat mode the buttons are left as they are, since moves wrap at both ends.
        if(isRepeat) {
            return;
        }

        leftButton.interactable = currentIndex > 0;
        rightButton.interactable = currentIndex < MaxIndex;
    }

    public void MovePrev() {
        if(currentIndex - 1 < 0) {
            if(isRepeat) {
                Move(MaxIndex);
            }
        } else {
            Move(currentIndex - 1);
        }
    }

    public void MoveNext() {
        if(currentIndex + 1 > MaxIndex) {
            if(isRepeat) {
                Move(0);
            }
        } else {
            Move(currentIndex + 1);
        }
    }

    public void MoveAtIndex(int index) {
        if(0 <= index && index <= MaxIndex) {
            Move(index);
        } else {
            Debug.LogFormat("index {0} is out of range.", index);
        }
    }

    private void Move(int index) {
        // Moving to the current page does nothing: no tween, no onMove and no reset of the
        // auto-move timer.
        if(currentIndex == index) {
            return;
        }

        autoMoveDeltaTime = 0f;
        int before = currentIndex;
        currentIndex = index;

        float baseWidth = RectTransform.sizeDelta.x;
        float targetPosition = baseWidth * currentIndex;

        // Recycling happens only when the pool is smaller than the page count.
        if(instantateNodeCount < maxCount) {
            // Trace with width 100 and a pool of 3, moving to index 2: the target is 200 and diff
            // is 0. Since 200 > 100, diff becomes 100, Node0 moves to x 300, is refilled as page 3
            // and nodeNo becomes 1. Then 200 - 100 is not > 100, so the loop stops.
            while(targetPosition - diffPosition > baseWidth) {
                diffPosition += baseWidth;

                Debug.LogFormat("[1] current index:{0}, diff pos:{1}", currentIndex, diffPosition);
                // 一番左の子を一番右に移動させる
                var firstNode = nodeList[0];
                nodeList.RemoveAt(0);
                nodeList.Add(firstNode);

                float nextPos = baseWidth * instantateNodeCount + baseWidth * nodeNo;

                firstNode.anchoredPosition = new Vector2(nextPos, 0f);
                onUpdateCarouselNode(instantateNodeCount + nodeNo, firstNode.gameObject);

                nodeNo++;
            }

            // Mirrors the loop above: the rightmost node goes to x = width * nodeNo after the
            // decrement and is refilled as that page.
            while(targetPosition - diffPosition < 0f) {
                diffPosition -= baseWidth;

                Debug.LogFormat("[2] current index:{0}, diff pos:{1}", currentIndex, diffPosition);
                // 一番右の子を一番左に移動させる
                var lastIndex = nodeList.Count - 1;
                var lastNode = nodeList[lastIndex];
                nodeList.RemoveAt(lastIndex);
                nodeList.Insert(0, lastNode);

                nodeNo--;
                float nextPos = baseWidth * nodeNo;

                lastNode.anchoredPosition = new Vector2(nextPos, 0f);
                onUpdateCarouselNode(nodeNo, lastNode.gameObject);
            }
        }

        // Slides the content left by the target offset over 0.5 s through its anchored position.
        iTween.MoveTo(content.gameObject, iTween.Hash(
                "x", -targetPosition,
                     "time", 0.5f,
                     "easetype", iTween.EaseType.easeOutExpo,
                     "isAnchors", true
            ));

        UpdateButtonInteractable();

        if(null != onMove) {
            // The new index is passed first, then the previous one.
            onMove(currentIndex, before);
        }
    }

    public void DisableButtons() {
        leftButton.interactable = false;
        rightButton.interactable = false;
    }

    public void StartAutoMove() {
        if(isAutoMove) {
            // Started by name so that StopAutoMove can stop it by the same name.
            StartCoroutine("AutoMoveRoutine");
        }
    }

    public void StopAutoMove() {
        StopCoroutine("AutoMoveRoutine");
    }

    private IEnumerator AutoMoveRoutine() {
        while(true) {
            // The timer grows each frame and Move resets it, so a manual move postpones the next
            // automatic one by three seconds.
            autoMoveDeltaTime += Time.deltaTime;
            if(autoMoveDeltaTime > AutoMoveTime) {
                autoMoveDeltaTime = 0f;
                // Without repeat mode the routine keeps running, but MoveNext does nothing on the
                // last page.
                MoveNext();
            }

            yield return new WaitForEndOfFrame();
        }
    }

    private void OnMovePrev() {
        MovePrev();
    }

    private void OnMoveNext() {
        MoveNext();
    }
}
