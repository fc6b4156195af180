/*
 * Shows a practice-mode menu with four HoloLens buttons, each leading to another window: device
 * run, device split, device assembly or mode selection. InitView looks up each button's
 * GameObject, Interactable, PressableButtonHoloLens2 and Select/NoSelect images by hierarchy name.
 * Init then wires focus, press and release handlers to both the Interactable receivers and the
 * pressable button events, and OnViewHide unhooks them in the same pattern. Focus swaps a button's
 * Select and NoSelect images and a press plays a click sound. A release plays a release sound,
 * waits 245 ms and switches windows, but only if the button still has focus or is being touched.
 */
using System;
using Cysharp.Threading.Tasks;
using DltFramework;
using Microsoft.MixedReality.Toolkit.UI;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Unity adds BaseWindowGenerateScripts automatically when this component is added to a GameObject
/// without it.
/// </summary>
[RequireComponent(typeof(BaseWindowGenerateScripts))]
public class PracticeMode : BaseWindow
{
    /// <summary>
    /// Device-run button controls: the root object, the MRTK Interactable whose receivers give
    /// focus and press events, the pressable button for direct touch, and the highlighted and
    /// normal images swapped on focus.
    /// </summary>
    private GameObject _deviceRun;
    private Interactable _deviceRunInteractable;
    private PressableButtonHoloLens2 _deviceRunPressableButtonHoloLens2;
    private Image _deviceRunSelect;
    private Image _deviceRunNoSelect;
    
    /// <summary>
    /// The same five controls for the device-split button.
    /// </summary>
    private GameObject _deviceSplit;
    private Interactable _deviceSplitInteractable;
    private PressableButtonHoloLens2 _deviceSplitPressableButtonHoloLens2;
    private Image _deviceSplitSelect;
    private Image _deviceSplitNoSelect;
    
    /// <summary>
    /// The same five controls for the device-assembly button.
    /// </summary>
    private GameObject _deviceAssembly;
    private Interactable _deviceAssemblyInteractable;
    private PressableButtonHoloLens2 _deviceAssemblyPressableButtonHoloLens2;
    private Image _deviceAssemblySelect;
    private Image _deviceAssemblyNoSelect;
    
    /// <summary>
    /// The same five controls for the return button.
    /// </summary>
    private GameObject _return;
    private Interactable _returnInteractable;
    private PressableButtonHoloLens2 _returnPressableButtonHoloLens2;
    private Image _returnSelect;
    private Image _returnNoSelect;
    /// <summary>
    /// Dereferences every field bound in InitView, so those bindings must already exist or this
    /// throws. Each button gets its press and release handlers twice, through the Interactable's
    /// press receiver and through the pressable button's own events, so both input paths reach the
    /// same methods.
    /// </summary>
    public override void Init()
    {
        // Relies on InteractableEvents index 0 holding a focus receiver and index 1 a press
        // receiver. If the receivers are ordered differently, these As<T>() lookups do not return
        // the expected receiver.
        _deviceRunInteractable.InteractableEvents[0].Receiver.As<InteractableOnFocusReceiver>().OnFocusOn.AddListener(OnDeviceRunEnter);
        _deviceRunInteractable.InteractableEvents[0].Receiver.As<InteractableOnFocusReceiver>().OnFocusOff.AddListener(OnDeviceRunExit);
        _deviceRunInteractable.InteractableEvents[1].Receiver.As<InteractableOnPressReceiver>().OnPress.AddListener(OnDeviceRunPressed);
        _deviceRunInteractable.InteractableEvents[1].Receiver.As<InteractableOnPressReceiver>().OnRelease.AddListener(OnDeviceRunRelease);
        _deviceRunPressableButtonHoloLens2.ButtonPressed.AddListener(OnDeviceRunPressed);
        _deviceRunPressableButtonHoloLens2.ButtonReleased.AddListener(OnDeviceRunRelease);
        
        _deviceSplitInteractable.InteractableEvents[0].Receiver.As<InteractableOnFocusReceiver>().OnFocusOn.AddListener(OnDeviceSplitEnter);
        _deviceSplitInteractable.InteractableEvents[0].Receiver.As<InteractableOnFocusReceiver>().OnFocusOff.AddListener(OnDeviceSplitExit);
        _deviceSplitInteractable.InteractableEvents[1].Receiver.As<InteractableOnPressReceiver>().OnPress.AddListener(OnDeviceSplitPressed);
        _deviceSplitInteractable.InteractableEvents[1].Receiver.As<InteractableOnPressReceiver>().OnRelease.AddListener(OnDeviceSplitRelease);
        _deviceSplitPressableButtonHoloLens2.ButtonPressed.AddListener(OnDeviceSplitPressed);
        _deviceSplitPressableButtonHoloLens2.ButtonReleased.AddListener(OnDeviceSplitRelease);
        
        _deviceAssemblyInteractable.InteractableEvents[0].Receiver.As<InteractableOnFocusReceiver>().OnFocusOn.AddListener(OnDeviceAssemblyEnter);
        _deviceAssemblyInteractable.InteractableEvents[0].Receiver.As<InteractableOnFocusReceiver>().OnFocusOff.AddListener(OnDeviceAssemblyExit);
        _deviceAssemblyInteractable.InteractableEvents[1].Receiver.As<InteractableOnPressReceiver>().OnPress.AddListener(OnDeviceAssemblyPressed);
        _deviceAssemblyInteractable.InteractableEvents[1].Receiver.As<InteractableOnPressReceiver>().OnRelease.AddListener(OnDeviceAssemblyRelease);
        _deviceAssemblyPressableButtonHoloLens2.ButtonPressed.AddListener(OnDeviceAssemblyPressed);
        _deviceAssemblyPressableButtonHoloLens2.ButtonReleased.AddListener(OnDeviceAssemblyRelease);
        
        _returnInteractable.InteractableEvents[0].Receiver.As<InteractableOnFocusReceiver>().OnFocusOn.AddListener(OnReturnEnter);
        _returnInteractable.InteractableEvents[0].Receiver.As<InteractableOnFocusReceiver>().OnFocusOff.AddListener(OnReturnExit);
        _returnInteractable.InteractableEvents[1].Receiver.As<InteractableOnPressReceiver>().OnPress.AddListener(OnReturnPressed);
        _returnInteractable.InteractableEvents[1].Receiver.As<InteractableOnPressReceiver>().OnRelease.AddListener(OnReturnRelease);
        _returnPressableButtonHoloLens2.ButtonPressed.AddListener(OnReturnPressed);
        _returnPressableButtonHoloLens2.ButtonReleased.AddListener(OnReturnRelease);
    }

