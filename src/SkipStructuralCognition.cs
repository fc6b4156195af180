/*
 * Shows a confirmation dialog with Sure and Cancel buttons over the structural-cognition step.
 * Each button is wired like a standard button: focus swaps its select images, and a press plays a
 * sound. A release counts only while that button is still focused or touched; it plays a second
 * sound and waits 245 ms before acting. Sure hides the dialog, stops structural cognition, hides
 * that window and opens the assessment-mode assembly window, while Cancel hides only the dialog
 * and calls ShowReturnAndSkip. Listeners added in Init are removed in OnViewHide.
 */
using Cysharp.Threading.Tasks;
using DltFramework;
using Microsoft.MixedReality.Toolkit.UI;
using System;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(BaseWindowGenerateScripts))]
public class SkipStructuralCognition : BaseWindow
{
    /// <summary>
    /// Each button has a GameObject, Interactable and pressable button bound from one same-named
    /// child, plus select and no-select images bound from their own children.
    /// </summary>
    private GameObject _sure;
    private Interactable _sureInteractable;
    private PressableButtonHoloLens2 _surePressableButtonHoloLens2;
    private Image _sureNoSelect;
    private Image _sureSelect;

    private GameObject _cancel;
    private Interactable _cancelInteractable;
    private PressableButtonHoloLens2 _cancelPressableButtonHoloLens2;
    private Image _cancelNoSelect;
    private Image _cancelSelect;

    public override void Init()
    {
        //直接跳过
        ((InteractableOnFocusReceiver)_sureInteractable.InteractableEvents[0].Receiver).OnFocusOn.AddListener(OnSureEnter);
        ((InteractableOnFocusReceiver)_sureInteractable.InteractableEvents[0].Receiver).OnFocusOff.AddListener(OnSureExit);
        ((InteractableOnPressReceiver)_sureInteractable.InteractableEvents[1].Receiver).OnPress.AddListener(OnSurePressed);
        ((InteractableOnPressReceiver)_sureInteractable.InteractableEvents[1].Receiver).OnRelease.AddListener(OnSureRelease);
        // Pointer input and direct touch both reach the same press and release handlers.
        _surePressableButtonHoloLens2.ButtonPressed.AddListener(OnSurePressed);
        _surePressableButtonHoloLens2.ButtonReleased.AddListener(OnSureRelease);

        //取消
        ((InteractableOnFocusReceiver)_cancelInteractable.InteractableEvents[0].Receiver).OnFocusOn.AddListener(OnCancelEnter);
        ((InteractableOnFocusReceiver)_cancelInteractable.InteractableEvents[0].Receiver).OnFocusOff.AddListener(OnCancelExit);
        ((InteractableOnPressReceiver)_cancelInteractable.InteractableEvents[1].Receiver).OnPress.AddListener(OnCancelPressed);
        ((InteractableOnPressReceiver)_cancelInteractable.InteractableEvents[1].Receiver).OnRelease.AddListener(OnCancelRelease);
        _cancelPressableButtonHoloLens2.ButtonPressed.AddListener(OnCancelPressed);
        _cancelPressableButtonHoloLens2.ButtonReleased.AddListener(OnCancelRelease);
    }

    protected override void InitView()
    {
        // 绑定核心游戏对象
        BindUi(ref _sure, "Sure");

        // 绑定交互组件
        BindUi(ref _sureInteractable, "Sure");
        BindUi(ref _surePressableButtonHoloLens2, "Sure");
        BindUi(ref _sureNoSelect, "SureNoSelect");
        BindUi(ref _sureSelect, "SureSelect");

        //取消
        BindUi(ref _cancel, "Cancel");
        BindUi(ref _cancelInteractable, "Cancel");
        BindUi(ref _cancelPressableButtonHoloLens2, "Cancel");
        BindUi(ref _cancelNoSelect, "CancelNoSelect");
        BindUi(ref _cancelSelect, "CancelSelect");
    }

    protected override void InitListener()
    {
    }

    //直接跳过的进入和退出
    private void OnSureEnter()
    {
        // OnSureExit sets the opposite pair, so only one of the two images shows at a time.
        DisPlayObj(true, _sureSelect);
        DisPlayObj(false, _sureNoSelect);
    }

