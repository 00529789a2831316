/*
 * Loads the Play scene in the background behind a progress bar that takes at least three seconds
 * to fill. It then preloads sounds and pooled objects before letting the scene activate.
 */
using System.Collections;
using Alpha;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Loading : MonoBehaviour
{
    [SerializeField]
    Image logoLine;

    IEnumerator Start()
    {
        Handheld.SetActivityIndicatorStyle(AndroidActivityIndicatorStyle.Large);
        Handheld.StartActivityIndicator();

        logoLine.rectTransform.localScale = new Vector2(0.0f, 1.0f);

        float time = 0.0f;
        AsyncOperation async = SceneManager.LoadSceneAsync("Play");

        // Holding activation keeps the scene from switching in before the preloading below has
        // run; while activation is held, Unity reports progress only up to 0.9.
        async.allowSceneActivation = false;

        while (async.progress < 0.9f || time < 3.0f)
        {
            time += Time.deltaTime;
            // The bar shows the smaller of load progress and elapsed time over three seconds; for
            // example, progress 0.9 at 1.5 s gives 0.5.
            logoLine.rectTransform.localScale = new Vector2(Mathf.Min(async.progress , time / 3.0f), 1.0f);
            yield return null;
        }

        APSound.PreloadClip("bgm", "build_lv10", "button", "gameover", "intro", "landmark", "merge", "item", "merge_100",
            "appear_landmark", "alert", "destroy", "fireworks", "fireworks_small",
            "upgrade_0", "upgrade_1", "upgrade_2", "upgrade_3", "upgrade_4", "upgrade_5",
            "upgrade_6", "upgrade_7", "upgrade_8", "upgrade_9", "upgrade_10", "upgrade_11");
        APPool.WarmUp("Cell", 25);
        APPool.WarmUp("Tile", 25);

        logoLine.rectTransform.localScale = Vector2.one;
        async.allowSceneActivation = true;
    }
}
