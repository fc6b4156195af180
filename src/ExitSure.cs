/*
 * A confirm-or-cancel dialog for leaving the scene. Both buttons swap a highlighted and a plain
 * image on focus and play a press sound through the shared button audio component. Each acts only
 * on a release while still focused or touched, after a 245 ms scaled delay. Sure hands control to
 * SceneLoadFrameComponent.SceneEsc, while Cancel only hides this dialog. Listeners are attached in
 * Init using the components bound in InitView and detached in OnViewHide.
 */
using System;
using DG.Tweening;
using Cysharp.Threading.Tasks;
using DltFramework;
using Microsoft.MixedReality.Toolkit.UI;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(BaseWindowGenerateScripts))]
public class ExitSure : BaseWindow
{
    /// <summary>
    /// The Sure button is held as its object, its Interactable and its pressable component; the
    /// other two are used by Init, the release guard and OnViewHide.
    /// </summary>
    private GameObject _sure;
    private Interactable _sureInteractable;
    private PressableButtonHoloLens2 _surePressableButtonHoloLens2;

    private Image _sureNoSelect;
    private Image _sureSelect;
    
    /// <summary>
    /// The Cancel fields mirror the Sure fields and are bound from the Cancel names in InitView.
    /// </summary>
    private GameObject _cancel;
    private Interactable _cancelInteractable;
    private PressableButtonHoloLens2 _cancelPressableButtonHoloLens2;

    private Image _cancelNoSelect;
    private Image _cancelSelect;
    
    /// <summary>
    /// Receiver 0 must be the focus receiver and receiver 1 the press receiver, or the casts throw.
    /// Both the Interactable and the pressable button feed the same handlers.
    /// </summary>
    public override void Init()
    {
        ((InteractableOnFocusReceiver)_sureInteractable.InteractableEvents[0].Receiver).OnFocusOn.AddListener(OnSureEnter);
        ((InteractableOnFocusReceiver)_sureInteractable.InteractableEvents[0].Receiver).OnFocusOff.AddListener(OnSureExit);
        ((InteractableOnPressReceiver)_sureInteractable.InteractableEvents[1].Receiver).OnPress.AddListener(OnSurePressed);
        ((InteractableOnPressReceiver)_sureInteractable.InteractableEvents[1].Receiver).OnRelease.AddListener(OnSureReleased);
        _surePressableButtonHoloLens2.ButtonPressed.AddListener(OnSurePressed);
        _surePressableButtonHoloLens2.ButtonReleased.AddListener(OnSureReleased);
        ((InteractableOnFocusReceiver)_cancelInteractable.InteractableEvents[0].Receiver).OnFocusOn.AddListener(OnCancelEnter);
        ((InteractableOnFocusReceiver)_cancelInteractable.InteractableEvents[0].Receiver).OnFocusOff.AddListener(OnCancelExit);
        ((InteractableOnPressReceiver)_cancelInteractable.InteractableEvents[1].Receiver).OnPress.AddListener(OnCancelPressed);
        ((InteractableOnPressReceiver)_cancelInteractable.InteractableEvents[1].Receiver).OnRelease.AddListener(OnCancelReleased);
        _cancelPressableButtonHoloLens2.ButtonPressed.AddListener(OnCancelPressed);
        _cancelPressableButtonHoloLens2.ButtonReleased.AddListener(OnCancelReleased);
    }

    /// <summary>
    /// Press handlers only give audio feedback. The action waits for the release, so a press can
    /// still be abandoned by moving off the button.
    /// </summary>
    private void OnCancelPressed()
    {
        ListenerFrameComponent.Instance.buttonAudioSceneComponent.PlayButtonPressAudio();
    }

    private void OnSurePressed()
    {
        ListenerFrameComponent.Instance.buttonAudioSceneComponent.PlayButtonPressAudio();
    }

    protected override void InitView()
    {
        BindUi(ref _sure,"Sure");
        BindUi(ref _sureInteractable,"Sure");
        BindUi(ref _surePressableButtonHoloLens2,"Sure");

        BindUi(ref _sureNoSelect, "SureNoSelect");
        BindUi(ref _sureSelect, "SureSelect");


        BindUi(ref _cancel,"Cancel");
        BindUi(ref _cancelInteractable,"Cancel");
        BindUi(ref _cancelPressableButtonHoloLens2,"Cancel");
        
        BindUi(ref _cancelNoSelect, "CancelNoSelect");
        BindUi(ref _cancelSelect, "CancelSelect");
    }

