/*
 * Checks scene authoring helpers, with a fresh session for each test. It covers the outline widths
 * set at start and the ButtonAdaptationSceneComponent commands UIAdaptation, Assemble and Center,
 * which are invoked by name through the player's call command. It also checks the timing of tasks
 * queued on TaskFrameComponent, which Engine.RunFor drives. Results are read back from scene
 * objects and their components through Session.
 */
using System.Linq;
using DltFramework;
using Microsoft.MixedReality.Toolkit.Input;
using Microsoft.MixedReality.Toolkit.UI;
using Microsoft.MixedReality.Toolkit.Utilities;
using UnityEngine;
using Xunit;

public class AuthoringToolTests
{
    [Fact]
    public void EveryOutlineGetsTheWidthAtStartAndRkItsOwn()
    {
        using var s = new Session();
        var outlines = DataFrameComponent.Hierarchy_GetAllObjectsInScene<MeshOutline>();
        Assert.Equal(6, outlines.Count);
        // The expected width is chosen per outline by name: any name containing rk expects 0.001,
        // every other one 0.004.
        Assert.All(outlines, o => Assert.Equal(o.name.Contains("rk") ? 0.001f : 0.004f, o.OutlineWidth));
        Assert.Contains("MeshOutline on width 0.004", s.Do("look TLT_lg"));
    }

    [Fact]
    public void UIAdaptationFitsTheButtonToTheImage()
    {
        using var s = new Session();
        Assert.Contains("called", s.Do("call ButtonAdaptationSceneComponent UIAdaptation"));
        var button = s.Get("AdaptButton").transform;
        Assert.Equal((new Vector3(2000, 1000, 1000), new Vector3(100, 50, -16)), (button.localScale, button.localPosition));
        Assert.All(new[] { "SeeItSayItLabel", "BackPlate", "IconAndText" }, c => Assert.False(s.Shown("AdaptButton/" + c)));
    }

    [Fact]
    public void AssembleMakesTheTargetGrabbableOnce()
    {
        using var s = new Session();
        // Assemble runs twice, so the Single checks below prove that a second call adds no
        // duplicate outline, bounding box or touchable volume.
        s.Do("call ButtonAdaptationSceneComponent Assemble", "call ButtonAdaptationSceneComponent Assemble");
        var target = s.Get("AdaptTarget");
        Assert.Equal("Outline", Assert.Single(target.Components.OfType<MeshOutline>()).OutlineMaterial.name);
        var events = target.GetComponent<Interactable>().InteractableEvents;
        Assert.Equal(typeof(InteractableOnTouchReceiver), Assert.Single(events).ReceiverType);
        var box = Assert.Single(target.Components.OfType<BoundingBox>());
        Assert.Equal((target, target.GetComponent<BoxCollider>(), "Box", "HandleGrabbed"), (box.Target, box.BoundsOverride, box.BoxMaterial.name, box.HandleGrabbedMaterial.name));
        // The bounding box is kept for moving only, so scale and rotation handles are switched off
        // and their sizes are zero.
        Assert.False(box.ShowScaleHandles || box.ShowRotationHandleForX || box.ShowRotationHandleForY || box.ShowRotationHandleForZ);
        Assert.Equal((0f, 0f), (box.ScaleHandleSize, box.RotationHandleSize));
        Assert.Single(target.Components.OfType<NearInteractionTouchableVolume>());
    }

    [Fact]
    public void CenterMovesTheTargetToTheMeanPosition()
    {
        using var s = new Session();
        s.Do("call ButtonAdaptationSceneComponent Center TLT_dr_a,TLT_lg,TLT_wk_a AdaptTarget");
        Assert.Equal(new Vector3(0, 0.6f, 0), s.Get("AdaptTarget").transform.position);
        // An unknown name anywhere in the list makes the command refuse instead of moving the
        // target.
        Assert.StartsWith("refused: no object Nowhere", s.Do("call ButtonAdaptationSceneComponent Center Nowhere AdaptTarget"));
    }

    [Fact]
    public void TimedTasksEndAfterTheirCountAndRepeatUntilDeletedWhenCountIsZero()
    {
        using var s = new Session();
        var log = new System.Collections.Generic.List<string>();
        TaskFrameComponent.Instance.AddTask("counted", 0.5f, 2, () => log.Add("init"), () => log.Add("end"), () => log.Add("update"));
        TaskFrameComponent.Instance.AddTask("endless", 1f, 0, null, null, () => log.Add("tick"));
        // Over three seconds the counted task (0.5 s interval, count 2) logs init, two updates and
        // then end. The endless task (1 s interval, count 0) ticks three times.
        Engine.RunFor(3);
        Assert.Equal(new[] { "init", "update", "update", "end" }, log.Where(l => l != "tick"));
        Assert.Equal(3, log.Count(l => l == "tick"));
        TaskFrameComponent.Instance.DeleteTask("endless");
        // After deletion, two more seconds add no ticks, so the tick count stays at three.
        Engine.RunFor(2);
        Assert.Equal(3, log.Count(l => l == "tick"));
    }
}
