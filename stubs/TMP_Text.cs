// A plain stand-in for the Unity engine's TextMeshPro, not TextMeshPro: text laid out into
// word-wrapped lines of a set width and pages of a set number of lines.
using System.Collections.Generic;
using UnityEngine;

namespace TMPro
{
    public struct TMP_PageInfo
    {
        public int firstCharacterIndex;
        public int lastCharacterIndex;
    }

    public class TMP_TextInfo
    {
        public int pageCount;
        /// <summary>
        /// Always holds a first entry, even for empty text.
        /// </summary>
        public TMP_PageInfo[] pageInfo = new TMP_PageInfo[1];
    }

    public class TMP_Text : Behaviour
    {
        public string text = "";
        public Color color = Color.white;
        public int maxVisibleCharacters = 99999;
        public int pageToDisplay = 1;
        public TMP_TextInfo textInfo = new TMP_TextInfo();
        // The text box's size, in characters a line and lines a page.
        public int lineWidth = 40;
        public int linesPerPage = 3;

        /// <summary>
        /// Lays the text out again: a line breaks at its last space before the width, or at a
        /// newline, and every linesPerPage lines make a page.
        /// </summary>
        public void ForceMeshUpdate(bool _ignoreActiveState = false, bool _forceTextReparsing = false) {
            List<(int first, int last)> lines = new List<(int, int)>();
            int start = 0;
            int space = -1;
            for (int i = 0; i < text.Length; i++) {
                if (text[i] == '\n') {
                    lines.Add((start, i));
                    start = i + 1;
                }
                else if (i - start >= lineWidth) {
                    int end = text[i] == ' ' ? i : space >= start ? space : i - 1;
                    lines.Add((start, end));
                    start = end + 1;
                }
                if (text[i] == ' ') {
                    space = i;
                }
            }
            if (start < text.Length) {
                lines.Add((start, text.Length - 1));
            }

            textInfo = new TMP_TextInfo();
            textInfo.pageCount = (lines.Count + linesPerPage - 1) / linesPerPage;
            if (textInfo.pageCount > 0) {
                textInfo.pageInfo = new TMP_PageInfo[textInfo.pageCount];
            }
            for (int page = 0; page < textInfo.pageCount; page++) {
                textInfo.pageInfo[page].firstCharacterIndex = lines[page * linesPerPage].first;
                textInfo.pageInfo[page].lastCharacterIndex = lines[System.Math.Min(lines.Count, (page + 1) * linesPerPage) - 1].last;
            }
        }
    }
}
