/*
 * Drives the window shown during assessment-mode device assembly. Init wires two buttons, Return
 * and ShowScore, to hover, press and release handlers, then tells the scene component to start
 * assembly. Each button takes both MRTK Interactable focus/press events and
 * PressableButtonHoloLens2 touch events, and both sources feed the same handlers. A confirmed
 * release waits 245 ms, hides both buttons and opens either the exit view or the score-submission
 * view. OnViewHide resets the device split scene, ends assembly, brings the buttons back and
 * detaches every handler that Init attached.
 */
using Cysharp.Threading.Tasks;
using DltFramework;
using Microsoft.MixedReality.Toolkit.UI;
using Microsoft.MixedReality.Toolkit.UI.BoundsControl;
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 考核模式-设备功用 装配界面代码
/// </summary>
[RequireComponent(typeof(BaseWindowGenerateScripts))]
public class AssessmentModeDeviceAssembly : BaseWindow
{
    #region 控件绑定变量声明，Example：private Text _textExample；

    /// <summary>
    /// Each button is held as four parts: its root object, its Interactable for pointer focus and
    /// press, its PressableButtonHoloLens2 for direct touch, and a Select/NoSelect image pair that
    /// swaps to show hover state.
    /// </summary>
    private GameObject _return;
    private Interactable _returnInteractable;
    private PressableButtonHoloLens2 _returnPressableButtonHoloLens2;
    private Image _returnSelect;
    private Image _returnNoSelect;
    private Image _showScoreSelect;
    private Image _showScoreNoSelect;
    private GameObject _showScore;
    private Interactable _showScoreInteractable;
    private PressableButtonHoloLens2 _showScorePressableButtonHoloLens2;

    #endregion

    /// <summary>
    /// Expects each Interactable's event list to hold a focus receiver at index 0 and a press
    /// receiver at index 1. If the button's profile orders them differently, the casts throw
    /// InvalidCastException.
    /// </summary>
    public override void Init()
    {
        ((InteractableOnFocusReceiver)_returnInteractable.InteractableEvents[0].Receiver).OnFocusOn.AddListener(OnReturnEnter);
        ((InteractableOnFocusReceiver)_returnInteractable.InteractableEvents[0].Receiver).OnFocusOff.AddListener(OnReturnExit);
        ((InteractableOnPressReceiver)_returnInteractable.InteractableEvents[1].Receiver).OnPress.AddListener(OnReturnPressed);
        ((InteractableOnPressReceiver)_returnInteractable.InteractableEvents[1].Receiver).OnRelease.AddListener(OnReturnRelease);
        // The touch button raises its own press and release events, so a finger poke and a
        // far-pointer click both reach the same handlers.
        _returnPressableButtonHoloLens2.ButtonPressed.AddListener(OnReturnPressed);
        _returnPressableButtonHoloLens2.ButtonReleased.AddListener(OnReturnRelease);
        ((InteractableOnFocusReceiver)_showScoreInteractable.InteractableEvents[0].Receiver).OnFocusOn.AddListener(OnShowScoreEnter);
        ((InteractableOnFocusReceiver)_showScoreInteractable.InteractableEvents[0].Receiver).OnFocusOff.AddListener(OnShowScoreExit);
        ((InteractableOnPressReceiver)_showScoreInteractable.InteractableEvents[1].Receiver).OnPress.AddListener(OnShowScorePressed);
        ((InteractableOnPressReceiver)_showScoreInteractable.InteractableEvents[1].Receiver).OnRelease.AddListener(OnShowScoreRelease);
        _showScorePressableButtonHoloLens2.ButtonPressed.AddListener(OnShowScorePressed);
        _showScorePressableButtonHoloLens2.ButtonReleased.AddListener(OnShowScoreRelease);
        // Assembly starts only after both buttons are wired. From here the scene component
        // scatters the devices and arms their release callbacks.
        ListenerFrameComponent.Instance.assessmentModeDeviceAssemblySceneComponent.StartAssembly();
    }

    protected override void InitView()
    {
        // Return and ShowScore are each looked up by the same name three times to fetch different
        // components, so renaming either child in the prefab breaks all three bindings.
        BindUi(ref _return, "Return");
        BindUi<Interactable>(ref _returnInteractable, "Return");
        BindUi<PressableButtonHoloLens2>(ref _returnPressableButtonHoloLens2, "Return");
        BindUi<Image>(ref _returnSelect, "ReturnSelect");
        BindUi<Image>(ref _returnNoSelect, "ReturnNoSelect");
        BindUi<Image>(ref _showScoreSelect, "ShowScoreSelect");
        BindUi<Image>(ref _showScoreNoSelect, "ShowScoreNoSelect");
        BindUi(ref _showScore, "ShowScore");
        BindUi<Interactable>(ref _showScoreInteractable, "ShowScore");
        BindUi<PressableButtonHoloLens2>(ref _showScorePressableButtonHoloLens2, "ShowScore");
    }

    protected override void InitListener()
    {

    }

    [AddListenerEvent]
    private void ShowReturnAndSubmitScore()
    {
        // Shows the buttons with only their NoSelect images, so they come back in the unhovered
        // state. The Select images stay hidden until focus arrives.
        DisPlayObj(true, _return, _returnInteractable.gameObject, _returnNoSelect.gameObject,
            _showScoreInteractable.gameObject, _showScoreNoSelect.gameObject);
    }