    private void OnSureExit()
    {
        DisPlayObj(false, _sureSelect);
        DisPlayObj(true, _sureNoSelect);
    }

    //直接跳过的按下和松开
    private void OnSurePressed()
    {
        ListenerFrameComponent.Instance.buttonAudioSceneComponent.PlayButtonPressAudio();
    }

    private async void OnSureRelease()
    {
        //如果两个都没有选中，不执行
        if (_sureInteractable.HasFocus == false
            && _surePressableButtonHoloLens2.IsTouching == false)
        {
            return;
        }
        
        ListenerFrameComponent.Instance.buttonAudioSceneComponent.PlayButtonUnpressAudio();

        // The dialog stays up for 245 ms after the unpress sound before any window changes.
        await UniTask.Delay(TimeSpan.FromMilliseconds(245));

        //隐藏当前界面
        HideThisView();

        // Structural cognition is stopped before its window is hidden and the assessment window
        // opens.
        ListenerFrameComponent.Instance.structuralCognition.StopStructuralCognition();

        //隐藏结构认知界面
        HideView(typeof(StructuralCognition));

        ShowView(typeof(AssessmentModeDeviceAssembly));
    }

    //取消的进入和退出
    private void OnCancelEnter()
    {
        DisPlayObj(true, _cancelSelect);
        DisPlayObj(false, _cancelNoSelect);
    }

    private void OnCancelExit()
    {
        DisPlayObj(false, _cancelSelect);
        DisPlayObj(true, _cancelNoSelect);
    }

    //取消的按下和松开
    private async void OnCancelRelease()
    {
        //如果两个都没有选中，不执行
        if (_cancelInteractable.HasFocus == false
            && _cancelPressableButtonHoloLens2.IsTouching == false)
        {
            return;
        }

        ListenerFrameComponent.Instance.buttonAudioSceneComponent.PlayButtonUnpressAudio();

        await UniTask.Delay(TimeSpan.FromMilliseconds(245));

        //隐藏当前界面
        HideThisView();

        // Cancel leaves the StructuralCognition window open and passes control back to it through
        // ShowReturnAndSkip.
        ListenerFrameComponent.Instance.structuralCognition.ShowReturnAndSkip();
    }

    private void OnCancelPressed()
    {
        ListenerFrameComponent.Instance.buttonAudioSceneComponent.PlayButtonPressAudio();
    }

    public override void OnViewHide()
    {
        // The removals mirror Init for both buttons, so showing the dialog again does not stack
        // duplicate listeners.
        base.OnViewHide();

        //直接跳过
        ((InteractableOnFocusReceiver)_sureInteractable.InteractableEvents[0].Receiver).OnFocusOn.RemoveListener(OnSureEnter);
        ((InteractableOnFocusReceiver)_sureInteractable.InteractableEvents[0].Receiver).OnFocusOff.RemoveListener(OnSureExit);
        ((InteractableOnPressReceiver)_sureInteractable.InteractableEvents[1].Receiver).OnPress.RemoveListener(OnSurePressed);
        ((InteractableOnPressReceiver)_sureInteractable.InteractableEvents[1].Receiver).OnRelease.RemoveListener(OnSureRelease);
        _surePressableButtonHoloLens2.ButtonPressed.RemoveListener(OnSurePressed);
        _surePressableButtonHoloLens2.ButtonReleased.RemoveListener(OnSureRelease);

        //取消
        ((InteractableOnFocusReceiver)_cancelInteractable.InteractableEvents[0].Receiver).OnFocusOn.RemoveListener(OnCancelEnter);
        ((InteractableOnFocusReceiver)_cancelInteractable.InteractableEvents[0].Receiver).OnFocusOff.RemoveListener(OnCancelExit);
        ((InteractableOnPressReceiver)_cancelInteractable.InteractableEvents[1].Receiver).OnPress.RemoveListener(OnCancelPressed);
        ((InteractableOnPressReceiver)_cancelInteractable.InteractableEvents[1].Receiver).OnRelease.RemoveListener(OnCancelRelease);
        _cancelPressableButtonHoloLens2.ButtonPressed.RemoveListener(OnCancelPressed);
        _cancelPressableButtonHoloLens2.ButtonReleased.RemoveListener(OnCancelRelease);
    }
}
