/*
 * Slides a yes/no confirmation panel up into the position of a given board area. Answering runs
 * the click callback at once and the close callback only after the panel has slid back down. Show
 * stores the board's anchored position, and Hide later uses it as the reference for the exit
 * slide. Every tween carries this component's instance ID, so Show and Hide kill any slide that is
 * still running before they start their own. Escape counts as "no" only while the panel is fully
 * shown.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public class ConfirmPopup : MonoBehaviour
{
    [SerializeField]
    private Text description;
    [SerializeField]
    private Button no;
    [SerializeField]
    private Button yes;

    RectTransform rt;

    public RectTransform RT
    {
        get
        {
            if (rt == null)
            {
                rt = GetComponent<RectTransform>();
            }
            return rt;
        }
    }

    Action<bool> onClickCallback;
    Action<bool> onCloseCallback;
    /// <summary>
    /// Anchored position of the board area from the last Show; both the entry and exit slides are
    /// measured from it.
    /// </summary>
    Vector2 AP;

    void Update()
    {
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            OnEscape();
        }
    }

    public void Show(RectTransform boardArea, string message, Action<bool> onClick, Action<bool> onClose)
    {
        gameObject.SetActive(true);
        DOTween.Kill(GetInstanceID());
        onClickCallback = onClick;
        onCloseCallback = onClose;

        description.text = message;

        AP = boardArea.anchoredPosition;
        // Starts one panel height below the board. For example, board y 100 and height 300 give
        // -200, and the tween then adds the height to end at 100.
        RT.anchoredPosition = AP + Vector2.down * RT.sizeDelta.y;
        // Buttons stay disabled until the slide-up finishes, which also keeps Escape inactive
        // during it.
        no.interactable = false;
        yes.interactable = false;

        Sequence seq = DOTween.Sequence().SetId(GetInstanceID());
        seq.Append(RT.DOAnchorPosY(RT.anchoredPosition.y + RT.sizeDelta.y, 0.5f))
        .OnComplete(() =>
        {
            no.interactable = true;
            yes.interactable = true;
        });
    }

    public void OnClick(bool result)
    {
        Close(result);
    }

    void Hide(bool result)
    {
        DOTween.Kill(GetInstanceID());
        // Slides to one height below the board, the same place Show started from.
        RT.DOAnchorPosY(AP.y - RT.sizeDelta.y, 0.5f).SetId(GetInstanceID())
        .OnComplete(() =>
        {
            gameObject.SetActive(false);
            if (onCloseCallback != null)
            {
                onCloseCallback(result);
            }
            // Both callbacks are cleared only after the slide-down; a Show made during that slide
            // kills it, so the new callbacks stay.
            onClickCallback = null;
            onCloseCallback = null;
        });
    }

    void Close(bool result)
    {
        no.interactable = false;
        yes.interactable = false;
        // The click callback runs before the slide-down starts, while the close callback waits for
        // the slide to finish.
        if (onClickCallback != null)
        {
            onClickCallback(result);
        }
        Hide(result);
    }

    void OnEscape()
    {
        if (this.gameObject.activeSelf == false)
        {
            return;
        }
        // Both buttons are enabled only between a finished slide-in and the start of a close, so
        // Escape is ignored during either animation.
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
