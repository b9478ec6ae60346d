/*
 * Exposes a UI button so other code can attach click listeners to it.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonBase : ModuleBase {
    public Button overallButton;

    public void SetOnClickCallback(UnityEngine.Events.UnityAction call) {
        overallButton.onClick.AddListener(call);
    }
}
