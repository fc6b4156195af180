/*
 * A single-button confirmation window for the end of a structural cognition session. Focus on the
 * Sure button swaps its highlighted and plain images, and a press plays a sound. A release that
 * still has focus or touch waits briefly, then closes both this window and the StructuralCognition
 * view and opens AssessmentModeDeviceAssembly. Button listeners are attached in Init and detached
 * in OnViewHide, so the components bound in InitView must already be set when Init runs.
 */
using System;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using DltFramework;
using Microsoft.MixedReality.Toolkit.UI;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(BaseWindowGenerateScripts))]
public class EndStructuralCognition: BaseWindow
{
    private GameObject _sure;
    private Interactable _sureInteractable;
    private PressableButtonHoloLens2 _surePressableButtonHoloLens2;

    private Image _sureNoSelect;
    private Image _sureSelect;

    /// <summary>
    /// Receiver 0 on the Interactable must be a focus receiver and receiver 1 a press receiver, or
    /// these casts throw an InvalidCastException. The same handlers are also hooked to the
    /// pressable button, so either input path reaches them.
    /// </summary>
    public override void Init()
    {
        ((InteractableOnFocusReceiver)_sureInteractable.InteractableEvents[0].Receiver).OnFocusOn.AddListener(OnSureEnter);
        ((InteractableOnFocusReceiver)_sureInteractable.InteractableEvents[0].Receiver).OnFocusOff.AddListener(OnSureExit);
        ((InteractableOnPressReceiver)_sureInteractable.InteractableEvents[1].Receiver).OnPress.AddListener(OnSurePressed);
        ((InteractableOnPressReceiver)_sureInteractable.InteractableEvents[1].Receiver).OnRelease.AddListener(OnSureRelease);
        _surePressableButtonHoloLens2.ButtonPressed.AddListener(OnSurePressed);
        _surePressableButtonHoloLens2.ButtonReleased.AddListener(OnSureRelease);
    }

    protected override void InitView()
    {
        BindUi(ref _sure,"Sure");
        BindUi(ref _sureInteractable,"Sure");
        BindUi(ref _surePressableButtonHoloLens2,"Sure");

        BindUi(ref _sureNoSelect, "SureNoSelect");
        BindUi(ref _sureSelect, "SureSelect");

    }

    protected override void InitListener()
    {
        
    }


    private void OnSureEnter()
    {
        DisPlayObj(true, _sureSelect);
        DisPlayObj(false, _sureNoSelect);
    }

    private void OnSureExit()
    {
        DisPlayObj(false, _sureSelect);
        DisPlayObj(true, _sureNoSelect);
    }

    private void OnSurePressed()
    {
        ListenerFrameComponent.Instance.buttonAudioSceneComponent.PlayButtonPressAudio();
    }


    private async void OnSureRelease()
    {
        // A release is ignored once focus has left the button and no hand is touching it, so
        // moving off the button before letting go cancels the action.
        if (!_sureInteractable.HasFocus && !_surePressableButtonHoloLens2.IsTouching)
        {
            return;
        }
        
        ListenerFrameComponent.Instance.buttonAudioSceneComponent.PlayButtonUnpressAudio();
        // Waits 245 ms of scaled time on the Update loop, so the view changes come after the
        // unpress sound has started.
        await UniTask.Delay(TimeSpan.FromMilliseconds(245), false, PlayerLoopTiming.Update);
        
        HideThisView();
        HideView(typeof(StructuralCognition));
        ShowView(typeof(AssessmentModeDeviceAssembly));
    }



    public override void OnViewHide()
    {
        base.OnViewHide();
        
        ((InteractableOnFocusReceiver)_sureInteractable.InteractableEvents[0].Receiver).OnFocusOn.RemoveListener(OnSureEnter);
        ((InteractableOnFocusReceiver)_sureInteractable.InteractableEvents[0].Receiver).OnFocusOff.RemoveListener(OnSureExit);
        ((InteractableOnPressReceiver)_sureInteractable.InteractableEvents[1].Receiver).OnPress.RemoveListener(OnSurePressed);
        ((InteractableOnPressReceiver)_sureInteractable.InteractableEvents[1].Receiver).OnRelease.RemoveListener(OnSureRelease);
        _surePressableButtonHoloLens2.ButtonPressed.RemoveListener(OnSurePressed);
        _surePressableButtonHoloLens2.ButtonReleased.RemoveListener(OnSureRelease);
    }
}
