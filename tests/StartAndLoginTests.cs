/*
 * Covers the start screen and the login window. It checks what shows at start, login against the
 * platform server and the experiment record that login creates, and refusals for an empty account
 * or a wrong password. It also checks choosing a preset account from a paged list, the keyboard
 * triggers, the exit confirmation, and focus and touch feedback. Tests that need the platform pass
 * platform: true. The paging test writes its own AccountList.json into a temporary assets
 * directory.
 */
using System.IO;
using System.Linq;
using TMPro;
using Xunit;

public class StartAndLoginTests
{
    static string[] Lines(string output) => output.Split('\n').Select(l => l.Trim()).ToArray();

    [Fact]
    public void StartShowsOnlyLoginAndPrintsNoError()
    {
        using var s = new Session();
        Assert.DoesNotContain("[error]", s.StartOutput);
        Assert.DoesNotContain("[exception]", s.StartOutput);
        Assert.Equal(new[] { "Login" }, s.Windows());
        // A part name is the text before the first colon on each look line.
        var parts = Lines(s.Do("look")).Select(l => l.Split(':')[0]).ToArray();
        Assert.All(new[] { "Account", "Password", "Login", "AccountSelection", "Exit" }, part => Assert.Contains(part, parts));
        var rk = s.Do("look RK");
        Assert.Contains("RK: shown, position (0, 0.9, 0)", rk);
        Assert.Contains("ObjectManipulator on", rk);
        Assert.Contains("MeshOutline on width 0.001", rk);
    }

    [Fact]
    public void LoginOpensModeSelectionAndStartsAnExperimentRecord()
    {
        using var s = new Session(platform: true);
        Assert.Contains("[audio] 欢迎", s.Do("click Login/Login"));
        Assert.Equal(new[] { "ModeSelection" }, s.Windows());
        // A successful login creates exactly one record on the platform for user 1001, and the
        // scene component keeps that record's id.
        var record = Assert.Single(s.Platform.Records.Values);
        Assert.Equal("1001", record.userId);
        Assert.Equal(record.id, CloudPlatformSceneComponent.instance.recordId);
    }

    [Fact]
    public void EmptyAccountIsRefusedBeforeAnyRequest()
    {
        using var s = new Session(platform: true);
        s.Do("type Login/Account", "click Login/Login");
        Assert.True(s.Shown("Login/ErrorContent"));
        Assert.Equal("账号和密码不能为空", s.Of<TextMeshProUGUI>("Login/ErrorContent").text);
        // The platform log has no /login request, so the empty-field check runs before any call is
        // made.
        Assert.DoesNotContain("/login", s.PlatformLog.ToString());
        Assert.Equal(new[] { "Login" }, s.Windows());
    }

    [Fact]
    public void WrongPasswordShowsThePlatformMessageAndTheRightOneStillLogsIn()
    {
        using var s = new Session(platform: true);
        s.Do("type Login/Password wrong", "click Login/Login");
        Assert.Equal("用户名或密码错误", s.Of<TextMeshProUGUI>("Login/ErrorContent").text);
        Assert.Equal(new[] { "Login" }, s.Windows());
        // A rejected login creates no record, and a correct password afterwards still succeeds in
        // the same session.
        Assert.Empty(s.Platform.Records);
        s.Do("type Login/Password 123456", "click Login/Login");
        Assert.False(s.Shown("Login/ErrorContent"));
        Assert.Equal(new[] { "ModeSelection" }, s.Windows());
    }

    [Fact]
    public void PresetAccountIsChosenFromTheList()
    {
        using var s = new Session();
        Assert.Equal("student01", s.Of<TMP_InputField>("Login/Account").text);
        var look = s.Do("click Login/AccountSelection", "look");
        Assert.Equal(new[] { "AccountSelect" }, s.Windows());
        Assert.Contains("Content: \"李四\"", look);
        s.Do("click Action#2");
        // Choosing an entry shows only that entry's Select marker.
        Assert.Equal(new[] { false, true, false }, new[] { 1, 2, 3 }.Select(i => s.Shown("Select#" + i)));
        s.Do("click AccountSelect/Sure");
        Assert.Equal(new[] { "Login" }, s.Windows());
        Assert.Equal("student02", s.Of<TMP_InputField>("Login/Account").text);
        // Return after choosing an entry still fills both the account and password fields, and a
        // touch on Return closes the list just as a click does.
        s.Do("click Login/AccountSelection", "click Action#3", "click AccountSelect/Return");
        Assert.Equal("teacher01", s.Of<TMP_InputField>("Login/Account").text);
        Assert.Equal("654321", s.Of<TMP_InputField>("Login/Password").text);
        s.Do("click Login/AccountSelection", "touch AccountSelect/Return");
        Assert.Equal(new[] { "Login" }, s.Windows());
    }

