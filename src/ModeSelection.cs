/*
 * Runs a menu window with three MRTK buttons, for practice mode, assessment mode and exit. Focus
 * swaps each button's selected and unselected images, and press and release play sounds. A release
 * that still has touch or focus opens the matching view. InitView binds the fields by object name,
 * Init plays a sound and attaches the same handlers to both the Interactable receivers and the
 * PressableButtonHoloLens2 events of each button, and OnViewHide detaches them all. Every handler
 * except the press sounds returns early while the ExitSure view is showing, so the menu does not
 * react beneath that dialog.
 */
using DltFramework;
using Microsoft.MixedReality.Toolkit.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Cysharp.Threading.Tasks;

[RequireComponent(typeof(BaseWindowGenerateScripts))]
public class ModeSelection : BaseWindow
{
    /// <summary>
    /// Each option has a root object, an Interactable and a PressableButtonHoloLens2 bound from the
    /// same object name, plus a Select/NoSelect image pair that the focus handlers switch as
    /// opposites.
    /// </summary>
    private GameObject _practiceMode;
    private Interactable _practiceModeInteractable;
    private PressableButtonHoloLens2 _practiceModePressableButtonHoloLens2;
    private Image _practiceModeNoSelect;
    private GameObject _assessmentMode;
    private Interactable _assessmentModeInteractable;
    private PressableButtonHoloLens2 _assessmentModePressableButtonHoloLens2;
    private Image _practiceModeSelect;
    private Image _assessmentNoSelect;
    private Image _assessmentSelect;
    private GameObject _exit;
    private Interactable _exitInteractable;
    private PressableButtonHoloLens2 _exitPressableButtonHoloLens2;
    private Image _exitNoSelect;
    private Image _exitSelect;

    /// <summary>
    /// Every line here dereferences fields that InitView binds, so InitView must have run first or
    /// the first access throws a null reference.
    /// </summary>
    public override void Init()
    {
        var audioInfos = AudioFrameComponent.Instance.audioData.audioInfos;

        // Plays the last entry of the shared audio list; with an empty list the index would be -1
        // and the lookup fails before any listener is attached. The casts that follow assume each
        // Interactable has its focus receiver at InteractableEvents[0] and its press receiver at
        // [1]; any other layout throws an invalid cast or index error.
        AudioFrameComponent.Instance.PlayEffectAudio(audioInfos[audioInfos.Count - 1].audioName);

        ((InteractableOnFocusReceiver) _practiceModeInteractable.InteractableEvents[0].Receiver).OnFocusOn
            .AddListener(OnPracticeModeEnter);

        ((InteractableOnFocusReceiver) _practiceModeInteractable.InteractableEvents[0].Receiver).OnFocusOff
            .AddListener(OnPracticeModeExit);

        ((InteractableOnPressReceiver) _practiceModeInteractable.InteractableEvents[1].Receiver).OnPress
            .AddListener(OnPracticeModePressed);

        ((InteractableOnPressReceiver) _practiceModeInteractable.InteractableEvents[1].Receiver).OnRelease
            .AddListener(OnPracticeModeRelease);

        // The touch button's own pressed and released events go to the same handlers as the
        // Interactable press receiver, so either input path reaches OnPracticeModePressed and
        // OnPracticeModeRelease.
        _practiceModePressableButtonHoloLens2.ButtonPressed.AddListener(OnPracticeModePressed);
        _practiceModePressableButtonHoloLens2.ButtonReleased.AddListener(OnPracticeModeRelease);

        ((InteractableOnFocusReceiver) _assessmentModeInteractable.InteractableEvents[0].Receiver).OnFocusOn
            .AddListener(OnAssessmentModeEnter);

        ((InteractableOnFocusReceiver) _assessmentModeInteractable.InteractableEvents[0].Receiver).OnFocusOff
            .AddListener(OnAssessmentModeExit);

        ((InteractableOnPressReceiver) _assessmentModeInteractable.InteractableEvents[1].Receiver).OnPress
            .AddListener(OnAssessmentModePressed);

        ((InteractableOnPressReceiver) _assessmentModeInteractable.InteractableEvents[1].Receiver).OnRelease
            .AddListener(OnAssessmentModeRelease);

        _assessmentModePressableButtonHoloLens2.ButtonPressed.AddListener(OnAssessmentModePressed);
        _assessmentModePressableButtonHoloLens2.ButtonReleased.AddListener(OnAssessmentModeRelease);

        ((InteractableOnFocusReceiver) _exitInteractable.InteractableEvents[0].Receiver).OnFocusOn
            .AddListener(OnExitEnter);

        ((InteractableOnFocusReceiver) _exitInteractable.InteractableEvents[0].Receiver).OnFocusOff
            .AddListener(OnExitExit);

        ((InteractableOnPressReceiver) _exitInteractable.InteractableEvents[1].Receiver).OnPress
            .AddListener(OnExitPressed);

        ((InteractableOnPressReceiver) _exitInteractable.InteractableEvents[1].Receiver).OnRelease
            .AddListener(OnExitRelease);

        _exitPressableButtonHoloLens2.ButtonPressed.AddListener(OnExitPressed);
        _exitPressableButtonHoloLens2.ButtonReleased.AddListener(OnExitRelease);
    }