    protected override void InitView()
    {
        // Component fields use the button's own name, so "DeviceRun" supplies the GameObject,
        // Interactable and pressable button. The images use the name plus Select or NoSelect, so
        // renaming a hierarchy object means updating these strings.
        BindUi(ref _deviceRun, "DeviceRun");
        BindUi(ref _deviceRunInteractable, "DeviceRun");
        BindUi(ref _deviceRunPressableButtonHoloLens2, "DeviceRun");
        BindUi(ref _deviceRunSelect, "DeviceRunSelect");
        BindUi(ref _deviceRunNoSelect, "DeviceRunNoSelect");

        BindUi(ref _deviceSplit, "DeviceSplit");
        BindUi(ref _deviceSplitInteractable, "DeviceSplit");
        BindUi(ref _deviceSplitPressableButtonHoloLens2, "DeviceSplit");
        BindUi(ref _deviceSplitSelect, "DeviceSplitSelect");
        BindUi(ref _deviceSplitNoSelect, "DeviceSplitNoSelect");

        BindUi(ref _deviceAssembly, "DeviceAssembly");
        BindUi(ref _deviceAssemblyInteractable, "DeviceAssembly");
        BindUi(ref _deviceAssemblyPressableButtonHoloLens2, "DeviceAssembly");
        BindUi(ref _deviceAssemblySelect, "DeviceAssemblySelect");
        BindUi(ref _deviceAssemblyNoSelect, "DeviceAssemblyNoSelect");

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
    /// On focus, shows the highlighted image and hides the normal one. OnDeviceRunExit reverses
    /// both.
    /// </summary>
    private void OnDeviceRunEnter()
    {
        DisPlayObj(true, _deviceRunSelect);
        DisPlayObj(false, _deviceRunNoSelect);
    }

    private void OnDeviceRunExit()
    {
        DisPlayObj(false, _deviceRunSelect);
        DisPlayObj(true, _deviceRunNoSelect);
    }

    /// <summary>
    /// Reached from both OnRelease and ButtonReleased. The guard drops the release when the button
    /// has neither focus nor touch, for example when the user pressed, moved the pointer away and
    /// let go. Otherwise it plays the unpress sound, waits 245 ms, hides this window and opens
    /// DeviceRun.
    /// </summary>
    private async void OnDeviceRunRelease()
    {
        if (!_deviceRunInteractable.HasFocus && !_deviceRunPressableButtonHoloLens2.IsTouching) return;
        
        ListenerFrameComponent.Instance.buttonAudioSceneComponent.PlayButtonUnpressAudio();
        // During the delay this window is still shown and its listeners are still attached.
        // Because the method is async void, no caller observes exceptions thrown after this await.
        await UniTask.Delay(TimeSpan.FromMilliseconds(245));
        HideThisView();
        ShowView(typeof(DeviceRun));
    }

    /// <summary>
    /// Registered on both press sources, so either input path plays the press sound.
    /// </summary>
    private void OnDeviceRunPressed()
    {
        ListenerFrameComponent.Instance.buttonAudioSceneComponent.PlayButtonPressAudio();
    }

    private void OnDeviceSplitClick()
    {
        HideThisView();
        ShowView(typeof(DeviceSplit));
    }

    private void OnDeviceAssemblyClick()
    {
        HideThisView();
        ShowView(typeof(PracticeModeDeviceAssembly));
    }

    private void OnReturnClick()
    {
        HideThisView();
        ShowView(typeof(ModeSelection));
    }

    /// <summary>
    /// On focus, swaps to the highlighted split image. OnDeviceSplitExit swaps back.
    /// </summary>
    private void OnDeviceSplitEnter()
    {
        DisPlayObj(true, _deviceSplitSelect);
        DisPlayObj(false, _deviceSplitNoSelect);
    }

    private void OnDeviceSplitExit()
    {
        DisPlayObj(false, _deviceSplitSelect);
        DisPlayObj(true, _deviceSplitNoSelect);
    }

    /// <summary>
    /// Uses the same guard, sound, 245 ms delay and window switch as OnDeviceRunRelease, leading to
    /// DeviceSplit.
    /// </summary>
    private async void OnDeviceSplitRelease()
    {
        if (!_deviceSplitInteractable.HasFocus && !_deviceSplitPressableButtonHoloLens2.IsTouching) return;
        
        ListenerFrameComponent.Instance.buttonAudioSceneComponent.PlayButtonUnpressAudio();
        await UniTask.Delay(TimeSpan.FromMilliseconds(245));
        HideThisView();
        ShowView(typeof(DeviceSplit));
    }

    private void OnDeviceSplitPressed()
    {
        ListenerFrameComponent.Instance.buttonAudioSceneComponent.PlayButtonPressAudio();
    }
    
    /// <summary>
    /// On focus, swaps to the highlighted assembly image. OnDeviceAssemblyExit swaps back.
    /// </summary>
    private void OnDeviceAssemblyEnter()
    {
        DisPlayObj(true, _deviceAssemblySelect);
        DisPlayObj(false, _deviceAssemblyNoSelect);
    }

    private void OnDeviceAssemblyExit()
    {
        DisPlayObj(false, _deviceAssemblySelect);
        DisPlayObj(true, _deviceAssemblyNoSelect);
    }

    private void OnDeviceAssemblyPressed()
    {
        ListenerFrameComponent.Instance.buttonAudioSceneComponent.PlayButtonPressAudio();
    }

    /// <summary>
    /// Logs before the guard, so the message appears even for releases that are then ignored. On
    /// success the target window is PracticeModeDeviceAssembly.
    /// </summary>
    private async void OnDeviceAssemblyRelease()
    {
        Debug.Log("设备组装");
        if (!_deviceAssemblyInteractable.HasFocus && !_deviceAssemblyPressableButtonHoloLens2.IsTouching) return;
        
        ListenerFrameComponent.Instance.buttonAudioSceneComponent.PlayButtonUnpressAudio();
        await UniTask.Delay(TimeSpan.FromMilliseconds(245));
        HideThisView();
        ShowView(typeof(PracticeModeDeviceAssembly));
    }
    
    /// <summary>
    /// On focus, swaps to the highlighted return image. OnReturnExit swaps back.
    /// </summary>
    private void OnReturnEnter()
    {
        DisPlayObj(true, _returnSelect);
        DisPlayObj(false, _returnNoSelect);
    }

    private void OnReturnExit()
    {
        DisPlayObj(false, _returnSelect);
        DisPlayObj(true, _returnNoSelect);
    }

    private void OnReturnPressed()
    {
        ListenerFrameComponent.Instance.buttonAudioSceneComponent.PlayButtonPressAudio();
    }

    /// <summary>
    /// Returns to ModeSelection using the same guard, sound and 245 ms delay as the other buttons.
    /// </summary>
    private async void OnReturnRelease()
    {
        if (!_returnInteractable.HasFocus && !_returnPressableButtonHoloLens2.IsTouching) return;
        
        ListenerFrameComponent.Instance.buttonAudioSceneComponent.PlayButtonUnpressAudio();
        await UniTask.Delay(TimeSpan.FromMilliseconds(245));
        HideThisView();
        ShowView(typeof(ModeSelection));
    }

    /// <summary>
    /// Runs the base hide first, then removes exactly the delegates Init added, using the same
    /// event indices and method groups. UnityEvent matches a listener by target and method, so
    /// these new delegates find the registered ones. If Init runs again when the view is next
    /// shown, handlers are therefore not registered twice.
    /// </summary>
    public override void OnViewHide()
    {
        base.OnViewHide();
        _deviceRunInteractable.InteractableEvents[0].Receiver.As<InteractableOnFocusReceiver>().OnFocusOn.RemoveListener(OnDeviceRunEnter);
        _deviceRunInteractable.InteractableEvents[0].Receiver.As<InteractableOnFocusReceiver>().OnFocusOff.RemoveListener(OnDeviceRunExit);
        _deviceRunInteractable.InteractableEvents[1].Receiver.As<InteractableOnPressReceiver>().OnPress.RemoveListener(OnDeviceRunPressed);
        _deviceRunInteractable.InteractableEvents[1].Receiver.As<InteractableOnPressReceiver>().OnRelease.RemoveListener(OnDeviceRunRelease);
        _deviceRunPressableButtonHoloLens2.ButtonPressed.RemoveListener(OnDeviceRunPressed);
        _deviceRunPressableButtonHoloLens2.ButtonReleased.RemoveListener(OnDeviceRunRelease);
        
        _deviceSplitInteractable.InteractableEvents[0].Receiver.As<InteractableOnFocusReceiver>().OnFocusOn.RemoveListener(OnDeviceSplitEnter);
        _deviceSplitInteractable.InteractableEvents[0].Receiver.As<InteractableOnFocusReceiver>().OnFocusOff.RemoveListener(OnDeviceSplitExit);
        _deviceSplitInteractable.InteractableEvents[1].Receiver.As<InteractableOnPressReceiver>().OnPress.RemoveListener(OnDeviceSplitPressed);
        _deviceSplitInteractable.InteractableEvents[1].Receiver.As<InteractableOnPressReceiver>().OnRelease.RemoveListener(OnDeviceSplitRelease);
        _deviceSplitPressableButtonHoloLens2.ButtonPressed.RemoveListener(OnDeviceSplitPressed);
        _deviceSplitPressableButtonHoloLens2.ButtonReleased.RemoveListener(OnDeviceSplitRelease);
        
        _deviceAssemblyInteractable.InteractableEvents[0].Receiver.As<InteractableOnFocusReceiver>().OnFocusOn.RemoveListener(OnDeviceAssemblyEnter);
        _deviceAssemblyInteractable.InteractableEvents[0].Receiver.As<InteractableOnFocusReceiver>().OnFocusOff.RemoveListener(OnDeviceAssemblyExit);
        _deviceAssemblyInteractable.InteractableEvents[1].Receiver.As<InteractableOnPressReceiver>().OnPress.RemoveListener(OnDeviceAssemblyPressed);
        _deviceAssemblyInteractable.InteractableEvents[1].Receiver.As<InteractableOnPressReceiver>().OnRelease.RemoveListener(OnDeviceAssemblyRelease);
        _deviceAssemblyPressableButtonHoloLens2.ButtonPressed.RemoveListener(OnDeviceAssemblyPressed);
        _deviceAssemblyPressableButtonHoloLens2.ButtonReleased.RemoveListener(OnDeviceAssemblyRelease);
        
        _returnInteractable.InteractableEvents[0].Receiver.As<InteractableOnFocusReceiver>().OnFocusOn.RemoveListener(OnReturnEnter);
        _returnInteractable.InteractableEvents[0].Receiver.As<InteractableOnFocusReceiver>().OnFocusOff.RemoveListener(OnReturnExit);
        _returnInteractable.InteractableEvents[1].Receiver.As<InteractableOnPressReceiver>().OnPress.RemoveListener(OnReturnPressed);
        _returnInteractable.InteractableEvents[1].Receiver.As<InteractableOnPressReceiver>().OnRelease.RemoveListener(OnReturnRelease);
        _returnPressableButtonHoloLens2.ButtonPressed.RemoveListener(OnReturnPressed);
        _returnPressableButtonHoloLens2.ButtonReleased.RemoveListener(OnReturnRelease);
    }
}
