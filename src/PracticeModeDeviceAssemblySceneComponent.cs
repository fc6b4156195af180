/*
 * Drives a one-device-at-a-time assembly exercise over the ordered list deviceEntityNameList. The
 * list is filled either by copying DeviceSplitSceneComponent's list in reverse, or by reading
 * names, outlines and target markers from the scene, and both paths pair device k with
 * scatterPositionList[k]. DeviceAssemblyInit locks every device at its scatter position, and
 * SetDeviceAssembly(i) arms device i by enabling dragging, outlines, its marker and its event
 * listeners. A release close enough to the target snaps the device into place, disarms it and arms
 * the next index. currentDeviceAssemblyEntity is the shared state that every handler reads.
 */
using DG.Tweening;
using DltFramework;
using Microsoft.MixedReality.Toolkit;
using Microsoft.MixedReality.Toolkit.UI;
using Microsoft.MixedReality.Toolkit.UI.BoundsControl;
using Microsoft.MixedReality.Toolkit.Utilities;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

//负责管理设备组装场景中的设备组装逻辑，包括设备的分散排列、目标放置点的显示、以及用户交互流程的控制
public class PracticeModeDeviceAssemblySceneComponent : SceneComponent
{
    /// <summary>
    /// Changed only by SetDeviceAssembly, and always a valid index into deviceEntityNameList when
    /// set there.
    /// </summary>
    [SerializeField] private int currentDeviceAssemblyIndex;                        //当前组装的设备索引
    /// <summary>
    /// Null before the first SetDeviceAssembly, after EndSetDeviceAssembly and after the last
    /// device is placed; the tooltip handlers check for null.
    /// </summary>
    [SerializeField] private DeviceAssemblyEntity currentDeviceAssemblyEntity;      //用于操作设备事件/高亮/设备交互本身的数据，该数据类型为DeviceAssemblyEntity

    public List<Vector3> scatterPositionList = new List<Vector3>();//设备初始分散状态下的位置坐标列表
    /// <summary>
    /// Compared against local positions. With the target at the origin, a release at (0.05, 0,
    /// 0.05) is about 0.071 away and is accepted, while (0.1, 0, 0.1) is about 0.141 away and is
    /// rejected.
    /// </summary>
    [SerializeField] private float deviceAssemblyDistance = 0.1f;   // 设备分散状态与目标放置点之间的有效判定距离

    //在实体中提前挪动到大致的位置，然后为了方便调整分散状态位置，就先记录下实体挂载了该脚本对象的位置
    public void SetScatterPosition()
    {
        //scatterPositionList:记录每个设备出生时候的位置
        scatterPositionList.Clear();
        // Walks deviceEntityNameList, so that list must already hold the devices; entry i of
        // scatterPositionList then belongs to device i.
        for (int i = 0; i < deviceEntityNameList.Count; i++)
        {
            GameObject tmpGameObject = GetEntity<EntityItem>(deviceEntityNameList[i].deviceEntityName).gameObject;

            scatterPositionList.Add(tmpGameObject.transform.localPosition);
        }
    }

    /// <summary>
    /// 根据实体，获取设备以及其附属部件的名称
    /// </summary>
    public void SetDataByEntityName()
    {
        //遍历DeviceSplitSceneComponent中记录的设备信息
        //从实体对象中获取名称、寻找子对象并显示目标点，并且赋值其位置和旋转量
        for (int i = 0; i < deviceEntityNameList.Count; i++)
        {
            // DeviceAssemblyEntity is a class, so assigning through tmpEntity updates the element
            // stored in the list.
            DeviceAssemblyEntity tmpEntity = deviceEntityNameList[i];
            string deviceEntityName = tmpEntity.deviceEntityName;
            GameObject deviceEntity = GetEntity<EntityItem>(deviceEntityName).gameObject;

            //设备提示文本
            tmpEntity.deviceToolTipEntityName = deviceEntityName + "ToolTip";

            //高亮部件
            tmpEntity.highEntityNameList.Clear();
            // The default GetComponentsInChildren overload skips inactive children, so outlines on
            // inactive objects are not collected.
            foreach (var tmpItem in deviceEntity.GetComponentsInChildren<MeshOutline>())
            {
                tmpEntity.highEntityNameList.Add(tmpItem.name);
            }

            //放置点
            tmpEntity.targetEntity = deviceEntityName + "_Target";
            // The target position comes from the "_Target" marker, but the target rotation is the
            // device's current rotation, so the device must already be oriented as it should end
            // up.
            tmpEntity.targetPosition = GetEntity<EntityItem>(deviceEntityName + "_Target").transform.localPosition;
            tmpEntity.targetRotation = deviceEntity.transform.localEulerAngles;

            //记录分散时候的位置
            tmpEntity.scatterPosition = scatterPositionList[i];
        }
    }

