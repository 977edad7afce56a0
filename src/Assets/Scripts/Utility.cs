using UnityEngine;
using System.Collections;
using System.IO;

public static class Utility
{
    public delegate void ProgressAction(float progress);

    private const float tempObjectLifetime = 5f;
    private static Texture2D blackTexture;

    #region Log

    public static void Log(object message)
    {
        Debug.Log(message);
    }

    public static void LogWarning(object message)
    {
        Debug.LogWarning(message);
    }

    public static void LogWarning(object message, Object context)
    {
        Debug.LogWarning(message, context);
    }

    public static void LogError(object message)
    {
        Debug.LogError(message);
    }

    #endregion

    #region State and events

    public static bool State(GameState state)
    {
        return MainScript.instance.GameState == state;
    }

    public static void Trigger(Callback handler)
    {
        if (handler != null)
            handler();
    }

    public static void Trigger(BoolCallback handler, bool value)
    {
        if (handler != null)
            handler(value);
    }

    public static void Trigger(IntCallback handler, int value)
    {
        if (handler != null)
            handler(value);
    }

    public static void Trigger(GameObjectCallback handler, GameObject value)
    {
        if (handler != null)
            handler(value);
    }

    #endregion

    #region Coroutines

    // Calls action with the progress 0..1 over duration (real time), after delay, then afterUpdate.
    // With lerpSpeed > 0 the reported progress follows the real one smoothly (100 is practically immediate).
    public static IEnumerator ProgressOverTime(ProgressAction action, float duration, float delay = 0f, Callback afterUpdate = null, float lerpSpeed = 0f)
    {
        if (delay > 0f)
            yield return new WaitForSeconds(delay);

        float time = 0f;
        float shownProgress = 0f;
        while (time < duration)
        {
            float progress = time / duration;
            shownProgress = lerpSpeed > 0f ? Mathf.Lerp(shownProgress, progress, Time.deltaTime * lerpSpeed) : progress;
            action(shownProgress);
            yield return null;
            time += Time.deltaTime;
        }
        action(1f);
        Trigger(afterUpdate);
    }

    // As ProgressOverTime, but the time runs with the game speed (stands still while paused).
    public static IEnumerator ProgressOverGameTime(ProgressAction action, float duration)
    {
        float time = 0f;
        while (time < duration)
        {
            action(time / duration);
            yield return null;
            time += MainScript.instance.CurrentGameDeltaTime;
        }
        action(1f);
    }

    public static IEnumerator DoWaitGameTime(float seconds)
    {
        float time = 0f;
        while (time < seconds)
        {
            yield return null;
            time += MainScript.instance.CurrentGameDeltaTime;
        }
    }

    public static IEnumerator DoInSeconds(float seconds, Callback action)
    {
        yield return new WaitForSeconds(seconds);
        action();
    }

    public static IEnumerator DoInGameTimeSeconds(float seconds, Callback action)
    {
        float time = 0f;
        while (time < seconds)
        {
            yield return null;
            time += MainScript.instance.CurrentGameDeltaTime;
        }
        action();
    }

    #endregion

    #region Objects and maths

    // An effect instance placed at parent (as its child) that removes itself after a while.
    public static GameObject TempInstantiate(Transform parent, GameObject prefab)
    {
        GameObject obj = (GameObject)Object.Instantiate(prefab);
        obj.transform.SetParentAndLocalPosition(parent);
        Object.Destroy(obj, tempObjectLifetime);
        return obj;
    }

    // Offset of index from the middle of count evenly spaced items (e.g. -2..2 for 5).
    public static float CenteredPosition(int index, int count)
    {
        return index - (count - 1) * 0.5f;
    }

    // Position of dot number index (1-based) of count dots stacked as a pyramid:
    // the base row (at height offset) is the widest, each row above one dot shorter, rows centred on x = 0.
    public static Vector3 AlignedPyramid(int index, int count, float offset)
    {
        int baseWidth = 1;
        while (baseWidth * (baseWidth + 1) / 2 < count)
            baseWidth++;

        int row = 0;
        int first = 1;
        int rowLength = Mathf.Min(baseWidth, count);
        while (index >= first + rowLength)
        {
            first += rowLength;
            row++;
            rowLength = Mathf.Min(baseWidth - row, count - first + 1);
        }
        return new Vector3(index - first - (rowLength - 1) * 0.5f, offset + row, 0f);
    }

    public static Vector3 SingleValue(float value)
    {
        return new Vector3(value, value, value);
    }

    public static float LerpWithoutClamp(float a, float b, float t)
    {
        return a + (b - a) * t;
    }

