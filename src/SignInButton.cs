/*
 * Button whose press only replaces its label with a sign-in failure message. Awake takes that
 * label from this object.
 */
using TMPro;
using UnityEngine;

public class SignInButton : UIButton
{
	[SerializeField]
	private TMP_Text _text;

	protected override void Awake()
	{
		base.Awake();
		_text = GetComponent<TMP_Text>();
	}

	public override void OnButtonPress()
	{
		_text.text = "Failed to init GDK, defines are not correctly setup";
	}

}
