/*
 * First-run handedness prompt. If MainScript already has a handedness, the object removes itself.
 * Otherwise, after waitUntilStart, it shows two blinking dots and waits for a mouse click (editor
 * test) or a touch near one of them. A hit calls SetHandedness, which destroys this object and
 * passes the choice to MainScript.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SelectHandedness : MonoBehaviour {
    public GameObject dotPrefab;
    public float birthTime;
    GameObject dotLeft;
    GameObject dotRight;
    SelectionState selectionState;
    public GameObject background;

    public float waitUntilStart = 1.0f;
    public float glowFrequency = 0.5f;
    public float dotSize = 40;

    void Start () {
        if (MainScript.instance.handedness != Handedness.Unassigned) {
            Destroy(gameObject);
            return;
        }

        background.SetActive(true);

        birthTime = Time.time;

        StartCoroutine(ShowHandednessDots());
    }

    void Update() {
        // Hit tests use screen pixels, with dotSize as the radius: the left target is at 25% width
        // and half height, the right at 75%. On 1920x1080 the left target is (480, 540), and a
        // click within 40 px of it picks left-handed.
        if (MainScript.instance.testInEditor && Input.GetMouseButtonDown(0) && Time.time - birthTime > waitUntilStart) {
            if ((new Vector2(Input.mousePosition.x, Input.mousePosition.y) - new Vector2(Screen.width * 0.25f, Screen.height * 0.5f)).magnitude < dotSize) {
                selectionState = SelectionState.LeftDotSelected;
                SetHandedness(Handedness.LeftHanded);
            }

            if ((new Vector2(Input.mousePosition.x, Input.mousePosition.y) - new Vector2(Screen.width * 0.75f, Screen.height * 0.5f)).magnitude < dotSize) {
                selectionState = SelectionState.RightDotSelected;
                SetHandedness(Handedness.RightHanded);
            }
        }

        // Touches count only while beginning or moving, so a finger slid onto a dot also selects
        // it.
        if (Time.time - birthTime > waitUntilStart) {
            foreach (Touch touch in Input.touches) {
                if (touch.phase == TouchPhase.Moved || touch.phase == TouchPhase.Began) {
                    if ((touch.position - new Vector2(Screen.width * 0.25f, Screen.height * 0.5f)).magnitude < dotSize) {
                        selectionState = SelectionState.LeftDotSelected;
                        SetHandedness(Handedness.LeftHanded);
                    }

                    if ((touch.position - new Vector2(Screen.width * 0.75f, Screen.height * 0.5f)).magnitude < dotSize) {
                        selectionState = SelectionState.RightDotSelected;
                        SetHandedness(Handedness.RightHanded);
                    }
                }
            }
        }
    }

    void SetHandedness(Handedness handedness) {
        // Destroy takes effect at the end of the frame, so the MainScript call below still runs.
        Destroy(gameObject);

        MainScript.instance.SetHandedness(handedness);
    }


    IEnumerator ShowHandednessDots() {
        yield return new WaitForSeconds(waitUntilStart);

        // Converts the x at 75% of the screen width to world x; the left dot mirrors it at
        // -xOffset in local space, and both dots sit at z -2.
        float xOffset = MainScript.instance.mainCam.ScreenToWorldPoint(new Vector3(Screen.width*0.75f, 0, 0)).x;
        dotRight = Instantiate(dotPrefab);
        dotRight.transform.parent = transform;
        dotRight.transform.localPosition = new Vector3(xOffset, 0, -2);
        dotRight.GetComponent<SpriteRenderer>().enabled = false;


        dotLeft = Instantiate(dotPrefab);
        dotLeft.transform.parent = transform;
        dotLeft.transform.localPosition = new Vector3(-xOffset, 0, -2);
        dotLeft.GetComponent<SpriteRenderer>().enabled = false;
        

        float blinkSpeed = 4;
        float minTransparency = 0.35f;
        // The loop ends once a hit in Update changes selectionState.
        while (selectionState == SelectionState.NoDotSelected) {

            // blink runs from 0 to 1 and the two dots use opposite phases, so when blink is 1 the
            // left alpha is 1 and the right alpha is 0.35.
            float blink = Mathf.Sin(Time.time * blinkSpeed) * 0.5f + 0.5f;

            dotLeft.GetComponent<SpriteRenderer>().SetTransparency(minTransparency + blink * (1 - minTransparency));
            dotRight.GetComponent<SpriteRenderer>().SetTransparency(minTransparency + (1 - blink) * (1 - minTransparency));
            yield return null;
        }
    }
}
