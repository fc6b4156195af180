/*
 * Runs a window with a return button and two choice buttons, liquid and gas, each of which blinks
 * a highlight image while it is not focused. Init attaches each button's focus, press and release
 * handlers through MRTKButtonListener and starts the scene component with OnInit, and OnViewHide
 * detaches them and calls OnEnd. After a release, the scene component is told which choice was
 * made. The two Set…HighLightState methods switch blinking on or off and show or hide the choice
 * buttons. Each blink is a coroutine whose handle lives in a field, so the next start can stop the
 * one before it.
 */
using DltFramework;
using Microsoft.MixedReality.Toolkit.UI;
using System.Collections;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

[RequireComponent(typeof(BaseWindowGenerateScripts))]
public class NormalRun : BaseWindow
{
    private GameObject _return;
    private Interactable _returnInteractable;
    private PressableButtonHoloLens2 _returnPressableButtonHoloLens2;
    private Image _returnSelect;
    private Image _returnNoSelect;
    private GameObject _liquid;
    private Interactable _liquidInteractable;
    private PressableButtonHoloLens2 _liquidPressableButtonHoloLens2;
    private Image _liquidNoSelect;
    private Image _liquidHighLight;
    private Image _liquidSelect;
    private GameObject _gas;
    private Interactable _gasInteractable;
    private PressableButtonHoloLens2 _gasPressableButtonHoloLens2;
    private Image _gasNoSelect;
    private Image _gasHighLight;
    private Image _gasSelect;
    /// <summary>
    /// liquidCoroutine and gasCoroutine hold the running blink. Each blink task reads its field on
    /// entry to stop the coroutine started before it.
    /// </summary>
    private Coroutine liquidCoroutine;
    private Coroutine gasCoroutine;
    private Coroutine refluxCoroutine;

    public override void Init()
    {
        MRTKButtonListener.AddListener(_returnInteractable, _returnPressableButtonHoloLens2, OnReturnEnter,
            OnReturnExit, OnReturnPressed, OnReturnRelease);

        MRTKButtonListener.AddListener(_liquidInteractable, _liquidPressableButtonHoloLens2, OnLiquidEnter,
            OnLiquidExit, OnLiquidPressed, OnLiquidRelease);

        MRTKButtonListener.AddListener(_gasInteractable, _gasPressableButtonHoloLens2, OnGasEnter, OnGasExit,
            OnGasPressed, OnGasRelease);
        
        // Starts the scene component only after every listener is attached; OnViewHide pairs this
        // with OnEnd.
        ListenerFrameComponent.Instance.normalRunSceneComponent.OnInit();
    }

    protected override void InitView()
    {
        BindUi(ref _return, "Return");
        BindUi(ref _returnInteractable, "Return");
        BindUi(ref _returnPressableButtonHoloLens2, "Return");
        BindUi(ref _returnSelect, "ReturnSelect");
        BindUi(ref _returnNoSelect, "ReturnNoSelect");
        BindUi(ref _liquid, "Liquid");
        BindUi(ref _liquidInteractable, "Liquid");
        BindUi(ref _liquidPressableButtonHoloLens2, "Liquid");
        BindUi(ref _liquidNoSelect, "LiquidNoSelect");
        BindUi(ref _liquidHighLight, "LiquidHighLight");
        BindUi(ref _liquidSelect, "LiquidSelect");
        BindUi(ref _gas, "Gas");
        BindUi(ref _gasInteractable, "Gas");
        BindUi(ref _gasPressableButtonHoloLens2, "Gas");
        BindUi(ref _gasNoSelect, "GasNoSelect");
        BindUi(ref _gasHighLight, "GasHighLight");
        BindUi(ref _gasSelect, "GasSelect");
    }

    protected override void InitListener()
    {
    }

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

    private void OnReturnPressed() => ListenerFrameComponent.Instance.buttonAudioSceneComponent.PlayButtonPressAudio();

