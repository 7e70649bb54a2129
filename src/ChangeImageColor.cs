/*
 * Tints the Image on this object with a chosen color while the parent UIEventButton is selected.
 * On deselect it restores the color captured in Init, during Awake.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class ChangeImageColor : AbstractUIEventButtonComponent
{
	[SerializeField]
	private Color _onSelectedColor = Color.white;

	private Image _image;
	private Color _initialColor;

	protected override void Init()
	{
		_image = GetComponent<Image>();
		_initialColor = _image.color;
	}

	protected override void OnSelected()
	{
		_image.color = _onSelectedColor;
	}

	protected override void OnDeselected()
	{
		_image.color = _initialColor;
	}
}
