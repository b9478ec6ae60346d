/*
 * Renders one recipe row in a scroll list: the reward's title as scrolling text, its description
 * (blank when the recipe yields a unit) and its icon. For item, unit and emblem rewards it also
 * shows the amount currently held, in red when the holding is at its maximum. When the row is
 * drawn by the scroll list through UpdateNodeInner, a "cannot" overlay may also appear: the create
 * overlay for normal recipes and the exchange overlay for other recipes. A click on the row
 * reports its index back to the list through SelectNode.
 */
using App.Model;
using UI.Parts.Common.Icon;
using UnityEngine;
using UnityEngine.UI;

public class ItemCreateListNode : ScrollListNode
{
    [SerializeField] private ScrollText nameText = default;
    [SerializeField] private Text noteText = default;
    [SerializeField] private Text countText = default;
    [SerializeField] private IconBase iconBase = default;
    [SerializeField] private GameObject countObj = default;
    [SerializeField] private Button button = default;

    [SerializeField] private GameObject createNg = default;
    [SerializeField] private GameObject exchangeNg = default;

    private void Awake()
    {
        if (button != null)
        {
            button.onClick.AddListener(SelectNode);
        }
    }

    protected override void UpdateNodeInner(object data)
    {
        var itemCreate = data as ItemCreate;
        if (itemCreate == null || itemCreate.recipe == null)
        {
            Debug.LogError("item create or recipe is null.");
            return;
        }
        Draw(itemCreate, true);
    }

    public void Draw(ItemCreate itemCreate, bool isCheckNgImage = false)
    {
        // The reward is built for the recipe's current create count, so the title and icon reflect
        // the amount being crafted.
        var receivable = itemCreate.recipe.GetReceivable(itemCreate.GetCreateCount());
        nameText.SetText(receivable.GetTitle());
        nameText.AnimationStart();
        noteText.text = itemCreate.recipe.IsUnit() ? string.Empty : receivable.GetDescription();
        countObj.SetActive(IsShowCurrentCount(itemCreate.recipe.GetRewardType()));
        if (countObj.activeSelf)
        {
            countText.color = itemCreate.IsCurrentMax() ? Color.red : Color.white;
            countText.text = itemCreate.GetCurrentCount().ToString();
        }

        // Both overlays are hidden first so that a reused row never keeps the overlay from the
        // recipe it showed before. After that, at most the one matching this recipe's type is
        // turned back on.
        if (createNg != null)
        {
            createNg.SetActive(false);
        }
        if (exchangeNg != null)
        {
            exchangeNg.SetActive(false);
        }

        if (isCheckNgImage)
        {
            GameObject ngObj = itemCreate.recipe.IsNormal() ? createNg : exchangeNg;
            if (ngObj != null)
            {
                ngObj.SetActive(IsShowNgImage(itemCreate));
            }
        }
        receivable.SetIcon(iconBase);
    }

    /// <summary>
    /// The overlay is shown when the recipe cannot be created, or when it needs more unit-item or
    /// unit capacity.
    /// </summary>
    protected bool IsShowNgImage(ItemCreate ic)
    {
        return !ic.CanCreate() || ic.IsNeedExtendUnitItemNum() || ic.IsNeedExtendUnitNum();
    }

    private bool IsShowCurrentCount(App.Receivable.Type type)
    {
        switch (type)
        {
            case App.Receivable.Type.Item:
            case App.Receivable.Type.Unit:
            case App.Receivable.Type.Emblem:
                return true;
        }
        return false;
    }
}
