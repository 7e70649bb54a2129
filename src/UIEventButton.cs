/*
 * Exposes press, select and deselect as public delegates for AbstractUIEventButtonComponent
 * subclasses to hook. The event system calls OnSelect and OnDeselect, and a delegate without
 * subscribers is skipped.
 */
using UnityEngine.EventSystems;

public class UIEventButton : UIButton, ISelectHandler, IEventSystemHandler, IDeselectHandler
{
	public delegate void UIEventDelegate();

	public UIEventDelegate OnPressed;

	public UIEventDelegate OnSelected;

	public UIEventDelegate OnDeselected;

	public override void OnButtonPress()
	{
		OnPressed?.Invoke();
	}

	public void OnSelect(BaseEventData eventData)
	{
		OnSelected?.Invoke();
	}

	public void OnDeselect(BaseEventData eventData)
	{
		OnDeselected?.Invoke();
	}
}
