/*
 * Shows the assessment results page. Each row in the Group list shows one device's assembly score,
 * Score shows their sum, and TotalScore adds the structural cognition scores on top. Scores are
 * read from the scene components when Init runs, so the page shows the state at the moment it
 * opens. Both buttons use the same hover/press/release pattern as the assembly window. TopPage
 * hides this page and opens StructuralCognitionScore, while Return opens ExitAssessmentMode.
 * OnViewHide detaches each handler that Init attached.
 */
using Cysharp.Threading.Tasks;
using DltFramework;
using Microsoft.MixedReality.Toolkit.UI;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 考核模式-设备功用装配评分界面代码
/// </summary>
[RequireComponent(typeof(BaseWindowGenerateScripts))]
public class AssessmentModeDeviceAssemblyScore : BaseWindow
{
    #region 控件绑定变量声明，Example：private Text _textExample；

    /// <summary>
    /// One row per device. Init fills rows by enumeration position, so the list needs at least as
    /// many rows as assemblyScore has entries.
    /// </summary>
    private List<AssessmentModeDeviceAssemblyScoreItem> _group;
    private TextMeshProUGUI _score;
    private Image _topPageNoSelect;
    private Image _topPageSelect;
    private GameObject _topPage;
    private Interactable _topPageInteractable;
    private PressableButtonHoloLens2 _topPagePressableButtonHoloLens2;
    private Image _returnNoSelect;
    private Image _returnSelect;
    private GameObject _return;
    private Interactable _returnInteractable;
    private PressableButtonHoloLens2 _returnPressableButtonHoloLens2;
    private TextMeshProUGUI _totalScore;

    #endregion

    public override void Init()
    {
        // The row index follows the dictionary's enumeration position, not its key.
        var index = 0;
        float score = 0;
        foreach (var item in ListenerFrameComponent.Instance.assessmentModeDeviceAssemblySceneComponent.GetAssemblyScore())
        {
            // Example: scores {0:10, 1:0, 2:0} fill three rows with "10", "0" and "0" and add up
            // to 10.
            _group[index].InitData(item.Value.ToString());
            index++;
            score += item.Value;
        }

        // Uses the default float formatting, so 10 shows as "10" and a fractional share shows all
        // of its float digits.
        _score.text = score.ToString();
        TotalScore();

        ((InteractableOnFocusReceiver)_topPageInteractable.InteractableEvents[0].Receiver).OnFocusOn.AddListener(OnTopPageEnter);
        ((InteractableOnFocusReceiver)_topPageInteractable.InteractableEvents[0].Receiver).OnFocusOff.AddListener(OnTopPageExit);
        ((InteractableOnPressReceiver)_topPageInteractable.InteractableEvents[1].Receiver).OnPress.AddListener(OnTopPagePressed);
        ((InteractableOnPressReceiver)_topPageInteractable.InteractableEvents[1].Receiver).OnRelease.AddListener(OnTopPageRelease);
        _topPagePressableButtonHoloLens2.ButtonPressed.AddListener(OnTopPagePressed);
        _topPagePressableButtonHoloLens2.ButtonReleased.AddListener(OnTopPageRelease);
        ((InteractableOnFocusReceiver)_returnInteractable.InteractableEvents[0].Receiver).OnFocusOn.AddListener(OnReturnEnter);
        ((InteractableOnFocusReceiver)_returnInteractable.InteractableEvents[0].Receiver).OnFocusOff.AddListener(OnReturnExit);
        ((InteractableOnPressReceiver)_returnInteractable.InteractableEvents[1].Receiver).OnPress.AddListener(OnReturnPressed);
        ((InteractableOnPressReceiver)_returnInteractable.InteractableEvents[1].Receiver).OnRelease.AddListener(OnReturnRelease);
        _returnPressableButtonHoloLens2.ButtonPressed.AddListener(OnReturnPressed);
        _returnPressableButtonHoloLens2.ButtonReleased.AddListener(OnReturnRelease);
    }

