/*
 * Sets the TMP_Text color to a chosen color while the parent UIEventButton is selected, and back
 * to the color it had at Awake on deselect.
 */
using TMPro;
using UnityEngine;

[RequireComponent(typeof(TMP_Text))]
public class ChangeTextColor : AbstractUIEventButtonComponent
{
	[SerializeField]
	private Color _onSelectedColor = Color.white;

	private TMP_Text _text;
	private Color _initialColor;

	protected override void Init()
	{
		_text = GetComponent<TMP_Text>();
		_initialColor = _text.color;
	}

	protected override void OnSelected()
	{
		_text.color = _onSelectedColor;
	}

	protected override void OnDeselected()
	{
		_text.color = _initialColor;
	}
}
