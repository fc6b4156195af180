/*
 * Runs the timed structural-recognition screen with its Return and Skip buttons. Init attaches
 * focus and press handlers to both buttons, waits a delay that grows with the number of split
 * entities, then tells the scene component to start picking devices. StartStructuralCognition
 * registers a countdown task, and its init, tick and end callbacks rewrite the time text. When the
 * countdown ends, or the view is hidden, the scene component is stopped and the device split is
 * reset. _isTimeEnd records whether the countdown finished, for GetIsTimeEnd.
 */
using System;
using Cysharp.Threading.Tasks;
using DltFramework;
using Microsoft.MixedReality.Toolkit.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[RequireComponent(typeof(BaseWindowGenerateScripts))]

public class StructuralCognition : BaseWindow
{
    /// <summary>
    /// Return button parts: the object, its two input sources (Interactable and the HoloLens 2
    /// pressable button), and the highlighted and unhighlighted images that the focus handlers
    /// swap.
    /// </summary>
    GameObject _return;
    Interactable _returnInteractable;
    PressableButtonHoloLens2 _returnPressableButtonHoloLens2;
    Image _returnNoSelect;
    Image _returnSelect;

    GameObject _skip;
    Interactable _skipInteractable;
    PressableButtonHoloLens2 _skipPressableButtonHoloLens2;
    Image _skipNoSelect;
    Image _skipSelect;

    TMPro.TextMeshProUGUI _content;
    /// <summary>
    /// Starting value of the countdown, copied into StructuralCognitionCurrentTime on each start
    /// and each stop.
    /// </summary>
    public int StructuralCognitionDefaultTime;
    public int StructuralCognitionCurrentTime;
    /// <summary>
    /// Set only by OnStructuralCognitionEnd and cleared by StartStructuralCognition, so it is true
    /// only after a countdown has run out.
    /// </summary>
    bool _isTimeEnd;

    /// <summary>
    /// The casts assume InteractableEvents[0] holds a focus receiver and [1] holds a press
    /// receiver; a different order on the prefab throws InvalidCastException here.
    /// </summary>
    public override async void Init()
    {
        ListenerFrameComponent.Instance.practiceModeDeviceAssemblySceneComponent.DeviceAssemblyInit();

        ((InteractableOnFocusReceiver)_returnInteractable.InteractableEvents[0].Receiver).OnFocusOn.AddListener(OnReturnEnter);
        ((InteractableOnFocusReceiver)_returnInteractable.InteractableEvents[0].Receiver).OnFocusOff.AddListener(OnReturnExit);
        ((InteractableOnPressReceiver)_returnInteractable.InteractableEvents[1].Receiver).OnPress.AddListener(OnReturnPressed);
        ((InteractableOnPressReceiver)_returnInteractable.InteractableEvents[1].Receiver).OnRelease.AddListener(OnReturnRelease);
        // Press and release are also taken from the pressable button, so both gaze-style and touch
        // input reach the same handlers.
        _returnPressableButtonHoloLens2.ButtonPressed.AddListener(OnReturnPressed);
        _returnPressableButtonHoloLens2.ButtonReleased.AddListener(OnReturnRelease);

        ((InteractableOnFocusReceiver)_skipInteractable.InteractableEvents[0].Receiver).OnFocusOn.AddListener(OnSkipEnter);
        ((InteractableOnFocusReceiver)_skipInteractable.InteractableEvents[0].Receiver).OnFocusOff.AddListener(OnSkipExit);
        ((InteractableOnPressReceiver)_skipInteractable.InteractableEvents[1].Receiver).OnPress.AddListener(OnSkipPressed);
        ((InteractableOnPressReceiver)_skipInteractable.InteractableEvents[1].Receiver).OnRelease.AddListener(OnSkipRelease);
        _skipPressableButtonHoloLens2.ButtonPressed.AddListener(OnSkipPressed);
        _skipPressableButtonHoloLens2.ButtonReleased.AddListener(OnSkipRelease);

        // Waits 0.1 s per split entity plus 0.1 s before starting; for example, 9 entities give (9
        // + 1) * 0.1 = 1.0 s.
        await UniTask.Delay(TimeSpan.FromSeconds((ListenerFrameComponent.Instance.deviceSplitSceneComponent.GetDeviceSplitEntityList().Count + 1) * 0.1f));
        ListenerFrameComponent.Instance.structuralCognitionSceneComponent.StartStructuralCognition();
    }