    /// <summary>
    /// Recomputes the assembly sum rather than reusing Score, and adds every structural cognition
    /// score to it. Example: structural {5, 7.5} plus assembly {10, 0, 0} gives 22.5. With the "F"
    /// format this shows as 22.50 in cultures whose default is two decimals.
    /// </summary>
    private void TotalScore()
    {
        float score = 0;

        foreach (var item in ListenerFrameComponent.Instance.structuralCognitionSceneComponent.GetCurrentScore())
        {
            score += item.Value;
        }

        foreach (var item in ListenerFrameComponent.Instance.assessmentModeDeviceAssemblySceneComponent.GetAssemblyScore())
        {
            score += item.Value;
        }


        _totalScore.text = "总成绩:" + score.ToString("F");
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

    private async void OnReturnRelease()
    {
        // A release counts only while the pointer still has focus or the finger is still touching.
        if (!_returnInteractable.HasFocus && !_returnPressableButtonHoloLens2.IsTouching)
        {
            return;
        }

        ListenerFrameComponent.Instance.buttonAudioSceneComponent.PlayButtonUnpressAudio();
        // The pause gives the unpress sound time to play before the exit view opens.
        await UniTask.Delay(TimeSpan.FromMilliseconds(245));

        // Unlike TopPage, this handler does not hide the page before opening the exit view.
        ShowView(typeof(ExitAssessmentMode));
    }

    private void OnTopPageEnter()
    {
        DisPlayObj(true, _topPageSelect);
        DisPlayObj(false, _topPageNoSelect);
    }

    private void OnTopPageExit()
    {
        DisPlayObj(false, _topPageSelect);
        DisPlayObj(true, _topPageNoSelect);
    }

    private void OnTopPagePressed()
    {
        ListenerFrameComponent.Instance.buttonAudioSceneComponent.PlayButtonPressAudio();
    }

    private async void OnTopPageRelease()
    {
        // Same release guard as Return, with the two checks in the other order.
        if (!_topPagePressableButtonHoloLens2.IsTouching && !_topPageInteractable.HasFocus)
        {
            return;
        }

        ListenerFrameComponent.Instance.buttonAudioSceneComponent.PlayButtonUnpressAudio();
        await UniTask.Delay(TimeSpan.FromMilliseconds(245));
        // Hides this page before opening the structural cognition score page.
        HideThisView();
        ShowView(typeof(StructuralCognitionScore));
    }

    protected override void InitView()
    {
        // Binds the rows and passes each one its position through InitData(i). Init later replaces
        // the row text with scores through the string overload.
        BindUi<AssessmentModeDeviceAssemblyScoreItem>(ref _group, "Group");
        for (int i = 0; i < _group.Count; i++)
        {
            _group[i].ViewStartInit();
            _group[i].InitData(i);
        }
        BindUi<TextMeshProUGUI>(ref _score, "Score");
        BindUi<Image>(ref _topPageNoSelect, "TopPageNoSelect");
        BindUi<Image>(ref _topPageSelect, "TopPageSelect");
        BindUi(ref _topPage, "TopPage");
        BindUi<Interactable>(ref _topPageInteractable, "TopPage");
        BindUi<PressableButtonHoloLens2>(ref _topPagePressableButtonHoloLens2, "TopPage");
        BindUi<Image>(ref _returnNoSelect, "ReturnNoSelect");
        BindUi<Image>(ref _returnSelect, "ReturnSelect");
        BindUi(ref _return, "Return");
        BindUi<Interactable>(ref _returnInteractable, "Return");
        BindUi<PressableButtonHoloLens2>(ref _returnPressableButtonHoloLens2, "Return");
        BindUi<TextMeshProUGUI>(ref _totalScore, "TotalScore");
    }

    protected override void InitListener()
    {
    }

    public override void OnViewHide()
    {

        // Runs the base hide logic first. The removals below mirror each AddListener in Init, so
        // no button handler stays attached after the page is hidden.
        base.OnViewHide();
        ((InteractableOnFocusReceiver)_topPageInteractable.InteractableEvents[0].Receiver).OnFocusOn.RemoveListener(OnTopPageEnter);
        ((InteractableOnFocusReceiver)_topPageInteractable.InteractableEvents[0].Receiver).OnFocusOff.RemoveListener(OnTopPageExit);
        ((InteractableOnPressReceiver)_topPageInteractable.InteractableEvents[1].Receiver).OnPress.RemoveListener(OnTopPagePressed);
        ((InteractableOnPressReceiver)_topPageInteractable.InteractableEvents[1].Receiver).OnRelease.RemoveListener(OnTopPageRelease);
        _topPagePressableButtonHoloLens2.ButtonPressed.RemoveListener(OnTopPagePressed);
        _topPagePressableButtonHoloLens2.ButtonReleased.RemoveListener(OnTopPageRelease);
        ((InteractableOnFocusReceiver)_returnInteractable.InteractableEvents[0].Receiver).OnFocusOn.RemoveListener(OnReturnEnter);
        ((InteractableOnFocusReceiver)_returnInteractable.InteractableEvents[0].Receiver).OnFocusOff.RemoveListener(OnReturnExit);
        ((InteractableOnPressReceiver)_returnInteractable.InteractableEvents[1].Receiver).OnPress.RemoveListener(OnReturnPressed);
        ((InteractableOnPressReceiver)_returnInteractable.InteractableEvents[1].Receiver).OnRelease.RemoveListener(OnReturnRelease);
        _returnPressableButtonHoloLens2.ButtonPressed.RemoveListener(OnReturnPressed);
        _returnPressableButtonHoloLens2.ButtonReleased.RemoveListener(OnReturnRelease);
    }
}
