/*
 * Drives the practice mode menus as a user would: each session starts on mode selection and then
 * replays clicks, waits, gazes and grabs. The tests cover window navigation, the timed liquid and
 * gas effects of a normal run, splitting devices one by one and assembling them in reverse order.
 * Positions are compared with PlaceholderScene.DevicePosition for the assembled tower and
 * PlaceholderScene.ScatterPosition for the scattered start of assembly. The current device is
 * recognised by its outline and by an enabled ObjectManipulator.
 */
using System.Linq;
using Microsoft.MixedReality.Toolkit.UI;
using UnityEngine;
using Xunit;

public class PracticeModeTests
{
    static readonly string[] Devices = PlaceholderScene.Devices;
    static readonly string[] Effects = { "tx1", "tx4-1", "tx3-1", "tx3-2", "tx3-3", "tx2", "tx10-1", "tx4-1 (1)", "tx3-yw", "tx3-yw_1", "tx4-2" };

    /// <summary>
    /// Hides login and shows mode selection, then prefixes every argument with click, so a list of
    /// menu paths opens nested windows in order.
    /// </summary>
    static Session Open(params string[] clicks)
    {
        var s = new Session();
        s.ShowModeSelection();
        s.Do(clicks.Select(c => "click " + c).ToArray());
        return s;
    }

    static Vector3 Position(Session s, string path) => s.Get(path).transform.localPosition;

    static bool Movable(Session s, string device) => s.Of<ObjectManipulator>(device).enabled;

    [Fact]
    public void ModeSelectionAndPracticeMenusOpenTheirWindowsAndReturn()
    {
        using var s = Open("PracticeMode");
        Assert.Equal(new[] { "PracticeMode" }, s.Windows());
        // Each submenu replaces PracticeMode with its own window, and that window's Return brings
        // PracticeMode back; the assembly window's name differs from its button's.
        foreach (var (button, window) in new[] { ("DeviceRun", "DeviceRun"), ("DeviceSplit", "DeviceSplit"), ("DeviceAssembly", "PracticeModeDeviceAssembly") })
        {
            s.Do("click PracticeMode/" + button);
            Assert.Equal(new[] { window }, s.Windows());
            s.Do("click " + window + "/Return");
            Assert.Equal(new[] { "PracticeMode" }, s.Windows());
        }
        // Return from NormalRun goes back one level to DeviceRun, not to PracticeMode.
        s.Do("click PracticeMode/DeviceRun", "click DeviceRun/NormalRun", "click NormalRun/Return");
        Assert.Equal(new[] { "DeviceRun" }, s.Windows());
        s.Do("click DeviceRun/Return", "click PracticeMode/Return");
        Assert.Equal(new[] { "ModeSelection" }, s.Windows());
    }

    [Fact]
    public void NormalRunShowsTheLiquidThenTheGasFlowOnTime()
    {
        using var s = Open("PracticeMode", "DeviceRun", "NormalRun");
        Assert.All(Devices, d => Assert.False(s.Shown(d)));
        Assert.True(s.Shown("tlt_effect"));
        Assert.False(s.Shown("NormalRun/Gas"));
        // LiquidHighLight blinks, so its state half a second later differs from the one sampled
        // here.
        var blink = s.Shown("LiquidHighLight");
        s.Do("wait 0.5");
        Assert.NotEqual(blink, s.Shown("LiquidHighLight"));

        // After Liquid the effects appear in a timed chain, starting about a second in and then in
        // 1.5 s steps. Gas shows only after the chain ends, at which point Liquid hides.
        s.Do("click NormalRun/Liquid", "wait 1");
        Assert.Equal((true, true, false), (s.Shown("tx1"), s.Shown("tx4-1"), s.Shown("tx3-1")));
        s.Do("wait 1.5");
        Assert.Equal((true, true, false), (s.Shown("tx3-2"), s.Shown("tx3-3"), s.Shown("tx2")));
        s.Do("wait 1.5");
        Assert.Equal((true, false), (s.Shown("tx2"), s.Shown("NormalRun/Gas")));
        s.Do("wait 1");
        Assert.True(s.Shown("NormalRun/Gas"));
        Assert.False(s.Shown("NormalRun/Liquid"));

        s.Do("click NormalRun/Gas", "wait 1");
        Assert.Equal((true, true, false), (s.Shown("tx10-1"), s.Shown("tx4-1 (1)"), s.Shown("tx3-yw")));
        s.Do("wait 1.5");
        Assert.Equal((true, false), (s.Shown("tx3-yw"), s.Shown("tx4-2")));
        s.Do("wait 2.5");
        Assert.Equal((true, true, false), (s.Shown("tx3-yw_1"), s.Shown("tx4-2"), s.Shown("NormalRun/Gas")));
        s.Do("wait 1");
        Assert.False(s.Shown("GasHighLight"));
        s.Do("wait 0.5");
        Assert.Equal((false, true), (s.Shown("GasHighLight"), s.Shown("GasNoSelect")));
    }

    [Fact]
    public void NormalRunReturnDropsPendingStepsAndRestoresTheTower()
    {
        // Return right after Liquid must drop the queued steps: six seconds later no effect has
        // appeared, every device is shown and a new run starts clean.
        using var s = Open("PracticeMode", "DeviceRun", "NormalRun", "NormalRun/Liquid", "NormalRun/Return");
        Assert.Equal(new[] { "DeviceRun" }, s.Windows());
        s.Do("wait 6");
        Assert.All(Effects.Append("tlt_effect"), e => Assert.False(s.Shown(e)));
        Assert.All(Devices, d => Assert.True(s.Shown(d)));
        s.Do("click DeviceRun/NormalRun");
        Assert.False(s.Shown("tx1"));
    }

