/*
 * Serializable data for one dialogue line: speaker, text, optional choices, an optional jump
 * target, a fade flag and per-character staging. It also holds the Choice type used by the choice
 * buttons.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class Dialogue
{
    public bool blackFade = false;

    /// <summary>
    /// Null marks narration: no name plate and the narration reveal speed.
    /// </summary>
    public Character speaker;

    [TextArea(6, 12)]
    public string text;

    public List<Choice> choices;

    [SerializeField]
    public int jumpToLine = -1;

    public enum RevealSpeeds {normal, slow, fast, instant};
    /// <summary>
    /// When set, actors jump straight to their positions instead of easing.
    /// </summary>
    public bool snapToPosition = false;
    public List<CharacterState> characterStates;

    public Dialogue() {
        jumpToLine = -1;
        blackFade = false;
    }

    [System.Serializable]
    public class CharacterState {
        public Character character;
        public Character.Poses pose;
        public Character.Emotions emotion;
        /// <summary>
        /// 0 leaves the actor where it is, since SetCharacterPosition ignores 0.
        /// </summary>
        public float screenPosition;

        public bool flipped = false;

        public CharacterState(Character _character, Character.Emotions _emotion, Character.Poses _pose, float _screenPosition = 0, bool _flipped = false) {
            character = _character;
            emotion = _emotion;
            pose = _pose;
            screenPosition = _screenPosition;
            flipped = _flipped;
        }
    }
}

[System.Serializable]
public class Choice {
    public string choiceDescription = "Next";
    /// <summary>
    /// JumpToLine goes to lineToJumpTo. ChangeConversation plays conversationToChangeTo from its
    /// debugInitialLine.
    /// </summary>
    public enum ChoiceTypes {JumpToLine, ChangeConversation};
    public ChoiceTypes choiceType;
    /// <summary>
    /// Queue index used by ChoiceSelect for a JumpToLine choice.
    /// </summary>
    public int lineToJumpTo = -1;
    public Conversation conversationToChangeTo;
}
