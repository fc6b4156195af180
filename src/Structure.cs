/*
 * Plays a video when shown and offers one return button that leads to the DeviceRun view. InitView
 * binds the video display, the media player and the Return button's components. Init needs those
 * bindings; it attaches the button's focus and press handlers and starts playback. OnViewHide
 * detaches the same handlers. A release that still has focus or touch plays a sound, waits 245 ms,
 * hides this view and shows DeviceRun.
 */
using DltFramework;
using Microsoft.MixedReality.Toolkit.UI;
using RenderHeads.Media.AVProVideo;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using Cysharp.Threading.Tasks;


[RequireComponent(typeof(BaseWindowGenerateScripts))]
public class Structure : BaseWindow
{
    private DisplayUGUI _videoDisplayDisplayUGUI;
    /// <summary>
    /// The Return object is bound both as an Interactable and as a PressableButtonHoloLens2, and
    /// both feed the same press and release handlers.
    /// </summary>
    private Interactable _returnInteractable;
    private PressableButtonHoloLens2 _returnPressableButtonHoloLens2;
    private Image _returnSelect;
    private Image _returnNoSelect;
    private MediaPlayer _mediaPlayerMediaPlayer;

    public override void Init()
    {
        // InteractableEvents index 0 must hold a focus receiver and index 1 a press receiver, or
        // the As casts will not reach the OnFocus and OnPress events.
        _returnInteractable.InteractableEvents[0].Receiver.As<InteractableOnFocusReceiver>().OnFocusOn.AddListener(OnReturnEnter);
        _returnInteractable.InteractableEvents[0].Receiver.As<InteractableOnFocusReceiver>().OnFocusOff.AddListener(OnReturnExit);
        _returnInteractable.InteractableEvents[1].Receiver.As<InteractableOnPressReceiver>().OnPress.AddListener(OnReturnPressed);
        _returnInteractable.InteractableEvents[1].Receiver.As<InteractableOnPressReceiver>().OnRelease.AddListener(OnReturnRelease);
        _returnPressableButtonHoloLens2.ButtonPressed.AddListener(OnReturnPressed);
        _returnPressableButtonHoloLens2.ButtonReleased.AddListener(OnReturnRelease);
        // Play is called on each Init, so playback is started each time the view is initialized.
        _mediaPlayerMediaPlayer.Play();
    }

    protected override void InitView()
    {
        BindUi(ref _videoDisplayDisplayUGUI, "VideoDisplay");
        BindUi(ref _returnInteractable, "Return");
        BindUi(ref _returnPressableButtonHoloLens2, "Return");
        BindUi(ref _returnSelect, "ReturnSelect");
        BindUi(ref _returnNoSelect, "ReturnNoSelect");
        BindUi(ref _mediaPlayerMediaPlayer, "MediaPlayer");
    }

    protected override void InitListener()
    {
    }
    
    private void OnReturnEnter()
    {
        DisPlayObj(true, _returnSelect);
        DisPlayObj(false, _returnNoSelect);
    }
    
    private void OnReturnExit()
    {
        DisPlayObj(false, _returnSelect);
        DisPlayObj(true, _returnNoSelect);
    }
    
    private void OnReturnPressed()
    {
        ListenerFrameComponent.Instance.buttonAudioSceneComponent.PlayButtonPressAudio();
    }
    
    private async void OnReturnRelease()
    {
        // Proceeds when the button still has focus or is being touched. Only a release with
        // neither is ignored.
        if (_returnInteractable.HasFocus==false
            && _returnPressableButtonHoloLens2.IsTouching == false)
        {
            return;
        }
        
        ListenerFrameComponent.Instance.buttonAudioSceneComponent.PlayButtonUnpressAudio();
        await UniTask.Delay(System.TimeSpan.FromMilliseconds(245));

        // Hides this view before showing DeviceRun, 245 ms after the release sound starts.
        HideThisView();
        ShowView(typeof(DeviceRun));
    }

    /// <summary>
    /// Removes the six listeners Init adds, so a later Init does not attach a second copy of each
    /// handler.
    /// </summary>
    public override void OnViewHide()
    {
        base.OnViewHide();
        _returnInteractable.InteractableEvents[0].Receiver.As<InteractableOnFocusReceiver>().OnFocusOn.RemoveListener(OnReturnEnter);
        _returnInteractable.InteractableEvents[0].Receiver.As<InteractableOnFocusReceiver>().OnFocusOff.RemoveListener(OnReturnExit);
        _returnInteractable.InteractableEvents[1].Receiver.As<InteractableOnPressReceiver>().OnPress.RemoveListener(OnReturnPressed);
        _returnInteractable.InteractableEvents[1].Receiver.As<InteractableOnPressReceiver>().OnRelease.RemoveListener(OnReturnRelease);
        _returnPressableButtonHoloLens2.ButtonPressed.RemoveListener(OnReturnPressed);
        _returnPressableButtonHoloLens2.ButtonReleased.RemoveListener(OnReturnRelease);    
    }
}
