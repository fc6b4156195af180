/*
 * Window that lets the user pick one device name from a group of child items and then confirm it.
 * InitView binds the items and names them from deviceNameList in order. Selecting by index or by
 * name shows the chosen item as selected and records selectDeviceName. The Sure button passes that
 * name to the structural cognition scene component and then hides the window.
 */
using System.Collections.Generic;
using DltFramework;
using Microsoft.MixedReality.Toolkit.UI;
using TMPro;
using UnityEngine;

[RequireComponent(typeof(BaseWindowGenerateScripts))]
public class DeviceNameSelect : BaseWindow
{
    List<DeviceNameSelectItem> _deviceNameSelectGroup;
    GameObject _sure;
    TextMeshProUGUI _sureContent;
    Interactable _sureInteractable;
    public string selectDeviceName;
    /// <summary>
    /// Must hold at least as many names as there are items, because InitView reads it by item
    /// index.
    /// </summary>
    public List<string> deviceNameList = new List<string>();

    public override void Init()
    {
        for (int i = 0; i < _deviceNameSelectGroup.Count; i++)
        {
            _deviceNameSelectGroup[i].Init();
        }

    }

    protected override void InitView()
    {
        BindUi(ref _deviceNameSelectGroup, "DeviceNameSelectGroup");
        for (int i = 0; i < _deviceNameSelectGroup.Count; i++)
        {
            _deviceNameSelectGroup[i].ViewStartInit();
            // Each item is first given only its index, and in the later loop its index and name.
            _deviceNameSelectGroup[i].InitData(i);
        }
        BindUi(ref _sure, "Sure");
        BindUi(ref _sureContent, "Sure/SureContent");
        for (int i = 0; i < _deviceNameSelectGroup.Count; i++)
        {
            _deviceNameSelectGroup[i].InitData(i,deviceNameList[i]);
        }
        BindUi(ref _sureInteractable, "Sure");
    }

    protected override void InitListener()
    {
        _sureInteractable.OnClick.AddListener(OnSureClick);
    }

    void OnSureClick()
    {
        ListenerFrameComponent.Instance.structuralCognitionSceneComponent.SetSelectDeviceName(selectDeviceName);
        HideThisView();
    }

    [AddListenerEvent]
    void OnSelect(int itemIndex)
    {
        for (int i = 0; i < _deviceNameSelectGroup.Count; i++)
        {
            // Only the item at itemIndex ends up selected; an index outside the group unselects
            // every item and keeps the previous name.
            if (i == itemIndex)
            {
                selectDeviceName = _deviceNameSelectGroup[i].deviceName;
                _deviceNameSelectGroup[i].OnSelect();
                continue;
            }
            _deviceNameSelectGroup[i].OnUnSelect();
        }
    }

    [AddListenerEvent]
    public void CancelAllSelect()
    {
        foreach (var item in _deviceNameSelectGroup)
        {
            item.OnUnSelect();
        }

        selectDeviceName = "";
    }

    [AddListenerEvent]
    public void OnSelect(string deviceName)
    {
        foreach (var item in _deviceNameSelectGroup)
        {
            // Every item whose name is equal gets selected, and the name is stored even when no
            // item matches.
            if (deviceName == item.deviceName)
            {
                item.OnSelect();
            }
            else
            {
                item.OnUnSelect();
            }
        }

        selectDeviceName = deviceName;
    }
}
