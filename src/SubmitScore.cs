/*
 * A confirmation dialog for submitting the final score, with Sure and Cancel buttons. Each
 * button's focus swaps a Select and a NoSelect image, a press plays a sound, and a release goes
 * ahead only when the button still has focus or touch. Sure sums the structural cognition and
 * assembly scores and sends the total to the cloud platform component. After 245 ms it closes this
 * dialog and the assembly view and opens the score screen. Cancel closes only the dialog after the
 * same delay and asks the assembly view to show its return and submit controls again.
 */
using DltFramework;
using Microsoft.MixedReality.Toolkit.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Cysharp.Threading.Tasks;

[RequireComponent(typeof(BaseWindowGenerateScripts))]
public class SubmitScore : BaseWindow
{
    private GameObject _sure;
    /// <summary>
    /// Sure and Cancel are each bound as a GameObject, an Interactable and a
    /// PressableButtonHoloLens2 under the same element name, plus two images for the focused and
    /// unfocused look.
    /// </summary>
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
        // InteractableEvents index 0 must hold a focus receiver and index 1 a press receiver. Both
        // input paths of each button feed the same handlers.
        _sureInteractable.InteractableEvents[0].Receiver.As<InteractableOnFocusReceiver>().OnFocusOn.AddListener(OnSureEnter);
        _sureInteractable.InteractableEvents[0].Receiver.As<InteractableOnFocusReceiver>().OnFocusOff.AddListener(OnSureExit);
        _sureInteractable.InteractableEvents[1].Receiver.As<InteractableOnPressReceiver>().OnPress.AddListener(OnSurePressed);
        _sureInteractable.InteractableEvents[1].Receiver.As<InteractableOnPressReceiver>().OnRelease.AddListener(OnSureRelease);
        _surePressableButtonHoloLens2.ButtonPressed.AddListener(OnSurePressed);
        _surePressableButtonHoloLens2.ButtonReleased.AddListener(OnSureRelease);

