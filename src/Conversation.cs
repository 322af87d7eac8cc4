/*
 * Asset holding an ordered list of dialogue lines, which PlayConversation starts at
 * debugInitialLine.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "NewConversation", menuName = "ScriptableObjects/Conversation", order = 4)]

public class Conversation : ScriptableObject
{
    [Header("DO NOT USE NEW LINE NEAR PAGE BREAKS! Add a space at the end of paragraphs too.")]
    public int debugInitialLine = 0;
    public Conversation() {
        // Seeds a new asset with one empty line.
        dialogueLines = new List<Dialogue>() { new Dialogue() };
    }
    public List<Dialogue> dialogueLines;
}
