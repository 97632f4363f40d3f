/*
 * Fills an info panel with the localized name and description of the boost held by the linked item
 * controller, and hides the panel when its close button is pressed down.
 */
using UnityEngine;

public class SpellbookItemInfoController : MonoBehaviour {
    [SerializeField]
    BoostItemController spellItemController;
    [SerializeField]
    GameObject closeBtn;
    [SerializeField]
    UILabel nameLabel;
    [SerializeField]
    UILabel descriptionLabel;

	// Use this for initialization
	void Start () {
        // Both texts are read once here, so later changes to boostData are not shown.
        UIEventListener.Get(closeBtn).onPress += OnCloseClick;
        SetNameLabel();
        SetDescriptionLabel();
    }

    void SetNameLabel() {
        nameLabel.text = LocaleManager.instance.GetItem(spellItemController.boostData.title);
    }

    void SetDescriptionLabel() {
        descriptionLabel.text = LocaleManager.instance.GetItem(spellItemController.boostData.description);
    }

    public void OnCloseClick(GameObject btn, bool isPressed) {
        if (isPressed) {
            // Deactivates rather than destroys, so the same panel can be shown again.
            gameObject.SetActive(false);
        }
    }
}
