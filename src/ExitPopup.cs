/*
 * Slides an exit confirmation in from the left. After the player answers, it slides out to the
 * right before passing the answer to the close callback. Escape answers no once the entry slide
 * has finished.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;

public class ExitPopup : MonoBehaviour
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

    public void OnClick(bool confirm)
    {
        Close(confirm);
    }

    /// <summary>
    /// Close plays the button sound itself, so an Escape close sounds the same as a button press.
    /// </summary>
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
        Alpha.APSound.Play("button");
    }

    void OnEscape()
    {
        if (this.gameObject.activeSelf == false)
        {
            return;
        }
        // Both buttons become interactable only when the entry slide ends and are disabled as
        // Close starts, so Escape is ignored while either slide runs.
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
