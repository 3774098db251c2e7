/*
 * Toggles between the settings and home panes: the clicked tab's button is disabled and its pane
 * shown, while the other tab's button is re-enabled and its pane hidden.
 */
using UnityEngine;
using UnityEngine.UI;

public class PageManager : MonoBehaviour {
    public Button btnSettings;
    public Button btnHome;
    public GameObject paneSettings;
    public GameObject paneHome;

    public void OnSettingsClicked() {
        btnSettings.interactable = false;
        btnHome.interactable = true;
        paneSettings.SetActive(true);
        paneHome.SetActive(false);
    }

    public void onHomeClicked() {
        btnSettings.interactable = true;
        btnHome.interactable = false;
        paneSettings.SetActive(false);
        paneHome.SetActive(true);
    }
}
