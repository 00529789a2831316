/*
 * Full-screen panel that shows which buildings the player has unlocked. Show stores a close
 * callback, activates the panel and toggles each entry from BuildingRecord; the close button and
 * Escape both hide the panel and run that callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Alpha;

public class BuildingPopup : MonoBehaviour 
{
	#region Methods (Unity)

    void Update()
    {
        if(Input.GetKeyUp(KeyCode.Escape))
        {
            OnEscape();
        }
    }

    void OnEnable()
    {
        // Keeps the scroll area above the banner each time the panel opens.
        SRT.offsetMin = new Vector2(0f, UIManager.BannerHeight);
    }

	#endregion

	[SerializeField]
    private ScrollRect scrollRect;
    [SerializeField]
    private RectTransform content;
    [SerializeField]
    private GameObject[] buildings;

    private Action onCloseCallback;
    private RectTransform scrollRT;

    #region Properties

    /// <summary>
    /// Looks up the scroll view's RectTransform once and caches it.
    /// </summary>
    protected RectTransform SRT
    {
        get
        {
            if(scrollRT == null)
            {
                scrollRT = scrollRect.GetComponent<RectTransform>();
            }
            return scrollRT;
        }
    }
    #endregion

    public void Show(Action onClose)
	{
        onCloseCallback = onClose;

		gameObject.SetActive(true);

		// The buildings array needs at least as many entries as there are records.
		for(int i = 0; i < BuildingRecord.Records.Count; i++)
		{
            buildings[i].SetActive(BuildingRecord.Records[i]);
		}
	}

    public void OnClickClose()
    {
        APSound.Play("button");

        Close();
    }

    private void Close()
    {
        gameObject.SetActive(false);

        if(onCloseCallback != null)
        {
            onCloseCallback();
        }
    }

    private void OnEscape()
    {
        // Escape is ignored while the panel is hidden.
        if(!gameObject.activeSelf)
        {
            return;
        }
        Close();
    }
}