    /// <summary>
    /// 设备组装时用于缓存每个设备必要的数据的列表。
    /// 每个 DeviceAssemblyEntity 对象存储了设备的实体名称、提示文本、
    /// 需要高亮的部件名称列表、设备最终应安装的位置和旋转姿态，
    /// 以及用于控制其在场景中正确显示的目标点实体名称。
    /// </summary>
    public List<DeviceAssemblyEntity> deviceEntityNameList = new List<DeviceAssemblyEntity>();//存储设备组装数据的列表，每个元素对应一个设备的具体实体和相关信息

    public void GetDeviceSplitDeviceEntity(DeviceSplitSceneComponent deviceSplitSceneComponent)
    {
        deviceEntityNameList.Clear();
        // Iterating backwards reverses the order, so a split list A, B, C becomes the assembly
        // order C, B, A.
        for (int i = deviceSplitSceneComponent.deviceEntityNameList.Count - 1; i >= 0; i--)
        {
            DeviceSplitEntity tmpEntity = deviceSplitSceneComponent.deviceEntityNameList[i];

            // highEntityNameList is assigned by reference, so both entities share one List and a
            // Clear or Add through either one changes both.
            deviceEntityNameList.Add(new DeviceAssemblyEntity
            {
                deviceEntityName = tmpEntity.deviceEntityName,
                deviceToolTipEntityName = tmpEntity.deviceToolTipEntityName,
                highEntityNameList = tmpEntity.highEntityNameList,
                targetPosition = tmpEntity.defaultPosition,
                targetRotation = tmpEntity.defaultRotation,
                targetEntity = tmpEntity.deviceEntityName + "_Target",
                scatterPosition = scatterPositionList[deviceSplitSceneComponent.deviceEntityNameList.Count - 1 - i]
            });
        }
    }

    public override void StartComponent()
    {
    }

    /// <summary>
    /// 设备组装功能初始化
    /// </summary>
    [AddListenerEvent]
    private async void DeviceAssemblyInit()
    {
        foreach (var tmpItem in deviceEntityNameList)
        {
            //获取设备实体
            GameObject deviceEntity = GetEntity<EntityItem>(tmpItem.deviceEntityName).gameObject;
            if (deviceEntity == null)
            {
                Debug.LogError("未找到设备实体：" + tmpItem.deviceEntityName);
                continue;
            }

            //防止在界面中直接拖拽
            GetEntity<ObjectManipulator>(tmpItem.deviceEntityName).enabled = false;
            GetEntity<BoundsControl>(tmpItem.deviceEntityName).enabled = false;
            GetEntity<BoxCollider>(tmpItem.deviceEntityName).enabled = false;

            //先把原设备放置到不可见的位置
            GetEntity<EntityItem>(tmpItem.deviceEntityName).transform.localPosition = new Vector3(1, 1, 1);

            //关闭放置点
            DisplayEntity(false, tmpItem.targetEntity);

            //关闭设备高亮
            for (int i = 0; i < tmpItem.highEntityNameList.Count; i++)
            {
                // Each outline is found by its object name, so the names gathered in
                // highEntityNameList must match entity names.
                GetEntity<MeshOutline>(tmpItem.highEntityNameList[i]).enabled = false;
            }

            //设置初始分散状态
            DisplayEntity(false, tmpItem.deviceToolTipEntityName);
            // Overwrites the (1, 1, 1) placement above, so each device ends this loop at its
            // stored scatter position.
            deviceEntity.transform.localPosition = tmpItem.scatterPosition;
        }

        Debug.Log("分散完毕");
    }