    /// <summary>
    /// Cancelled when neither focus nor touch remains at release. Otherwise it plays the unpress
    /// sound, waits 245 ms, hides this window and shows DeviceRun.
    /// </summary>
    private async void OnReturnRelease()
    {
        if (_returnInteractable.HasFocus == false && _returnPressableButtonHoloLens2.IsTouching == false)
            return;
        
        ListenerFrameComponent.Instance.buttonAudioSceneComponent.PlayButtonUnpressAudio();
        
        await UniTask.Delay(245);
        
        HideThisView();
        
        ShowView(typeof(DeviceRun));
    }

    /// <summary>
    /// The coroutine started with false runs to its end inside StartCoroutine: it stops the blink
    /// and shows NoSelect with HighLight hidden. The lines after it then hide NoSelect and show
    /// Select, so a focused button shows only its selected image.
    /// </summary>
    private void OnLiquidEnter()
    {
        liquidCoroutine = StartCoroutine(SetLiquidHighLightTask(false));

        DisPlayObj(true, _liquidSelect);
        DisPlayObj(false, _liquidNoSelect);
        DisPlayObj(false, _liquidHighLight);
    }

    /// <summary>
    /// Restores NoSelect, then restarts the blink. Its first half-second keeps NoSelect shown and
    /// HighLight hidden, and after that the two swap every 0.5 s, so a full cycle takes 1 s.
    /// </summary>
    private void OnLiquidExit()
    {
        DisPlayObj(true, _liquidNoSelect);
        DisPlayObj(false, _liquidSelect);

        liquidCoroutine = StartCoroutine(SetLiquidHighLightTask(true));
    }

    private void OnLiquidPressed() => ListenerFrameComponent.Instance.buttonAudioSceneComponent.PlayButtonPressAudio();

    /// <summary>
    /// After the 245 ms delay the scene component handles the choice, and the liquid button and its
    /// selected image are hidden. In this class, only SetLiquidHighLightState(true) shows the
    /// button again.
    /// </summary>
    private async void OnLiquidRelease()
    {
        if (_liquidInteractable.HasFocus == false && _liquidPressableButtonHoloLens2.IsTouching == false)
            return;
        
        ListenerFrameComponent.Instance.buttonAudioSceneComponent.PlayButtonUnpressAudio();
        
        await UniTask.Delay(245);
        
        ListenerFrameComponent.Instance.normalRunSceneComponent.OnLiquidClick();
        
        DisPlayObj(false, _liquidPressableButtonHoloLens2.gameObject);
        DisPlayObj(false, _liquidSelect);
    }

    /// <summary>
    /// When on, it starts the blink, shows the liquid button and hides the gas button. When off, it
    /// only stops the blink and leaves both buttons' visibility unchanged.
    /// </summary>
    [AddListenerEvent]
    private void SetLiquidHighLightState(bool isOn)
    {
        liquidCoroutine = StartCoroutine(SetLiquidHighLightTask(isOn));
        
        if (isOn)
        {
            DisPlayObj(true, _liquidPressableButtonHoloLens2.gameObject);
            DisPlayObj(false, _gasPressableButtonHoloLens2.gameObject);
        }
    }


    private void OnGasEnter()
    {
        gasCoroutine = StartCoroutine(SetGasHighLightTask(false));

        DisPlayObj(true, _gasSelect);
        DisPlayObj(false, _gasNoSelect);
        DisPlayObj(false, _gasHighLight);
    }

    private void OnGasExit()
    {
        DisPlayObj(false, _gasSelect);
        DisPlayObj(true, _gasNoSelect);

        gasCoroutine = StartCoroutine(SetGasHighLightTask(true));
    }

