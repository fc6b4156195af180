/*
 * Component holding only a list of GameObjects, which other code reads.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 设备实体列表：设备拆分与结构认知按此读取设备及其提示
/// </summary>
public class ToolTipInitComponent : MonoBehaviour
{
    public List<GameObject> deviceEntityObj = new List<GameObject>();
}