    /// <summary>
    /// A press only plays the sound; the view change waits for the release handler, which can still
    /// cancel it.
    /// </summary>
    private void OnExitPressed() => ListenerFrameComponent.Instance.buttonAudioSceneComponent.PlayButtonPressAudio();

    private void OnAssessmentModePressed() => ListenerFrameComponent.Instance.buttonAudioSceneComponent.PlayButtonPressAudio();

    private void OnPracticeModePressed() => ListenerFrameComponent.Instance.buttonAudioSceneComponent.PlayButtonPressAudio();
    
    /// <summary>
    /// Opens ExitSure on top of this menu without hiding it; the ExitSure checks in the other
    /// handlers are what keep the menu inert while the dialog is up.
    /// </summary>
    private void OnExitRelease()
    {
        // A release while the dialog is already showing is ignored, so ShowView is not called a
        // second time.
        if (GetViewState(typeof(ExitSure)))
            return;

        // The release counts only if the finger still touches the button or the pointer still
        // focuses it; moving off both before letting go cancels the action, although the press
        // sound has already played.
        if (_exitPressableButtonHoloLens2.IsTouching == false && _exitInteractable.HasFocus == false)
            return;

        ListenerFrameComponent.Instance.buttonAudioSceneComponent.PlayButtonUnpressAudio();
        
        ShowView(typeof(ExitSure));
    }

    /// <summary>
    /// The ExitSure check runs only before the delay, so a dialog opened during the 245 ms wait
    /// does not stop the switch to PracticeMode.
    /// </summary>
    private async void OnPracticeModeRelease()
    {
        if (GetViewState(typeof(ExitSure)))
            return;

        if (_practiceModePressableButtonHoloLens2.IsTouching == false && _practiceModeInteractable.HasFocus == false)
            return;
        
        ListenerFrameComponent.Instance.buttonAudioSceneComponent.PlayButtonUnpressAudio();

        // Delays the switch by 245 ms after the unpress sound starts; without it this window would
        // be hidden and PracticeMode shown in the same frame as the release.
        await UniTask.Delay(245);
        
        HideThisView();
        
        ShowView(typeof(PracticeMode));
    }


    /// <summary>
    /// Each option's object name is bound three times, once per field type, while its highlight
    /// images are bound by their own names.
    /// </summary>
    protected override void InitView()
    {
        BindUi(ref _practiceMode, "PracticeMode");
        BindUi(ref _practiceModeInteractable, "PracticeMode");
        BindUi(ref _practiceModePressableButtonHoloLens2, "PracticeMode");
        BindUi(ref _practiceModeNoSelect, "PracticeModeNoSelect");

        BindUi(ref _assessmentMode, "AssessmentMode");
        BindUi(ref _assessmentModeInteractable, "AssessmentMode");
        BindUi(ref _assessmentModePressableButtonHoloLens2, "AssessmentMode");

        BindUi(ref _practiceModeSelect, "PracticeModeSelect");

        BindUi(ref _assessmentNoSelect, "AssessmentNoSelect");
        BindUi(ref _assessmentSelect, "AssessmentSelect");

        BindUi(ref _exit, "Exit");
        BindUi(ref _exitInteractable, "Exit");
        BindUi(ref _exitPressableButtonHoloLens2, "Exit");
        BindUi(ref _exitNoSelect, "ExitNoSelect");
        BindUi(ref _exitSelect, "ExitSelect");
    }

    /// <summary>
    /// Left empty because the handlers are attached in Init and detached in OnViewHide.
    /// </summary>
    protected override void InitListener()
    {
    }

    /// <summary>
    /// Follows the same flow as practice mode, but after hiding this window it starts the
    /// structural cognition component before its view is shown, so the view opens with that
    /// component already started.
    /// </summary>
    private async void OnAssessmentModeRelease()
    {
        if (GetViewState(typeof(ExitSure)))
            return;

        if (_assessmentModePressableButtonHoloLens2.IsTouching == false &&
            _assessmentModeInteractable.HasFocus == false)
            return;
        
        ListenerFrameComponent.Instance.buttonAudioSceneComponent.PlayButtonUnpressAudio();
        
        await UniTask.Delay(245);
        
        HideThisView();

        ListenerFrameComponent.Instance.structuralCognition.StartStructuralCognition();
        
        ShowView(typeof(StructuralCognition));
    }