    protected override void InitListener()
    {
        
    }
    
    

    
    private async void OnSureReleased()
    {
        // The checks are in the opposite order to the other dialogs, but the rule is the same:
        // return unless a hand is touching the button or focus remains on it.
        if (!_surePressableButtonHoloLens2.IsTouching && !_sureInteractable.HasFocus)
        {
            return;
        }
        
        ListenerFrameComponent.Instance.buttonAudioSceneComponent.PlayButtonUnpressAudio();
        // Waits 245 ms of scaled time on the Update loop so the unpress sound starts before
        // leaving.
        await UniTask.Delay(TimeSpan.FromMilliseconds(245), false, PlayerLoopTiming.Update);
        
        // This dialog does not hide itself first; everything after the confirmation is left to
        // SceneEsc.
        SceneLoadFrameComponent.Instance.SceneEsc();
    }


    private void OnSureExit()
    {
        DisPlayObj(false, _sureSelect);
        DisPlayObj(true, _sureNoSelect);
    }

    private void OnSureEnter()
    {
        DisPlayObj(true, _sureSelect);
        DisPlayObj(false, _sureNoSelect);
    }

    private async void OnCancelReleased()
    {
        if (!_cancelPressableButtonHoloLens2.IsTouching && !_cancelInteractable.HasFocus)
        {
            return;
        }
        
        ListenerFrameComponent.Instance.buttonAudioSceneComponent.PlayButtonUnpressAudio();
        // Same 245 ms scaled delay as Sure, so both buttons respond with the same timing.
        await UniTask.Delay(TimeSpan.FromMilliseconds(245), false, PlayerLoopTiming.Update);
        
        // Cancel only closes the dialog and changes no other view.
        HideThisView();
    }

    private void OnCancelExit()
    {
        DisPlayObj(false, _cancelSelect);
        DisPlayObj(true, _cancelNoSelect);
    }

    private void OnCancelEnter()
    {
        DisPlayObj(true, _cancelSelect);
        DisPlayObj(false, _cancelNoSelect);
    }
    
    /// <summary>
    /// Detaches every listener Init attached, for both buttons, after the base hide logic runs. A
    /// hidden dialog therefore does not react to button input until Init adds them again.
    /// </summary>
    public override void OnViewHide()
    {
        base.OnViewHide();
        
        ((InteractableOnFocusReceiver)_sureInteractable.InteractableEvents[0].Receiver).OnFocusOn.RemoveListener(OnSureEnter);
        ((InteractableOnFocusReceiver)_sureInteractable.InteractableEvents[0].Receiver).OnFocusOff.RemoveListener(OnSureExit);
        ((InteractableOnPressReceiver)_sureInteractable.InteractableEvents[1].Receiver).OnPress.RemoveListener(OnSurePressed);
        ((InteractableOnPressReceiver)_sureInteractable.InteractableEvents[1].Receiver).OnRelease.RemoveListener(OnSureReleased);
        _surePressableButtonHoloLens2.ButtonPressed.RemoveListener(OnSurePressed);
        _surePressableButtonHoloLens2.ButtonReleased.RemoveListener(OnSureReleased);
        
        ((InteractableOnFocusReceiver)_cancelInteractable.InteractableEvents[0].Receiver).OnFocusOn.RemoveListener(OnCancelEnter);
        ((InteractableOnFocusReceiver)_cancelInteractable.InteractableEvents[0].Receiver).OnFocusOff.RemoveListener(OnCancelExit);
        ((InteractableOnPressReceiver)_cancelInteractable.InteractableEvents[1].Receiver).OnPress.RemoveListener(OnCancelPressed);
        ((InteractableOnPressReceiver)_cancelInteractable.InteractableEvents[1].Receiver).OnRelease.RemoveListener(OnCancelReleased);
        _cancelPressableButtonHoloLens2.ButtonPressed.RemoveListener(OnCancelPressed);
        _cancelPressableButtonHoloLens2.ButtonReleased.RemoveListener(OnCancelReleased);
    }
}
