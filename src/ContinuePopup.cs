/*
 * Slides a continue prompt in from the left and out to the right, and reports the player's choice
 * through a close callback after the exit slide. Choosing yes first tries to show a video through
 * the ad manager. A finished video, or no video being available, continues. An unfinished video
 * re-enables the buttons so the player can choose again. Escape acts as no once the panel is fully
 * in.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;

public class ContinuePopup : MonoBehaviour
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
        // Starts one screen width off to the left; the OutBack ease overshoots slightly before
        // settling at x 0.
        panel.anchoredPosition = new Vector3(-Screen.width, 0.0f, 0.0f);
        panel.DOAnchorPosX(0.0f, 0.5f).SetEase(Ease.OutBack)
        .OnComplete(() =>
        {
            yes.interactable = true;
            no.interactable = true;
        });
    }

    public void OnClickYes()
    {
        // Buttons stay disabled while the video plays, so a second tap cannot start another video.
        yes.interactable = false;
        no.interactable = false;

        if (PriveLio.Context.AdManager.IsPossibleToShowVideo() == true)
        {
            PriveLio.Context.AdManager.ShowVideo("continue", (bool complete) =>
            {
                if (complete)
                {
                    Close(true);
                }
                else
                {
                    yes.interactable = true;
                    no.interactable = true;
                }
            });
        }
        else
        {
            Close(true);
        }
        // The button sound plays right away, before any video result arrives.
        Alpha.APSound.Play("button");
    }

    public void OnClickNo()
    {
        yes.interactable = false;
        no.interactable = false;
        Close(false);
        Alpha.APSound.Play("button");
    }

    void Close(bool result)
    {
        yes.interactable = false;
        no.interactable = false;
        // Slides off by one screen width to the right; the object is deactivated and the callback
        // runs only when that slide ends.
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
