/*
 * Maps each key to a list of placed scene objects whose world positions serve as icon slots;
 * GetDispMax returns the largest key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UI.Module.MyPage;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[Serializable]
public class IconPositionPattern
{
	public int key;
	public List<GameObject> posObjects;
}

public class LoginBonusPositionPattern : MonoBehaviour
{
	[SerializeField]
	private List<IconPositionPattern> pattern;

	public int GetDispMax()
	{
		// LINQ Max throws when the pattern list is empty.
		return pattern.Select(x => x.key).Max();
	}

	public List<Vector3> GetPositions(int key)
	{
		var p = pattern.Find(x => x.key == key);
		if (p == null)
		{
			Debug.LogErrorFormat("key: {0} is not defined", key);
			return null;
		}

		return p.posObjects.Select(x => x.transform.position).ToList();
	}
}
