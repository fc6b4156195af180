/*
 * Drives a login window for MRTK input. InitView binds the account and password fields, the
 * highlight images, the error text and three buttons (login, account selection, exit) by object
 * name. Init then attaches focus, press and release handlers that use those bindings, and
 * OnViewHide detaches the same handlers. Focus swaps each button's highlighted and plain images,
 * press plays a sound, and release acts only if the button is still touched or focused. A
 * successful login hides this view, shows ModeSelection and starts the experiment, while the
 * waitMessage flag blocks repeat logins during a pending request.
 */
using System;
using Microsoft.MixedReality.Toolkit.UI;
using Microsoft.MixedReality.Toolkit.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using DltFramework;
using System.Linq;


[RequireComponent(typeof(BaseWindowGenerateScripts))]
public class Login : BaseWindow {
    private TMP_InputField _account;
    private TMP_InputField _password;
    private Image _loginNoSelect;
    private Image _loginSelect;
    private Image _accountSelectionNoSelect;
    private Image _accountSelectionSelect;
    private GameObject _login;
    private Interactable _loginInteractable;
    private PressableButtonHoloLens2 _loginPressableButtonHoloLens2;
    private GameObject _accountSelection;
    private Interactable _accountSelectionInteractable;
    private PressableButtonHoloLens2 _accountSelectionPressableButtonHoloLens2;
    private TextMeshProUGUI _errorContent;
    private Image _exitNoSelect;
    private Image _exitSelect;
    private GameObject _exit;
    private Interactable _exitInteractable;
    private PressableButtonHoloLens2 _exitPressableButtonHoloLens2;
    private GameObject _accountTrigger;
    private Interactable _accountTriggerInteractable;
    private GameObject _passwordTrigger;
    private Interactable _passwordTriggerInteractable;
    /// <summary>
    /// True only while OnLogin is awaited; OnLoginRelease returns early while it is set, so extra
    /// releases during the request neither send a second login nor play a sound.
    /// </summary>
    private bool waitMessage = false;
    public override void Init() {
        // The trigger areas forward a click to Select on the matching input field, which gives
        // that field input focus.
        _accountTriggerInteractable.OnClick.AddListener(OnAccountTriggerClick);
        _passwordTriggerInteractable.OnClick.AddListener(OnPasswordTriggerClick);
        
        // Assumes the Interactable's first event holds a focus receiver and its second a press
        // receiver; any other order makes these casts throw InvalidCastException.
        var loginFocus = (InteractableOnFocusReceiver)_loginInteractable.InteractableEvents[0].Receiver;
        var loginPress = (InteractableOnPressReceiver)_loginInteractable.InteractableEvents[1].Receiver;
        loginFocus.OnFocusOn.AddListener(OnLoginEnter);
        loginFocus.OnFocusOff.AddListener(OnLoginExit);
        loginPress.OnPress.AddListener(OnLoginPressed);
        loginPress.OnRelease.AddListener(OnLoginRelease);
        // The same press and release handlers are also hooked to the pressable button, so both the
        // Interactable receivers and the HoloLens 2 button events run one set of handlers.
        _loginPressableButtonHoloLens2.ButtonPressed.AddListener(OnLoginPressed);
        _loginPressableButtonHoloLens2.ButtonReleased.AddListener(OnLoginRelease);

        var accountSelectionFocus = (InteractableOnFocusReceiver)_accountSelectionInteractable.InteractableEvents[0].Receiver;
        var accountSelectionPress = (InteractableOnPressReceiver)_accountSelectionInteractable.InteractableEvents[1].Receiver;
        accountSelectionFocus.OnFocusOn.AddListener(OnAccountSelectionEnter);
        accountSelectionFocus.OnFocusOff.AddListener(OnAccountSelectionExit);
        accountSelectionPress.OnPress.AddListener(OnAccountSelectionPressed);
        accountSelectionPress.OnRelease.AddListener(OnAccountSelectionRelease);
        _accountSelectionPressableButtonHoloLens2.ButtonPressed.AddListener(OnAccountSelectionPressed);
        _accountSelectionPressableButtonHoloLens2.ButtonReleased.AddListener(OnAccountSelectionRelease);

        var exitFocus = (InteractableOnFocusReceiver)_exitInteractable.InteractableEvents[0].Receiver;
        var exitPress = (InteractableOnPressReceiver)_exitInteractable.InteractableEvents[1].Receiver;
        exitFocus.OnFocusOn.AddListener(OnExitEnter);
        exitFocus.OnFocusOff.AddListener(OnExitExit);
        exitPress.OnPress.AddListener(OnExitPressed);
        exitPress.OnRelease.AddListener(OnExitRelease);
        _exitPressableButtonHoloLens2.ButtonPressed.AddListener(OnExitPressed);
        _exitPressableButtonHoloLens2.ButtonReleased.AddListener(OnExitRelease);
    }

