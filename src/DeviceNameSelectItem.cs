/*
 * One entry in the device-name list. It switches between selected and unselected visuals, and when
 * its DeviceSure button is clicked it reports its index back to the device-name window.
 */
using DltFramework;
using Microsoft.MixedReality.Toolkit.UI;
using TMPro;
using UnityEngine;

[RequireComponent(typeof(ChildBaseWindowGenerateScripts))]
public class DeviceNameSelectItem : ChildBaseWindow
{
    GameObject _deviceSure;
    Interactable _deviceSureInteractable;
    GameObject _deviceSelect;
    GameObject _deviceUnSelect;
    TextMeshProUGUI _deviceContent;
    public string deviceName;
    public override void Init()
    {
        
    }
    protected override void InitView()
    {
        BindUi(ref _deviceSure, "DeviceSure");
        BindUi(ref _deviceSureInteractable, "DeviceSure");
        BindUi(ref _deviceSelect, "DeviceSelect");
        BindUi(ref _deviceUnSelect, "DeviceUnSelect");
        BindUi(ref _deviceContent, "DeviceContent");
    }
    protected override void InitListener()
    {
        _deviceSureInteractable.OnClick.AddListener(OnClick);
    }

    void OnClick()
    {
        // The window decides selection for the whole group, so this item's visuals change only
        // through its OnSelect or OnUnSelect.
        ListenerFrameComponent.Instance.deviceNameSelect.OnSelect(itemIndex);
    }

    public override void OnSelect()
    {
        base.OnSelect();
        DisPlayObj(true, _deviceSelect);
        DisPlayObj(false, _deviceUnSelect);
    }

    public override void OnUnSelect()
    {
        base.OnUnSelect();
        DisPlayObj(false, _deviceSelect);
        DisPlayObj(true, _deviceUnSelect);
    }

    /// <summary>
    /// The base call runs first; the name is then kept for matching by name and shown on the label.
    /// </summary>
    public override void InitData(int itemIndexValue, string content)
    {
        base.InitData(itemIndexValue, content);
        deviceName = content;
        _deviceContent.text = content;
    }
}
