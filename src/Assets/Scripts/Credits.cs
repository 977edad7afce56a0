/*
 * Shows a credits prefab when the final level is won, creating it on first use. A coroutine then
 * blocks menu control for ten seconds and waits for a mouse or remote click. It opens creditsUrl
 * when that is non-empty, hides the credits and raises OnCreditsEnded.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Credits : MonoBehaviour {

	// Use this for initialization
	void Start ()
    {
	    if(creditsPrefab != null)
        {
            // Subscribes only when a prefab is assigned, because ShowCredits instantiates it.
            CallbackHandler.instance.OnFinalLevelWon += ShowCredits;
        }
	}

    GameObject credits;

    public void ShowCredits ()
    {
        if (!credits)
        {
            credits = Instantiate(creditsPrefab);
        }

        credits.SetActive(true);
        StartCoroutine(AllowSkipping());
    }

    public GameObject creditsPrefab;

    public string creditsUrl = "http://game-site.example";

    IEnumerator AllowSkipping ()
    {
        float time = 0f;
        while (time < 10f)
        {
            time += Time.deltaTime;
            // Set again on every frame of the wait rather than once, so it stays false even if
            // something sets it back in between.
            MainScript.instance.MenuControllable = false;
            yield return null;
        }

        while (!Input.GetMouseButton(0) && !TVOSController.ClickDown)
        {
            yield return null;
        }

        if(creditsUrl != string.Empty)
        {
            Application.OpenURL(creditsUrl);
        }

        yield return new WaitForSeconds(0.2f);
        credits.SetActive(false);
        MainScript.instance.MenuControllable = true;
        Utility.Trigger(OnCreditsEnded);
    }

    // the OnCreditsEnd doesn't have to unpause the game because the flow is only: fade out -> wait -> pause -> ... Credits screen 

    public static event Callback OnCreditsEnded;
}
