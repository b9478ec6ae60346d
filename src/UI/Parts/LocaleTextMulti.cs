/*
 * Applies locale keys to a list of Text entries instead of the single entry of LocaleText. Its
 * Refesh override does not call the base, so the inherited changeText entry is not updated.
 */
using UnityEngine;
using System.Collections.Generic;

namespace UI.Parts
{
    [ExecuteInEditMode]
    public class LocaleTextMulti : LocaleText
    {
        [SerializeField]
        protected List<TextData> changeTextDataList = null;

        protected override void Refesh()
        {
            // A null list skips the refresh; each entry then goes through the same null and
            // empty-key checks as the single entry.
            if (changeTextDataList == null)
                return;
            foreach (var changeText in changeTextDataList)
            {
                UpdateText(changeText);
            }
        }
    }
}
