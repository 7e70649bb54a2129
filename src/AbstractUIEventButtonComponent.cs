/*
 * Base for visual reactions to a UIEventButton. Awake finds the nearest such button on this object
 * or its ancestors and hooks the three virtual handlers to its press, select and deselect
 * delegates. OnDestroy removes them again.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public abstract class AbstractUIEventButtonComponent : MonoBehaviour
{
	protected UIEventButton _button;

	protected abstract void Init();

	void Awake()
	{
		_button = GetComponentInParent<UIEventButton>();

		if (_button)
		{
			_button.OnPressed += OnPressed;
			_button.OnSelected += OnSelected;
			_button.OnDeselected += OnDeselected;
		}

		// Init runs even when no button was found, so subclasses can always cache their components
		// here.
		Init();
	}

	protected virtual void OnPressed()
	{
	}

	protected virtual void OnSelected()
	{
	}

	protected virtual void OnDeselected()
	{
	}

	private void OnDestroy()
	{
		if (_button)
		{
			_button.OnPressed -= OnPressed;
			_button.OnSelected -= OnSelected;
			_button.OnDeselected -= OnDeselected;
		}
	}
}
