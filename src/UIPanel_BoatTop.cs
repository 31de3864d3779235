/*
 * Renders a top-down snapshot of the player's boat into the panel's RawImage texture, redoing it
 * on the next activation after a boat has spawned.
 */
using UnityEngine;
using UnityEngine.UI;

public abstract class UIPanel_BoatTop : UIPanel {
    private bool _newTexture = true;

    protected override void SetupContent() {
        // Subscribed in SetupContent, which UIPanel runs once per instance.
        BoatFloat.onNotification += BoatFloat_OnNotification;
    }

    private void BoatFloat_OnNotification(BoatMessage message, BoatFloat boatfloat) {
        switch (message) {
        case BoatMessage.Spawned:
            _newTexture = true;
            break;
        }
    }

    protected override void HasBeenActivated() {
        if (_newTexture) {
            RenderTexture rt = (RenderTexture)GetComponentInChildren<RawImage>().texture;
            TopDownSnapshot.MakeTexture(Player.GetBoatFloat().gameObject.GetComponentInChildren<SnapShotValues>(), rt);
            _newTexture = false;
        }
    }
}
