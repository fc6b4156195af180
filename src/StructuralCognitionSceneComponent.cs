/*
 * Chooses a random set of devices for a naming exercise and scores the player's answers.
 * StartStructuralCognition picks RandomCount distinct devices, outlines them, hides their tooltip
 * labels and attaches per-device click handlers. Clicking a device reveals its tooltip canvas
 * once. Its select button moves the shared DeviceNameSelect view onto that device.
 * SetSelectDeviceName stores each answer's score, and when every picked device is right it ends
 * the exercise; StopStructuralCognition undoes the labels, canvases and listeners.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using DltFramework;
using Microsoft.MixedReality.Toolkit.UI;
using Microsoft.MixedReality.Toolkit.UI.BoundsControl;
using Microsoft.MixedReality.Toolkit.Utilities;
using UnityEngine;

public class StructuralCognitionSceneComponent : SceneComponent
{
    /// <summary>
    /// Pool of candidate devices that GetRandomDevice draws from; SetDataFromToolTip can rebuild it
    /// from scene tooltips.
    /// </summary>
    public List<DeviceNameList> StructuralCognitionDeviceList = new List<DeviceNameList>();

    /// <summary>
    /// Pairs a scene entity name with the device name the player must choose for it.
    /// </summary>
    [Serializable]
    public class DeviceNameList
    {
        public string entityName;
        public string deviceName;
    }

    /// <summary>
    /// The Range attribute limits only the inspector; StartStructuralCognition also lowers it to
    /// the pool size and keeps the lowered value.
    /// </summary>
    [Range(1, 15)]
    public int RandomCount;
    public float FullScore;
    /// <summary>
    /// Keyed by device name; each value is 0 or FullScore / RandomCount, depending on the latest
    /// answer.
    /// </summary>
    public Dictionary<string, float> currentScore = new Dictionary<string, float>();
    /// <summary>
    /// Maps entity name to its correct device name for the current round.
    /// </summary>
    public Dictionary<string, string> DeviceNameDic = new Dictionary<string, string>();
    public List<DeviceNameList> RandomDeviceList;
    private List<DeviceSplitEntity> deviceSplitEntities;
    /// <summary>
    /// Stored per entity so that RemoveListener later receives a delegate with the same target and
    /// method as the one added.
    /// </summary>
    private Dictionary<string, Action> onClickActions = new Dictionary<string, Action>();
    private Dictionary<string, Action> onClickActions_UI = new Dictionary<string, Action>();
    /// <summary>
    /// Holds the entity name of the device whose select view is open; SetSelectDeviceName scores
    /// against it.
    /// </summary>
    public string selectDeviceName;
    public string selectDeviceEntityName;
    public override void StartComponent()
    {
    }

    public override void EndComponent()
    {
    }

    /// <summary>
    /// Rebuilds the pool from the objects held by ToolTipInitComponent, using each object's name
    /// and the text of its first ToolTip child, inactive ones included.
    /// </summary>
    void SetDataFromToolTip()
    {
        var toolTipComponent = GameObject.Find("ToolTipInitComponent").GetComponent<ToolTipInitComponent>();
        StructuralCognitionDeviceList.Clear();
        foreach (GameObject item in toolTipComponent.deviceEntityObj)
        {
            StructuralCognitionDeviceList.Add(new DeviceNameList() { entityName = item.name, deviceName = item.GetComponentInChildren<ToolTip>(true).ToolTipText });
        }
    }

    /// <summary>
    /// Order matters: the round is chosen before highlights, labels, listeners and colliders are
    /// applied to the picked entities.
    /// </summary>
    [AddListenerEvent]
    public void StartStructuralCognition()
    {
        RandomDeviceList.Clear();
        DeviceNameDic.Clear();
        currentScore.Clear();
        // For example, RandomCount 8 with 5 devices in the pool becomes 5, so GetRandomDevice can
        // always find an unused device.
        RandomCount = Math.Min(RandomCount, StructuralCognitionDeviceList.Count);
        for (int index = 0; index < RandomCount; index++)
        {
            DeviceNameList deviceNameList = GetRandomDevice();
            RandomDeviceList.Add(deviceNameList);
            DeviceNameDic.Add(deviceNameList.entityName, deviceNameList.deviceName);
            currentScore.Add(deviceNameList.deviceName, 0f);
        }
        deviceSplitEntities = ListenerFrameComponent.Instance.deviceSplitSceneComponent.GetDeviceSplitEntityList();
        foreach (DeviceNameList item in RandomDeviceList)
        {
            // GetDeviceSplitEntity returns null for an unknown name, so every picked entity must
            // appear in the device split list.
            foreach (string highEntityName in GetDeviceSplitEntity(item.entityName).highEntityNameList)
            {
                GetEntity<MeshOutline>(highEntityName).enabled = true;
            }
        }
        foreach (DeviceNameList item in RandomDeviceList)
        {
            GetEntity<MeshRenderer>(item.entityName + "ToolTipLabel").enabled = false;
        }
        foreach (var item in RandomDeviceList)
        {
            // The foreach variable is fresh on each iteration, so each lambda keeps its own entity
            // name.
            onClickActions[item.entityName] = () => OnDeviceClick(item.entityName);
            GetEntity<Interactable>(item.entityName).OnClick.AddListener(onClickActions[item.entityName].Invoke);
            ((InteractableOnTouchReceiver)GetEntity<Interactable>(item.entityName).InteractableEvents[2].Receiver).OnTouchStart.AddListener(onClickActions[item.entityName].Invoke);

            onClickActions_UI[item.entityName] = () => ShowDeviceNameSelectView(item.entityName);
            GetEntity<Interactable>(item.entityName + "DeviceSelect").OnClick.AddListener(onClickActions_UI[item.entityName].Invoke);
        }
        // Colliders and bounds controls are enabled last, once the handlers are in place.
        foreach (DeviceNameList item in RandomDeviceList)
        {
            OpenTriggerArea(item.entityName);
        }
    }

    /// <summary>
    /// Linear search by entity name; returns null when nothing matches.
    /// </summary>
    DeviceSplitEntity GetDeviceSplitEntity(string deviceName)
    {
        for (int i = 0; i < deviceSplitEntities.Count; i++)
        {
            if (deviceSplitEntities[i].deviceEntityName == deviceName)
            {
                return deviceSplitEntities[i];
            }
        }

        return null;
    }
    void OpenTriggerArea(string deviceName)
    {
        GetEntity<BoxCollider>(deviceName).enabled = true;
        GetEntity<BoundsControl>(deviceName).enabled = true;
    }
    void HideDeviceHigh(string deviceName)
    {
        foreach (string entityName in GetDeviceSplitEntity(deviceName).highEntityNameList)
        {
            GetEntity<MeshOutline>(entityName).enabled = false;
        }
    }

    /// <summary>
    /// Returns a new dictionary built from the entries in descending score order, so the caller
    /// gets its own copy rather than the stored one.
    /// </summary>
    [AddListenerEvent]
    Dictionary<string, float> GetCurrentScore()
    {
        return currentScore.OrderByDescending(kv => kv.Value).ToDictionary(kv => kv.Key, kv => kv.Value);
    }

    [AddListenerEvent]
    public float GetFullScore()
    {
        return FullScore;
    }

    /// <summary>
    /// Disabling the collider and bounds control, and removing both click paths, makes the reveal a
    /// one-time action per device.
    /// </summary>
    void RemoveClickListener(string deviceName)
    {
        GetEntity<BoundsControl>(deviceName).enabled = false;
        GetEntity<BoxCollider>(deviceName).enabled = false;
        GetEntity<Interactable>(deviceName).OnClick.RemoveListener(onClickActions[deviceName].Invoke);
        ((InteractableOnTouchReceiver)GetEntity<Interactable>(deviceName).InteractableEvents[2].Receiver).OnTouchStart.RemoveListener(onClickActions[deviceName].Invoke);
    }
    void ShowToolTipCanvas(string deviceName)
    {
        DisplayEntity(true, deviceName + "ToolTip");
        DisplayEntity(true, deviceName + "Canvas");
    }
    /// <summary>
    /// The same DeviceNameSelect view is reparented under the chosen device's parent entity, and
    /// its local position and rotation are zeroed so it sits on that anchor.
    /// </summary>
    void ShowDeviceNameSelectView(string deviceName)
    {
        ListenerFrameComponent.Instance.buttonAudioSceneComponent.PlayButtonPressAudio();

        selectDeviceName = deviceName;
        selectDeviceEntityName = deviceName + "DeviceLabel";
        var deviceNameSelectTransform = ViewFrameComponent.Instance.GetView(typeof(DeviceNameSelect)).transform;
        deviceNameSelectTransform.SetParent(GetEntity<EntityItem>(deviceName + "DeviceNameSelectParent").transform);
        deviceNameSelectTransform.localPosition = Vector3.zero;
        deviceNameSelectTransform.localEulerAngles = Vector3.zero;
        ShowView(typeof(DeviceNameSelect));

        // Clears any earlier choice, then preselects the text currently shown on this device's
        // label.
        ListenerFrameComponent.Instance.deviceNameSelect.CancelAllSelect();
        ListenerFrameComponent.Instance.deviceNameSelect.OnSelect(GetEntity<TMPro.TextMeshPro>(selectDeviceEntityName).text);
    }

    /// <summary>
    /// An empty name puts back the placeholder prompt; any other name is written to the label.
    /// </summary>
    [AddListenerEvent]
    async void SetSelectDeviceName(string deviceName)
    {
        if (deviceName == "")
        {
            GetEntity<TMPro.TextMeshPro>(selectDeviceEntityName).text = "点击选择设备名称";
        }
        else
        {
            GetEntity<TMPro.TextMeshPro>(selectDeviceEntityName).text = deviceName;
        }

        // For example, FullScore 100 and RandomCount 5 give 20 for a right answer; a wrong answer
        // resets that device back to 0.
        if (DeviceNameDic[selectDeviceName] == deviceName)
        {
            currentScore[DeviceNameDic[selectDeviceName]] = FullScore / RandomCount;
        }
        else
        {
            currentScore[DeviceNameDic[selectDeviceName]] = 0;
        }

        // Counts devices whose latest answer earned points, so a changed answer can lower the
        // count again.
        int correctCount = 0;
        foreach (var item in currentScore)
        {
            if (item.Value > 0)
            {
                correctCount++;
            }
        }
        // When all picked devices are right, it waits 0.5 s, then stops the round, resets the
        // split and shows the end view.
        if (correctCount == RandomCount)
        {
            await UniTask.Delay(TimeSpan.FromSeconds(0.5f));
            StopStructuralCognition();
            ListenerFrameComponent.Instance.deviceSplitSceneComponent.DeviceSplitInit();
            ShowView(typeof(EndStructuralCognition));
        }
    }
    /// <summary>
    /// Order: remove the outline, show the tooltip and canvas, then detach the click handlers so
    /// the device cannot reveal twice.
    /// </summary>
    void OnDeviceClick(string deviceName)
    {
        ListenerFrameComponent.Instance.buttonAudioSceneComponent.PlayButtonPressAudio();

        HideDeviceHigh(deviceName);
        ShowToolTipCanvas(deviceName);
        RemoveClickListener(deviceName);
    }
    /// <summary>
    /// Redraws until it picks a device that is not already in RandomDeviceList; Contains compares
    /// by reference, because DeviceNameList is a class.
    /// </summary>
    DeviceNameList GetRandomDevice()
    {
        int rand = UnityEngine.Random.Range(0, StructuralCognitionDeviceList.Count);
        var device = StructuralCognitionDeviceList[rand];
        if (RandomDeviceList.Contains(device))
        {
            return GetRandomDevice();
        }
        return device;
    }
    /// <summary>
    /// Reverses the per-device changes made by StartStructuralCognition and closes the shared
    /// name-selection view.
    /// </summary>
    [AddListenerEvent]
    void StopStructuralCognition()
    {
        foreach (var item in RandomDeviceList)
        {
            GetEntity<TMPro.TextMeshPro>(item.entityName + "DeviceLabel").text = "点击选择设备名称";
        }
        foreach (var item in RandomDeviceList)
        {
            GetEntity<MeshRenderer>(item.entityName + "ToolTipLabel").enabled = true;
        }
        foreach (var item in RandomDeviceList)
        {
            DisplayEntity(false, item.entityName + "Canvas");
        }
        foreach (var item in RandomDeviceList)
        {
            GetEntity<Interactable>(item.entityName).OnClick.RemoveListener(onClickActions[item.entityName].Invoke);
            ((InteractableOnTouchReceiver)GetEntity<Interactable>(item.entityName).InteractableEvents[2].Receiver).OnTouchStart.RemoveListener(onClickActions[item.entityName].Invoke);
            GetEntity<Interactable>(item.entityName + "DeviceSelect").OnClick.RemoveListener(onClickActions_UI[item.entityName].Invoke);
        }
        HideView(typeof(DeviceNameSelect));
    }
}
