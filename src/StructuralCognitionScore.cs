/*
 * Shows a score screen with one row per structural cognition score entry, their sum, and a grand
 * total that also adds the assembly scores. InitView binds the named UI elements and prepares each
 * row item. Init fills the rows and totals and attaches the handlers of the two buttons, and
 * OnViewHide detaches those same handlers. Focus swaps a Select and a NoSelect image, and a press
 * plays a sound. A release that still has focus or touch plays a second sound, waits 245 ms and
 * then opens either the assembly score view or the exit view.
 */
using DltFramework;
using Microsoft.MixedReality.Toolkit.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Cysharp.Threading.Tasks;

[RequireComponent(typeof(BaseWindowGenerateScripts))]
public class StructuralCognitionScore : BaseWindow
{
    private TextMeshProUGUI _score;
    /// <summary>
    /// Row items bound from "Group". Entry i of GetCurrentScore is written to _group[i], so the
    /// list needs at least as many items as there are score entries.
    /// </summary>
    private System.Collections.Generic.List<StructuralCognitionScoreItem> _group;
    private Image _downPageNoSelect;
    private Image _downPageSelect;
    private GameObject _downPage;
    /// <summary>
    /// The DownPage object is bound three times, as a GameObject, an Interactable and a
    /// PressableButtonHoloLens2. The two button components feed the same handlers.
    /// </summary>
    private Interactable _downPageInteractable;
    private PressableButtonHoloLens2 _downPagePressableButtonHoloLens2;
    private Image _returnNoSelect;
    private Image _returnSelect;
    private GameObject _return;
    private Interactable _returnInteractable;
    private PressableButtonHoloLens2 _returnPressableButtonHoloLens2;
    /// <summary>
    /// Shows the combined structural cognition and assembly total, unlike _score, which shows only
    /// the structural cognition sum.
    /// </summary>
    private TextMeshProUGUI _totalScore;

    /// <summary>
    /// Reads the scores fresh on each call, so the rows show GetCurrentScore as it is when the view
    /// is initialized. The fields it uses must already be bound by InitView.
    /// </summary>
    public override void Init()
    {
        int index = 0;
        float score = 0;
        // Entries fill rows in enumeration order. For example, values 10 and 7.5 set row 0 to "10"
        // and row 1 to "7.5", and leave score at 17.5.
        foreach (var data in ListenerFrameComponent.Instance.structuralCognitionSceneComponent.GetCurrentScore())
        {
            _group[index].InitData(data.Value.ToString());
            score += data.Value;
            index++;
        }

        // Written unformatted, unlike the total, so 17.5 shows as "17.5".
        _score.text = score.ToString();
        TotalScore();

        // InteractableEvents index 0 must hold a focus receiver and index 1 a press receiver. Each
        // button is wired through its Interactable and also through its PressableButtonHoloLens2,
        // so either input path reaches the same handlers.
        _downPageInteractable.InteractableEvents[0].Receiver.As<InteractableOnFocusReceiver>().OnFocusOn.AddListener(OnDownPageEnter);
        _downPageInteractable.InteractableEvents[0].Receiver.As<InteractableOnFocusReceiver>().OnFocusOff.AddListener(OnDownPageExit);
        _downPageInteractable.InteractableEvents[1].Receiver.As<InteractableOnPressReceiver>().OnPress.AddListener(OnDownPagePressed);
        _downPageInteractable.InteractableEvents[1].Receiver.As<InteractableOnPressReceiver>().OnRelease.AddListener(OnDownPageRelease);
        _downPagePressableButtonHoloLens2.ButtonPressed.AddListener(OnDownPagePressed);
        _downPagePressableButtonHoloLens2.ButtonReleased.AddListener(OnDownPageRelease);
        _returnInteractable.InteractableEvents[0].Receiver.As<InteractableOnFocusReceiver>().OnFocusOn.AddListener(OnReturnEnter);
        _returnInteractable.InteractableEvents[0].Receiver.As<InteractableOnFocusReceiver>().OnFocusOff.AddListener(OnReturnExit);
        _returnInteractable.InteractableEvents[1].Receiver.As<InteractableOnPressReceiver>().OnPress.AddListener(OnReturnPressed);
        _returnInteractable.InteractableEvents[1].Receiver.As<InteractableOnPressReceiver>().OnRelease.AddListener(OnReturnRelease);
        _returnPressableButtonHoloLens2.ButtonPressed.AddListener(OnReturnPressed);
        _returnPressableButtonHoloLens2.ButtonReleased.AddListener(OnReturnRelease);
    }

