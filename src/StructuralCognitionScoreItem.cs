/*
 * A child row of the score screen holding one text field, bound from "Content" in InitView.
 * InitData(string) replaces that text, for example with a score value.
 */
using DltFramework;
using Microsoft.MixedReality.Toolkit.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ChildBaseWindowGenerateScripts))]
public class StructuralCognitionScoreItem : ChildBaseWindow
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
