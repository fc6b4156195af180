/*
 * Checks the assessment mode end to end through player commands: a 60-second structural cognition
 * where chosen devices are named with a picker, a device assembly where devices are grabbed into
 * place in a fixed order, then score submission and two score pages. Each test opens a Session,
 * either showing the mode selection directly or, with the platform, clicking the login button
 * first. Results are read from open windows, shown objects, outlines and the score dictionaries of
 * the scene components. Device lists, names and positions come from PlaceholderScene, and a full
 * run totals 100: 50 for the cognition, 50 for the assembly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.MixedReality.Toolkit.UI;
using TMPro;
using UnityEngine;
using Xunit;

public class AssessmentModeTests
{
    static readonly string[] Devices = PlaceholderScene.Devices;
    /// <summary>
    /// The assembly scores devices in the reverse of PlaceholderScene.Devices, so AssemblyOrder[0]
    /// is the last entry there.
    /// </summary>
    static readonly string[] AssemblyOrder = Devices.Reverse().ToArray();

    /// <summary>
    /// DeviceNames runs in step with Devices; a device not in the list gives index -1 and the array
    /// access throws.
    /// </summary>
    static string NameOf(string device) => PlaceholderScene.DeviceNames[Array.IndexOf(Devices, device)];

    /// <summary>
    /// The devices the cognition picked are recognised as those still outlined half a second after
    /// the mode opens.
    /// </summary>
    static (Session, string[]) StartCognition(bool platform = false)
    {
        var s = new Session(platform);
        if (platform)
        {
            s.Do("click Login/Login");
        }
        else
        {
            s.ShowModeSelection();
        }
        s.Do("click ModeSelection/AssessmentMode", "wait 0.5");
        return (s, Devices.Where(s.Outlined).ToArray());
    }

    /// <summary>
    /// List items are numbered from 1 in DeviceNames order, so the third name is Item3 and a name
    /// not in the list gives Item0; the item's DeviceSure ticks it and the picker's Sure confirms.
    /// </summary>
    static void Name(Session s, string device, string name) =>
        s.Do("click " + device + "DeviceSelect", $"click DeviceNameSelect/DeviceNameSelectGroup/Item{Array.IndexOf(PlaceholderScene.DeviceNames, name) + 1}/DeviceSure", "click DeviceNameSelect/Sure");

    static Dictionary<string, float> CognitionScore() => StructuralCognitionSceneComponent().currentScore;

    /// <summary>
    /// Single throws if the scene holds none or more than one such component.
    /// </summary>
    static StructuralCognitionSceneComponent StructuralCognitionSceneComponent() =>
        DltFramework.DataFrameComponent.Hierarchy_GetAllObjectsInScene<StructuralCognitionSceneComponent>().Single();

    /// <summary>
    /// Keyed by int; the tests read key i as the device at AssemblyOrder[i].
    /// </summary>
    static Dictionary<int, float> AssemblyScore() =>
        DltFramework.DataFrameComponent.Hierarchy_GetAllObjectsInScene<AssessmentModeDeviceAssemblySceneComponent>().Single().assemblyScore;

    /// <summary>
    /// Each drop is at x 0, z 0.05 and the y of the device's PlaceholderScene.DevicePosition, the
    /// spot these tests treat as correct.
    /// </summary>
    static void Place(Session s, params string[] devices)
    {
        foreach (var device in devices)
        {
            s.Do($"grab {device} 0 {PlaceholderScene.DevicePosition(Array.IndexOf(Devices, device)).y} 0.05");
        }
    }

    /// <summary>
    /// Reaches the assembly by skipping the cognition with confirmation, then lets one second pass.
    /// </summary>
    static Session Assembly()
    {
        var (s, _) = StartCognition();
        s.Do("click StructuralCognition/Skip", "click SkipStructuralCognition/Sure", "wait 1");
        return s;
    }

    string Text(Session s, string path) => s.Of<TMP_Text>(path).text;

    [Fact]
    public void StructuralCognitionAsksTheNamesOfThreeRandomDevices()
    {
        var (s, chosen) = StartCognition();
        using var _ = s;
        // The text keeps two spaces after the colon; the countdown starts at 60 and reads 59 after
        // one second.
        Assert.Equal("时间:  60s", Text(s, "StructuralCognition/Content"));
        s.Do("wait 1");
        Assert.Equal("时间:  59s", Text(s, "StructuralCognition/Content"));
        Assert.Equal(new[] { "StructuralCognition" }, s.Windows());
        Assert.Equal(3, chosen.Length);
        // A device outside the three chosen cannot be clicked: the command output starts with
        // refused.
        Assert.StartsWith("refused:", s.Do("click " + Devices.Except(chosen).First()));

        var first = chosen[0];
        s.Do("click " + first);
        Assert.False(s.Outlined(first));
        Assert.True(s.Shown(first + "ToolTip") && s.Shown(first + "Canvas"));
        s.Do("click " + first + "DeviceSelect");
        // The single name picker is moved under the clicked device's DeviceNameSelectParent, so
        // one picker serves every device.
        Assert.Equal(first + "DeviceNameSelectParent", s.Get("DeviceNameSelect").transform.parent.name);
        s.Do($"click DeviceNameSelect/DeviceNameSelectGroup/Item2/DeviceSure", $"click DeviceNameSelect/DeviceNameSelectGroup/Item5/DeviceSure");
        // Ticking Item2 and then Item5 leaves only Item5 marked: the picker holds one choice at a
        // time.
        Assert.Equal(new[] { 5 }, Enumerable.Range(1, 6).Where(i => s.Shown($"DeviceNameSelectGroup/Item{i}/DeviceSelect")));
        Name(s, first, NameOf(first));
        Assert.Equal(NameOf(first), Text(s, first + "DeviceLabel"));
        Assert.False(s.Shown("DeviceNameSelect"));
        // A right name scores 50/3 (about 16.67), so three right names make the cognition's 50.
        Assert.Equal(50f / 3, CognitionScore()[NameOf(first)]);

        // The second device is opened by touch rather than a click, so both routes are checked to
        // reach the picker.
        s.Do("touch " + chosen[1]);
        Name(s, chosen[1], NameOf(chosen[1]));
        s.Do("click " + chosen[2]);
        Name(s, chosen[2], NameOf(chosen[2]));
        Assert.Contains("EndStructuralCognition", s.Windows());
        s.Do("click EndStructuralCognition/Sure");
        Assert.Equal(new[] { "AssessmentModeDeviceAssembly" }, s.Windows());
    }

    [Fact]
    public void ARandomCountOverTheDeviceCountAsksEachDeviceOnce()
    {
        using var s = new Session();
        // Set before the mode starts so the pick reads it; 7 asks for more devices than exist, and
        // each device is then outlined and named once.
        StructuralCognitionSceneComponent().RandomCount = 7;
        s.ShowModeSelection();
        s.Do("click ModeSelection/AssessmentMode", "wait 0.5");
        Assert.All(Devices, d => Assert.True(s.Outlined(d)));
        foreach (var device in Devices)
        {
            s.Do("click " + device);
            Name(s, device, NameOf(device));
        }
        Assert.Contains("EndStructuralCognition", s.Windows());
    }

    [Fact]
    public void AWrongNameScoresNothingAndHoldsTheEndBack()
    {
        var (s, chosen) = StartCognition();
        using var _ = s;
        // The wrong name is the right name of an unchosen device, so it is in the list yet wrong
        // here.
        var wrong = NameOf(Devices.Except(chosen).First());
        s.Do("click " + chosen[0]);
        Name(s, chosen[0], wrong);
        Assert.Equal(wrong, Text(s, chosen[0] + "DeviceLabel"));
        // The label shows whatever was picked, but a wrong pick scores 0.
        Assert.Equal(0, CognitionScore()[NameOf(chosen[0])]);
        foreach (var device in chosen.Skip(1))
        {
            s.Do("click " + device);
            Name(s, device, NameOf(device));
        }
        s.Do("wait 1");
        // With one device still wrong, the end window does not open, even after another second.
        Assert.Equal(new[] { "StructuralCognition" }, s.Windows());
        // Renaming that device correctly completes the set and opens the end window.
        Name(s, chosen[0], NameOf(chosen[0]));
        Assert.Contains("EndStructuralCognition", s.Windows());
    }

    [Fact]
    public void TheCountdownEndsTheCognitionAtZero()
    {
        var (s, _) = StartCognition();
        using var __ = s;
        // After 59 seconds the end has not come; the 60th second takes the timer to 0 and opens
        // it.
        s.Do("wait 59");
        Assert.DoesNotContain("EndStructuralCognition", s.Windows());
        s.Do("wait 1");
        Assert.Equal("时间:  0s", Text(s, "StructuralCognition/Content"));
        Assert.Contains("EndStructuralCognition", s.Windows());
        // At the end Return and Skip are hidden, so the run can neither leave nor skip from there.
        Assert.False(s.Shown("StructuralCognition/Return") || s.Shown("StructuralCognition/Skip"));
        s.Do("click EndStructuralCognition/Sure");
        Assert.Equal(new[] { "AssessmentModeDeviceAssembly" }, s.Windows());
    }

    [Fact]
    public void SkipAsksFirstThenStopsTheCountdownForTheAssembly()
    {
        var (s, _) = StartCognition();
        using var __ = s;
        s.Do("click StructuralCognition/Skip");
        // Sorted because only which windows are open matters, not their order; Return is hidden
        // while the question is up.
        Assert.Equal(new[] { "SkipStructuralCognition", "StructuralCognition" }, s.Windows().OrderBy(w => w));
        Assert.False(s.Shown("StructuralCognition/Return"));
        s.Do("click SkipStructuralCognition/Cancel");
        Assert.Equal(new[] { "StructuralCognition" }, s.Windows());
        Assert.True(s.Shown("StructuralCognition/Return") && s.Shown("StructuralCognition/Skip"));
        // After confirming, 60 more seconds bring no end window back: the countdown was stopped
        // and only the assembly remains.
        s.Do("click StructuralCognition/Skip", "click SkipStructuralCognition/Sure", "wait 60");
        Assert.Equal(new[] { "AssessmentModeDeviceAssembly" }, s.Windows());
    }

    [Fact]
    public void AssessmentAssemblyScattersTheDevicesAndScoresThoseInOrder()
    {
        using var s = new Session();
        // Shows the assembly view directly, bypassing the cognition.
        DltFramework.ViewFrameComponent.Instance.ShowView(typeof(AssessmentModeDeviceAssembly));
        Engine.RunFor(0.25);
        var y = s.Get("TLT_dr_a").transform.localPosition.y;
        // A quarter second in, the device is still moving: its y lies strictly between 0 and 1.
        Assert.True(y > 0 && y < 1, "moving from (1, 1, 1), at y " + y);
        Engine.RunFor(0.5);
        // By 0.75 s in total the scatter is done and device i of AssemblyOrder sits at
        // ScatterPosition(i).
        Assert.Equal(AssemblyOrder.Select((_, i) => PlaceholderScene.ScatterPosition(i)), AssemblyOrder.Select(d => s.Get(d).transform.localPosition));
        Assert.All(Devices, d => Assert.True(s.Shown(d + "_Target")));

        Place(s, AssemblyOrder[0], AssemblyOrder[1]);
        // A drop at y 5 is not the device's spot, so key 2 stays 0.
        s.Do($"grab {AssemblyOrder[2]} 0 5 0");
        Assert.Equal(0, AssemblyScore()[2]);
        Place(s, AssemblyOrder[3], AssemblyOrder[2], AssemblyOrder[4]);
        // Only the first two, placed in order, score 50/6 each; the third (first dropped at y 5,
        // then placed after the fourth), the fourth placed ahead of it and the rest stay 0, and
        // all six keys exist even for the unplaced last device.
        Assert.Equal(new[] { 50f / 6, 50f / 6, 0, 0, 0, 0 }, AssemblyScore().OrderBy(p => p.Key).Select(p => p.Value));
        // A placed device, even one that scored 0, loses its target marker and can no longer be
        // grabbed.
        Assert.False(s.Shown(AssemblyOrder[3] + "_Target") || s.Of<ObjectManipulator>(AssemblyOrder[3]).enabled);
    }

    [Fact]
    public void SubmitSendsTheTotalAndTheScorePagesShowIt()
    {
        var (s, chosen) = StartCognition(platform: true);
        using var _ = s;
        foreach (var device in chosen)
        {
            s.Do("click " + device);
            Name(s, device, NameOf(device));
        }
        s.Do("click EndStructuralCognition/Sure", "wait 1");
        Place(s, AssemblyOrder);
        s.Do("click AssessmentModeDeviceAssembly/ShowScore");
        Assert.Contains("SubmitScore", s.Windows());
        // Cancel closes the submission question and gives back Return and ShowScore.
        s.Do("click SubmitScore/Cancel");
        Assert.True(s.Shown("AssessmentModeDeviceAssembly/Return") && s.Shown("AssessmentModeDeviceAssembly/ShowScore"));
        s.Do("click AssessmentModeDeviceAssembly/ShowScore", "click SubmitScore/Sure");

        // Submitting stores one record with exactly one step on the platform.
        var step = Assert.Single(Assert.Single(s.Platform.Records.Values).steps);
        // 3 × 50/3 + 6 × 50/6 = 100, sent with two decimals as total and step score, step number
        // 0.
        Assert.Equal(("100.00", "100.00", "0"), (step["totalScore"], step["stepscore"], step["stepnum"]));
        // An ampersand and Chinese text in the description reach the platform unchanged; the call
        // adds the record's second step.
        DltFramework.ListenerFrameComponent.Instance.cloudPlatformSceneComponent.ExpStep("1", "0", "液体 & 气体", "100.00");
        Assert.Equal("液体 & 气体", Assert.Single(s.Platform.Records.Values).steps[1]["stepdesc"]);
        Assert.Equal(new[] { "StructuralCognitionScore" }, s.Windows());
        // Each cognition item shows 50/3 in the default float format, and the cognition part reads
        // 50.
        Assert.All(Enumerable.Range(1, 3), i => Assert.Equal((50f / 3).ToString(), Text(s, $"StructuralCognitionScore/Group/Item{i}/Content")));
        Assert.Equal(("50", "总成绩:100.00"), (Text(s, "StructuralCognitionScore/Score"), Text(s, "StructuralCognitionScore/TotalScore")));
        // DownPage and TopPage switch between the two score windows, one open at a time.
        s.Do("click StructuralCognitionScore/DownPage");
        Assert.Equal(new[] { "AssessmentModeDeviceAssemblyScore" }, s.Windows());
        Assert.All(Enumerable.Range(1, 6), i => Assert.Equal((50f / 6).ToString(), Text(s, $"AssessmentModeDeviceAssemblyScore/Group/Item{i}/Content")));
        Assert.Equal("总成绩:100.00", Text(s, "AssessmentModeDeviceAssemblyScore/TotalScore"));
        s.Do("click AssessmentModeDeviceAssemblyScore/TopPage");
        Assert.Equal(new[] { "StructuralCognitionScore" }, s.Windows());
    }

    [Fact]
    public void TheTotalAddsThePartialScoresWithTwoDecimals()
    {
        var (s, chosen) = StartCognition(platform: true);
        using var _ = s;
        s.Do("click " + chosen[0]);
        Name(s, chosen[0], NameOf(chosen[0]));
        s.Do("click StructuralCognition/Skip", "click SkipStructuralCognition/Sure", "wait 1");
        Place(s, AssemblyOrder[0], AssemblyOrder[2]);
        s.Do("click AssessmentModeDeviceAssembly/ShowScore", "click SubmitScore/Sure");
        // One right name and one in-order placement: 50/3 + 50/6 = 25, sent and shown as 25.00;
        // AssemblyOrder[2], placed out of turn, adds nothing.
        Assert.Equal("25.00", Assert.Single(Assert.Single(s.Platform.Records.Values).steps)["totalScore"]);
        Assert.Equal("总成绩:25.00", Text(s, "StructuralCognitionScore/TotalScore"));
    }

    [Fact]
    public void ReturnAsksToLeaveTheAssessmentAndCancelGoesBack()
    {
        var (s, _) = StartCognition();
        using var __ = s;
        s.Do("click StructuralCognition/Return");
        Assert.Contains("ExitAssessmentMode", s.Windows());
        s.Do("click ExitAssessmentMode/Cancel");
        Assert.Equal(new[] { "StructuralCognition" }, s.Windows());
        Assert.True(s.Shown("StructuralCognition/Return") && s.Shown("StructuralCognition/Skip"));
        // The countdown keeps running while the exit question is open: after 60 seconds and Cancel
        // the end window is up.
        s.Do("click StructuralCognition/Return", "wait 60", "click ExitAssessmentMode/Cancel");
        Assert.Contains("EndStructuralCognition", s.Windows());
        s.Do("click EndStructuralCognition/Sure", "click AssessmentModeDeviceAssembly/Return", "click ExitAssessmentMode/Cancel");
        Assert.True(s.Shown("AssessmentModeDeviceAssembly/Return") && s.Shown("AssessmentModeDeviceAssembly/ShowScore"));
        // Confirming the exit from the assembly returns to the mode selection only.
        s.Do("click AssessmentModeDeviceAssembly/Return", "click ExitAssessmentMode/Sure");
        Assert.Equal(new[] { "ModeSelection" }, s.Windows());
        s.Do("click ModeSelection/AssessmentMode", "click StructuralCognition/Skip", "click SkipStructuralCognition/Sure", "wait 1");
        Place(s, AssemblyOrder[0], AssemblyOrder[1]);
        // Re-entering the mode runs the flow again, and the first two in-order placements still
        // score 50/6 each.
        Assert.Equal(new[] { 50f / 6, 50f / 6 }, AssemblyScore().OrderBy(p => p.Key).Take(2).Select(p => p.Value));
    }

    [Fact]
    public void ReturnOnTheScorePagesLeavesTheAssessment()
    {
        var (s, _) = StartCognition(platform: true);
        using var __ = s;
        // Skipping the cognition and submitting with no names and no placements still reaches the
        // score pages.
        s.Do("click StructuralCognition/Skip", "click SkipStructuralCognition/Sure", "click AssessmentModeDeviceAssembly/ShowScore", "click SubmitScore/Sure");
        s.Do("click StructuralCognitionScore/Return");
        Assert.Contains("ExitAssessmentMode", s.Windows());
        // Return on either score page asks to leave, and Sure goes back to the mode selection.
        s.Do("click ExitAssessmentMode/Cancel", "click StructuralCognitionScore/DownPage", "click AssessmentModeDeviceAssemblyScore/Return", "click ExitAssessmentMode/Sure");
        Assert.Equal(new[] { "ModeSelection" }, s.Windows());
    }
}
