/*
 * One clickable account entry in the picker. It holds an account, a password and a display name,
 * and reports clicks to the picker window, which then calls OnSelect or OnUnSelect to swap its
 * highlight. Hide and Show toggle the whole entry for paging.
 */
using UnityEngine;
using System;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using DltFramework;
using TMPro;
using UnityEngine.UI;
using Microsoft.MixedReality.Toolkit.UI;

[RequireComponent(typeof(ChildBaseWindowGenerateScripts))]
public class AccountSelectItem : ChildBaseWindow
{
	private Image _unSelect;
	private Image _select;
	private TextMeshProUGUI _content;
	private GameObject _action;
	private Interactable _actionInteractable;
	public string account;
	public string password;
	public override void Init()
	{
	}

	#region 事件

	void OnAction()
	{
		ListenerFrameComponent.Instance.buttonAudioSceneComponent.PlayButtonPressAudio();
		// Sends this entry's itemIndex and credentials to the picker, which highlights this entry
		// and unhighlights the others.
		ListenerFrameComponent.Instance.accountSelect.OnSelect(itemIndex,account,password);
	}
	
	#endregion

	#region ListenerEvent

	#endregion
	protected override void InitView()
	{
		this.BindUi<Image>(ref _unSelect, "UnSelect");
		this.BindUi<Image>(ref _select, "Select");
		this.BindUi<TextMeshProUGUI>(ref _content, "Content");
		BindUi( ref _action, "Action");
		this.BindUi<Interactable>(ref _actionInteractable, "Action");
	}

	protected override void InitListener()
	{
		// Clicks come only through the Interactable's OnClick.
		_actionInteractable.OnClick.AddListener(OnAction);
	}

	/// <summary>
	/// The name is only displayed. The account and password are kept for OnAction to pass on.
	/// </summary>
	public void InitData(string account,string password,string name)
	{
		this.account = account;
		this.password = password;
		_content.text = name;
	}

	public override void OnSelect()
	{
		base.OnSelect();
		DisPlayObj(true, _select);
		DisPlayObj(false, _unSelect);
	}
	public override void OnUnSelect()
	{
		base.OnUnSelect();
		DisPlayObj(false, _select);
		DisPlayObj(true, _unSelect);
	}

	public void Hide()
	{
		// Deactivates the whole entry, which is how the picker hides entries from other pages.
		gameObject.SetActive(false);
	}
	
	public void Show()
	{
		gameObject.SetActive(true);
	}
}
