// Stand-in for MRTK 2 (Microsoft.MixedReality.Toolkit): the interactables, receivers, buttons and hand
// manipulation components the scripts use. The player drives them as gaze, air tap, finger and hand.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace Microsoft.MixedReality.Toolkit.UI
{
    public class ReceiverBase
    {
    }

    public class InteractableOnFocusReceiver : ReceiverBase
    {
        public UnityEvent OnFocusOn = new UnityEvent();
        public UnityEvent OnFocusOff = new UnityEvent();
    }

    public class InteractableOnPressReceiver : ReceiverBase
    {
        public UnityEvent OnPress = new UnityEvent();
        public UnityEvent OnRelease = new UnityEvent();
    }

    public class InteractableOnTouchReceiver : ReceiverBase
    {
        public UnityEvent OnTouchStart = new UnityEvent();
    }

    [Serializable]
    public class InteractableEvent
    {
        private Type _receiverType;
        public ReceiverBase Receiver;

        public Type ReceiverType
        {
            get => _receiverType;
            set
            {
                _receiverType = value;
                Receiver = (ReceiverBase)Activator.CreateInstance(value);
            }
        }
    }

    public class Interactable : MonoBehaviour
    {
        public List<InteractableEvent> InteractableEvents = new List<InteractableEvent>();
        public UnityEvent OnClick = new UnityEvent();
        public bool HasFocus { get; private set; }

        IEnumerable<T> Receivers<T>() => InteractableEvents.Select(e => e.Receiver).OfType<T>().ToList();

        public void SetFocus(bool focus)
        {
            HasFocus = focus;
            foreach (var receiver in Receivers<InteractableOnFocusReceiver>())
            {
                (focus ? receiver.OnFocusOn : receiver.OnFocusOff).Invoke();
            }
        }

        public void SetPress(bool press)
        {
            foreach (var receiver in Receivers<InteractableOnPressReceiver>())
            {
                (press ? receiver.OnPress : receiver.OnRelease).Invoke();
            }
        }

        public void TriggerOnClick() => OnClick.Invoke();

        public void Touch()
        {
            foreach (var receiver in Receivers<InteractableOnTouchReceiver>())
            {
                receiver.OnTouchStart.Invoke();
            }
        }
    }

    public class PressableButtonHoloLens2 : MonoBehaviour
    {
        public UnityEvent ButtonPressed = new UnityEvent();
        public UnityEvent ButtonReleased = new UnityEvent();
        public bool IsTouching { get; set; }
    }

    /// <summary>
    /// Empty in this stub, whereas MRTK's ObjectManipulator moves, rotates and scales its object
    /// under hand input; here a position only changes when something sets it.
    /// </summary>
    public class ObjectManipulator : MonoBehaviour
    {
    }

    public class ToolTip : MonoBehaviour
    {
        public string ToolTipText = "";
    }

    /// <summary>
    /// Holds the settings only; MRTK's BoundingBox also draws the box and its handles and lets them
    /// be dragged, which nothing here does.
    /// </summary>
    public class BoundingBox : MonoBehaviour
    {
        public GameObject Target;
        public BoxCollider BoundsOverride;
        public Material BoxMaterial;
        public Material BoxGrabbedMaterial;
        public Material WireframeMaterial;
        public Material HandleMaterial;
        public Material HandleGrabbedMaterial;
        public float ScaleHandleSize = 0.016f;
        public float RotationHandleSize = 0.016f;
        public bool ShowScaleHandles = true;
        public bool ShowRotationHandleForX = true;
        public bool ShowRotationHandleForY = true;
        public bool ShowRotationHandleForZ = true;
    }
}

namespace Microsoft.MixedReality.Toolkit.UI.BoundsControl
{
    /// <summary>
    /// Empty here, unlike MRTK's BoundsControl, which shows and drives bounds handles.
    /// </summary>
    public class BoundsControl : MonoBehaviour
    {
    }
}

namespace Microsoft.MixedReality.Toolkit.Utilities
{
    public class MeshOutline : MonoBehaviour
    {
        public Material OutlineMaterial;
        public float OutlineWidth = 0.01f;
    }
}

namespace Microsoft.MixedReality.Toolkit.Input
{
    public class NearInteractionTouchableVolume : MonoBehaviour
    {
    }
}