    /// <summary>
    /// Focus in shows the selected image and hides the unselected one, and the exit handler below
    /// reverses the pair. Because both skip while ExitSure is showing, a button that loses focus
    /// while the dialog is open keeps its selected image until focus changes again after the dialog
    /// closes.
    /// </summary>
    private void OnPracticeModeEnter()
    {
        if (GetViewState(typeof(ExitSure)))
            return;

        DisPlayObj(true, _practiceModeSelect);
        DisPlayObj(false, _practiceModeNoSelect);
    }

    private void OnPracticeModeExit()
    {
        if (GetViewState(typeof(ExitSure)))
            return;

        DisPlayObj(false, _practiceModeSelect);
        DisPlayObj(true, _practiceModeNoSelect);
    }

    private void OnAssessmentModeEnter()
    {
        if (GetViewState(typeof(ExitSure)))
            return;

        DisPlayObj(true, _assessmentSelect);
        DisPlayObj(false, _assessmentNoSelect);
    }

    private void OnAssessmentModeExit()
    {
        if (GetViewState(typeof(ExitSure)))
            return;
        
        DisPlayObj(false, _assessmentSelect);
        DisPlayObj(true, _assessmentNoSelect);
    }

    private void OnExitEnter()
    {
        if (GetViewState(typeof(ExitSure)))
            return;

        DisPlayObj(true, _exitSelect);
        DisPlayObj(false, _exitNoSelect);
    }

    private void OnExitExit()
    {
        if (GetViewState(typeof(ExitSure)))
            return;

        DisPlayObj(false, _exitSelect);
        DisPlayObj(true, _exitNoSelect);
    }
    
    /// <summary>
    /// Each listener attached in Init is removed here with the same method, so a later Init call
    /// does not stack a second copy of every handler.
    /// </summary>
    public override void OnViewHide()
    {
        base.OnViewHide();
        
        ((InteractableOnFocusReceiver) _practiceModeInteractable.InteractableEvents[0].Receiver).OnFocusOn
            .RemoveListener(OnPracticeModeEnter);

        ((InteractableOnFocusReceiver) _practiceModeInteractable.InteractableEvents[0].Receiver).OnFocusOff
            .RemoveListener(OnPracticeModeExit);

        ((InteractableOnPressReceiver) _practiceModeInteractable.InteractableEvents[1].Receiver).OnPress
            .RemoveListener(OnPracticeModePressed);

        ((InteractableOnPressReceiver) _practiceModeInteractable.InteractableEvents[1].Receiver).OnRelease
            .RemoveListener(OnPracticeModeRelease);

        _practiceModePressableButtonHoloLens2.ButtonPressed.RemoveListener(OnPracticeModePressed);
        _practiceModePressableButtonHoloLens2.ButtonReleased.RemoveListener(OnPracticeModeRelease);

        ((InteractableOnFocusReceiver) _assessmentModeInteractable.InteractableEvents[0].Receiver).OnFocusOn
            .RemoveListener(OnAssessmentModeEnter);

        ((InteractableOnFocusReceiver) _assessmentModeInteractable.InteractableEvents[0].Receiver).OnFocusOff
            .RemoveListener(OnAssessmentModeExit);

        ((InteractableOnPressReceiver) _assessmentModeInteractable.InteractableEvents[1].Receiver).OnPress
            .RemoveListener(OnAssessmentModePressed);

        ((InteractableOnPressReceiver) _assessmentModeInteractable.InteractableEvents[1].Receiver).OnRelease
            .RemoveListener(OnAssessmentModeRelease);

        _assessmentModePressableButtonHoloLens2.ButtonPressed.RemoveListener(OnAssessmentModePressed);
        _assessmentModePressableButtonHoloLens2.ButtonReleased.RemoveListener(OnAssessmentModeRelease);

        ((InteractableOnFocusReceiver) _exitInteractable.InteractableEvents[0].Receiver).OnFocusOn
            .RemoveListener(OnExitEnter);

        ((InteractableOnFocusReceiver) _exitInteractable.InteractableEvents[0].Receiver).OnFocusOff
            .RemoveListener(OnExitExit);

        ((InteractableOnPressReceiver) _exitInteractable.InteractableEvents[1].Receiver).OnPress
            .RemoveListener(OnExitPressed);

        ((InteractableOnPressReceiver) _exitInteractable.InteractableEvents[1].Receiver).OnRelease
            .RemoveListener(OnExitRelease);

        _exitPressableButtonHoloLens2.ButtonPressed.RemoveListener(OnExitPressed);
        _exitPressableButtonHoloLens2.ButtonReleased.RemoveListener(OnExitRelease);
    }
}
