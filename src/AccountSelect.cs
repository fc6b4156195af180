/*
 * Builds a paged account picker for a mixed reality login flow, with one list entry per account,
 * next and previous page buttons, and confirm and return buttons. AddAccountSelectItem creates
 * each entry and files it under page itemIndex / 40. ShowGroup shows one page and hides the rest.
 * OnSelect keeps the chosen account and password in this window. The confirm and return buttons
 * both hide this window, open Login and pass it those values. Init wires the four buttons, and
 * OnViewHide removes the same listeners. InitView has to bind the fields before Init runs, because
 * Init reads them.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using DltFramework;
using UnityEngine.UI;
using Microsoft.MixedReality.Toolkit.UI;

[RequireComponent(typeof(BaseWindowGenerateScripts))]
public class AccountSelect : BaseWindow
{
	/// <summary>
	/// The fields up to AccountSelectItemPre are filled by InitView from child paths. Each button
	/// has a GameObject, an Interactable, a PressableButtonHoloLens2, and a pair of images that are
	/// swapped on focus.
	/// </summary>
	private GameObject _content;
	private Image _sureNoSelect;
	private Image _sureSelect;
	private GameObject _sure;
	private Interactable _sureInteractable;
	private PressableButtonHoloLens2 _surePressableButtonHoloLens2;
	private Image _topPageNoSelect;
	private Image _topPageSelect;
	private Image _downPageNoSelect;
	private Image _downPageSelect;
	private GameObject _topPage;
	private Interactable _topPageInteractable;
	private PressableButtonHoloLens2 _topPagePressableButtonHoloLens2;
	private GameObject _downPage;
	private Interactable _downPageInteractable;
	private PressableButtonHoloLens2 _downPagePressableButtonHoloLens2;
	private Image _returnNoSelect;
	private Image _returnSelect;
	private GameObject _return;
	private Interactable _returnInteractable;
	private PressableButtonHoloLens2 _returnPressableButtonHoloLens2;
	[SerializeField]
	private GameObject AccountSelectItemPre;

	/// <summary>
	/// Every created entry in the order it was added, across all pages. OnSelect and
	/// SetDefaultAccountData use this flat list, not the page groups.
	/// </summary>
	private List<AccountSelectItem> _accountSelectItems = new List<AccountSelectItem>();

	/// <summary>
	/// Maps a page number to the entries on that page. There are 40 entries per page, so entries
	/// with itemIndex 0–39 go under key 0 and 40–79 go under key 1. Count is taken as the number of
	/// pages.
	/// </summary>
	public Dictionary<int, List<AccountSelectItem>> accountSelectItemGroup =
		new Dictionary<int, List<AccountSelectItem>>();

	/// <summary>
	/// Credentials of the selected entry. Confirm and return hand these to Login.
	/// </summary>
	public string account;
	public string password;
	/// <summary>
	/// Page that ShowGroup was last asked for. The page buttons step it by one.
	/// </summary>
	public int currentPageIndex = 0;
	/// <summary>
	/// Each button gets the same handler from two sources: the Interactable's focus and press
	/// receivers (events 0 and 1), and the PressableButtonHoloLens2 pressed and released events.
	/// The page is then drawn for currentPageIndex.
	/// </summary>
	public override void Init()
	{
		//交互绑定事件
		
		_topPageInteractable.InteractableEvents[0].Receiver.As<InteractableOnFocusReceiver>().OnFocusOn
			.AddListener(OnTopPageEnter);
		_topPageInteractable.InteractableEvents[0].Receiver.As<InteractableOnFocusReceiver>().OnFocusOff
			.AddListener(OnTopPageExit);
		_topPageInteractable.InteractableEvents[1].Receiver.As<InteractableOnPressReceiver>().OnPress
			.AddListener(OnTopPagePressed);
		_topPageInteractable.InteractableEvents[1].Receiver.As<InteractableOnPressReceiver>().OnRelease
			.AddListener(OnTopPageRelease);
		_topPagePressableButtonHoloLens2.ButtonPressed.AddListener(OnTopPagePressed);
		_topPagePressableButtonHoloLens2.ButtonReleased.AddListener(OnTopPageRelease);
		
		_downPageInteractable.InteractableEvents[0].Receiver.As<InteractableOnFocusReceiver>().OnFocusOn
			.AddListener(OnDownPageEnter);
		_downPageInteractable.InteractableEvents[0].Receiver.As<InteractableOnFocusReceiver>().OnFocusOff
			.AddListener(OnDownPageExit);
		_downPageInteractable.InteractableEvents[1].Receiver.As<InteractableOnPressReceiver>().OnPress
			.AddListener(OnDownPagePressed);
		_downPageInteractable.InteractableEvents[1].Receiver.As<InteractableOnPressReceiver>().OnRelease
			.AddListener(OnDownPageRelease);
		_downPagePressableButtonHoloLens2.ButtonPressed.AddListener(OnDownPagePressed);
		_downPagePressableButtonHoloLens2.ButtonReleased.AddListener(OnDownPageRelease);
		
		_returnInteractable.InteractableEvents[0].Receiver.As<InteractableOnFocusReceiver>().OnFocusOn
			.AddListener(OnReturnEnter);
		_returnInteractable.InteractableEvents[0].Receiver.As<InteractableOnFocusReceiver>().OnFocusOff
			.AddListener(OnReturnExit);
		_returnInteractable.InteractableEvents[1].Receiver.As<InteractableOnPressReceiver>().OnPress
			.AddListener(OnReturnPressed);
		_returnInteractable.InteractableEvents[1].Receiver.As<InteractableOnPressReceiver>().OnRelease
			.AddListener(OnReturnRelease);
		_returnPressableButtonHoloLens2.ButtonPressed.AddListener(OnReturnPressed);
		_returnPressableButtonHoloLens2.ButtonReleased.AddListener(OnReturnRelease);
		
		_sureInteractable.InteractableEvents[0].Receiver.As<InteractableOnFocusReceiver>().OnFocusOn
			.AddListener(OnSureEnter);
		_sureInteractable.InteractableEvents[0].Receiver.As<InteractableOnFocusReceiver>().OnFocusOff
			.AddListener(OnSureExit);
		_sureInteractable.InteractableEvents[1].Receiver.As<InteractableOnPressReceiver>().OnPress
			.AddListener(OnSurePressed);
		_sureInteractable.InteractableEvents[1].Receiver.As<InteractableOnPressReceiver>().OnRelease
			.AddListener(OnSureRelease);
		_surePressableButtonHoloLens2.ButtonPressed.AddListener(OnSurePressed);
		_surePressableButtonHoloLens2.ButtonReleased.AddListener(OnSureRelease);
		
		ShowGroup(currentPageIndex);
	}

	#region 事件

	void OnTopPageEnter()
	{
		// On focus, the highlighted image is shown and the plain one hidden. The Exit handlers
		// reverse this, and the other three buttons follow the same pattern.
		DisPlayObj(true, _topPageSelect);
		DisPlayObj(false, _topPageNoSelect);
	}
	
	void OnTopPageExit()
	{
		DisPlayObj(false, _topPageSelect);
		DisPlayObj(true, _topPageNoSelect);
	}
	
	void OnTopPagePressed()
	{
		// Pressing only plays a sound. The action itself waits for the release.
		ListenerFrameComponent.Instance.buttonAudioSceneComponent.PlayButtonPressAudio();
	}

	async void OnTopPageRelease()
	{
		// The release is ignored unless the button is still being touched or still has focus, so
		// letting go after moving away does nothing.
		if (!_topPagePressableButtonHoloLens2.IsTouching && !_topPageInteractable.HasFocus)
			return;
		
		ListenerFrameComponent.Instance.buttonAudioSceneComponent.PlayButtonUnpressAudio();
		// Moves back one page. ShowGroup handles clamping and button visibility.
		ShowGroup(currentPageIndex - 1);
	}
	
	void OnDownPageEnter()
	{
		DisPlayObj(true, _downPageSelect);
		DisPlayObj(false, _downPageNoSelect);
	}
	
	void OnDownPageExit()
	{
		DisPlayObj(false, _downPageSelect);
		DisPlayObj(true, _downPageNoSelect);
	}
	
	void OnDownPagePressed()
	{
		ListenerFrameComponent.Instance.buttonAudioSceneComponent.PlayButtonPressAudio();
	}
	
	async void OnDownPageRelease()
	{
		if (!_downPagePressableButtonHoloLens2.IsTouching && !_downPageInteractable.HasFocus)
			return;
		
		ListenerFrameComponent.Instance.buttonAudioSceneComponent.PlayButtonUnpressAudio();
		// Moves forward one page. Past the last page, ShowGroup clamps the index and returns
		// without changing what is shown.
		ShowGroup(currentPageIndex + 1);
	}
	
	void OnReturnEnter()
	{
		DisPlayObj(true, _returnSelect);
		DisPlayObj(false, _returnNoSelect);
	}
	
	void OnReturnExit()
	{
		DisPlayObj(false, _returnSelect);
		DisPlayObj(true, _returnNoSelect);
	}
	
	void OnReturnPressed()
	{
		ListenerFrameComponent.Instance.buttonAudioSceneComponent.PlayButtonPressAudio();
	}

	async void OnReturnRelease()
	{
		if (!_returnPressableButtonHoloLens2.IsTouching && !_returnInteractable.HasFocus)
			return;
		
		ListenerFrameComponent.Instance.buttonAudioSceneComponent.PlayButtonUnpressAudio();
		// Waits 245 ms after the release sound before switching to the Login window.
		await UniTask.Delay(TimeSpan.FromMilliseconds(245));
		HideThisView();
		ShowView(typeof(Login));
		// Passes the selected credentials to Login. These are the ones from the last OnSelect or
		// SetDefaultAccountData, or the field values if neither has run.
		ListenerFrameComponent.Instance.login.SetAccountData(account, password);
	}
	
	void OnSureEnter()
	{
		DisPlayObj(true, _sureSelect);
		DisPlayObj(false, _sureNoSelect);
	}
	
	void OnSureExit()
	{
		DisPlayObj(false, _sureSelect);
		DisPlayObj(true, _sureNoSelect);
	}
	
	void OnSurePressed()
	{
		ListenerFrameComponent.Instance.buttonAudioSceneComponent.PlayButtonPressAudio();
	}

	async void OnSureRelease()
	{
		if (!_surePressableButtonHoloLens2.IsTouching && !_sureInteractable.HasFocus)
			return;
		
		ListenerFrameComponent.Instance.buttonAudioSceneComponent.PlayButtonUnpressAudio();
		// Same steps as OnReturnRelease: a delay, then a switch to Login carrying the selected
		// credentials.
		await UniTask.Delay(TimeSpan.FromMilliseconds(245));
		HideThisView();
		ShowView(typeof(Login));
		ListenerFrameComponent.Instance.login.SetAccountData(account, password);
	}
	#endregion

	#region ListenerEvent

	[AddListenerEvent]
	private void AddAccountSelectItem(int itemIndex,string account, string password, string name)
	{
		// Integer division groups entries by 40. For example, itemIndex 85 gives page 2, and the
		// page's list is created the first time it is needed.
		var page = (itemIndex / 40);
		if (!accountSelectItemGroup.ContainsKey(page))
		{
			accountSelectItemGroup.Add(page, new List<AccountSelectItem>());
		}
		
		// The new entry is parented under the scroll view content. ViewStartInit runs before
		// itemIndex and InitData are set on it.
		var go = UnityEngine.Object.Instantiate(AccountSelectItemPre,_content.transform);
		var accountSelectItem = go.GetComponent<AccountSelectItem>();
		accountSelectItem.ViewStartInit();
		accountSelectItem.itemIndex = itemIndex;
		accountSelectItem.InitData(account, password, name);
		
		_accountSelectItems.Add(accountSelectItem);
		accountSelectItemGroup[page].Add(accountSelectItem);
	}

	[AddListenerEvent]
	private void ShowGroup(int groupIndex)
	{
		// The requested index is stored first, then corrected below if it is out of range.
		currentPageIndex = groupIndex;
		// With zero or one page there is nothing to page through, so both page buttons and their
		// images are hidden.
		if (accountSelectItemGroup.Count <= 1)
		{
			currentPageIndex = 0;
			DisPlayObj(false, _downPage,_downPageSelect.gameObject,_downPageNoSelect.gameObject, 
				_topPage,_topPageSelect.gameObject,_topPageNoSelect.gameObject);
		}
		else
		{
			// A request past the last page resets the index to the last page and returns early, so
			// the page on screen and the button states stay as they were.
			if (currentPageIndex > accountSelectItemGroup.Count - 1)
			{
				//限制最后一页
				currentPageIndex = accountSelectItemGroup.Count - 1;
				return;
			}

			// On the first page only the next button shows. On the last page only the previous
			// button shows. On any page in between, both show.
			if (groupIndex == 0)
			{
				DisPlayObj(false, _topPage,_topPageSelect.gameObject,_topPageNoSelect.gameObject);
				DisPlayObj(true, _downPage,_downPageSelect.gameObject,_downPageNoSelect.gameObject);
			}
			else if(groupIndex == accountSelectItemGroup.Count - 1)
			{
				DisPlayObj(false, _downPage,_downPageSelect.gameObject,_downPageNoSelect.gameObject);
				DisPlayObj(true, _topPage,_topPageSelect.gameObject,_topPageNoSelect.gameObject);
			}
			else
			{
				DisPlayObj(true, _topPage,_topPageSelect.gameObject,_topPageNoSelect.gameObject, 
					_downPage,_downPageSelect.gameObject,_downPageNoSelect.gameObject);
			}
		}
		
		// The entries whose page key equals groupIndex are shown and every other page's entries
		// are hidden. An index with no key hides them all.
		foreach (KeyValuePair<int, List<AccountSelectItem>> item in accountSelectItemGroup)
		{
			if (groupIndex != item.Key)
			{
				foreach (var asi in item.Value)
				{
					asi.Hide();
				}
			}
			else
			{
				foreach (var asi in item.Value)
				{
					asi.Show();
				}
			}
		}
	}
	#endregion
	
	protected override void InitView()
	{
		// The paths are relative to this window. "Sure", "TopPage", "DownPage" and "Return" are
		// each bound three times, as a GameObject, an Interactable and a PressableButtonHoloLens2.
		BindUi( ref _content, "Scroll View/Viewport/Content");
		this.BindUi<Image>(ref _sureNoSelect, "SureNoSelect");
		this.BindUi<Image>(ref _sureSelect, "SureSelect");
		BindUi( ref _sure, "Sure");
		this.BindUi<Interactable>(ref _sureInteractable, "Sure");
		this.BindUi<PressableButtonHoloLens2>(ref _surePressableButtonHoloLens2, "Sure");
		this.BindUi<Image>(ref _topPageNoSelect, "TopPageNoSelect");
		this.BindUi<Image>(ref _topPageSelect, "TopPageSelect");
		this.BindUi<Image>(ref _downPageNoSelect, "DownPageNoSelect");
		this.BindUi<Image>(ref _downPageSelect, "DownPageSelect");
		BindUi( ref _topPage, "TopPage");
		this.BindUi<Interactable>(ref _topPageInteractable, "TopPage");
		this.BindUi<PressableButtonHoloLens2>(ref _topPagePressableButtonHoloLens2, "TopPage");
		BindUi( ref _downPage, "DownPage");
		this.BindUi<Interactable>(ref _downPageInteractable, "DownPage");
		this.BindUi<PressableButtonHoloLens2>(ref _downPagePressableButtonHoloLens2, "DownPage");
		this.BindUi<Image>(ref _returnNoSelect, "ReturnNoSelect");
		this.BindUi<Image>(ref _returnSelect, "ReturnSelect");
		BindUi( ref _return, "Return");
		this.BindUi<Interactable>(ref _returnInteractable, "Return");
		this.BindUi<PressableButtonHoloLens2>(ref _returnPressableButtonHoloLens2, "Return");
	}

	protected override void InitListener()
	{
	}

	#region ListenerEvent
	[AddListenerEvent]
	private void OnSelect(int index, string account,string password)
	{

		foreach (var accountSelectItem in _accountSelectItems)
		{
			if (accountSelectItem.itemIndex == index)
			{
				accountSelectItem.OnSelect();
			}
			else
			{
				accountSelectItem.OnUnSelect();
			}
		}
		this.account = account;
		this.password = password;
	}
	
	[AddListenerEvent]
	private void SetDefaultAccountData()
	{
		account = _accountSelectItems[0].account;
		password = _accountSelectItems[0].password;
		ListenerFrameComponent.Instance.login.SetAccountData(account, password);
	}
	#endregion

	/// <summary>
	/// Mirrors Init: each listener added there is removed here, from both the Interactable
	/// receivers and the HoloLens2 button events.
	/// </summary>
	public override void OnViewHide()
	{
		base.OnViewHide();

		_sureInteractable.InteractableEvents[0].Receiver.As<InteractableOnFocusReceiver>().OnFocusOn
			.RemoveListener(OnSureEnter);
		_sureInteractable.InteractableEvents[0].Receiver.As<InteractableOnFocusReceiver>().OnFocusOff
			.RemoveListener(OnSureExit);
		_sureInteractable.InteractableEvents[1].Receiver.As<InteractableOnPressReceiver>().OnPress
			.RemoveListener(OnSurePressed);
		_sureInteractable.InteractableEvents[1].Receiver.As<InteractableOnPressReceiver>().OnRelease
			.RemoveListener(OnSureRelease);
		
		_surePressableButtonHoloLens2.ButtonPressed.RemoveListener(OnSurePressed);
		_surePressableButtonHoloLens2.ButtonReleased.RemoveListener(OnSureRelease);
		
		
		_topPageInteractable.InteractableEvents[0].Receiver.As<InteractableOnFocusReceiver>().OnFocusOn
			.RemoveListener(OnTopPageEnter);
		_topPageInteractable.InteractableEvents[0].Receiver.As<InteractableOnFocusReceiver>().OnFocusOff
			.RemoveListener(OnTopPageExit);
		_topPageInteractable.InteractableEvents[1].Receiver.As<InteractableOnPressReceiver>().OnPress
			.RemoveListener(OnTopPagePressed);
		_topPageInteractable.InteractableEvents[1].Receiver.As<InteractableOnPressReceiver>().OnRelease
			.RemoveListener(OnTopPageRelease);
		_topPagePressableButtonHoloLens2.ButtonPressed.RemoveListener(OnTopPagePressed);
		_topPagePressableButtonHoloLens2.ButtonReleased.RemoveListener(OnTopPageRelease);
		
		
		
		_returnInteractable.InteractableEvents[0].Receiver.As<InteractableOnFocusReceiver>().OnFocusOn
			.RemoveListener(OnReturnEnter);
		_returnInteractable.InteractableEvents[0].Receiver.As<InteractableOnFocusReceiver>().OnFocusOff
			.RemoveListener(OnReturnExit);
		_returnInteractable.InteractableEvents[1].Receiver.As<InteractableOnPressReceiver>().OnPress
			.RemoveListener(OnReturnPressed);
		_returnInteractable.InteractableEvents[1].Receiver.As<InteractableOnPressReceiver>().OnRelease
			.RemoveListener(OnReturnRelease);
		
		_returnPressableButtonHoloLens2.ButtonPressed.RemoveListener(OnReturnPressed);
		_returnPressableButtonHoloLens2.ButtonReleased.RemoveListener(OnReturnRelease);
		
		_downPageInteractable.InteractableEvents[0].Receiver.As<InteractableOnFocusReceiver>().OnFocusOn
			.RemoveListener(OnDownPageEnter);
		_downPageInteractable.InteractableEvents[0].Receiver.As<InteractableOnFocusReceiver>().OnFocusOff
			.RemoveListener(OnDownPageExit);
		_downPageInteractable.InteractableEvents[1].Receiver.As<InteractableOnPressReceiver>().OnPress
			.RemoveListener(OnDownPagePressed);
		_downPageInteractable.InteractableEvents[1].Receiver.As<InteractableOnPressReceiver>().OnRelease
			.RemoveListener(OnDownPageRelease);
		_downPagePressableButtonHoloLens2.ButtonPressed.RemoveListener(OnDownPagePressed);
		_downPagePressableButtonHoloLens2.ButtonReleased.RemoveListener(OnDownPageRelease);
	}
}