    /// <summary>
    /// Computes the same sum as SubmitScore.OnSubmitScore, so the shown total matches the submitted
    /// one. For example, 17.5 plus an assembly score of 20 gives "37.50" under a culture with two
    /// number decimal digits.
    /// </summary>
    private void TotalScore()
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
        _totalScore.text = $"总成绩:{totalScore.ToString("F")}";  
    }
    
    
    private void OnReturnExit()
    {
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
        ListenerFrameComponent.Instance.buttonAudioSceneComponent.PlayButtonPressAudio();
    }
    
    /// <summary>
    /// Proceeds when the button still has focus or is being touched. Only a release with neither is
    /// ignored.
    /// </summary>
    private async void OnReturnRelease()
    {
        if (_returnInteractable.HasFocus==false
            && _returnPressableButtonHoloLens2.IsTouching == false)
        {
            return;
        }
        
        ListenerFrameComponent.Instance.buttonAudioSceneComponent.PlayButtonUnpressAudio();
        // The view switch comes 245 ms after the release sound starts. ExitAssessmentMode is shown
        // while this view stays open, whereas the down-page path hides this view first.
        await UniTask.Delay(System.TimeSpan.FromMilliseconds(245));
        
        ShowView(typeof(ExitAssessmentMode));
    }

    private void OnDownPageEnter()
    {
        DisPlayObj(true, _downPageSelect);
        DisPlayObj(false, _downPageNoSelect);
    }
    
    private void OnDownPageExit()
    {
        DisPlayObj(false, _downPageSelect);
        DisPlayObj(true, _downPageNoSelect);
    }
    
    private void OnDownPagePressed()
    {
        ListenerFrameComponent.Instance.buttonAudioSceneComponent.PlayButtonPressAudio();
    }
 
    private async void OnDownPageRelease()
    {
        // Same guard as OnReturnRelease with the operands swapped: focus or touch lets the release
        // through.
        if (_downPagePressableButtonHoloLens2.IsTouching == false
            && _downPageInteractable.HasFocus == false)
        {
            return;
        }
        
        ListenerFrameComponent.Instance.buttonAudioSceneComponent.PlayButtonUnpressAudio();
        await UniTask.Delay(System.TimeSpan.FromMilliseconds(245));
        
        // Hides this view before opening the assembly score view, so only one of the two score
        // screens is open.
        HideThisView();
        ShowView(typeof(AssessmentModeDeviceAssemblyScore));
    }

    /// <summary>
    /// Must run before Init, because Init reads every field bound here. Each bind takes a field by
    /// ref and an element name.
    /// </summary>
    protected override void InitView()
    {
        BindUi(ref _score, "Score");
        BindUi(ref _group, "Group");
        // Each row item gets ViewStartInit and then InitData with its index, before Init writes
        // score text into it.
        for (int i = 0; i < _group.Count; i++)
        {
            _group[i].ViewStartInit();
            _group[i].InitData(i);
        }
     
        BindUi(ref _downPageNoSelect, "DownPageNoSelect");
        BindUi(ref _downPageSelect, "DownPageSelect");
        BindUi(ref _downPage, "DownPage");
        BindUi(ref _downPageInteractable, "DownPage");
        BindUi(ref _downPagePressableButtonHoloLens2, "DownPage");
        BindUi(ref _returnNoSelect, "ReturnNoSelect");
        BindUi(ref _returnSelect, "ReturnSelect");
        BindUi(ref _return, "Return");
        BindUi(ref _returnInteractable, "Return");
        BindUi(ref _returnPressableButtonHoloLens2, "Return");
        BindUi(ref _totalScore, "TotalScore");
    }

    protected override void InitListener()
    {
    }


    /// <summary>
    /// Removes the twelve listeners Init adds. A later Init therefore does not leave two copies of
    /// each handler attached.
    /// </summary>
    public override void OnViewHide()
    {
        base.OnViewHide();
        _downPageInteractable.InteractableEvents[0].Receiver.As<InteractableOnFocusReceiver>().OnFocusOn.RemoveListener(OnDownPageEnter);
        _downPageInteractable.InteractableEvents[0].Receiver.As<InteractableOnFocusReceiver>().OnFocusOff.RemoveListener(OnDownPageExit);
        _downPageInteractable.InteractableEvents[1].Receiver.As<InteractableOnPressReceiver>().OnPress.RemoveListener(OnDownPagePressed);
        _downPageInteractable.InteractableEvents[1].Receiver.As<InteractableOnPressReceiver>().OnRelease.RemoveListener(OnDownPageRelease);
        _downPagePressableButtonHoloLens2.ButtonPressed.RemoveListener(OnDownPagePressed);
        _downPagePressableButtonHoloLens2.ButtonReleased.RemoveListener(OnDownPageRelease);
        _returnInteractable.InteractableEvents[0].Receiver.As<InteractableOnFocusReceiver>().OnFocusOn.RemoveListener(OnReturnEnter);
        _returnInteractable.InteractableEvents[0].Receiver.As<InteractableOnFocusReceiver>().OnFocusOff.RemoveListener(OnReturnExit);
        _returnInteractable.InteractableEvents[1].Receiver.As<InteractableOnPressReceiver>().OnPress.RemoveListener(OnReturnPressed);
        _returnInteractable.InteractableEvents[1].Receiver.As<InteractableOnPressReceiver>().OnRelease.RemoveListener(OnReturnRelease);
        _returnPressableButtonHoloLens2.ButtonPressed.RemoveListener(OnReturnPressed);
        _returnPressableButtonHoloLens2.ButtonReleased.RemoveListener(OnReturnRelease);
    }
}
