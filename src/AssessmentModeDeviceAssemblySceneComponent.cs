/*
 * Runs the scored assembly exercise. StartAssembly resets the per-device scores, makes each listed
 * device grabbable, moves it from a fixed start point to its scatter position and arms a release
 * callback on it. On each release the code checks whether the device lies within
 * deviceAssemblyDistance of its target. If it does, the device is snapped into place, locked and
 * scored, and a share of fullScore is given only while devices go in in list order. EndAssembly
 * hides the targets and detaches the callbacks, and GetAssemblyScore passes the per-index scores
 * to the score window.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using DltFramework;
using Microsoft.MixedReality.Toolkit.UI;
using Microsoft.MixedReality.Toolkit.UI.BoundsControl;
using Microsoft.MixedReality.Toolkit.Utilities;
using System;
using System.Collections.Generic;
using UnityEngine;

public class AssessmentModeDeviceAssemblySceneComponent : SceneComponent
{
    /// <summary>
    /// List order is the required assembly order, and each entry's index is also its key in
    /// assemblyScore.
    /// </summary>
    public List<PracticeModeDeviceAssemblySceneComponent.DeviceAssemblyEntity> deviceEntityNameList = new List<PracticeModeDeviceAssemblySceneComponent.DeviceAssemblyEntity>(); // 需要组装的设备实体名称列表
    /// <summary>
    /// This is measured in local space, between the device's localPosition and its targetPosition.
    /// </summary>
    [SerializeField] private float deviceAssemblyDistance = 0.1f; // 设备组装时，设备与装配位置之间的最大距离

    /// <summary>
    /// Keyed by list index. StartAssembly stores one zero per device, so a device that was never
    /// placed reports 0.
    /// </summary>
    public Dictionary<int, float> assemblyScore = new Dictionary<int, float>();

    /// <summary>
    /// Holds each device's release callback by name. Keeping the same Action lets removal build a
    /// delegate equal to the one that was added.
    /// </summary>
    private Dictionary<string, Action> onClickActions = new Dictionary<string, Action>();

    /// <summary>
    /// Counts devices already placed rather than tracking a matched index. It goes up on every
    /// successful placement, whether in order or not.
    /// </summary>
    public int currentDeviceAssemblyIndex; //当前装配的设备所在列表位置
    /// <summary>
    /// The first out-of-order placement clears this flag, and only StartAssembly sets it again.
    /// Every later placement therefore scores 0.
    /// </summary>
    public bool isDeviceAssemblyCorrect; //所有设备装配是否正确
    //装配总分
    public float fullScore = 0;

    public override void StartComponent()
    {

    }
    /// <summary>
    /// 开始装配
    /// </summary>
    [AddListenerEvent]
    private async void StartAssembly()
    {
        assemblyScore.Clear();
        // Seeds one zero score per list index, so the score window always gets an entry for each
        // device.
        for (int i = 0; i < deviceEntityNameList.Count; i++)
        {
            assemblyScore.Add(i, 0);
        }
        foreach (var deviceAssemblyEntity in deviceEntityNameList)
        {
            GameObject deviceEntity = GetEntity<EntityItem>(deviceAssemblyEntity.deviceEntityName).gameObject; // 获取设备实体

            if (deviceEntity == null)
            {
                // 如果设备实体不存在，打印错误信息
                Debug.LogError("未找到设备实体：" + deviceAssemblyEntity.deviceEntityName);
                continue;
            }
            GetEntity<ObjectManipulator>(deviceAssemblyEntity.deviceEntityName).enabled = true;
            GetEntity<BoundsControl>(deviceAssemblyEntity.deviceEntityName).enabled = true;
            GetEntity<BoxCollider>(deviceAssemblyEntity.deviceEntityName).enabled = true;
            // Each device starts at local (1,1,1) and is tweened to its scatter position over 0.5
            // s.
            GetEntity<EntityItem>(deviceAssemblyEntity.deviceEntityName).transform.localPosition = new Vector3(1, 1, 1);
            DisplayEntity(true, deviceAssemblyEntity.targetEntity);
            for (int i = 0; i < deviceAssemblyEntity.highEntityNameList.Count; i++)
            {
                // Turns off the outline on each of this device's highlight entities.
                GetEntity<MeshOutline>(deviceAssemblyEntity.highEntityNameList[i]).enabled = false;
            }
            // A near-zero delay that yields to the player loop between devices, so the scatter
            // loop runs across several ticks.
            await UniTask.Delay(TimeSpan.FromMilliseconds(0.1f));
            deviceEntity.transform.DOLocalMove(deviceAssemblyEntity.scatterPosition, 0.5f);
        }
        // The index and flag are reset only after the scatter loop, and release callbacks are
        // added after that. A release during scattering is therefore not scored.
        currentDeviceAssemblyIndex = 0;
        isDeviceAssemblyCorrect = true;
        foreach (var item in deviceEntityNameList)
        {
            string deviceName = item.deviceEntityName;
            // Each closure captures its own deviceName and looks up the matching list entry only
            // when the release happens.
            onClickActions[deviceName] = delegate
            {
                OnAssemblyCorrect(GetDeviceAssemblyEntity(deviceName));
            };
            ((InteractableOnPressReceiver)GetEntity<Interactable>(deviceName).InteractableEvents[0].Receiver).OnRelease.AddListener(onClickActions[deviceName].Invoke);
            if (string.IsNullOrEmpty(deviceName))
            {
                // 如果设备实体不存在，打印错误信息
                Debug.LogError("未找到设备实体：" + deviceName);
            }
        }
    }

    [AddListenerEvent]
    private void EndAssembly()
    {
        foreach (var item in deviceEntityNameList)
        {
            DisplayEntity(false, item.targetEntity);
            // onClickActions keeps entries for devices already placed. Removing a listener that
            // OnAssemblyCorrect already removed has no effect.
            if (onClickActions.TryGetValue(item.deviceEntityName, out Action action))
            {
                ((InteractableOnPressReceiver)GetEntity<Interactable>(item.deviceEntityName).InteractableEvents[0].Receiver).OnRelease.RemoveListener(action.Invoke);
            }
        }
    }


    private void OnAssemblyCorrect(PracticeModeDeviceAssemblySceneComponent.DeviceAssemblyEntity deviceAssemblyEntity)
    {
        // Example with deviceAssemblyDistance 0.1 and target (0,0,0): a drop at (0.05,0,0) is 0.05
        // away and snaps. A drop at (0.2,0,0) does nothing, and the device stays grabbable for
        // another try.
        if (Vector3.Distance(GetEntity<EntityItem>(deviceAssemblyEntity.deviceEntityName).transform.localPosition, deviceAssemblyEntity.targetPosition) <= deviceAssemblyDistance)
        {
            string deviceEntityName = deviceAssemblyEntity.deviceEntityName;
            ((InteractableOnPressReceiver)GetEntity<Interactable>(deviceEntityName).InteractableEvents[0].Receiver).OnRelease.RemoveListener(onClickActions[deviceEntityName].Invoke);
            if (string.IsNullOrEmpty(deviceEntityName))
            {
                // 如果设备实体不存在，打印错误信息
                Debug.LogError("未找到设备实体：" + deviceEntityName);
            }
            // Turning off manipulation, bounds and collider locks the placed device. The transform
            // is then forced to the exact target pose at unit scale, which undoes any scaling done
            // through the bounds control.
            GetEntity<ObjectManipulator>(deviceEntityName).enabled = false;
            GetEntity<BoundsControl>(deviceEntityName).enabled = false;
            GetEntity<BoxCollider>(deviceEntityName).enabled = false;
            DisplayEntity(false, deviceAssemblyEntity.targetEntity);
            GetEntity<EntityItem>(deviceEntityName).transform.localPosition = deviceAssemblyEntity.targetPosition;
            GetEntity<EntityItem>(deviceEntityName).transform.localEulerAngles = deviceAssemblyEntity.targetRotation;
            GetEntity<EntityItem>(deviceEntityName).transform.localScale = Vector3.one;
            int thisIndex = GetDeviceAssemblyIndex(deviceAssemblyEntity.deviceEntityName);
            float score = 0;
            //如果还未发生装配错误
            if (isDeviceAssemblyCorrect)
            {
                //是否按正确顺序装配
                if (thisIndex == currentDeviceAssemblyIndex)
                {
                    //按正确顺序则得分
                    score = fullScore / deviceEntityNameList.Count;
                }
                else
                {
                    //按错误顺序则不加分
                    isDeviceAssemblyCorrect = false;
                }
            }
            if (!assemblyScore.ContainsKey(thisIndex))
            {
                assemblyScore.Add(thisIndex, score);
            }
            // Overwrites the zero that StartAssembly stored for this index.
            assemblyScore[thisIndex] = score;
            currentDeviceAssemblyIndex++;
        }
    }

    /// <summary>
    /// Linear search by name that returns the list index, or -1 when the name is not listed.
    /// </summary>
    private int GetDeviceAssemblyIndex(string deviceName)
    {
        for (int i = 0; i < deviceEntityNameList.Count; i++)
        {
            if (deviceEntityNameList[i].deviceEntityName == deviceName)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Returns the first entry with a matching name, or null.
    /// </summary>
    private PracticeModeDeviceAssemblySceneComponent.DeviceAssemblyEntity GetDeviceAssemblyEntity(string deviceName)
    {
        foreach (var item in deviceEntityNameList)
        {
            if (item.deviceEntityName == deviceName)
            {
                return item;
            }
        }
        return null;
    }

    /// <summary>
    /// 获取装配分数
    /// </summary>
    /// <returns></returns>
    [AddListenerEvent]
    private Dictionary<int, float> GetAssemblyScore()
    {
        // Returns the live dictionary, not a copy, so callers see any later placements.
        return assemblyScore;
    }

    public override void EndComponent()
    {

    }
}