    private void HideReturnAndSubmitScore()
    {
        // Hides both hover images along with each button, so no part of either button stays
        // visible while the follow-up view is open.
        DisPlayObj(false, _return, _returnSelect.gameObject, _returnNoSelect.gameObject, _returnInteractable.gameObject,
            _showScoreNoSelect.gameObject,
            _showScoreSelect.gameObject,
            _showScoreInteractable.gameObject);
    }


    private void OnReturnExit()
    {
        // Focus leaving the button swaps back to the unhovered image; OnReturnEnter does the
        // reverse.
        DisPlayObj(false, _returnSelect);
        DisPlayObj(true, _returnNoSelect);
    }

    private void OnReturnEnter()
    {
        DisPlayObj(true, _returnSelect);
        DisPlayObj(false, _returnNoSelect);
    }

    private void OnReturnPressed()
    {
        // Pressing only plays a sound. The real action waits for release, so the user can still
        // cancel by moving off the button.
        ListenerFrameComponent.Instance.buttonAudioSceneComponent.PlayButtonPressAudio();
    }

    private async void OnReturnRelease()
    {
        // A release counts only if the pointer still has focus or the finger is still touching. A
        // release after sliding off the button does nothing.
        if (!_returnInteractable.HasFocus && !_returnPressableButtonHoloLens2.IsTouching)
        {
            return;
        }

        ListenerFrameComponent.Instance.buttonAudioSceneComponent.PlayButtonUnpressAudio();

        // The 245 ms pause gives the unpress sound time to play before the buttons vanish and the
        // next view opens.
        await UniTask.Delay(TimeSpan.FromMilliseconds(245));
        HideReturnAndSubmitScore();
        // The buttons are hidden before the exit view opens. OnViewHide calls
        // ShowReturnAndSubmitScore to make them visible again.
        ShowView(typeof(ExitAssessmentMode));
    }

    private void OnShowScoreEnter()
    {
        DisPlayObj(true, _showScoreSelect);
        DisPlayObj(false, _showScoreNoSelect);
    }

    private void OnShowScoreExit()
    {
        DisPlayObj(false, _showScoreSelect);
        DisPlayObj(true, _showScoreNoSelect);
    }

    private void OnShowScorePressed()
    {
        ListenerFrameComponent.Instance.buttonAudioSceneComponent.PlayButtonPressAudio();
    }

    private async void OnShowScoreRelease()
    {
        // Uses the same release guard as Return; a confirmed release leads to the SubmitScore
        // view.
        if (!_showScoreInteractable.HasFocus && !_showScorePressableButtonHoloLens2.IsTouching)
        {
            return;
        }

        ListenerFrameComponent.Instance.buttonAudioSceneComponent.PlayButtonUnpressAudio();
        // Same 245 ms pause as Return, so the sound plays before the view changes.
        await UniTask.Delay(TimeSpan.FromMilliseconds(245));
        HideReturnAndSubmitScore();
        ShowView(typeof(SubmitScore));
    }

    public override void OnViewHide()
    {
        // Runs the base hide logic first. The device split scene is then reset before EndAssembly
        // hides the targets and detaches the devices' release callbacks.
        base.OnViewHide();

        ListenerFrameComponent.Instance.deviceSplitSceneComponent.DeviceSplitInit();
        ListenerFrameComponent.Instance.assessmentModeDeviceAssemblySceneComponent.EndAssembly();
        //退出界面时再显示隐藏的UI
        ShowReturnAndSubmitScore();

        ((InteractableOnFocusReceiver)_returnInteractable.InteractableEvents[0].Receiver).OnFocusOn.RemoveListener(OnReturnEnter);
        ((InteractableOnFocusReceiver)_returnInteractable.InteractableEvents[0].Receiver).OnFocusOff.RemoveListener(OnReturnExit);
        ((InteractableOnPressReceiver)_returnInteractable.InteractableEvents[1].Receiver).OnPress.RemoveListener(OnReturnPressed);
        ((InteractableOnPressReceiver)_returnInteractable.InteractableEvents[1].Receiver).OnRelease.RemoveListener(OnReturnRelease);
        // The removals mirror the AddListener calls in Init one for one, so no handler stays
        // attached to the buttons once the window is hidden.
        _returnPressableButtonHoloLens2.ButtonPressed.RemoveListener(OnReturnPressed);
        _returnPressableButtonHoloLens2.ButtonReleased.RemoveListener(OnReturnRelease);
        ((InteractableOnFocusReceiver)_showScoreInteractable.InteractableEvents[0].Receiver).OnFocusOn.RemoveListener(OnShowScoreEnter);
        ((InteractableOnFocusReceiver)_showScoreInteractable.InteractableEvents[0].Receiver).OnFocusOff.RemoveListener(OnShowScoreExit);
        ((InteractableOnPressReceiver)_showScoreInteractable.InteractableEvents[1].Receiver).OnPress.RemoveListener(OnShowScorePressed);
        ((InteractableOnPressReceiver)_showScoreInteractable.InteractableEvents[1].Receiver).OnRelease.RemoveListener(OnShowScoreRelease);
        _showScorePressableButtonHoloLens2.ButtonPressed.RemoveListener(OnShowScorePressed);
        _showScorePressableButtonHoloLens2.ButtonReleased.RemoveListener(OnShowScoreRelease);
    }
}
