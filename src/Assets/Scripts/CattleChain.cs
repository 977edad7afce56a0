/*
 * Builds a chain of sprite links by cloning the first child, then cycles their glow color through
 * a palette and pulses their glow strength each frame. Each link sits one step further along the
 * palette and the sine wave, so colors and brightness appear to travel along the chain.
 */
using System.Collections.Generic;
using UnityEngine;

public class CattleChain : MonoBehaviour
{

    private float timer;

    public int numberOfChainLinks = 5;

    private List<SpriteRenderer> links = new List<SpriteRenderer>();
    public float linkDistance = 0.2f;

    public Color[] colors;
    public float colorFloatSpeed = 3;
    public float minGlow = 0.8f;
    public float maxGlow = 1.3f;

    public bool isMapObject;

    void Awake()
    {
        GameObject baseChainLink = transform.GetChild(0).gameObject;

        links.Add(baseChainLink.GetComponent<SpriteRenderer>());

        for (int i = 0; i < numberOfChainLinks - 1; i++)
        {

            GameObject extraChainLink = Instantiate(baseChainLink, baseChainLink.transform.position, baseChainLink.transform.rotation) as GameObject;
            extraChainLink.transform.parent = transform;
            extraChainLink.transform.localScale = baseChainLink.transform.localScale;

            SpriteRenderer renderer = extraChainLink.GetComponent<SpriteRenderer>();
            renderer.sortingOrder += i;
            links.Add(renderer);

            PatrolEnemy patrol = extraChainLink.GetComponent<PatrolEnemy>();
            // Offsets each clone further along the patrol path: with 5 links and 0.2, the clones
            // sit at 0.2, 0.4, 0.6 and 0.8.
            patrol.movementOffsetInUnits = linkDistance * (i + 1);
            extraChainLink.SetActive(true);
        }
        baseChainLink.SetActive(true);

        timer = Random.Range(0f, colors.Length);
    }

    void Update()
    {
        float deltaTime = MainScript.instance.CurrentDeltaTime;
        // Map objects animate on real frame time rather than the game's delta time.
        if (isMapObject)
            deltaTime = Time.deltaTime;

        timer += (deltaTime) * colorFloatSpeed;
        // Keeps timer in [0, colors.Length), the same range as its random start in Awake.
        timer = timer % colors.Length;

        int chainCounter = 0;
        foreach (SpriteRenderer sR in links)
        {
            float floatValue = (Mathf.Sin((MainScript.instance.CurrentGameTime + chainCounter) * colorFloatSpeed) / 2 + 0.5f);

            int colorIndex = (Mathf.FloorToInt(timer) + chainCounter) % colors.Length;
            // Example: three colors, timer 2.4, second link: index (2+1)%3 = 0, blending colors[0]
            // toward colors[1] by 0.4.
            Color c = Color.Lerp(colors[(colorIndex) % colors.Length], colors[(colorIndex + 1) % colors.Length], timer - (int)timer);

            sR.material.SetColor("_GlowColor", c);
            sR.material.SetFloat("_GlowStrength", Mathf.Lerp(minGlow, maxGlow, floatValue));

            chainCounter++;
        }
    }

}
