/*
 * Slides a yes/no prompt in from the left and, once answered, out to the right. The answer goes to
 * the close callback when the exit slide ends. Buttons stay disabled during both slides, and
 * Escape answers no only while the panel rests in place.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;

public class InducePopup : MonoBehaviour
{
	[SerializeField]
	private RectTransform panel;
	[SerializeField]
	private Button yes;
	[SerializeField]
	private Button no;

	Action<bool> onCloseCallback;

	void Update()
	{
		if (Input.GetKeyUp(KeyCode.Escape))
		{
			OnEscape();
		}
	}

	public void Show(Action<bool> onClose)
	{
		onCloseCallback = onClose;
		yes.interactable = false;
		no.interactable = false;
		gameObject.SetActive(true);
		panel.anchoredPosition = new Vector3(-Screen.width, 0.0f, 0.0f);
		panel.DOAnchorPosX(0.0f, 0.5f).SetEase(Ease.OutBack)
		.OnComplete(() =>
		{
			yes.interactable = true;
			no.interactable = true;
		});
	}

	public void OnClick(bool result)
	{
		yes.interactable = false;
		no.interactable = false;
		Close(result);
	}

	void Close(bool result)
	{
		yes.interactable = false;
		no.interactable = false;
		panel.DOAnchorPosX(Screen.width, 0.5f).SetEase(Ease.InBack)
		.OnComplete(() =>
		{
			gameObject.SetActive(false);
			if (onCloseCallback != null)
			{
				onCloseCallback(result);
				onCloseCallback = null;
			}
		});
		// The button sound plays as the exit slide starts, so Escape closes make the same sound as
		// clicks.
		Alpha.APSound.Play("button");
	}

	void OnEscape()
	{
		if (this.gameObject.activeSelf == false)
		{
			return;
		}
		if (no.interactable == false)
		{
			return;
		}
		if (yes.interactable == false)
		{
			return;
		}
		Close(false);
	}
}
