/*
 * Draws one scroll list row for an emblem, either as a creation recipe or as an enhancement of an
 * owned emblem. UpdateNodeInner tries the creation model first and then the enhancement model.
 * Each branch passes the emblem, a level to show and a count to DrawCommon, then turns on at most
 * one of the two NG overlays, depending on whether the action is possible. The button, when
 * assigned, selects the node.
 */
using UI.Parts.Common.Icon;
using UnityEngine;
using UnityEngine.UI;

public class EmblemCreateListNode : ScrollListNode
{
	[SerializeField]
	ScrollText nameText;

	[SerializeField]
	Text noteText;

	[SerializeField]
	Text countText;

	[SerializeField]
	IconContent iconContent;

	[SerializeField]
	Text levelText;

	[SerializeField]
	Button button;

	[SerializeField]
	GameObject createNg;

	[SerializeField]
	GameObject enhanceNG;

	void Awake()
	{
		if (button != null)
		{
			button.onClick.AddListener(SelectNode);
		}
	}

	protected override void UpdateNodeInner(object model)
	{
		// The model is cast to each type in turn; data of neither type, or null, falls through
		// both branches to the error log.
		if (DrawFromCreate(model as App.Model.EmblemCreate)) { return; }
		if (DrawFromEnhance(model as App.Model.EmblemEnhance)) { return; }

		Debug.LogError("invalid model. model is null.");
	}

	bool DrawFromCreate(App.Model.EmblemCreate create)
	{
		if (create == null) { return false; }

		// A recipe always shows level 1 and the level-1 description.
		DrawCommon(create.recipe.GetEmblem(), 1, create.GetCurrentCount());

		createNg.SetActive(!create.CanCreate());
		enhanceNG.SetActive(false);

		return true;
	}

	bool DrawFromEnhance(App.Model.EmblemEnhance enhance)
	{
		if (enhance == null) { return false; }

		Debug.LogFormat("id:{0},level:{1},count:{2},cost:{3}", enhance.baseUserEmblem.emblem_id, enhance.baseUserEmblem.level, enhance.count, enhance.GetCost());
		// Enhancement previews the next level, so an emblem at level 3 shows 4 and the level-4
		// description.
		DrawCommon(enhance.baseUserEmblem.Emblem, enhance.baseUserEmblem.level + 1, enhance.count);

		createNg.SetActive(false);
		enhanceNG.SetActive(!enhance.CanEnhance());

		return true;
	}

	void DrawCommon(App.Model.Emblem emblem, int level, int count)
	{
		iconContent.SetIconContent(emblem);
		levelText.text = level.ToString();

		nameText.SetText(emblem.name);
		nameText.AnimationStart();

		noteText.text = emblem.GetDescription(level);
		// The count is clamped to 0..99: -5 shows 0 and 150 shows 99.
		countText.text = Mathf.Min(99, Mathf.Max(0, count)).ToString();
	}
}