    private void OnAccountTriggerClick() {
        _account.Select();
    }

    private void OnPasswordTriggerClick() {
        _password.Select();
    }
    [AddListenerEvent]
    private void SetAccountData(string account, string password) {
        // Overwrites both fields at once and leaves any shown error text as it was.
        _account.text = account;
        _password.text = password;
    }

    private void OnLoginEnter() {
        // Shows the highlighted image and hides the plain one while the button has focus;
        // OnLoginExit reverses this.
        DisPlayObj(true, _loginSelect);
        DisPlayObj(false, _loginNoSelect);
    }
    
    private void OnLoginExit() {
        DisPlayObj(false, _loginSelect);
        DisPlayObj(true, _loginNoSelect);
    }
    private void OnLoginPressed() {
        // Press only plays the sound; every action of this button waits for the release.
        ListenerFrameComponent.Instance.buttonAudioSceneComponent.PlayButtonPressAudio();
    }

    private async void OnLoginRelease() {
        // A release counts only if the button is still touched or focused, so letting go after
        // moving the pointer or finger off the button cancels the login.
        if (_loginPressableButtonHoloLens2.IsTouching == false && _loginInteractable.HasFocus == false) {
            return;
        }
        if (waitMessage) {
            return;
        }
        ListenerFrameComponent.Instance.buttonAudioSceneComponent.PlayButtonUnpressAudio();
        
        // Only an exactly empty string fails here; a field holding just spaces passes and is sent
        // unchanged.
        if (_account.text == "" || _password.text == "") {
            DisPlayObj(true, _errorContent);
            _errorContent.text = "账号和密码不能为空";
            return;
        }
        // The old error is hidden before the request, and the flag is set just before the await
        // and cleared as soon as a result arrives, whether it reports success or not.
        DisPlayObj(false, _errorContent);
        waitMessage = true;
        ResultData resultData = await CloudPlatformSceneComponent.instance.OnLogin(_account.text, _password.text);
        waitMessage = false;
        // success is a string: Boolean.Parse accepts "True" or "False" in any case and throws
        // FormatException for anything else; on "False" the returned message replaces the error
        // text.
        if (!Boolean.Parse(resultData.success)) {
            DisPlayObj(true, _errorContent);
            _errorContent.text = resultData.message;
            return;
        }
        // The view switch happens before StartExperiment is awaited, so ModeSelection is already
        // showing while the experiment starts.
        HideThisView();
        ShowView(typeof(ModeSelection));
        await CloudPlatformSceneComponent.instance.StartExperiment();
    }
    
    private void OnAccountSelectionEnter() {
        DisPlayObj(true, _accountSelectionSelect);
        DisPlayObj(false, _accountSelectionNoSelect);
    }
    
    private void OnAccountSelectionExit() {
        DisPlayObj(false, _accountSelectionSelect);
        DisPlayObj(true, _accountSelectionNoSelect);
    }
    private void OnAccountSelectionPressed() {
        ListenerFrameComponent.Instance.buttonAudioSceneComponent.PlayButtonPressAudio();
    }

    private void OnAccountSelectionRelease() {
        // Same release guard as login, but with no pending flag, since switching to AccountSelect
        // needs no request.
        if (_accountSelectionPressableButtonHoloLens2.IsTouching == false && _accountSelectionInteractable.HasFocus == false) {
            return;
        }
        ListenerFrameComponent.Instance.buttonAudioSceneComponent.PlayButtonUnpressAudio();
        HideThisView();
        ShowView(typeof(AccountSelect));
    }
    
    private void OnExitEnter() {
        // While the ExitSure view is shown, focus changes leave the exit button's images alone, so
        // the highlight stays as it was when the confirmation opened.
        if (GetViewState(typeof(ExitSure))){
            return;
        }
        DisPlayObj(true, _exitSelect);
        DisPlayObj(false, _exitNoSelect);
    }
    
    private void OnExitExit() {
        if (GetViewState(typeof(ExitSure))){
            return;
        }
        DisPlayObj(false, _exitSelect);
        DisPlayObj(true, _exitNoSelect);
    }
    private void OnExitPressed() {
        ListenerFrameComponent.Instance.buttonAudioSceneComponent.PlayButtonPressAudio();
    }

    private void OnExitRelease() {
        // Ignored while ExitSure is already shown, so repeated releases cannot open the
        // confirmation again, and ignored when the release happens off the button.
        if (GetViewState(typeof(ExitSure)) || (_exitPressableButtonHoloLens2.IsTouching == false && _exitInteractable.HasFocus == false)) {
            return;
        }
        ListenerFrameComponent.Instance.buttonAudioSceneComponent.PlayButtonUnpressAudio();
        ShowView(typeof(ExitSure));
    }

