/*
 * Fits MRTK interaction onto scene objects. UIAdaptation sizes and places an Interactable button
 * over a UI image and hides the button's own visual children. Assemble equips the target at
 * runtime with an outline, a touch-driven Interactable, a BoundingBox without handles and a
 * touchable volume, and sets each one up from the serialized materials. Center moves a transform
 * to the average position of a list.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using DltFramework;
using Microsoft.MixedReality.Toolkit.Input;
using Microsoft.MixedReality.Toolkit.UI;
using Microsoft.MixedReality.Toolkit.Utilities;
using UnityEngine;
using UnityEngine.UI;

public class ButtonAdaptationSceneComponent : SceneComponent
{
    public bool isMeshOutline = true;
    public Interactable interactable;
    public Image image;
    public GameObject target;

    public Material meshOutlineMaterial;
    public Material boxMaterial;
    public Material BoxGrabbedMaterial;
    public Material wireframeMaterial;
    public Material handleMaterial;
    public Material handleGrabbedMaterial;

    public void UIAdaptation()
    {
        var rect = image.rectTransform.rect;
        // Width and height are divided by 32 and multiplied by 1000, so a 64 by 32 image gives a
        // scale of (2000, 1000, 1000); depth is always 1000.
        interactable.gameObject.transform.localScale = new Vector3(rect.width / 32 * 1000, rect.height / 32 * 1000, 1000);
        // Offsets the button 16 local units along negative z from the image's position.
        interactable.transform.localPosition = image.transform.localPosition + new Vector3(0, 0, -16);
        interactable.transform.Find("SeeItSayItLabel").gameObject.SetActive(false);
        interactable.transform.Find("BackPlate").gameObject.SetActive(false);
        interactable.transform.Find("IconAndText").gameObject.SetActive(false);
    }

    public async void Assemble()
    {
        if (isMeshOutline)
        {
            // A component added here gets one frame before it is configured; a component that is
            // already present is configured at once.
            if (!target.GetComponent<MeshOutline>())
            {
                target.AddComponent<MeshOutline>();
                await UniTask.NextFrame();
            }

            target.GetComponent<MeshOutline>().OutlineMaterial =
                meshOutlineMaterial;
        }

        if (!target.GetComponent<Interactable>())
        {
            target.AddComponent<Interactable>();
            await UniTask.NextFrame();
        }

        var interactable = target.GetComponent<Interactable>();
        // Clearing first leaves exactly one touch receiver, even when Assemble runs again on the
        // same target.
        interactable.InteractableEvents.Clear();
        var interactableEvent = new InteractableEvent();
        interactableEvent.ReceiverType = typeof(InteractableOnTouchReceiver);
        interactable.InteractableEvents.Add(interactableEvent);
        if (!target.GetComponent<BoundingBox>())
        {
            target.AddComponent<BoundingBox>();
            await UniTask.NextFrame();
        }

        var boundingBox = target.GetComponent<BoundingBox>();
        boundingBox.Target = target;
        // The box bounds come from the target's own BoxCollider.
        boundingBox.BoundsOverride = target.GetComponent<BoxCollider>();
       
        boundingBox.BoxMaterial = boxMaterial;
        boundingBox.BoxGrabbedMaterial =
            BoxGrabbedMaterial;
        boundingBox.WireframeMaterial =
            wireframeMaterial;
        boundingBox.HandleMaterial = handleMaterial;
        boundingBox.HandleGrabbedMaterial =
            handleGrabbedMaterial;
        // Zero handle sizes, together with the flags below, hide the scale handles and the
        // rotation handles on all three axes.
        boundingBox.ScaleHandleSize = 0.0f;
        boundingBox.RotationHandleSize = 0.0f;
        boundingBox.ShowScaleHandles = false;
        boundingBox.ShowRotationHandleForX = false;
        boundingBox.ShowRotationHandleForY = false;
        boundingBox.ShowRotationHandleForZ = false;
        if (!target.GetComponent<NearInteractionTouchableVolume>())
        {
            target.AddComponent<NearInteractionTouchableVolume>();
        }
    }

    public override void StartComponent()
    {
    }

    public override void EndComponent()
    {
    }

    public void Center(List<Transform> obj, Transform target)
    {
        // Sums the world positions and divides by the count, so points at x=0 and x=4 put the
        // target at x=2; the parameter target hides the field of the same name.
        var pos = Vector3.zero;
        foreach (var item in obj)
        {
            pos = pos + item.position;
        }

        target.transform.position = pos / obj.Count;
    }
}
