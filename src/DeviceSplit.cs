/*
 * Runs the device-splitting exercise window, which has a single return button and leaves the
 * splitting itself to the scene's device-split component. Init resets every device and starts the
 * sequence at index 0. Releasing return goes back to PracticeMode. OnViewHide stops the sequence
 * and resets the devices again.
 */
using System;
using Cysharp.Threading.Tasks;
using DltFramework;
using Microsoft.MixedReality.Toolkit.UI;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(BaseWindowGenerateScripts))]
public class DeviceSplit : BaseWindow
{
    private GameObject _return;
    private Interactable _returnInteractable;
    private PressableButtonHoloLens2 _returnPressableButtonHoloLens2;
    private Image _returnSelect;
    private Image _returnNoSelect;

    /// <summary>
    /// Dereferences the return fields, so InitView must run first. The reset before
    /// SetDeviceSplit(0) puts every device back at its recorded pose with manipulation off, so the
    /// sequence starts from the first device in that state.
    /// </summary>
    public override void Init()
    {
        _returnInteractable.InteractableEvents[0].Receiver.As<InteractableOnFocusReceiver>().OnFocusOn.AddListener(OnReturnEnter);
        _returnInteractable.InteractableEvents[0].Receiver.As<InteractableOnFocusReceiver>().OnFocusOff.AddListener(OnReturnExit);
        _returnInteractable.InteractableEvents[1].Receiver.As<InteractableOnPressReceiver>().OnPress.AddListener(OnReturnPressed);
        _returnInteractable.InteractableEvents[1].Receiver.As<InteractableOnPressReceiver>().OnRelease.AddListener(OnReturnRelease);
        _returnPressableButtonHoloLens2.ButtonPressed.AddListener(OnReturnPressed);
        _returnPressableButtonHoloLens2.ButtonReleased.AddListener(OnReturnRelease);

        ListenerFrameComponent.Instance.deviceSplitSceneComponent.DeviceSplitInit();
        ListenerFrameComponent.Instance.deviceSplitSceneComponent.SetDeviceSplit(0);
    }

    protected override void InitView()
    {
        this.BindUi(ref _return, "Return");
        this.BindUi(ref _returnInteractable, "Return");
        this.BindUi(ref _returnPressableButtonHoloLens2, "Return");
        this.BindUi(ref _returnSelect, "ReturnSelect");
        this.BindUi(ref _returnNoSelect, "ReturnNoSelect");
    }


    protected override void InitListener()
    {
    }


    /// <summary>
    /// 返回按键停留
    /// </summary>
    private void OnReturnEnter()
    {
        DisPlayObj(true, _returnSelect);
        DisPlayObj(false, _returnNoSelect);
    }

    /// <summary>
    /// 返回按键退出
    /// </summary>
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
        // Ignores a release once the pointer has left the button and no finger is touching it.
        if (!_returnInteractable.HasFocus && !_returnPressableButtonHoloLens2.IsTouching)
            return;
        ListenerFrameComponent.Instance.buttonAudioSceneComponent.PlayButtonUnpressAudio();
        await UniTask.Delay(TimeSpan.FromMilliseconds(245)); //等待按键动画先完成
        HideThisView();
        ShowView(typeof(PracticeMode));
    }

    private void OnReturnClick()
    {
    }

    public override void OnViewHide()
    {
        base.OnViewHide();
        _returnInteractable.InteractableEvents[0].Receiver.As<InteractableOnFocusReceiver>().OnFocusOn.RemoveListener(OnReturnEnter);
        _returnInteractable.InteractableEvents[0].Receiver.As<InteractableOnFocusReceiver>().OnFocusOff.RemoveListener(OnReturnExit);
        _returnInteractable.InteractableEvents[1].Receiver.As<InteractableOnPressReceiver>().OnPress.RemoveListener(OnReturnPressed);
        _returnInteractable.InteractableEvents[1].Receiver.As<InteractableOnPressReceiver>().OnRelease.RemoveListener(OnReturnRelease);
        _returnPressableButtonHoloLens2.ButtonPressed.RemoveListener(OnReturnPressed);
        _returnPressableButtonHoloLens2.ButtonReleased.RemoveListener(OnReturnRelease);

        // Stopping first deletes the distance-check task and unhooks the current device's focus
        // handlers. The reset then restores every pose, hides tooltips and outlines, and turns
        // manipulation off, so a later visit starts from the same state.
        ListenerFrameComponent.Instance.deviceSplitSceneComponent.StopDeviceSplit();
        ListenerFrameComponent.Instance.deviceSplitSceneComponent.DeviceSplitInit();


    }
}