        _cancelInteractable.InteractableEvents[0].Receiver.As<InteractableOnFocusReceiver>().OnFocusOn.AddListener(OnCancelEnter);
        _cancelInteractable.InteractableEvents[0].Receiver.As<InteractableOnFocusReceiver>().OnFocusOff.AddListener(OnCancelExit);
        _cancelInteractable.InteractableEvents[1].Receiver.As<InteractableOnPressReceiver>().OnPress.AddListener(OnCancelPressed);
        _cancelInteractable.InteractableEvents[1].Receiver.As<InteractableOnPressReceiver>().OnRelease.AddListener(OnCancelRelease);
        _cancelPressableButtonHoloLens2.ButtonPressed.AddListener(OnCancelPressed);
        _cancelPressableButtonHoloLens2.ButtonReleased.AddListener(OnCancelRelease);
    }

    protected override void InitView()
    {
        BindUi(ref _sure, "Sure");
        BindUi(ref _sureInteractable, "Sure");
        BindUi(ref _surePressableButtonHoloLens2, "Sure");
        BindUi(ref _sureNoSelect, "SureNoSelect");
        BindUi(ref _sureSelect, "SureSelect");
        BindUi(ref _cancel, "Cancel");
        BindUi(ref _cancelInteractable, "Cancel");
        BindUi(ref _cancelPressableButtonHoloLens2, "Cancel");
        BindUi(ref _cancelNoSelect, "CancelNoSelect");
        BindUi(ref _cancelSelect, "CancelSelect");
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
        // Proceeds when the button still has focus or is being touched. Only a release with
        // neither is ignored.
        if (_sureInteractable.HasFocus==false
            && _surePressableButtonHoloLens2.IsTouching == false)
        {
            return;
        }
        
        // Submission comes first, before the sound and the 245 ms delay, so the score is sent even
        // though the view switch is delayed.
        OnSubmitScore();
        ListenerFrameComponent.Instance.buttonAudioSceneComponent.PlayButtonUnpressAudio();
        await UniTask.Delay(System.TimeSpan.FromMilliseconds(245));
        HideThisView();
        // Closes the assembly view as well as this dialog, then opens the structural cognition
        // score screen, whose total uses the same sum.
        HideView(typeof(AssessmentModeDeviceAssembly));
        ShowView(typeof(StructuralCognitionScore));
    }

    /// <summary>
    /// The sum matches StructuralCognitionScore.TotalScore. The total is formatted with "F" and
    /// passed twice to ExpStep. For example, 17.5 plus 20 gives "37.50" under a culture with two
    /// number decimal digits.
    /// </summary>
    public void OnSubmitScore()
    {
        float totalScore = 0;
        foreach (var data in ListenerFrameComponent.Instance.structuralCognitionSceneComponent.GetCurrentScore())
        {
            totalScore += data.Value;
        }

        foreach (var data in ListenerFrameComponent.Instance.assessmentModeDeviceAssemblySceneComponent.GetAssemblyScore())
        {
            totalScore += data.Value;
        }
        ListenerFrameComponent.Instance.cloudPlatformSceneComponent.ExpStep("0", totalScore.ToString("F"), "成绩提交", totalScore.ToString("F"));  
    }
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
    
    private async void OnCancelRelease()
    {
        // The same focus-or-touch guard as OnSureRelease.
        if (_cancelInteractable.HasFocus==false
            && _cancelPressableButtonHoloLens2.IsTouching == false)
        {
            return;
        }
        
        ListenerFrameComponent.Instance.buttonAudioSceneComponent.PlayButtonUnpressAudio();
        await UniTask.Delay(System.TimeSpan.FromMilliseconds(245));
        HideThisView();
        // Calls the assembly view held on ListenerFrameComponent directly, rather than going
        // through ShowView, once this dialog is hidden.
        ListenerFrameComponent.Instance.assessmentModeDeviceAssembly.ShowReturnAndSubmitScore();
    }
    
    private void OnCancelPressed()
    {
        ListenerFrameComponent.Instance.buttonAudioSceneComponent.PlayButtonPressAudio();
    }

    /// <summary>
    /// Removes the twelve listeners Init adds across both buttons, so a later Init does not attach
    /// a second copy of each handler.
    /// </summary>
    public override void OnViewHide()
    {
        base.OnViewHide();
        _sureInteractable.InteractableEvents[0].Receiver.As<InteractableOnFocusReceiver>().OnFocusOn.RemoveListener(OnSureEnter);
        _sureInteractable.InteractableEvents[0].Receiver.As<InteractableOnFocusReceiver>().OnFocusOff.RemoveListener(OnSureExit);
        _sureInteractable.InteractableEvents[1].Receiver.As<InteractableOnPressReceiver>().OnPress.RemoveListener(OnSurePressed);
        _sureInteractable.InteractableEvents[1].Receiver.As<InteractableOnPressReceiver>().OnRelease.RemoveListener(OnSureRelease);
        _surePressableButtonHoloLens2.ButtonPressed.RemoveListener(OnSurePressed);
        _surePressableButtonHoloLens2.ButtonReleased.RemoveListener(OnSureRelease);

        _cancelInteractable.InteractableEvents[0].Receiver.As<InteractableOnFocusReceiver>().OnFocusOn.RemoveListener(OnCancelEnter);
        _cancelInteractable.InteractableEvents[0].Receiver.As<InteractableOnFocusReceiver>().OnFocusOff.RemoveListener(OnCancelExit);
        _cancelInteractable.InteractableEvents[1].Receiver.As<InteractableOnPressReceiver>().OnPress.RemoveListener(OnCancelPressed);
        _cancelInteractable.InteractableEvents[1].Receiver.As<InteractableOnPressReceiver>().OnRelease.RemoveListener(OnCancelRelease);
        _cancelPressableButtonHoloLens2.ButtonPressed.RemoveListener(OnCancelPressed);
        _cancelPressableButtonHoloLens2.ButtonReleased.RemoveListener(OnCancelRelease);
    }
}
