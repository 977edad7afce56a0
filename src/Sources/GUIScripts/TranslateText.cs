/*
 * On Awake, replaces the sibling Text component's content with the entry whose language equals the
 * system language, leaving it unchanged when none matches.
 */
using UnityEngine;

using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class TranslateText : MonoBehaviour
{
    Text text;
    public TextPiece[] textPieces;

    void Awake()
    {
        text = GetComponent<Text>();
        Translate();
    }

    void Translate()
    {
        foreach (TextPiece piece in textPieces)
        {
            // No break, so a later matching entry overrides an earlier one.
            if (piece.language == Application.systemLanguage)
            {
                text.text = piece.text;
            }
        }
    }

    [System.Serializable]
    public class TextPiece
    {
        public SystemLanguage language;
        public string text;
    }
}
