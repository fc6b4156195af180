/*
 * Drives a menu window with three hand-tracked buttons that lead to the normal-run, structure and
 * practice-mode views. Each button has a focus pair that swaps a highlighted and a plain image.
 * Its press handler plays a press sound. Its release handler plays a release sound, waits for the
 * button animation, then replaces this window with the target view. InitView binds the controls by
 * object name, Init subscribes the handlers, and OnViewHide unsubscribes them.
 */
using System;
using Cysharp.Threading.Tasks;
using DltFramework;
using Microsoft.MixedReality.Toolkit.UI;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(BaseWindowGenerateScripts))]
public class DeviceRun : BaseWindow
{
    /// <summary>
    /// Each button is bound three times under one object name (GameObject, Interactable,
    /// PressableButtonHoloLens2), plus two images whose names add a Select or NoSelect suffix; the
    /// same pattern repeats for structure and return.
    /// </summary>
    private GameObject _normalRun;
    private Interactable _normalRunInteractable;
    private PressableButtonHoloLens2 _normalRunPressableButtonHoloLens2;
    private Image _normalRunSelect;
    private Image _normalRunNoSelect;
    private GameObject _structure;
    private Interactable _structureInteractable;
    private PressableButtonHoloLens2 _structurePressableButtonHoloLens2;
    private Image _structureSelect;
    private Image _structureNoSelect;
    private GameObject _return;
    private Interactable _returnInteractable;
    private PressableButtonHoloLens2 _returnPressableButtonHoloLens2;
    private Image _returnSelect;
    private Image _returnNoSelect;

    /// <summary>
    /// Dereferences fields that only InitView assigns, so InitView must have run before this. Slot
    /// 0 of each Interactable's events is read as a focus receiver and slot 1 as a press receiver,
    /// so the receivers on the prefab must stay in that order.
    /// </summary>
    public override void Init()
    {
        _normalRunInteractable.InteractableEvents[0].Receiver.As<InteractableOnFocusReceiver>().OnFocusOn.AddListener(OnNormalRunEnter);
        _normalRunInteractable.InteractableEvents[0].Receiver.As<InteractableOnFocusReceiver>().OnFocusOff.AddListener(OnNormalRunExit);
        _normalRunInteractable.InteractableEvents[1].Receiver.As<InteractableOnPressReceiver>().OnPress.AddListener(OnNormalRunPressed);
        _normalRunInteractable.InteractableEvents[1].Receiver.As<InteractableOnPressReceiver>().OnRelease.AddListener(OnNormalRunRelease);
        // Press and release are also taken from the HoloLens 2 pressable button, so both a far
        // pointer click and a direct finger push reach the same handlers.
        _normalRunPressableButtonHoloLens2.ButtonPressed.AddListener(OnNormalRunPressed);
        _normalRunPressableButtonHoloLens2.ButtonReleased.AddListener(OnNormalRunRelease);

        _returnInteractable.InteractableEvents[0].Receiver.As<InteractableOnFocusReceiver>().OnFocusOn.AddListener(OnReturnEnter);
        _returnInteractable.InteractableEvents[0].Receiver.As<InteractableOnFocusReceiver>().OnFocusOff.AddListener(OnReturnExit);
        _returnInteractable.InteractableEvents[1].Receiver.As<InteractableOnPressReceiver>().OnPress.AddListener(OnReturnPressed);
        _returnInteractable.InteractableEvents[1].Receiver.As<InteractableOnPressReceiver>().OnRelease.AddListener(OnReturnRelease);
        _returnPressableButtonHoloLens2.ButtonPressed.AddListener(OnReturnPressed);
        _returnPressableButtonHoloLens2.ButtonReleased.AddListener(OnReturnRelease);

        // The structure button gets its four handlers through MRTKButtonListener instead of inline
        // subscriptions; OnViewHide hands the same delegates to its RemoveListener.
        MRTKButtonListener.AddListener(_structureInteractable, _structurePressableButtonHoloLens2,
            OnStructureEnter,
            OnStructureExit,
            OnStructurePressed,
            OnStructureRelease);
    }

    protected override void InitView()
    {
        // The strings must match object names in the window hierarchy; each button name is used
        // for three component types on the same object.
        this.BindUi(ref _normalRun, "NormalRun");
        this.BindUi(ref _normalRunInteractable, "NormalRun");
        this.BindUi(ref _normalRunPressableButtonHoloLens2, "NormalRun");
        this.BindUi(ref _normalRunSelect, "NormalRunSelect");
        this.BindUi(ref _normalRunNoSelect, "NormalRunNoSelect");

        this.BindUi(ref _structure, "Structure");
        this.BindUi(ref _structureInteractable, "Structure");
        this.BindUi(ref _structurePressableButtonHoloLens2, "Structure");
        this.BindUi(ref _structureSelect, "StructureSelect");
        this.BindUi(ref _structureNoSelect, "StructureNoSelect");

        this.BindUi(ref _return, "Return");
        this.BindUi(ref _returnInteractable, "Return");
        this.BindUi(ref _returnPressableButtonHoloLens2, "Return");
        this.BindUi(ref _returnSelect, "ReturnSelect");
        this.BindUi(ref _returnNoSelect, "ReturnNoSelect");
    }

    protected override void InitListener()
    {
    }

    #region Return

