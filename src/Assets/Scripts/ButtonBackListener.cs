/*
 * Each frame, calls every backEvents subscriber when Escape was pressed that frame.
 */
using UnityEngine;

public class ButtonBackListener : MonoBehaviour {
    public event System.Action backEvents;

    void Update() {
        if (Input.GetKeyDown(KeyCode.Escape) && backEvents != null) {
            backEvents();
        }
    }
}
