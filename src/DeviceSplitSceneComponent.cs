/*
 * Walks the user through pulling apart a set of devices one at a time. For the current device it
 * enables grabbing, bounds, collider and outlines, and subscribes focus handlers that show its
 * tooltip. A task registered under a fixed name carries OnDeviceSplit. Once the device has moved
 * more than deviceSplitDistance from its recorded position, that method ends the step, plays its
 * audio and advances to the next index. DeviceSplitInit restores all devices to poses captured by
 * SetDeviceSplitDefaultPosition, and SetDataByEntityName fills names, outline lists and audio by
 * index.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using DltFramework;
using Microsoft.MixedReality.Toolkit.UI;
using Microsoft.MixedReality.Toolkit.UI.BoundsControl;
using Microsoft.MixedReality.Toolkit.Utilities;
using TMPro;
using UnityEngine;

[Serializable]
public class DeviceSplitEntity //单个设备的拆分实体定义
{
    public string deviceEntityName; //设备名
    public string deviceToolTipEntityName; //悬浮光晕名
    public List<string> highEntityNameList; //高亮组件列表
    public Vector3 defaultPosition; //设备的默认位置
    public Vector3 defaultRotation; //设备默认角度
    public string audioName; // 处理设备拆分时的音频
}

public class DeviceSplitSceneComponent : SceneComponent
{
    /// <summary>
    /// List order is the split order; entry i lines up by index with both default pose lists, with
    /// ToolTipInitComponent.deviceEntityObj and with the audio infos.
    /// </summary>
    [SerializeField] public List<DeviceSplitEntity> deviceEntityNameList;
    /// <summary>
    /// Measured in the device's local space against defaultPosition; with 0.1 the device counts as
    /// split once it is more than 0.1 units away.
    /// </summary>
    [SerializeField] private float deviceSplitDistance = 0.1f;
    /// <summary>
    /// Filled by SetDeviceSplitDefaultPosition; DeviceSplitInit indexes both lists by entity index,
    /// so they need at least as many entries as deviceEntityNameList.
    /// </summary>
    public List<Vector3> DeviceSplitDefaultPositionList;
    public List<Vector3> DeviceSplitDefaultRotationList;


    /// <summary>
    /// Set only by SetDeviceSplit; OnDeviceSplit advances from it, and the task and focus callbacks
    /// read currentDeviceSplitEntity instead of taking a parameter.
    /// </summary>
    [SerializeField] private int currentSplitDeviceIndex;

    [SerializeField] private DeviceSplitEntity currentDeviceSplitEntity;

    /// <summary>
    /// 设置设备位置信息
    /// </summary>
    public void SetDeviceSplitDefaultPosition()
    {
        // Clearing first keeps a repeated call from appending a second set. The captured local
        // pose is what DeviceSplitInit restores, so call this while the devices sit where they
        // should return to.
        DeviceSplitDefaultPositionList.Clear();
        DeviceSplitDefaultRotationList.Clear();
        for (int i = 0; i < deviceEntityNameList.Count; i++)
        {
            DeviceSplitDefaultPositionList.Add(GetEntity(deviceEntityNameList[i].deviceEntityName).transform
                .localPosition);
            DeviceSplitDefaultRotationList.Add(GetEntity(deviceEntityNameList[i].deviceEntityName).transform
                .localEulerAngles);
        }
    }

    public override void StartComponent()
    {
    }

    [AddListenerEvent]
    private List<DeviceSplitEntity> GetDeviceSplitEntityList()
    {
        // Returns the live list, not a copy, so changes made by the caller affect this component.
        return deviceEntityNameList;
    }


    /// <summary>
    /// 根据Entity名获取数据
    /// </summary>
    public void SetDataByEntityName()
    {
        // Found by GameObject name on every call; if deviceEntityObj is non-empty, it needs an
        // entry for every index of deviceEntityNameList.
        ToolTipInitComponent toolTipInitComponent
            = GameObject.Find("ToolTipInitComponent").GetComponent<ToolTipInitComponent>();
        for (int i = 0; i < deviceEntityNameList.Count; i++)
        {
            DeviceSplitEntity entity = deviceEntityNameList[i];

            if (toolTipInitComponent.deviceEntityObj.Count != 0)
            {
                entity.deviceEntityName = toolTipInitComponent.deviceEntityObj[i].name;
            }

            string entityName = entity.deviceEntityName;
            var deviceEntity = GetEntity<EntityItem>(entityName).gameObject;
            // For a device named Pump this yields PumpToolTip, the name that DeviceSplitEnter and
            // DeviceSplitExit show and hide.
            entity.deviceToolTipEntityName = entityName + "ToolTip";
            entity.highEntityNameList.Clear();
            // GetComponentsInChildren includes the device object itself, so an outline on the root
            // is collected too; the list is rebuilt from scratch each call.
            foreach (var v in deviceEntity.GetComponentsInChildren<MeshOutline>())
            {
                entity.highEntityNameList.Add(v.name);
            }

            // Audio is matched purely by position, so audioInfos needs at least as many entries,
            // in device order.
            entity.audioName = AudioFrameComponent.Instance.audioData.audioInfos[i].audioName;
        }
    }


    /// <summary>
    /// 设备拆分组件启动前的初始化
    /// </summary>
    [AddListenerEvent]
    private void DeviceSplitInit()
    {
        for (int i = 0; i < deviceEntityNameList.Count; i++)
        {
            var entity = deviceEntityNameList[i];
            var deviceEntity = GetEntity<EntityItem>(entity.deviceEntityName).gameObject;
            if (deviceEntity == null)
            {
                Debug.LogError("未找到设备实体：" + entity.deviceEntityName);
                continue;
            }

            // Outlines are turned off for every device, not just the current one, so no highlight
            // remains from an earlier run.
            foreach (string v in entity.highEntityNameList)
            {
                if (GetEntity<MeshOutline>(v))
                {
                    GetEntity<MeshOutline>(v).enabled = false;
                }
                else
                {
                    Debug.LogError(v + "不存在MeshOutline");
                }
            }

            // Restores the captured pose and copies the position into defaultPosition, the
            // reference point OnDeviceSplit measures distance from.
            deviceEntity.transform.localPosition = DeviceSplitDefaultPositionList[i];
            deviceEntity.transform.localEulerAngles = DeviceSplitDefaultRotationList[i];
            deviceEntityNameList[i].defaultPosition = DeviceSplitDefaultPositionList[i];
            // Manipulation, bounds and collider stay off until OnDeviceSplitInit turns them on for
            // the device whose turn it is.
            GetEntity<ObjectManipulator>(entity.deviceEntityName).enabled = false;
            GetEntity<BoundsControl>(entity.deviceEntityName).enabled = false;
            GetEntity<BoxCollider>(entity.deviceEntityName).enabled = false;
            GetEntity<EntityItem>(entity.deviceEntityName).transform.localScale = new Vector3(1, 1, 1);

            DisplayEntity(false, entity.deviceToolTipEntityName);
        }
    }

    /// <summary>
    /// 目标拆分，访问状态机的添加task
    /// </summary>
    /// <param name="index"></param>
    [AddListenerEvent]
    private void SetDeviceSplit(int index)
    {
        // This check also ends the chain. After the last device, OnDeviceSplit asks for index
        // Count, for example 3 with three devices, which logs this error and adds no new task.
        if (index < 0 || index >= deviceEntityNameList.Count)
        {
            Debug.LogError("拆分设备序列越界");
            return;
        }

        currentSplitDeviceIndex = index;
        currentDeviceSplitEntity = deviceEntityNameList[index];
        // StopDeviceSplit and DeviceSplitEnd delete the task by this name; OnDeviceSplitInit and
        // OnDeviceSplit are passed as its callbacks.
        AddTask("设备拆分距离检测", 0.02f, 0, OnDeviceSplitInit, null, OnDeviceSplit);
    }

    /// <summary>
    /// 目标拆分，访问状态机的删除task
    /// </summary>
    [AddListenerEvent]
    private void StopDeviceSplit()
    {
        DeleteTask("设备拆分距离检测");
        // Skips the unhooking when no device has been selected yet. The device Interactables use
        // event slot 1 as their focus receiver, unlike slot 0 on the window buttons.
        if (currentDeviceSplitEntity != null &&
            !string.IsNullOrEmpty(currentDeviceSplitEntity.deviceEntityName))
        {
            this.GetEntity<Interactable>(currentDeviceSplitEntity.deviceEntityName).InteractableEvents[1].Receiver.As<InteractableOnFocusReceiver>()
                .OnFocusOn
                .RemoveListener(DeviceSplitEnter);
            this.GetEntity<Interactable>(currentDeviceSplitEntity.deviceEntityName).InteractableEvents[1].Receiver.As<InteractableOnFocusReceiver>()
                .OnFocusOff
                .RemoveListener(DeviceSplitExit);
        }
    }

    /// <summary>
    /// Finishes the current step: outlines off, focus handlers unhooked so focusing the moved
    /// device no longer shows its tooltip, the device's audio played, and the distance task
    /// deleted.
    /// </summary>
    private void DeviceSplitEnd()
    {
        for (int i = 0; i < currentDeviceSplitEntity.highEntityNameList.Count; i++)
        {
            GetEntity<MeshOutline>(currentDeviceSplitEntity.highEntityNameList[i]).enabled = false;
        }

        this.GetEntity<Interactable>(currentDeviceSplitEntity.deviceEntityName).InteractableEvents[1].Receiver.As<InteractableOnFocusReceiver>()
            .OnFocusOn
            .RemoveListener(DeviceSplitEnter);
        this.GetEntity<Interactable>(currentDeviceSplitEntity.deviceEntityName).InteractableEvents[1].Receiver.As<InteractableOnFocusReceiver>()
            .OnFocusOff
            .RemoveListener(DeviceSplitExit);
        AudioFrameComponent.Instance.PlayEffectAudio(currentDeviceSplitEntity.audioName);
        DeleteTask("设备拆分距离检测");
    }


    /// <summary>
    /// 拆分前的准备
    /// </summary>
    private void OnDeviceSplitInit()
    {
        // Makes the current device grabbable and highlighted. The focus handlers added below must
        // later be removed by DeviceSplitEnd or StopDeviceSplit with these same delegates.
        GetEntity<ObjectManipulator>(currentDeviceSplitEntity.deviceEntityName).enabled = true;
        GetEntity<BoundsControl>(currentDeviceSplitEntity.deviceEntityName).enabled = true;
        GetEntity<BoxCollider>(currentDeviceSplitEntity.deviceEntityName).enabled = true;

        for (int i = 0; i < currentDeviceSplitEntity.highEntityNameList.Count; i++)
        {
            GetEntity<MeshOutline>(currentDeviceSplitEntity.highEntityNameList[i]).enabled = true;
        }

        Debug.Log(currentDeviceSplitEntity.deviceEntityName);
        this.GetEntity<Interactable>(currentDeviceSplitEntity.deviceEntityName).InteractableEvents[1].Receiver.As<InteractableOnFocusReceiver>()
            .OnFocusOn
            .AddListener(DeviceSplitEnter);
        this.GetEntity<Interactable>(currentDeviceSplitEntity.deviceEntityName).InteractableEvents[1].Receiver.As<InteractableOnFocusReceiver>()
            .OnFocusOff
            .AddListener(DeviceSplitExit);
    }

    /// <summary>
    /// 拆分中的动态检测
    /// </summary>
    private async void OnDeviceSplit()
    {
        // Example: defaultPosition (0,0,0) and a local position of (0.08,0.06,0) give a distance
        // of exactly 0.1, which is not greater than 0.1, so nothing happens; at (0.09,0.06,0) the
        // distance is about 0.108 and the step ends.
        if (Vector3.Distance(GetEntity<EntityItem>(currentDeviceSplitEntity.deviceEntityName).transform.localPosition,
                currentDeviceSplitEntity.defaultPosition) > deviceSplitDistance)
        {
            DeviceSplitEnd();
            await UniTask.DelayFrame(1); //确保拆解面板配置信息已经全部取出
            // DeviceSplitEnd deleted the task under the same name that this call adds again, and
            // the frame wait puts the delete and the re-add on separate frames.
            SetDeviceSplit(currentSplitDeviceIndex + 1);
        }
    }

    public override void EndComponent()
    {
    }

    #region 拆分设备事件

    /// <summary>
    /// Both focus handlers act on the current entity's tooltip name, not on whichever object raised
    /// the event; the null check makes them do nothing before any device has been chosen.
    /// </summary>
    private void DeviceSplitEnter()
    {
        if (currentDeviceSplitEntity == null)
        {
            return;
        }

        DisplayEntity(true, currentDeviceSplitEntity.deviceToolTipEntityName);
    }

    private void DeviceSplitExit()
    {
        if (currentDeviceSplitEntity == null)
        {
            return;
        }

        DisplayEntity(false, currentDeviceSplitEntity.deviceToolTipEntityName);
    }

    #endregion
}
