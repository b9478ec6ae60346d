using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Recycling scroll view: instantateNodeCount node objects stand in for maxCount rows. As the
/// content scrolls, a node that leaves one end is moved to the other and onUpdateNode is asked to
/// fill it with the row at its new index (row i always uses node i % instantateNodeCount).
/// </summary>
public class ScrollList : Controller
{
	public Action<int, GameObject> onUpdateNode;
	/// <summary>Called when the content is pulled past an end: true past the last row, false past the first.</summary>
	public Action<bool> onPullToRefresh;
	/// <summary>Called with the row index when MoveToNodeIndex has finished moving.</summary>
	public Action<int> onMoveEnd;

	[SerializeField]
	private ScrollRect scrollRect;

	[SerializeField]
	private RectTransform nodePrefab;

	[SerializeField]
	private bool isVertical = true;

	/// <summary>行の大きさ（スクロール方向）</summary>
	[SerializeField]
	private float nodeSize = 100f;

	[SerializeField]
	private float spacing = 0f;

	/// <summary>この距離以上端を越えて引っ張ると更新を要求する</summary>
	[SerializeField]
	private float pullToRefreshDistance = 100f;

	/// <summary>用意するノード数</summary>
	public int instantateNodeCount = 0;

	/// <summary>表示する行数</summary>
	public int maxCount;

	private readonly List<RectTransform> nodeList = new List<RectTransform>();
	private readonly Stack<float> scrollPositionStack = new Stack<float>();
	private int[] nodeIndexes = new int[0];
	private bool isInitialized = false;
	private bool isPulling = false;

	public List<RectTransform> NodeList { get { return nodeList; } }

	private float Step { get { return nodeSize + spacing; } }

	private RectTransform Content { get { return scrollRect.content; } }

	public override void Initialize()
	{
		base.Initialize();
		if (isInitialized)
		{
			return;
		}
		isInitialized = true;

		// onUpdateNode must be assigned before Initialize; every node is filled once here.
		nodeIndexes = new int[instantateNodeCount];
		for (int n = 0; n < instantateNodeCount; ++n)
		{
			var node = GameObject.Instantiate(nodePrefab.gameObject).GetComponent<RectTransform>();
			node.gameObject.SetActive(false);
			node.SetParent(Content, false);
			node.name = string.Format("Node{0}", n);
			nodeList.Add(node);
			nodeIndexes[n] = -1;
		}
		scrollRect.onValueChanged.AddListener(OnScroll);
		ResetScroll();
	}

	/// <summary>
	/// 先頭に戻して全ノードを描き直す
	/// </summary>
	public void ResetScroll()
	{
		UpdateContentSize();
		SetOffset(0f);
		UpdateNodes(true);
	}

	/// <summary>
	/// 位置はそのままで全ノードを描き直す（行数の変化にも対応）
	/// </summary>
	public void Refresh()
	{
		UpdateContentSize();
		SetOffset(Mathf.Clamp(GetScrollPosition(), 0f, MaxOffset()));
		UpdateNodes(true);
	}

	/// <summary>
	/// 引っ張り更新の待ちを解除して先頭から描き直す
	/// </summary>
	public void Restart()
	{
		isPulling = false;
		StopAllCoroutines();
		ResetScroll();
	}

	public float GetScrollPosition()
	{
		var pos = Content.anchoredPosition;
		return isVertical ? pos.y : -pos.x;
	}

	public void SetScrollPosition(float pos)
	{
		SetOffset(pos);
		UpdateNodes(false);
	}

	public void PushScrollPosition()
	{
		scrollPositionStack.Push(GetScrollPosition());
	}

	public void PopScrollPosition()
	{
		if (scrollPositionStack.Count == 0)
		{
			return;
		}
		SetScrollPosition(Mathf.Clamp(scrollPositionStack.Pop(), 0f, MaxOffset()));
	}

