/*
 * Fills one emblem row from a UserEmblem: the icon, the name, a description for the emblem's
 * level, and the level itself. It also shows how many of this emblem the player owns. That count
 * covers every owned copy with the same emblem id, or, when isCountOfCurrentLevel is set, only the
 * copies at the same level.
 */
using App.Model;
using UI.Parts.Common.Icon;
using UnityEngine;
using UnityEngine.UI;

public class EmblemListNode : MonoBehaviour
{
    [SerializeField] private IconContent iconContent = default;
    [SerializeField] private Text nameText = default;
    [SerializeField] private Text descriptionText = default;
    [SerializeField] private Text numText = default;
    [SerializeField] private Text levelText = default;

    public void Draw(UserEmblem userEmblem, bool isCountOfCurrentLevel = false)
    {
        if (userEmblem == null)
        {
            Debug.LogError("user emblem is null.");
            return;
        }
        Emblem emblem = userEmblem.Emblem;
        iconContent.SetIconContent(emblem);
        nameText.text = emblem.name;
        descriptionText.text = emblem.GetDescription(userEmblem.level);
        levelText.text = userEmblem.level.ToString();
        var ownEmblem = UserData.Emblem.GetListForEmblemByEmblemId(emblem.id);
        int count = 0;
        if (ownEmblem != null)
        {
            if (isCountOfCurrentLevel)
            {
                count = ownEmblem.FindAll(m => m.level == userEmblem.level).Count;
            }
            else
            {
                count = ownEmblem.Count;
            }
        }
        // The count is capped for display, so owning 150 copies shows "99".
        numText.text = Mathf.Min(99, count).ToString();
    }
}