    [Fact]
    public void StructurePlaysTheVideoAndReturns()
    {
        using var s = Open("PracticeMode", "DeviceRun");
        Assert.Contains("[video] playing", s.Do("click DeviceRun/Structure"));
        Assert.Equal(new[] { "Structure" }, s.Windows());
        s.Do("click Structure/Return");
        Assert.Equal(new[] { "DeviceRun" }, s.Windows());
    }

    [Fact]
    public void DeviceSplitTakesTheDevicesApartOneByOne()
    {
        using var s = Open("PracticeMode", "DeviceSplit");
        // Entering the split window puts every device at its tower position, and only the first
        // device is outlined, movable and has its collider enabled.
        Assert.Equal(Devices.Select((_, i) => PlaceholderScene.DevicePosition(i)), Devices.Select(d => Position(s, d)));
        Assert.True(s.Outlined("TLT_dr_a") && Movable(s, "TLT_dr_a") && s.Of<BoxCollider>("TLT_dr_a").enabled);
        Assert.False(Movable(s, "TLT_dr_b"));
        s.Do("gaze TLT_dr_a");
        Assert.True(s.Shown("TLT_dr_aToolTip"));
        s.Do("gaze");
        Assert.False(s.Shown("TLT_dr_aToolTip"));

        // Grabbing the current device away plays its split cue and passes the outline and
        // movability to the next device in Devices order; after the last one, grabs play no cue.
        Assert.Contains("[audio] 拆分_TLT_dr_a", s.Do("grab TLT_dr_a 0.3 0 0"));
        Assert.False(s.Outlined("TLT_dr_a"));
        Assert.True(s.Outlined("TLT_dr_b") && Movable(s, "TLT_dr_b"));
        for (int i = 1; i < Devices.Length; i++)
        {
            Assert.Contains("[audio] 拆分_" + Devices[i], s.Do($"grab {Devices[i]} 0.5 {0.3f * i} 0"));
        }
        Assert.DoesNotContain("[audio]", s.Do("grab TLT_nk_b 0.9 1.5 0"));

        s.Do("click DeviceSplit/Return");
        Assert.Equal(new[] { "PracticeMode" }, s.Windows());
        Assert.Equal(Devices.Select((_, i) => PlaceholderScene.DevicePosition(i)), Devices.Select(d => Position(s, d)));
        Assert.All(Devices, d => Assert.False(Movable(s, d)));
    }

    [Theory]
    [InlineData(0.099f, false)]
    [InlineData(0.101f, true)]
    public void DeviceSplitNeedsMoreThanATenthFromTheDefaultPlace(float distance, bool split)
    {
        using var s = Open("PracticeMode", "DeviceSplit");
        s.Do($"grab TLT_dr_a 0 0 {distance}");
        Assert.Equal(split, !s.Outlined("TLT_dr_a"));
        Assert.Equal(split, Movable(s, "TLT_dr_b"));
    }

    [Fact]
    public void PracticeAssemblyPutsTheDevicesBackInReverseSplitOrder()
    {
        using var s = Open("PracticeMode", "DeviceAssembly");
        // Assembly runs in reverse split order, so the last entry of Devices sits at
        // ScatterPosition(0) and comes first, with its target marker shown.
        var order = Devices.Reverse().ToArray();
        Assert.Equal(order.Select((_, i) => PlaceholderScene.ScatterPosition(i)), order.Select(d => Position(s, d)));
        Assert.True(s.Outlined("TLT_nk_b") && Movable(s, "TLT_nk_b") && s.Shown("TLT_nk_b_Target"));
        Assert.False(s.Shown("TLT_wk_a_Target"));
        // A device whose turn has not come refuses grabs.
        Assert.StartsWith("refused:", s.Do("grab TLT_wk_a 0 1.2 0"));

        // The rotation is set first to show that snapping resets the Euler angles as well as the
        // position.
        s.Get("TLT_nk_b").transform.localEulerAngles = new Vector3(0, 30, 0);
        // A drop 0.05 away from (0, 1.5, 0) snaps exactly onto it and hands the outline and target
        // marker to the next device.
        s.Do("grab TLT_nk_b 0 1.45 0.05");
        Assert.Equal(new Vector3(0, 1.5f, 0), Position(s, "TLT_nk_b"));
        Assert.Equal(Vector3.zero, s.Get("TLT_nk_b").transform.localEulerAngles);
        Assert.False(s.Outlined("TLT_nk_b") || s.Shown("TLT_nk_b_Target") || Movable(s, "TLT_nk_b"));
        Assert.True(s.Outlined("TLT_wk_a") && s.Shown("TLT_wk_a_Target"));

        // Return hides every target marker and puts each device back at its tower position.
        s.Do("click PracticeModeDeviceAssembly/Return");
        Assert.Equal(new[] { "PracticeMode" }, s.Windows());
        Assert.All(Devices, d => Assert.False(s.Shown(d + "_Target")));
        Assert.Equal(Devices.Select((_, i) => PlaceholderScene.DevicePosition(i)), Devices.Select(d => Position(s, d)));
    }

    [Theory]
    [InlineData(0.099f, true)]
    [InlineData(0.101f, false)]
    public void PracticeAssemblySnapsOnlyWithinATenthOfTheTarget(float distance, bool snapped)
    {
        using var s = Open("PracticeMode", "DeviceAssembly");
        s.Do($"grab TLT_nk_b {distance} 1.5 0");
        Assert.Equal(snapped ? 0 : distance, Position(s, "TLT_nk_b").x, 4);
        Assert.Equal(snapped, Movable(s, "TLT_wk_a"));
        Assert.Equal(!snapped, Movable(s, "TLT_nk_b"));
    }
}
