/*
 * Attaches or detaches one set of enter, exit, press and release handlers on an MRTK Interactable
 * and its PressableButtonHoloLens2, the same wiring Login does by hand. Focus handlers go through
 * the focus receiver of the Interactable's first event, press and release through the press
 * receiver of its second event and also through the button's own events. Both methods switch an
 * inactive object on for the change and back off afterward.
 */
using Microsoft.MixedReality.Toolkit.UI;
using UnityEngine.Events;

public class MRTKButtonListener {
    public static void AddListener(Interactable interactable, PressableButtonHoloLens2 pressableButtonHoloLens2, UnityAction OnEnter, UnityAction OnExit, UnityAction OnPressed, UnityAction OnRelease) {
        // The starting active state is kept so that an object that began inactive is returned to
        // inactive; an already active object is left as it is.
        var gameObjectActiveSelf = interactable.gameObject.activeSelf;
        if (gameObjectActiveSelf == false) {
            interactable.gameObject.SetActive(true);
        }
        ((InteractableOnFocusReceiver)interactable.InteractableEvents[0].Receiver).OnFocusOn.AddListener(OnEnter);
        ((InteractableOnFocusReceiver)interactable.InteractableEvents[0].Receiver).OnFocusOff.AddListener(OnExit);
        ((InteractableOnPressReceiver)interactable.InteractableEvents[1].Receiver).OnPress.AddListener(OnPressed);
        ((InteractableOnPressReceiver)interactable.InteractableEvents[1].Receiver).OnRelease.AddListener(OnRelease);
        // OnPressed and OnRelease are registered once per event source, so either input path
        // reaches them.
        pressableButtonHoloLens2.ButtonPressed.AddListener(OnPressed);
        pressableButtonHoloLens2.ButtonReleased.AddListener(OnRelease);
        
        if (gameObjectActiveSelf == false) {
            interactable.gameObject.SetActive(false);
        }
    }
    
    /// <summary>
    /// Must be given the same handlers that were added, since removal matches them by target and
    /// method; handlers that were never added are ignored.
    /// </summary>
    public static void RemoveListener(Interactable interactable, PressableButtonHoloLens2 pressableButtonHoloLens2, UnityAction OnEnter, UnityAction OnExit, UnityAction OnPressed, UnityAction OnRelease) {
        var gameObjectActiveSelf = interactable.gameObject.activeSelf;
        if (gameObjectActiveSelf == false) {
            interactable.gameObject.SetActive(true);
        }
        ((InteractableOnFocusReceiver)interactable.InteractableEvents[0].Receiver).OnFocusOn.RemoveListener(OnEnter);
        ((InteractableOnFocusReceiver)interactable.InteractableEvents[0].Receiver).OnFocusOff.RemoveListener(OnExit);
        ((InteractableOnPressReceiver)interactable.InteractableEvents[1].Receiver).OnPress.RemoveListener(OnPressed);
        ((InteractableOnPressReceiver)interactable.InteractableEvents[1].Receiver).OnRelease.RemoveListener(OnRelease);
        pressableButtonHoloLens2.ButtonPressed.RemoveListener(OnPressed);
        pressableButtonHoloLens2.ButtonReleased.RemoveListener(OnRelease);
        if (gameObjectActiveSelf == false) {
            interactable.gameObject.SetActive(false);
        }
    }
}
