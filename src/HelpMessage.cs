/*
 * Shows queued help messages one at a time on a text element. Each message fades in over half a
 * second, stays for Duration seconds and fades out. Once the queue is empty, the object
 * deactivates itself. Messages that are already queued or currently showing are ignored.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class HelpMessage : MonoBehaviour
{
    [SerializeField]
    Text text;

    /// <summary>
    /// Static, so one change affects every instance; each message takes Duration plus one second in
    /// all.
    /// </summary>
    public static float Duration = 4.0f;

    bool isDisplaying = false;
    List<string> messages = new List<string>();

    RectTransform RT { get; set; }

    void Awake()
    {
        RT = GetComponent<RectTransform>();
    }

    void OnEnable()
    {
        // Deactivation stops the running coroutine, so re-enabling resumes with whatever is still
        // queued. The message that was showing had already been removed and is not shown again.
        if (messages.Count > 0 && !isDisplaying)
        {
            isDisplaying = true;
            StartCoroutine(CoMessage());
        }
    }

    void OnDisable()
    {
        isDisplaying = false;
        text.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
    }

    public void ShowMessage(string message)
    {
        if (messages.Contains(message))
        {
            return;
        }
        // Queued text keeps the literal backslash-n pair, while the displayed text has it
        // converted to a newline, so the comparison converts first.
        if (isDisplaying && text.text == message.Replace(@"\n", "\n"))
        {
            return;
        }
        messages.Add(message);
        if (!isDisplaying)
        {
            // The flag is set before SetActive, so the OnEnable triggered by activation does not
            // start a second coroutine.
            isDisplaying = true;
            gameObject.SetActive(true);
            StartCoroutine(CoMessage());
        }
    }

    IEnumerator CoMessage()
    {
        Color outColor = new Color(1.0f, 1.0f, 1.0f, 0.0f);
        text.color = outColor;

        while (messages.Count > 0)
        {
            text.text = messages[0].Replace(@"\n", "\n");
            messages.RemoveAt(0);

            var seq = DOTween.Sequence();
            seq.Append(text.DOColor(Color.white, 0.5f).SetEase(Ease.InOutQuad));
            seq.AppendInterval(Duration);
            seq.Append(text.DOColor(outColor, 0.5f).SetEase(Ease.InOutQuad));
            yield return seq.WaitForCompletion();
        }
        gameObject.SetActive(false);
        isDisplaying = false;
    }
}