    /// <summary>
    /// 设置当前要组装的设备
    /// </summary>
    [AddListenerEvent]
    private void SetDeviceAssembly(int index)
    {
        // An out-of-range index only logs an error and leaves the current index and entity
        // unchanged.
        if (index < 0 || index >= deviceEntityNameList.Count)
        {
            Debug.LogError("组装设备序列越界");
            return;
        }

        currentDeviceAssemblyIndex = index;
        currentDeviceAssemblyEntity = deviceEntityNameList[currentDeviceAssemblyIndex];

        OnDeviceAssemblyInit();
    }

    /// <summary>
    /// 结束设备组装
    /// </summary>
    [AddListenerEvent]
    private void EndSetDeviceAssembly()
    {
        //注销事件
        if (currentDeviceAssemblyEntity != null && string.IsNullOrEmpty(currentDeviceAssemblyEntity.deviceEntityName) == false)
        {
            ((InteractableOnPressReceiver)GetEntity<Interactable>(currentDeviceAssemblyEntity.deviceEntityName).InteractableEvents[0].Receiver).OnRelease.RemoveListener(DeviceAssemblyRelease);
            ((InteractableOnFocusReceiver)GetEntity<Interactable>(currentDeviceAssemblyEntity.deviceEntityName).InteractableEvents[1].Receiver).OnFocusOn.RemoveListener(DeviceAssemblyEnter);
            ((InteractableOnFocusReceiver)GetEntity<Interactable>(currentDeviceAssemblyEntity.deviceEntityName).InteractableEvents[1].Receiver).OnFocusOff.RemoveListener(DeviceAssemblyExit);
        }

        currentDeviceAssemblyEntity = null;
        // Hides every marker, not only the current device's marker.
        foreach (var tmpItem in deviceEntityNameList)
        {
            DisplayEntity(false, tmpItem.targetEntity);//显示的时候需要变换到放置位置
        }
    }

    /// <summary>
    /// 该函数用于在设备组装场景中开启当前正在处理的设备的交互与显示逻辑
    /// </summary>
    private void OnDeviceAssemblyInit()
    {
        //开启交互
        GetEntity<ObjectManipulator>(currentDeviceAssemblyEntity.deviceEntityName).enabled = true;
        GetEntity<BoundsControl>(currentDeviceAssemblyEntity.deviceEntityName).enabled = true;
        GetEntity<BoxCollider>(currentDeviceAssemblyEntity.deviceEntityName).enabled = true;

        //开启设备高亮
        for (int i = 0; i < currentDeviceAssemblyEntity.highEntityNameList.Count; i++)
        {
            GetEntity<MeshOutline>(currentDeviceAssemblyEntity.highEntityNameList[i]).enabled = true;
        }

        //开启放置点
        DisplayEntity(true, currentDeviceAssemblyEntity.targetEntity);

        ((InteractableOnPressReceiver)GetEntity<Interactable>(currentDeviceAssemblyEntity.deviceEntityName).InteractableEvents[0].Receiver).OnRelease.AddListener(DeviceAssemblyRelease);
        ((InteractableOnFocusReceiver)GetEntity<Interactable>(currentDeviceAssemblyEntity.deviceEntityName).InteractableEvents[1].Receiver).OnFocusOn.AddListener(DeviceAssemblyEnter);
        ((InteractableOnFocusReceiver)GetEntity<Interactable>(currentDeviceAssemblyEntity.deviceEntityName).InteractableEvents[1].Receiver).OnFocusOff.AddListener(DeviceAssemblyExit);
    }