    protected override void InitView()
    {
        // The button object, its Interactable and its pressable button are all bound from the same
        // "Return" name, so they must be components of one object.
        BindUi(ref _return, "Return");
        BindUi(ref _returnInteractable, "Return");
        BindUi(ref _returnPressableButtonHoloLens2, "Return");
        BindUi(ref _returnNoSelect, "ReturnNoSelect");
        BindUi(ref _returnSelect, "ReturnSelect");

        BindUi(ref _skip, "Skip");
        BindUi(ref _skipInteractable, "Skip");
        BindUi(ref _skipPressableButtonHoloLens2, "Skip");
        BindUi(ref _skipNoSelect, "SkipNoSelect");
        BindUi(ref _skipSelect, "SkipSelect");

        BindUi(ref _content, "Content");
    }

    protected override void InitListener()
    {
    }

    [AddListenerEvent]
    void StartStructuralCognition()
    {
        _isTimeEnd = false;
        StructuralCognitionCurrentTime = StructuralCognitionDefaultTime;

        // The task key used here must match the one passed to DeleteTimeTask in
        // StopStructuralCognition and OnViewHide, or the countdown cannot be cancelled.
        AddTask("结构认知", 1, StructuralCognitionDefaultTime, OnStructuralCognitionInit, OnStructuralCognitionEnd, OnStructuralCognition);
    }

    [AddListenerEvent]
    void StopStructuralCognition()
    {
        // Resets the displayed time without touching _isTimeEnd, so a stopped run does not count
        // as timed out.
        StructuralCognitionCurrentTime = StructuralCognitionDefaultTime;
        DeleteTimeTask("结构认知");
    }
    void OnStructuralCognitionInit()
    {
        _content.text = "时间:  " + StructuralCognitionCurrentTime + "s";
    }

    [AddListenerEvent]
    bool GetIsTimeEnd()
    {
        return _isTimeEnd;
    }
    /// <summary>
    /// End callback of the countdown task; it flags the timeout, chooses which end view to show,
    /// then tears down the scene state.
    /// </summary>
    void OnStructuralCognitionEnd()
    {
        _isTimeEnd = true;
        // When the exit-confirmation view is open, the end view is not shown over it; the teardown
        // below still runs.
        if (!GetViewState(typeof(ExitAssessmentMode)))
        {
            // An open skip-confirmation view is closed first so that only the end view remains.
            if(GetViewState(typeof(SkipStructuralCognition)))
            {
                HideView(typeof(SkipStructuralCognition));
                ShowView(typeof(EndStructuralCognition));
            }
            else
            {
                ShowView(typeof(EndStructuralCognition));
            }
        }
        ListenerFrameComponent.Instance.structuralCognitionSceneComponent.StopStructuralCognition();
        ListenerFrameComponent.Instance.deviceSplitSceneComponent.DeviceSplitInit();
        HideReturnAndSkip();
    }
    /// <summary>
    /// Tick callback; with a default of 60 the first tick shows 59 s, and each later tick lowers it
    /// by one.
    /// </summary>
    void OnStructuralCognition()
    {
        StructuralCognitionCurrentTime--;
        _content.text = "时间:  " + StructuralCognitionCurrentTime + "s";
    }

    /// <summary>
    /// Maps the remaining time to a dot count that cycles as it falls: 9 gives "...", 10 gives
    /// "..", 11 gives ".". Negative times leave a remainder of -1 or -2 in C#, so they fall through
    /// to the empty string.
    /// </summary>
    string GetOmitting()
    {
        if (StructuralCognitionCurrentTime % 3 == 0)
        {
            return "...";
        }
        else if (StructuralCognitionCurrentTime % 3 == 1)
        {
            return "..";
        }
        else if (StructuralCognitionCurrentTime % 3 == 2)
        {
            return ".";
        }

        return string.Empty;
    }

    /// <summary>
    /// Hides both buttons together with both image states, so no highlight stays visible once they
    /// return.
    /// </summary>
    void HideReturnAndSkip()
    {
        DisPlayObj(false,
            _return,
            _returnSelect.gameObject,
            _returnNoSelect.gameObject,
            _skip,
            _skipSelect.gameObject,
            _skipNoSelect.gameObject
        );
    }

    /// <summary>
    /// Shows only the unhighlighted images, so the buttons reappear in their idle look no matter
    /// the last focus state.
    /// </summary>
    [AddListenerEvent]
    void ShowReturnAndSkip()
    {
        DisPlayObj(true,
            _return,
            _returnNoSelect.gameObject,
            _skip,
            _skipNoSelect.gameObject
        );
    }