    /// <summary>
    /// 返回按键停留
    /// </summary>
    private void OnReturnEnter()
    {
        // Showing the Select image while hiding NoSelect gives the hover look; the exit handler
        // restores the reverse pair.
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
        // Only sound happens on press; the view change waits for the release, so a press that
        // slides off the button changes nothing.
        ListenerFrameComponent.Instance.buttonAudioSceneComponent.PlayButtonPressAudio();
    }

    private async void OnReturnRelease()
    {
        // A release counts only while the pointer still focuses the button or a finger still
        // touches it; releasing after moving off the button cancels the action.
        if (!_returnInteractable.HasFocus && !_returnPressableButtonHoloLens2.IsTouching)
            return;
        ListenerFrameComponent.Instance.buttonAudioSceneComponent.PlayButtonUnpressAudio();
        // The method is async void, so the release event returns at once and the view swap runs
        // after the wait.
        await UniTask.Delay(TimeSpan.FromMilliseconds(245)); //等待按键动画先完成
        HideThisView();
        ShowView(typeof(PracticeMode));
    }

    #endregion

    #region Structure

    private void OnStructureEnter()
    {
        DisPlayObj(true, _structureSelect);
        DisPlayObj(false, _structureNoSelect);
    }

    private void OnStructureExit()
    {
        DisPlayObj(false, _structureSelect);
        DisPlayObj(true, _structureNoSelect);
    }

    private void OnStructurePressed()
    {
        ListenerFrameComponent.Instance.buttonAudioSceneComponent.PlayButtonPressAudio();
    }

    private async void OnStructureRelease()
    {
        // Same focus-or-touch guard as the return button; on success the Structure view replaces
        // this one.
        if (!_structureInteractable.HasFocus && !_structurePressableButtonHoloLens2.IsTouching)
            return;
        ListenerFrameComponent.Instance.buttonAudioSceneComponent.PlayButtonUnpressAudio();
        await UniTask.Delay(TimeSpan.FromMilliseconds(245)); //等待按键动画先完成
        HideThisView();
        ShowView(typeof(Structure));
    }

    #endregion

    #region NormalRun

    private void OnNormalRunEnter()
    {
        DisPlayObj(true, _normalRunSelect);
        DisPlayObj(false, _normalRunNoSelect);
    }

    private void OnNormalRunExit()
    {
        DisPlayObj(false, _normalRunSelect);
        DisPlayObj(true, _normalRunNoSelect);
    }

    private void OnNormalRunPressed()
    {
        ListenerFrameComponent.Instance.buttonAudioSceneComponent.PlayButtonPressAudio();
    }

    private async void OnNormalRunRelease()
    {
        // Same focus-or-touch guard; on success the NormalRun view replaces this one.
        if (!_normalRunInteractable.HasFocus && !_normalRunPressableButtonHoloLens2.IsTouching)
            return;
        ListenerFrameComponent.Instance.buttonAudioSceneComponent.PlayButtonUnpressAudio();
        await UniTask.Delay(TimeSpan.FromMilliseconds(245)); //等待按键动画先完成
        HideThisView();
        ShowView(typeof(NormalRun));
    }

    #endregion

    /// <summary>
    /// Removes every subscription made in Init with the same delegates, so if Init runs again the
    /// buttons do not end up with duplicate handlers.
    /// </summary>
    public override void OnViewHide()
    {
        base.OnViewHide();
        _normalRunInteractable.InteractableEvents[0].Receiver.As<InteractableOnFocusReceiver>().OnFocusOn.RemoveListener(OnNormalRunEnter);
        _normalRunInteractable.InteractableEvents[0].Receiver.As<InteractableOnFocusReceiver>().OnFocusOff.RemoveListener(OnNormalRunExit);
        _normalRunInteractable.InteractableEvents[1].Receiver.As<InteractableOnPressReceiver>().OnPress.RemoveListener(OnNormalRunPressed);
        _normalRunInteractable.InteractableEvents[1].Receiver.As<InteractableOnPressReceiver>().OnRelease.RemoveListener(OnNormalRunRelease);
        _normalRunPressableButtonHoloLens2.ButtonPressed.RemoveListener(OnNormalRunPressed);
        _normalRunPressableButtonHoloLens2.ButtonReleased.RemoveListener(OnNormalRunRelease);

        _returnInteractable.InteractableEvents[0].Receiver.As<InteractableOnFocusReceiver>().OnFocusOn.RemoveListener(OnReturnEnter);
        _returnInteractable.InteractableEvents[0].Receiver.As<InteractableOnFocusReceiver>().OnFocusOff.RemoveListener(OnReturnExit);
        _returnInteractable.InteractableEvents[1].Receiver.As<InteractableOnPressReceiver>().OnPress.RemoveListener(OnReturnPressed);
        _returnInteractable.InteractableEvents[1].Receiver.As<InteractableOnPressReceiver>().OnRelease.RemoveListener(OnReturnRelease);
        _returnPressableButtonHoloLens2.ButtonPressed.RemoveListener(OnReturnPressed);
        _returnPressableButtonHoloLens2.ButtonReleased.RemoveListener(OnReturnRelease);

        MRTKButtonListener.RemoveListener(_structureInteractable, _structurePressableButtonHoloLens2,
            OnStructureEnter,
            OnStructureExit,
            OnStructurePressed,
            OnStructureRelease);
    }
}
