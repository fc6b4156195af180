/*
 * Runs the practice-mode assembly window, whose only control is a Return button. Init has the
 * scene component scatter every device and arm the first one, then routes the button's focus and
 * press events to handlers. Focus swaps the select and no-select images, and a press plays a
 * sound. A release counts only while the button is still focused or touched; it plays a second
 * sound, waits 245 ms and switches to the PracticeMode window. OnViewHide ends the assembly,
 * prepares device splitting again and removes every listener that Init added.
 */
using Cysharp.Threading.Tasks;
using DltFramework;
using Microsoft.MixedReality.Toolkit.UI;
using System;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(BaseWindowGenerateScripts))]
public class PracticeModeDeviceAssembly : BaseWindow
{
    //返回
    private GameObject _return;
    private Interactable _returnInteractable;
    private PressableButtonHoloLens2 _returnPressableButtonHoloLens2;
    private Image _returnSelect;
    private Image _returnNoSelect;

    public override void Init()
    {
        // DeviceAssemblyInit disables dragging on every device, and SetDeviceAssembly(0) then
        // re-enables it for the first device only, so swapping the two calls would leave no device
        // grabbable. DeviceAssemblyInit contains no await, so it finishes before the next line
        // runs.
        ListenerFrameComponent.Instance.practiceModeDeviceAssemblySceneComponent.DeviceAssemblyInit();
        //初始化第一个设备
        ListenerFrameComponent.Instance.practiceModeDeviceAssemblySceneComponent.SetDeviceAssembly(0);

        //返回---------------------------------------------------------------------------------------------------
        ((InteractableOnFocusReceiver)_returnInteractable.InteractableEvents[0].Receiver).OnFocusOn.AddListener(OnReturnEnter);
        ((InteractableOnFocusReceiver)_returnInteractable.InteractableEvents[0].Receiver).OnFocusOff.AddListener(OnReturnExit);
        ((InteractableOnPressReceiver)_returnInteractable.InteractableEvents[1].Receiver).OnPress.AddListener(OnReturnPressed);
        ((InteractableOnPressReceiver)_returnInteractable.InteractableEvents[1].Receiver).OnRelease.AddListener(OnReturnRelease);
        // Pointer input on the Interactable and direct touch on the pressable button both reach
        // the same two handlers.
        _returnPressableButtonHoloLens2.ButtonPressed.AddListener(OnReturnPressed);
        _returnPressableButtonHoloLens2.ButtonReleased.AddListener(OnReturnRelease);
    }

    protected override void InitView()
    {
        // The GameObject, Interactable and PressableButtonHoloLens2 are all bound from the same
        // child named "Return"; the two images come from their own children.
        BindUi(ref _return, "Return");
        BindUi(ref _returnInteractable, "Return");
        BindUi(ref _returnPressableButtonHoloLens2, "Return");
        BindUi(ref _returnSelect, "ReturnSelect");
        BindUi(ref _returnNoSelect, "ReturnNoSelect");
    }

    protected override void InitListener()
    {
    }

    /// <summary>
    /// 返回按钮
    /// </summary>
    private void OnReturnClick()
    {
        HideThisView();
        ShowView(typeof(PracticeMode));
    }

    /// <summary>
    /// 返回的进入和退出
    /// </summary>
    private void OnReturnEnter()
    {
        // OnReturnExit sets the opposite pair, so exactly one of the two images is visible at a
        // time.
        DisPlayObj(true, _returnSelect);
        DisPlayObj(false, _returnNoSelect);
    }

    private void OnReturnExit()
    {
        DisPlayObj(false, _returnSelect);
        DisPlayObj(true, _returnNoSelect);
    }

    /// <summary>
    /// 返回的按下和松开
    /// </summary>
    private void OnReturnPressed()
    {
        ListenerFrameComponent.Instance.buttonAudioSceneComponent.PlayButtonPressAudio();
    }

    private async void OnReturnRelease()
    {
        //如果两个都没有选中，不执行
        if (_returnInteractable.HasFocus == false
            && _returnPressableButtonHoloLens2.IsTouching == false)
        {
            return;
        }

        ListenerFrameComponent.Instance.buttonAudioSceneComponent.PlayButtonUnpressAudio();

        // The window stays visible for 245 ms after the unpress sound before it is replaced.
        await UniTask.Delay(TimeSpan.FromMilliseconds(245));

        //关闭该界面
        HideThisView();
        ShowView(typeof(PracticeMode));
    }

    public override void OnViewHide()
    {
        // EndSetDeviceAssembly detaches the armed device's listeners and hides every placement
        // marker.
        base.OnViewHide();

        //重置设备
        ListenerFrameComponent.Instance.practiceModeDeviceAssemblySceneComponent.EndSetDeviceAssembly();

        //初始化设备分解	---- 场景切换中反复使用
        ListenerFrameComponent.Instance.deviceSplitSceneComponent.DeviceSplitInit();

        //注销所有事件
        ((InteractableOnFocusReceiver)_returnInteractable.InteractableEvents[0].Receiver).OnFocusOn.RemoveListener(OnReturnEnter);
        ((InteractableOnFocusReceiver)_returnInteractable.InteractableEvents[0].Receiver).OnFocusOff.RemoveListener(OnReturnExit);
        ((InteractableOnPressReceiver)_returnInteractable.InteractableEvents[1].Receiver).OnPress.RemoveListener(OnReturnPressed);
        ((InteractableOnPressReceiver)_returnInteractable.InteractableEvents[1].Receiver).OnRelease.RemoveListener(OnReturnRelease);
        _returnPressableButtonHoloLens2.ButtonPressed.RemoveListener(OnReturnPressed);
        _returnPressableButtonHoloLens2.ButtonReleased.RemoveListener(OnReturnRelease);
    }
}