	/// <summary>
	/// 一番近い行の位置に合わせる
	/// </summary>
	public void AdjustToCurrentNode()
	{
		MoveToNodeIndex(Mathf.RoundToInt(GetScrollPosition() / Step), 0.2f, false);
	}

	/// <summary>
	/// 指定行を先頭に移動する。isMoveOnly の時は onMoveEnd を呼ばない
	/// </summary>
	public void MoveToNodeIndex(int index, float moveTime, bool isMoveOnly)
	{
		StopAllCoroutines();
		float target = Mathf.Clamp(index * Step, 0f, MaxOffset());
		if (moveTime <= 0f || !gameObject.activeInHierarchy)
		{
			SetScrollPosition(target);
			OnMoveEnd(index, isMoveOnly);
			return;
		}
		StartCoroutine(MoveRoutine(index, target, moveTime, isMoveOnly));
	}

	private IEnumerator MoveRoutine(int index, float target, float moveTime, bool isMoveOnly)
	{
		float start = GetScrollPosition();
		float elapsed = 0f;
		while (elapsed < moveTime)
		{
			elapsed += Time.deltaTime;
			SetScrollPosition(Mathf.Lerp(start, target, Mathf.Clamp01(elapsed / moveTime)));
			yield return null;
		}
		SetScrollPosition(target);
		OnMoveEnd(index, isMoveOnly);
	}

	private void OnMoveEnd(int index, bool isMoveOnly)
	{
		if (!isMoveOnly && onMoveEnd != null)
		{
			onMoveEnd(index);
		}
	}

	private float MaxOffset()
	{
		float viewSize = 0f;
		var viewport = scrollRect.transform as RectTransform;
		if (viewport != null)
		{
			viewSize = isVertical ? viewport.rect.height : viewport.rect.width;
		}
		return Mathf.Max(0f, maxCount * Step - spacing - viewSize);
	}

	private void UpdateContentSize()
	{
		var size = Content.sizeDelta;
		float length = Mathf.Max(0f, maxCount * Step - spacing);
		Content.sizeDelta = isVertical ? new Vector2(size.x, length) : new Vector2(length, size.y);
	}

	private void SetOffset(float offset)
	{
		Content.anchoredPosition = isVertical ? new Vector2(Content.anchoredPosition.x, offset) : new Vector2(-offset, Content.anchoredPosition.y);
	}

	private void OnScroll(Vector2 value)
	{
		UpdateNodes(false);
		CheckPull();
	}

	/// <summary>
	/// 端を越えて引っ張られたら一度だけ通知する（戻ると再び通知できる）
	/// </summary>
	private void CheckPull()
	{
		float offset = GetScrollPosition();
		bool overStart = offset < -pullToRefreshDistance;
		bool overEnd = offset > MaxOffset() + pullToRefreshDistance;
		if (!overStart && !overEnd)
		{
			isPulling = false;
			return;
		}
		if (isPulling)
		{
			return;
		}
		isPulling = true;
		if (onPullToRefresh != null)
		{
			onPullToRefresh(overEnd);
		}
	}

	/// <summary>
	/// 表示範囲の行にノードを割り当てる。force の時は行が変わっていなくても描き直す
	/// </summary>
	private void UpdateNodes(bool force)
	{
		if (instantateNodeCount == 0)
		{
			return;
		}
		int first = Mathf.Max(0, Mathf.FloorToInt(GetScrollPosition() / Step));
		for (int i = first; i < first + instantateNodeCount; ++i)
		{
			int nodeNo = i % instantateNodeCount;
			var node = nodeList[nodeNo];
			node.anchoredPosition = isVertical ? new Vector2(node.anchoredPosition.x, -Step * i) : new Vector2(Step * i, node.anchoredPosition.y);
			if (!force && nodeIndexes[nodeNo] == i)
			{
				continue;
			}
			nodeIndexes[nodeNo] = i;
			// Rows past maxCount are still handed over; the controller hides those nodes.
			if (onUpdateNode != null)
			{
				onUpdateNode(i, node.gameObject);
			}
		}
	}
}