    /// <summary>
    /// Stopping liquidCoroutine here works because Unity runs a new coroutine up to its first yield
    /// inside StartCoroutine, before the caller stores the new handle, so the field still names the
    /// previous blink. With isOn false there is no yield, so the task finishes at once and leaves
    /// the static unselected state.
    /// </summary>
    private IEnumerator SetLiquidHighLightTask(bool isOn)
    {
        if (liquidCoroutine != null)
            StopCoroutine(liquidCoroutine);

        if (isOn)
        {
            // This loop never ends on its own; it stops only when the next start of this task
            // stops it.
            while (true)
            {
                DisPlayObj(false, _liquidHighLight);
                DisPlayObj(true, _liquidNoSelect);

                yield return new WaitForSeconds(.5f);

                DisPlayObj(true, _liquidHighLight);
                DisPlayObj(false, _liquidNoSelect);

                yield return new WaitForSeconds(.5f);
            }
        }
        else
        {
            DisPlayObj(false, _liquidHighLight);
            DisPlayObj(true, _liquidNoSelect);
        }
    }

    private void OnGasPressed() => ListenerFrameComponent.Instance.buttonAudioSceneComponent.PlayButtonPressAudio();

    /// <summary>
    /// Mirrors OnLiquidRelease for gas: it cancels without focus or touch, then after 245 ms
    /// reports the click and hides the gas button and its selected image.
    /// </summary>
    private async void OnGasRelease()
    {
        if (_gasInteractable.HasFocus == false && _gasPressableButtonHoloLens2.IsTouching == false)
            return;
        
        ListenerFrameComponent.Instance.buttonAudioSceneComponent.PlayButtonUnpressAudio();

        await UniTask.Delay(245);
        
        ListenerFrameComponent.Instance.normalRunSceneComponent.OnGasClick();
        
        DisPlayObj(false, _gasPressableButtonHoloLens2.gameObject);
        DisPlayObj(false, _gasSelect.gameObject);
    }
    
    [AddListenerEvent]
    private void SetGasHighLightState(bool isOn)
    {
        // The gas blink and the gas button's visibility both follow isOn. The liquid blink is
        // always stopped, but the liquid button's visibility stays as it was, because
        // SetLiquidHighLightState(false) does not touch it.
        gasCoroutine = StartCoroutine(SetGasHighLightTask(isOn));

        DisPlayObj(isOn, _gasPressableButtonHoloLens2.gameObject);
        
        SetLiquidHighLightState(false);
    }

    /// <summary>
    /// Uses the same scheme as SetLiquidHighLightTask with gasCoroutine and the gas images: it
    /// stops the previous blink on entry, then either loops every 0.5 s or sets the static
    /// unselected state once.
    /// </summary>
    private IEnumerator SetGasHighLightTask(bool isOn)
    {
        if (gasCoroutine != null)
            StopCoroutine(gasCoroutine);

        if (isOn)
        {
            while (true)
            {
                DisPlayObj(false, _gasHighLight);
                DisPlayObj(true, _gasNoSelect);

                yield return new WaitForSeconds(.5f);

                DisPlayObj(true, _gasHighLight);
                DisPlayObj(false, _gasNoSelect);

                yield return new WaitForSeconds(.5f);
            }
        }
        else
        {
            DisPlayObj(false, _gasHighLight);
            DisPlayObj(true, _gasNoSelect);
        }
    }

    /// <summary>
    /// Detaches exactly the handlers Init attached and ends the scene component, mirroring Init's
    /// OnInit call.
    /// </summary>
    public override void OnViewHide()
    {
        base.OnViewHide();

        MRTKButtonListener.RemoveListener(_returnInteractable, _returnPressableButtonHoloLens2, OnReturnEnter,
            OnReturnExit, OnReturnPressed, OnReturnRelease);

        MRTKButtonListener.RemoveListener(_liquidInteractable, _liquidPressableButtonHoloLens2, OnLiquidEnter,
            OnLiquidExit, OnLiquidPressed, OnLiquidRelease);

        MRTKButtonListener.RemoveListener(_gasInteractable, _gasPressableButtonHoloLens2, OnGasEnter, OnGasExit,
            OnGasPressed, OnGasRelease);
        
        ListenerFrameComponent.Instance.normalRunSceneComponent.OnEnd();
        
        StopCoroutine("SetLiquidHighLightTask");
        StopCoroutine("SetGasHighLightTask");
    }
}
