/*
 * Runs the list popup. A ListPopup event whose data is ListPopupContent loads the item names into
 * the view and asks the popup system to show this popup type. WillShow and DidHide events for this
 * type turn the frame on and off. When an item is picked, the content's callback gets its index, a
 * button sound plays and dismissal is requested.
 */
using strange.extensions.dispatcher.eventdispatcher.api;
using strange.extensions.mediation.impl;
using Shell;
using Zennolia;

/// Provides a simple list popup with several selectable buttons.
public class ListPopupController : EventMediator {
    public const PopupType kPopupType = PopupType.ListPopup;

    [Inject]
    public ListPopupView view { get; set; }

    /// <summary>
    /// Holds the content last passed to Show; OnDidSelectItem reads its callback, so a selection
    /// always reports to the most recently shown content.
    /// </summary>
    protected ListPopupContent _content;

	public override void OnRegister() {
		dispatcher.AddListener(PopupType.ListPopup, Show);
        dispatcher.AddListener(PopupEvent.WillShow, OnWillShow);
        dispatcher.AddListener(PopupEvent.DidHide, OnDidHide);
        view.onDidSelectItem += OnDidSelectItem;

        // The frame starts hidden and stays so until the popup system reports WillShow for this
        // type.
        ShowFrame(false);
    }

    public override void OnRemove() {
		dispatcher.RemoveListener(PopupType.ListPopup, Show);
        dispatcher.RemoveListener(PopupEvent.WillShow, OnWillShow);
        dispatcher.RemoveListener(PopupEvent.DidHide, OnDidHide);
        view.onDidSelectItem -= OnDidSelectItem;
    }

    protected virtual void OnDismiss() {
        dispatcher.Dispatch(PopupRequest.Dismiss, PopupType.ListPopup);
    }
	
	protected virtual void Show(IEvent evt) {
        // Events whose data is not ListPopupContent are ignored, and then no show request is sent.
        var content = evt.data as ListPopupContent;
        if (content != null) {
            InitContent(content);
            dispatcher.Dispatch(PopupRequest.Show, new PopupRequestContext(PopupType.ListPopup));
        }
    }

    protected virtual void OnWillShow(IEvent evt) {
        // WillShow and DidHide are broadcast for every popup type, so only this popup's own type
        // may toggle the frame.
        var popupType = (PopupType) evt.data;
        if (popupType == PopupType.ListPopup) {
            ShowFrame(true);
        }
    }

    protected virtual void OnDidHide(IEvent evt) {
        var popupType = (PopupType) evt.data;
        if (popupType == PopupType.ListPopup) {
            ShowFrame(false);
        }
    }

    protected virtual void ShowFrame(bool show) {
        view.frame.SetActive(show);
    }

    protected virtual void InitContent(ListPopupContent content) {
        _content = content;

        view.SetItems(_content.itemNames);
    }

    protected virtual void OnDidSelectItem(int index) {
        // The callback is optional; the sound and dismissal happen either way.
        if (_content.cbDidSelectItem != null) {
            _content.cbDidSelectItem(index);
        }

        dispatcher.Dispatch(ShellEvent.SoundEvent, SoundEvent.Button);
        OnDismiss();
    }
}
