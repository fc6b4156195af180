/*
 * Drives the standard-mode run scene by showing and hiding named scene entities in response to
 * framework events. OnInit sets the starting state: the effect object is shown, the device parts
 * and every tx marker are hidden, the liquid highlight is on and the gas highlight is off. A
 * liquid click reveals the liquid markers in timed steps and then turns the gas highlight on,
 * which leads into the gas click sequence. That sequence ends by turning the gas highlight off.
 * OnEnd restores the visibility OnInit changed and cancels every timed task by name.
 */
using DltFramework;
using UnityEngine;

/// <summary>
/// 标准模式运行场景
/// </summary>
public class NormalRunSceneComponent : SceneComponent
{
    public override void StartComponent()
    {
    }

    [AddListenerEvent]
    public async void OnInit()
    {
        // Starting visibility: only the effect is shown, and every marker group revealed later by
        // the click sequences is hidden here.
        DisplayEntity(true, "tlt_effect");
        DisplayEntity(false, "TLT_dr_a", "TLT_dr_b", "TLT_lg", "RK", "TLT_wk_a", "TLT_nk_b");
        DisplayEntity(false, "tx1", "tx4-1");
        DisplayEntity(false, "tx3-1", "tx3-2", "tx3-3");
        DisplayEntity(false, "tx2");
        DisplayEntity(false, "tx10-1", "tx4-1 (1)");
        DisplayEntity(false, "tx3-yw");
        DisplayEntity(false, "tx3-yw_1", "tx4-2");
        
        ListenerFrameComponent.Instance.normalRun.SetGasHighLightState(false);
        ListenerFrameComponent.Instance.normalRun.SetLiquidHighLightState(true);
    }
    
    [AddListenerEvent]
    private void OnLiquidClick()
    {
        // Schedules four named tasks with times 1, 2.5, 4 and 5. The names must match the
        // DeleteTask calls in OnEnd for pending steps to be cancelled.
        AddTask("OnLiquidClick1",1f, 1, null, null,
            () =>
            {
                DisplayEntity(true, "tx1", "tx4-1");
            });
        AddTask("OnLiquidClick2",2.5f, 1, null, null,
            () =>
            {
                DisplayEntity(true, "tx3-1", "tx3-2", "tx3-3");
            });
        AddTask("OnLiquidClick3",4f, 1, null, null,
            () =>
            {
                DisplayEntity(true, "tx2");
            });
        AddTask("OnLiquidClick4",5f, 1, null, null,
            () =>
            {
                // The gas highlight stays off until the liquid sequence reaches this step.
                ListenerFrameComponent.Instance.normalRun.SetGasHighLightState(true);
            });
    }
    
    [AddListenerEvent]
    private void OnGasClick()
    {
        // Uses the same pattern as the liquid sequence, with times 1, 2.5, 5 and 6. The last step
        // turns the gas highlight off again.
        AddTask("OnGasClick1",1f, 1, null, null,
            () =>
            {
                DisplayEntity(true, "tx10-1", "tx4-1 (1)");
            });
        AddTask("OnGasClick2",2.5f, 1, null, null,
            () =>
            {
                DisplayEntity(true, "tx3-yw");
            });
        AddTask("OnGasClick3",5f, 1, null, null,
            () =>
            {
                DisplayEntity(true, "tx3-yw_1", "tx4-2");
            });
        AddTask("OnGasClick4",6f, 1, null, null,
            () =>
            {
                ListenerFrameComponent.Instance.normalRun.SetGasHighLightState(false);
            });
    }
    
    public override void EndComponent()
    {
    }

    [AddListenerEvent]
    private void OnEnd()
    {
        DisplayEntity(false, "tlt_effect");
        DisplayEntity(true, "TLT_dr_a", "TLT_dr_b", "TLT_lg", "RK", "TLT_wk_a", "TLT_nk_b");
        DisplayEntity(false, "tx1", "tx4-1");
        DisplayEntity(false, "tx3-1", "tx3-2", "tx3-3");
        DisplayEntity(false, "tx2");
        DisplayEntity(false, "tx10-1","tx4-1 (1)");
        DisplayEntity(false, "tx3-yw");
        DisplayEntity(false, "tx3-yw_1", "tx4-2");
        // Deleting the tasks by name stops any steps still pending, so ending mid-sequence does
        // not re-show markers after the reset above.
        DeleteTask("OnLiquidClick1");
        DeleteTask("OnLiquidClick2");
        DeleteTask("OnLiquidClick3");
        DeleteTask("OnLiquidClick4");
        DeleteTask("OnGasClick1");
        DeleteTask("OnGasClick2");
        DeleteTask("OnGasClick3");
        DeleteTask("OnGasClick4");
    }
}
