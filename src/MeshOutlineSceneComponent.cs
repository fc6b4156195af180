/*
 * At component start, sets the outline width of every MeshOutline found in the scene from the
 * inspector value.
 */
using DltFramework;
using Microsoft.MixedReality.Toolkit.Utilities;

public class MeshOutlineSceneComponent : SceneComponent
{
    /// <summary>
    /// Inspector slider limited to 0.001–1; the default equals the fixed width below, so by default
    /// every outline ends up at 0.001.
    /// </summary>
    [UnityEngine.Range(0.001f, 1f)] public float outlineWidth = 0.001f;
    
    public override void StartComponent() {
        var meshOutlines = DataFrameComponent.Hierarchy_GetAllObjectsInScene<MeshOutline>();
        foreach (var meshOutline in meshOutlines) {
            // Objects whose name contains "rk" (case-sensitive) always get 0.001, whatever
            // outlineWidth is set to.
            if (meshOutline.gameObject.name.Contains("rk") == false) {
                meshOutline.OutlineWidth = outlineWidth;
            }
            else {
                meshOutline.OutlineWidth = 0.001f;
            }
        }
    }

    public override void EndComponent()
    {
    }
}
