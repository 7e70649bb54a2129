/*
 * Button whose click raises OnConfirm only after it has been selected and has settled. Selecting
 * starts SelectNextFrame, which waits until the press is released plus a physics step and a frame,
 * then marks the button selected and raises OnSelected. Deselecting clears that mark and stops the
 * wait.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SelectConfirmButton : Button
{
	public delegate void OnConfirmEvent();
	public delegate void OnSelectedEvent(SelectConfirmButton button);

	public OnConfirmEvent OnConfirm;
	public OnSelectedEvent OnSelected;

	protected bool _selected;
	protected Coroutine _selectRoutine;

	protected override void Awake() {
		onClick.AddListener(OnButtonPress);
	}

	public override void OnDeselect(BaseEventData eventData) {
		base.OnDeselect(eventData);
		_selected = false;
		if (_selectRoutine != null) { StopCoroutine(_selectRoutine); }
	}

	/// <summary>
	/// Stopping any earlier routine keeps only one wait running per selection.
	/// </summary>
	public override void OnSelect(BaseEventData eventData) {
		base.OnSelect(eventData);
		if (_selectRoutine != null) { StopCoroutine(_selectRoutine); }
		_selectRoutine = StartCoroutine(SelectNextFrame());
	}

	/// <summary>
	/// Waiting out IsPressed means the click that selected the button still finds _selected false,
	/// so only a later click confirms.
	/// </summary>
	protected IEnumerator SelectNextFrame() {
		yield return new WaitForFixedUpdate();
		yield return null;
		yield return new WaitWhile(() => IsPressed());
		yield return new WaitForFixedUpdate();
		yield return null;
		_selected = true;
		OnSelected?.Invoke(this);
	}

	protected void OnButtonPress() {
		if (_selected) { OnConfirm?.Invoke(); }
	}
}
