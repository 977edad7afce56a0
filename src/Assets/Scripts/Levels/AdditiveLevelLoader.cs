/*
 * Loads scenes additively by build index, each at most once, and yieldsAsyncLoading is true while
 * any load runs. DoLoadScene waits for the async operation, then has MainScript refill its level
 * list before lowering the counter.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;

public class AdditiveLevelLoader : MonoBehaviour
{
    public static AdditiveLevelLoader instance;

    readonly HashSet<int> requestedScenes = new HashSet<int>();
    int loadsRunning;

    public bool yieldsAsyncLoading
    {
        get { return loadsRunning > 0; }
    }

    void Awake()
    {
        instance = this;
    }

    public void LoadSceneAdditivelyAsync(int sceneIndex)
    {
        // Marking the active scene as requested keeps a request for it from loading it a second
        // time.
        requestedScenes.Add(SceneManager.GetActiveScene().buildIndex);
        if (!requestedScenes.Add(sceneIndex))
            return;
        StartCoroutine(DoLoadScene(sceneIndex));
    }

    IEnumerator DoLoadScene(int sceneIndex)
    {
        Utility.Log("Loading scene " + sceneIndex + " additively");
        loadsRunning++;
        AsyncOperation operation = SceneManager.LoadSceneAsync(sceneIndex, LoadSceneMode.Additive);
        while (operation != null && !operation.isDone)
            yield return null;

        MainScript.instance.FillLevelList();
        loadsRunning--;
    }
}
