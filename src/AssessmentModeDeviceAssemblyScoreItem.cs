/*
 * Score-list entry that binds a child text named Content in InitView and then shows whatever
 * string InitData passes; InitData needs that binding to exist first.
 */
using DltFramework;
using TMPro;
using UnityEngine;

[RequireComponent(typeof(ChildBaseWindowGenerateScripts))]
public class AssessmentModeDeviceAssemblyScoreItem : ChildBaseWindow
{
    private TextMeshProUGUI _content;
    public override void Init()
    {
    }

    protected override void InitView()
    {
        BindUi(ref _content, "Content");
    }

    protected override void InitListener()
    {
    }

    public void InitData(string content)
    {
        _content.text = content;
    }
}
