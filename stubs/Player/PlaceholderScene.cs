// Stand-in for the app's Unity scene and prefabs, which are not written: the framework root, every window with
// the children its InitView binds, every scene component with its inspector values, the six devices with their
// entities, and the flow effects. Art is blank: clips, materials and video are names only.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DltFramework;
using Microsoft.MixedReality.Toolkit.UI;
using Microsoft.MixedReality.Toolkit.UI.BoundsControl;
using Microsoft.MixedReality.Toolkit.Utilities;
using RenderHeads.Media.AVProVideo;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class PlaceholderScene
{
    public static readonly string[] Devices = { "TLT_dr_a", "TLT_dr_b", "TLT_lg", "RK", "TLT_wk_a", "TLT_nk_b" };
    public static readonly string[] DeviceNames = { "脱硫塔底座A", "脱硫塔底座B", "脱硫塔连管", "入口", "脱硫塔外壳A", "脱硫塔内壳B" };

    static readonly string[] Effects =
        { "tlt_effect", "tx1", "tx4-1", "tx3-1", "tx3-2", "tx3-3", "tx2", "tx10-1", "tx4-1 (1)", "tx3-yw", "tx3-yw_1", "tx4-2" };

    public static Vector3 DevicePosition(int index) => new Vector3(0, 0.3f * index, 0);
    public static Vector3 ScatterPosition(int index) => new Vector3(-1.25f + 0.5f * index, 0, 1);

    public static void Build(string platformUrl)
    {
        var root = new GameObject("DltFramework").AddComponent<FrameworkRoot>();
        root.audioData.audioInfos = Devices.Select(d => "拆分_" + d).Append("欢迎").Select(n => new AudioInfo { audioName = n, audioClip = Clip(n) }).ToList();

        SceneComponents(platformUrl);
        DeviceEntities();
        Windows();
    }

    static void SceneComponents(string platformUrl)
    {
        Component<GameStartInitSceneComponent>();
        Component<MeshOutlineSceneComponent>().outlineWidth = 0.004f;
        var buttonAudio = Component<ButtonAudioSceneComponent>();
        buttonAudio.MRTK_ButtonPress = Clip("MRTK_ButtonPress");
        buttonAudio.MRTK_ButtonUnpress = Clip("MRTK_ButtonUnpress");
        var platform = Component<CloudPlatformSceneComponent>();
        platform.loginUrl = platformUrl + "/login";
        platform.experimentUrl = platformUrl + "/experiment/start";
        platform.expStepUrl = platformUrl + "/experiment/step";
        Component<NormalRunSceneComponent>();
        var split = Component<DeviceSplitSceneComponent>();
        split.deviceEntityNameList.AddRange(Devices.Select(_ => new DeviceSplitEntity { highEntityNameList = new List<string>() }));
        Component<PracticeModeDeviceAssemblySceneComponent>().scatterPositionList.AddRange(Devices.Select((_, i) => ScatterPosition(i)));
        var cognition = Component<StructuralCognitionSceneComponent>();
        cognition.RandomCount = 3;
        cognition.FullScore = 50;
        Component<AssessmentModeDeviceAssemblySceneComponent>().fullScore = 50;

        var adaptation = Component<ButtonAdaptationSceneComponent>();
        adaptation.interactable = new GameObject("AdaptButton").AddComponent<Interactable>();
        Child<Transform>(adaptation.interactable.gameObject, "SeeItSayItLabel");
        Child<Transform>(adaptation.interactable.gameObject, "BackPlate");
        Child<Transform>(adaptation.interactable.gameObject, "IconAndText");
        adaptation.image = new GameObject("AdaptImage").AddComponent<Image>();
        // Unity's RectTransform.rect is read-only and derived from anchors and size; this scene
        // sets it directly, which the stub allows.
        adaptation.image.rectTransform.rect = new Rect(0, 0, 64, 32);
        adaptation.image.transform.localPosition = new Vector3(100, 50, 0);
        adaptation.target = new GameObject("AdaptTarget");
        adaptation.target.AddComponent<BoxCollider>();
        adaptation.meshOutlineMaterial = Material("Outline");
        adaptation.boxMaterial = Material("Box");
        adaptation.BoxGrabbedMaterial = Material("BoxGrabbed");
        adaptation.wireframeMaterial = Material("Wireframe");
        adaptation.handleMaterial = Material("Handle");
        adaptation.handleGrabbedMaterial = Material("HandleGrabbed");
    }

    static void DeviceEntities()
    {
        var toolTipInit = new GameObject("ToolTipInitComponent").AddComponent<ToolTipInitComponent>();
        for (int i = 0; i < Devices.Length; i++)
        {
            var n = Devices[i];
            var device = Entity(n, null, true);
            device.transform.localPosition = DevicePosition(i);
            Events(device.AddComponent<Interactable>(), typeof(InteractableOnPressReceiver), typeof(InteractableOnFocusReceiver), typeof(InteractableOnTouchReceiver));
            device.AddComponent<ObjectManipulator>();
            device.AddComponent<BoundsControl>();
            device.AddComponent<BoxCollider>();
            Entity(n.ToLowerInvariant() + "_mesh", device, true).AddComponent<MeshOutline>();
            var toolTip = Entity(n + "ToolTip", device, false);
            toolTip.AddComponent<ToolTip>().ToolTipText = DeviceNames[i];
            Entity(n + "ToolTipLabel", toolTip, true).AddComponent<MeshRenderer>();
            var canvas = Entity(n + "Canvas", device, false);
            Entity(n + "DeviceSelect", canvas, true).AddComponent<Interactable>();
            Entity(n + "DeviceLabel", canvas, true).AddComponent<TextMeshPro>().text = "点击选择设备名称";
            Entity(n + "DeviceNameSelectParent", device, true);
            Entity(n + "_Target", null, false).transform.localPosition = DevicePosition(i);
            toolTipInit.deviceEntityObj.Add(device);
        }
        foreach (var effect in Effects)
        {
            Entity(effect, null, false);
        }
    }

    static void Windows()
    {
        var login = Window<Login>();
        Child<TMP_InputField>(login, "Account");
        Child<TMP_InputField>(login, "Password");
        Buttons(login, "Login", "AccountSelection", "Exit");
        Child<TextMeshProUGUI>(login, "ErrorContent").gameObject.SetActive(false);
        Child<Interactable>(login, "AccountTrigger");
        Child<Interactable>(login, "PasswordTrigger");

        var accountSelect = Window<AccountSelect>();
        Child<Transform>(Child<Transform>(Child<Transform>(accountSelect, "Scroll View").gameObject, "Viewport").gameObject, "Content");
        Buttons(accountSelect, "Sure", "TopPage", "DownPage", "Return");
        var item = new GameObject("AccountSelectItem");
        // In Unity a new GameObject joins the active scene, while a prefab is an asset outside it.
        // Removing the item from the roots keeps it out of every scene search and frame, as a
        // prefab would be.
        Engine.Roots.Remove(item);
        item.AddComponent<AccountSelectItem>();
        Child<Image>(item, "UnSelect");
        Child<Image>(item, "Select").gameObject.SetActive(false);
        Child<TextMeshProUGUI>(item, "Content");
        Child<Interactable>(item, "Action");
        SetField(accountSelect.GetComponent<AccountSelect>(), "AccountSelectItemPre", item);

        var modeSelection = Window<ModeSelection>();
        Buttons(modeSelection, "PracticeMode");
        Button(modeSelection, "AssessmentMode", "Assessment");
        Buttons(modeSelection, "Exit");
        Buttons(Window<PracticeMode>(), "DeviceRun", "DeviceSplit", "DeviceAssembly", "Return");
        Buttons(Window<DeviceRun>(), "NormalRun", "Structure", "Return");
        var normalRun = Window<NormalRun>();
        Buttons(normalRun, "Return", "Liquid", "Gas");
        Child<Image>(normalRun, "LiquidHighLight");
        Child<Image>(normalRun, "GasHighLight");
        var structure = Window<Structure>();
        Child<DisplayUGUI>(structure, "VideoDisplay");
        Buttons(structure, "Return");
        Child<MediaPlayer>(structure, "MediaPlayer").videoPath = "Video/Structure.mp4";
        Buttons(Window<DeviceSplit>(), "Return");
        Buttons(Window<PracticeModeDeviceAssembly>(), "Return");

        var cognition = Window<StructuralCognition>();
        cognition.GetComponent<StructuralCognition>().StructuralCognitionDefaultTime = 60;
        Buttons(cognition, "Return", "Skip");
        Child<TextMeshProUGUI>(cognition, "Content");
        foreach (var popup in new[] { Window<ExitSure>(), Window<SkipStructuralCognition>(), Window<ExitAssessmentMode>(), Window<SubmitScore>() })
        {
            Buttons(popup, "Sure", "Cancel");
        }
        Buttons(Window<EndStructuralCognition>(), "Sure");
        Buttons(Window<AssessmentModeDeviceAssembly>(), "Return", "ShowScore");

        var cognitionScore = Window<StructuralCognitionScore>();
        Group<StructuralCognitionScoreItem>(cognitionScore, "Group", 3, _ => { });
        Child<TextMeshProUGUI>(cognitionScore, "Score");
        Child<TextMeshProUGUI>(cognitionScore, "TotalScore");
        Buttons(cognitionScore, "DownPage", "Return");
        var assemblyScore = Window<AssessmentModeDeviceAssemblyScore>();
        Group<AssessmentModeDeviceAssemblyScoreItem>(assemblyScore, "Group", Devices.Length, _ => { });
        Child<TextMeshProUGUI>(assemblyScore, "Score");
        Child<TextMeshProUGUI>(assemblyScore, "TotalScore");
        Buttons(assemblyScore, "TopPage", "Return");

        var deviceNameSelect = Window<DeviceNameSelect>();
        deviceNameSelect.GetComponent<DeviceNameSelect>().deviceNameList.AddRange(DeviceNames);
        Group<DeviceNameSelectItem>(deviceNameSelect, "DeviceNameSelectGroup", Devices.Length, nameItem =>
        {
            Child<Interactable>(nameItem, "DeviceSure");
            Child<Transform>(nameItem, "DeviceSelect").gameObject.SetActive(false);
            Child<Transform>(nameItem, "DeviceUnSelect");
        });
        Child<TextMeshProUGUI>(Child<Interactable>(deviceNameSelect, "Sure").gameObject, "SureContent").text = "确定";
    }

    // The editor's data-fill tools, run once the framework is up, as the author runs them on the scene.
    public static void FillDeviceLists()
    {
        var split = Find<DeviceSplitSceneComponent>();
        split.SetDataByEntityName();
        split.SetDeviceSplitDefaultPosition();
        var practice = Find<PracticeModeDeviceAssemblySceneComponent>();
        practice.GetDeviceSplitDeviceEntity(split);
        practice.SetDataByEntityName();
        typeof(StructuralCognitionSceneComponent).GetMethod("SetDataFromToolTip", BindingFlags.Instance | BindingFlags.NonPublic)
            .Invoke(Find<StructuralCognitionSceneComponent>(), null);
        Find<AssessmentModeDeviceAssemblySceneComponent>().deviceEntityNameList.AddRange(practice.deviceEntityNameList);
    }

    static T Find<T>() => DataFrameComponent.Hierarchy_GetAllObjectsInScene<T>().First();

    /// <summary>
    /// Unity gives AudioClip and Material no parameterless public constructors: clips come from
    /// assets or AudioClip.Create, and materials need a shader. The stubs allow both here.
    /// </summary>
    static AudioClip Clip(string clipName) => new AudioClip { name = clipName };

    static Material Material(string materialName) => new Material { name = materialName };

    static T Component<T>() where T : Component => new GameObject(typeof(T).Name).AddComponent<T>();

    static GameObject Window<T>() where T : BaseWindow
    {
        var window = new GameObject(typeof(T).Name);
        window.SetActive(false);
        window.AddComponent<T>();
        return window;
    }

    static GameObject Entity(string entityName, GameObject parent, bool active)
    {
        var entity = Child<EntityItem>(parent, entityName).gameObject;
        entity.SetActive(active);
        return entity;
    }

    static T Child<T>(GameObject parent, string childName) where T : Component
    {
        var child = new GameObject(childName);
        if (parent != null)
        {
            child.transform.SetParent(parent.transform);
        }
        return child.GetComponent<T>() ?? child.AddComponent<T>();
    }

    static void Group<T>(GameObject window, string groupName, int count, Action<GameObject> children) where T : ChildBaseWindow
    {
        var group = Child<Transform>(window, groupName).gameObject;
        for (int i = 1; i <= count; i++)
        {
            var item = Child<T>(group, "Item" + i).gameObject;
            Child<TextMeshProUGUI>(item, typeof(T) == typeof(DeviceNameSelectItem) ? "DeviceContent" : "Content");
            children(item);
        }
    }

    static void Events(Interactable interactable, params Type[] receiverTypes)
    {
        foreach (var receiverType in receiverTypes)
        {
            interactable.InteractableEvents.Add(new InteractableEvent { ReceiverType = receiverType });
        }
    }

    static void Buttons(GameObject window, params string[] buttonNames)
    {
        foreach (var buttonName in buttonNames)
        {
            Button(window, buttonName, buttonName);
        }
    }

    static void Button(GameObject window, string buttonName, string imagePrefix)
    {
        var button = Child<Interactable>(window, buttonName);
        Events(button, typeof(InteractableOnFocusReceiver), typeof(InteractableOnPressReceiver));
        button.gameObject.AddComponent<PressableButtonHoloLens2>();
        Child<Image>(window, imagePrefix + "Select").gameObject.SetActive(false);
        Child<Image>(window, imagePrefix + "NoSelect");
    }

    static void SetField(object target, string fieldName, object value) =>
        target.GetType().GetField(fieldName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
}