    [Fact]
    public void AccountListPagesByForty()
    {
        // Eighty-five accounts at forty per page give pages of 40, 40 and 5. TopPage is hidden on
        // the first page and DownPage on the last.
        var assets = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllText(Path.Combine(assets, "AccountList.json"),
            "[" + string.Join(",", Enumerable.Range(0, 85).Select(i => $"{{\"userName\":\"u{i}\",\"password\":\"p\",\"name\":\"n{i}\"}}")) + "]");
        using var s = new Session(assets: assets);
        s.Do("click Login/AccountSelection");
        // Counts the shown items across all 85 clone indices, so items outside the current page
        // must be hidden.
        int Visible() => Enumerable.Range(1, 85).Count(i => s.Shown("AccountSelectItem(Clone)#" + i));
        Assert.Equal((40, false, true), (Visible(), s.Shown("AccountSelect/TopPage"), s.Shown("AccountSelect/DownPage")));
        s.Do("click AccountSelect/DownPage");
        Assert.Equal((40, true, true), (Visible(), s.Shown("AccountSelect/TopPage"), s.Shown("AccountSelect/DownPage")));
        Assert.True(s.Shown("AccountSelectItem(Clone)#41"));
        s.Do("click AccountSelect/DownPage");
        Assert.Equal((5, true, false), (Visible(), s.Shown("AccountSelect/TopPage"), s.Shown("AccountSelect/DownPage")));
        s.Do("click AccountSelect/TopPage");
        Assert.Equal((40, true, true), (Visible(), s.Shown("AccountSelect/TopPage"), s.Shown("AccountSelect/DownPage")));
    }

    [Fact]
    public void TriggersOpenTheKeyboardOnTheirField()
    {
        using var s = new Session();
        Assert.Contains("[keyboard] opened for Account", s.Do("click Login/AccountTrigger"));
        Assert.Contains("[keyboard] opened for Password", s.Do("click Login/PasswordTrigger"));
    }

    [Fact]
    public void ExitAsksFirstThenLeavesTheApp()
    {
        using var s = new Session();
        s.Do("click Login/Exit");
        // Exit opens ExitSure on top of the current window rather than replacing it.
        Assert.Equal(new[] { "Login", "ExitSure" }, s.Windows());
        s.Do("click ExitSure/Cancel");
        Assert.Equal(new[] { "Login" }, s.Windows());
        s.ShowModeSelection();
        s.Do("click ModeSelection/Exit");
        Assert.Contains("ExitSure", s.Windows());
        Assert.Contains("[app] quit", s.Do("click ExitSure/Sure"));
        Assert.True(s.Player.HasQuit);
    }

    [Fact]
    public void FocusSwapsTheButtonImagesAndAFingerPressPlaysBothSounds()
    {
        using var s = new Session();
        // Gaze shows the Select image and hides NoSelect, and removing gaze swaps them back.
        s.Do("gaze Login/Login");
        Assert.Equal((true, false), (s.Shown("LoginSelect"), s.Shown("LoginNoSelect")));
        s.Do("gaze");
        Assert.Equal((false, true), (s.Shown("LoginSelect"), s.Shown("LoginNoSelect")));
        // A touch logs the press sound and then the unpress sound. Carriage returns are stripped
        // so the check holds with either line ending.
        Assert.Contains("[audio] MRTK_ButtonPress\n[audio] MRTK_ButtonUnpress", s.Do("touch Login/AccountSelection").Replace("\r", ""));
        Assert.Equal(new[] { "AccountSelect" }, s.Windows());
        // While AccountSelect is open the login button is hidden, so a click on it is refused.
        Assert.StartsWith("refused: Login/Login is hidden", s.Do("click Login/Login"));
    }
}