    /// <summary>
    /// 设备安插完成
    /// </summary>
    private void DeviceAssemblyRelease()
    {
        // A release that is too far away returns with everything still armed, so the user can drag
        // the device again.
        if (Vector3.Distance(GetEntity<EntityItem>(currentDeviceAssemblyEntity.deviceEntityName).transform.localPosition, currentDeviceAssemblyEntity.targetPosition) > deviceAssemblyDistance)
        {
            return;
        }

        //关闭交互
        GetEntity<ObjectManipulator>(currentDeviceAssemblyEntity.deviceEntityName).enabled = false;
        GetEntity<BoundsControl>(currentDeviceAssemblyEntity.deviceEntityName).enabled = false;
        GetEntity<BoxCollider>(currentDeviceAssemblyEntity.deviceEntityName).enabled = false;

        //关闭放置点
        DisplayEntity(false, currentDeviceAssemblyEntity.targetEntity);

        //关闭设备高亮
        for (int i = 0; i < currentDeviceAssemblyEntity.highEntityNameList.Count; i++)
        {
            GetEntity<MeshOutline>(currentDeviceAssemblyEntity.highEntityNameList[i]).enabled = false;
        }

        ((InteractableOnPressReceiver)GetEntity<Interactable>(currentDeviceAssemblyEntity.deviceEntityName).InteractableEvents[0].Receiver).OnRelease.RemoveListener(DeviceAssemblyRelease);
        ((InteractableOnFocusReceiver)GetEntity<Interactable>(currentDeviceAssemblyEntity.deviceEntityName).InteractableEvents[1].Receiver).OnFocusOn.RemoveListener(DeviceAssemblyEnter);
        ((InteractableOnFocusReceiver)GetEntity<Interactable>(currentDeviceAssemblyEntity.deviceEntityName).InteractableEvents[1].Receiver).OnFocusOff.RemoveListener(DeviceAssemblyExit);

        // Snaps the device to the exact target pose and resets its scale to one, discarding any
        // scaling done with the bounds handles.
        GetEntity<EntityItem>(currentDeviceAssemblyEntity.deviceEntityName).transform.localPosition = currentDeviceAssemblyEntity.targetPosition;
        GetEntity<EntityItem>(currentDeviceAssemblyEntity.deviceEntityName).transform.localEulerAngles = currentDeviceAssemblyEntity.targetRotation;
        GetEntity<EntityItem>(currentDeviceAssemblyEntity.deviceEntityName).transform.localScale = Vector3.one;

        // The focus-off listener was removed just above, so the tooltip is hidden directly here.
        DeviceAssemblyExit();
        // With three devices, placing index 2 gives 3 < 3 as false, so the current entity becomes
        // null and the exercise stops.
        if (currentDeviceAssemblyIndex + 1 < deviceEntityNameList.Count)
        {
            SetDeviceAssembly(currentDeviceAssemblyIndex + 1);
        }
        else
        {
            currentDeviceAssemblyEntity = null;
        }
    }

    //关闭该设备的提示文本
    private void DeviceAssemblyExit()
    {
        // Guards against focus events arriving when no device is armed.
        if (currentDeviceAssemblyEntity == null)
        {
            return;
        }

        DisplayEntity(false, currentDeviceAssemblyEntity.deviceToolTipEntityName);
    }

    //打开该设备的提示文本
    private void DeviceAssemblyEnter()
    {
        if (currentDeviceAssemblyEntity == null)
        {
            return;
        }

        DisplayEntity(true, currentDeviceAssemblyEntity.deviceToolTipEntityName);
    }

    /// <summary>
    /// 用于封装设备在组装流程中的核心信息，便于统一管理和操作
    /// 每个实例对应一个需要组装的机械设备部件
    /// </summary>
    [System.Serializable]
    public class DeviceAssemblyEntity
    {
        public string deviceEntityName;                 //用于标识设备实体的名称，用于查找对应的游戏对象
        public string deviceToolTipEntityName;          //提示信息实体的名称，可能是悬浮提示或UI元素的名称
        public List<string> highEntityNameList;         //在组装过程中需要高亮显示的部件名称列表，用于指示用户关注的操作区域
        public Vector3 targetPosition;                  //设备在组装完成后，应被放置到的目标位置
        public Vector3 targetRotation;                  //设备在组装完成后，应具有的目标旋转角度（欧拉角）
        public string targetEntity;                     //用于显示组装完成效果的目标点或容器实体名称
        public Vector3 scatterPosition;                 //设备分散状态时的位置
    }

    public override void EndComponent()
    {
    }
}
