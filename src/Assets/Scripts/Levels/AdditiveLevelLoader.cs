using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;

// Loads the scene of a world (build index = world id) additively, each scene once; the scene that holds the loader is
// never loaded again. yieldsAsyncLoading is true while a load runs. When a scene is in, MainScript's level list is
// refilled so that the world's levels can be played.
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