    public static bool ContainsPosition(Vector2 min, Vector2 max, Vector2 position)
    {
        return position.x >= min.x && position.x <= max.x && position.y >= min.y && position.y <= max.y;
    }

    #endregion

    #region Textures and files

    public static Texture2D GetBlackTexture()
    {
        if (!blackTexture)
        {
            blackTexture = new Texture2D(1, 1, TextureFormat.RGB24, false);
            blackTexture.SetPixel(0, 0, Color.black);
            blackTexture.Apply();
        }
        return blackTexture;
    }

    public static Texture2D RenderTextureToTexture2D(RenderTexture renderTexture, TextureFormat format)
    {
        RenderTexture previous = RenderTexture.active;
        RenderTexture.active = renderTexture;
        Texture2D texture = new Texture2D(renderTexture.width, renderTexture.height, format, false);
        texture.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0);
        texture.Apply();
        RenderTexture.active = previous;
        return texture;
    }

    public static void SaveTextureToFile(Texture2D texture, string path)
    {
        File.WriteAllBytes(path, texture.EncodeToPNG());
    }

    // Writes text in front of the file's current content.
    public static void PrependAllText(string path, string text)
    {
        string existing = File.Exists(path) ? File.ReadAllText(path) : string.Empty;
        File.WriteAllText(path, text + existing);
    }

    #endregion

    #region User id

    public static string UidPath
    {
        get
        {
            return Application.persistentDataPath + "/uid.txt";
        }
    }

    // Returns the stored user id, creating and storing a new one if there is none.
    // existed is set to true when an id was already stored (false on the very first start).
    public static int CreateOrGetUserId(ref bool existed)
    {
        int id;
        if (Storage.Exists(UidPath) && int.TryParse(Storage.ReadAllText(UidPath).Trim(), out id))
        {
            existed = true;
            return id;
        }
        existed = false;
        id = new System.Random().Next(1, int.MaxValue);
        SetUserId(id);
        return id;
    }

    public static void SetUserId(int id)
    {
        Storage.WriteAllText(UidPath, id.ToString());
    }

    public static void ResetUserId()
    {
        if (Storage.Exists(UidPath))
            Storage.Delete(UidPath);
    }

    #endregion

    #region Screen

    // Screen size in pixels (a screen point divided by these is normalized to 0..1).
    public static float ScreenWidth2D
    {
        get
        {
            return Screen.width;
        }
    }

    public static float ScreenHeight2D
    {
        get
        {
            return Screen.height;
        }
    }

    // Trigger colliders just outside the four screen edges, children of one box object:
    // "verticalScreenBorder" left and right, "horizontalScreenBorder" top and bottom.
    public static GameObject CreateScreenBox(int layer, float orthographicSize, float cameraWidth, float verticalThickness, float horizontalThickness)
    {
        GameObject box = new GameObject("ScreenBox");
        box.layer = layer;
        float halfWidth = cameraWidth * 0.5f;

        for (int side = -1; side <= 1; side += 2)
        {
            CreateScreenBorder(box, "verticalScreenBorder", layer,
                new Vector2(side * (halfWidth + verticalThickness * 0.5f), 0f),
                new Vector2(verticalThickness, 2f * (orthographicSize + horizontalThickness)));
            CreateScreenBorder(box, "horizontalScreenBorder", layer,
                new Vector2(0f, side * (orthographicSize + horizontalThickness * 0.5f)),
                new Vector2(2f * (halfWidth + verticalThickness), horizontalThickness));
        }
        return box;
    }

    private static void CreateScreenBorder(GameObject box, string name, int layer, Vector2 position, Vector2 size)
    {
        GameObject border = new GameObject(name);
        border.layer = layer;
        border.transform.parent = box.transform;
        border.transform.localPosition = position;
        BoxCollider2D collider = border.AddComponent<BoxCollider2D>();
        collider.size = size;
        collider.isTrigger = true;
    }

    // Inside the main camera's view.
    public static bool IsVisible(Vector3 worldPosition)
    {
        Vector3 viewPos = Camera.main.WorldToViewportPoint(worldPosition);
        return viewPos.x >= 0f && viewPos.x <= 1f && viewPos.y >= 0f && viewPos.y <= 1f;
    }

    public static Vector2 GetCenterOfAllTouches()
    {
        Vector2 sum = Vector2.zero;
        Touch[] touches = Input.touches;
        if (touches.Length == 0)
            return sum;
        foreach (Touch touch in touches)
            sum += touch.position;
        return sum / touches.Length;
    }

    #endregion
}
