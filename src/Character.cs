/*
 * Defines a character asset with a display name and name colour. It also holds the emotion and
 * pose values whose member names CharacterActor plays as Animator states.
 */
using UnityEngine;

[System.Serializable]
[CreateAssetMenu(fileName = "NewCharacter", menuName = "ScriptableObjects/Character")]

public class Character : ScriptableObject
{
    public string characterName;
    public Color characterColor;

    public enum Emotions {
        hold, // Use this to hold the emotion for the length of the dialoguebox
        neutral,
        smiling, smilingEyesClosed,
        happy, happyEyesClosed,
        sad, sadLeft, sadRight,
        bashful,
        frustrated,
        doubt
    }

    public enum Poses {
        hold,
        /// <summary>
        /// disable hides the actor's sprite and, like hold, never becomes the stored pose.
        /// </summary>
        disable,
        neutral,
        flex, flexBoth, flexLeft,
        leaning,
        mug,
        cross,
        regal,
        bashful
    }
}