    /// <summary>
    /// Focus handlers swap the Select and NoSelect images so that exactly one state of the button
    /// shows.
    /// </summary>
    void OnReturnExit()
    {
        DisPlayObj(false, _returnSelect);
        DisPlayObj(true, _returnNoSelect);
    }
    void OnReturnEnter()
    {
        DisPlayObj(true, _returnSelect);
        DisPlayObj(false, _returnNoSelect);
    }
    void OnReturnPressed()
    {
        ListenerFrameComponent.Instance.buttonAudioSceneComponent.PlayButtonPressAudio();
    }
    /// <summary>
    /// async void so it can be attached straight to the UnityEvents; the delay lets the unpress
    /// sound start before the view switch.
    /// </summary>
    async void OnReturnRelease()
    {
        // Ignores a release when the pointer has left and the finger is no longer touching, so
        // sliding off the button cancels the action.
        if (!_returnInteractable.HasFocus && !_returnPressableButtonHoloLens2.IsTouching)
        {
            return;
        }
        ListenerFrameComponent.Instance.buttonAudioSceneComponent.PlayButtonUnpressAudio();
        await UniTask.Delay(TimeSpan.FromMilliseconds(245));

        HideReturnAndSkip();
        ShowView(typeof(ExitAssessmentMode));
    }

    void OnSkipEnter()
    {
        DisPlayObj(true, _skipSelect);
        DisPlayObj(false, _skipNoSelect);
    }
    void OnSkipExit()
    {
        DisPlayObj(false, _skipSelect);
        DisPlayObj(true, _skipNoSelect);
    }
    void OnSkipPressed()
    {
        ListenerFrameComponent.Instance.buttonAudioSceneComponent.PlayButtonPressAudio();
    }
    /// <summary>
    /// Same guard and delay as OnReturnRelease, but it opens the skip confirmation instead of the
    /// exit one.
    /// </summary>
    async void OnSkipRelease()
    {
        if (!_skipInteractable.HasFocus && !_skipPressableButtonHoloLens2.IsTouching)
        {
            return;
        }
        ListenerFrameComponent.Instance.buttonAudioSceneComponent.PlayButtonUnpressAudio();
        await UniTask.Delay(TimeSpan.FromMilliseconds(245));

        HideReturnAndSkip();
        ShowView(typeof(SkipStructuralCognition));
    }

    /// <summary>
    /// Reverses Init: removes every handler it added so that showing the view again does not attach
    /// duplicates.
    /// </summary>
    public override void OnViewHide()
    {
        base.OnViewHide();

        ((InteractableOnFocusReceiver)_returnInteractable.InteractableEvents[0].Receiver).OnFocusOn.RemoveListener(OnReturnEnter);
        ((InteractableOnFocusReceiver)_returnInteractable.InteractableEvents[0].Receiver).OnFocusOff.RemoveListener(OnReturnExit);
        ((InteractableOnPressReceiver)_returnInteractable.InteractableEvents[1].Receiver).OnPress.RemoveListener(OnReturnPressed);
        ((InteractableOnPressReceiver)_returnInteractable.InteractableEvents[1].Receiver).OnRelease.RemoveListener(OnReturnRelease);
        _returnPressableButtonHoloLens2.ButtonPressed.RemoveListener(OnReturnPressed);
        _returnPressableButtonHoloLens2.ButtonReleased.RemoveListener(OnReturnRelease);

        ((InteractableOnFocusReceiver)_skipInteractable.InteractableEvents[0].Receiver).OnFocusOn.RemoveListener(OnSkipEnter);
        ((InteractableOnFocusReceiver)_skipInteractable.InteractableEvents[0].Receiver).OnFocusOff.RemoveListener(OnSkipExit);
        ((InteractableOnPressReceiver)_skipInteractable.InteractableEvents[1].Receiver).OnPress.RemoveListener(OnSkipPressed);
        ((InteractableOnPressReceiver)_skipInteractable.InteractableEvents[1].Receiver).OnRelease.RemoveListener(OnSkipRelease);
        _skipPressableButtonHoloLens2.ButtonPressed.RemoveListener(OnSkipPressed);
        _skipPressableButtonHoloLens2.ButtonReleased.RemoveListener(OnSkipRelease);

        // Restores the buttons, cancels the countdown and resets the scene, so a hidden view
        // leaves no task or device state running.
        ShowReturnAndSkip();
        DeleteTimeTask("结构认知");
        ListenerFrameComponent.Instance.structuralCognitionSceneComponent.StopStructuralCognition();
        ListenerFrameComponent.Instance.deviceSplitSceneComponent.DeviceSplitInit();
    }
}