    protected override void InitView() {
        // Several fields bind to one object name (Login, AccountSelection, Exit and the two
        // triggers), each fetching a different component type from that object; Init dereferences
        // all of these, so they must be bound first.
        this.BindUi(ref _account, "Account");
        this.BindUi(ref _password, "Password");
        this.BindUi(ref _loginNoSelect, "LoginNoSelect");
        this.BindUi(ref _loginSelect, "LoginSelect");
        this.BindUi(ref _accountSelectionNoSelect, "AccountSelectionNoSelect");
        this.BindUi(ref _accountSelectionSelect, "AccountSelectionSelect");
        BindUi(ref _login, "Login");
        this.BindUi(ref _loginInteractable, "Login");
        this.BindUi(ref _loginPressableButtonHoloLens2, "Login");
        BindUi(ref _accountSelection, "AccountSelection");
        this.BindUi(ref _accountSelectionInteractable, "AccountSelection");
        this.BindUi(ref _accountSelectionPressableButtonHoloLens2, "AccountSelection");
        this.BindUi(ref _errorContent, "ErrorContent");
        this.BindUi(ref _exitNoSelect, "ExitNoSelect");
        this.BindUi(ref _exitSelect, "ExitSelect");
        BindUi(ref _exit, "Exit");
        this.BindUi(ref _exitInteractable, "Exit");
        this.BindUi(ref _exitPressableButtonHoloLens2, "Exit");
        BindUi(ref _accountTrigger, "AccountTrigger");
        this.BindUi(ref _accountTriggerInteractable, "AccountTrigger");
        BindUi(ref _passwordTrigger, "PasswordTrigger");
        this.BindUi(ref _passwordTriggerInteractable, "PasswordTrigger");
    }
    
    /// <summary>
    /// Left empty: every listener of this view is attached in Init instead.
    /// </summary>
    protected override void InitListener() {
        
    }
    
    public override void OnViewHide() {
        // The base hide logic runs before the listeners are detached.
        base.OnViewHide();

        // Removes exactly the delegates Init added; UnityEvent matches listeners by target and
        // method, so these new method-group delegates still remove the originals.
        var loginFocus = (InteractableOnFocusReceiver)_loginInteractable.InteractableEvents[0].Receiver;
        var loginPress = (InteractableOnPressReceiver)_loginInteractable.InteractableEvents[1].Receiver;
        loginFocus.OnFocusOn.RemoveListener(OnLoginEnter);
        loginFocus.OnFocusOff.RemoveListener(OnLoginExit);
        loginPress.OnPress.RemoveListener(OnLoginPressed);
        loginPress.OnRelease.RemoveListener(OnLoginRelease);
        _loginPressableButtonHoloLens2.ButtonPressed.RemoveListener(OnLoginPressed);
        _loginPressableButtonHoloLens2.ButtonReleased.RemoveListener(OnLoginRelease);

        var accountSelectionFocus = (InteractableOnFocusReceiver)_accountSelectionInteractable.InteractableEvents[0].Receiver;
        var accountSelectionPress = (InteractableOnPressReceiver)_accountSelectionInteractable.InteractableEvents[1].Receiver;
        accountSelectionFocus.OnFocusOn.RemoveListener(OnAccountSelectionEnter);
        accountSelectionFocus.OnFocusOff.RemoveListener(OnAccountSelectionExit);
        accountSelectionPress.OnPress.RemoveListener(OnAccountSelectionPressed);
        accountSelectionPress.OnRelease.RemoveListener(OnAccountSelectionRelease);
        _accountSelectionPressableButtonHoloLens2.ButtonPressed.RemoveListener(OnAccountSelectionPressed);
        _accountSelectionPressableButtonHoloLens2.ButtonReleased.RemoveListener(OnAccountSelectionRelease);

        var exitFocus = (InteractableOnFocusReceiver)_exitInteractable.InteractableEvents[0].Receiver;
        var exitPress = (InteractableOnPressReceiver)_exitInteractable.InteractableEvents[1].Receiver;
        exitFocus.OnFocusOn.RemoveListener(OnExitEnter);
        exitFocus.OnFocusOff.RemoveListener(OnExitExit);
        exitPress.OnPress.RemoveListener(OnExitPressed);
        exitPress.OnRelease.RemoveListener(OnExitRelease);
        _exitPressableButtonHoloLens2.ButtonPressed.RemoveListener(OnExitPressed);
        _exitPressableButtonHoloLens2.ButtonReleased.RemoveListener(OnExitRelease);
    }
    
}
