/*
 * Runs the dialogue. A conversation's lines are copied into a queue, and each line's text is
 * revealed one character at a time per TextMeshPro page. Space advances, B goes back and H hides
 * the UI. A line's characterStates stage the CharacterActors, its speaker drives the name plate
 * and talking animation, and its choices hand control to ChoiceManager until one is picked. Before
 * Continue or a JumpToLine choice changes line, the line index and every actor's state are pushed
 * onto history, which going back pops. The static methods all act on the single instance stored in
 * Awake.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

[System.Serializable]
public class HistoryState {
    /// <summary>
    /// Queue index of the line that was showing when the snapshot was taken.
    /// </summary>
    public int dialogueIndex;
    public Character.Emotions emotion;
    public Character.Poses pose;
    // Toss the actor's states in here
    public List<Dialogue.CharacterState> characterStates = new List<Dialogue.CharacterState>();
}

public class DialogueManager : MonoBehaviour
{
    public static DialogueManager singleton;

    /// <summary>
    /// Canvas width in pixels used by CharacterActor to map -1..1 positions; it is 1600 until Start
    /// reads the RectTransform width.
    /// </summary>
    public static float ScreenWidth { get; private set; } = 1600;

    public delegate void Signal();
    public static Signal OnDialogueStarted;
    /// <summary>
    /// Raised when a line starts and when PreviousPage steps back a page; OnDialogueNewLine uses it
    /// to switch the sounds.
    /// </summary>
    public static Signal OnDialogueLineChanged;
    public static Signal OnDialogueEnded;
    /// <summary>
    /// False while the UI is hidden with H, which blocks advancing and going back.
    /// </summary>
    private bool toggleUI = true;

    private enum DialogueManagerStates {normal, waitingForChoice};
    /// <summary>
    /// waitingForChoice blocks Continue until a button is picked or B removes the buttons.
    /// </summary>
    private DialogueManagerStates state = DialogueManagerStates.normal;

    public enum TalkingAnimationMode {syncToText, hold, none};
    [Tooltip("How talking animations will play. Sync will only play while text is being revealed. Hold will keep the character talking until the dialogue advances. None disables talking animations.")]
    public TalkingAnimationMode talkingAnimaitonMode = TalkingAnimationMode.syncToText;

    [SerializeField] private GameObject hideUI;
    public List<Dialogue> currentDialogueQueue;
    /// <summary>
    /// Stack of snapshots; the last entry is the state PreviousLine returns to.
    /// </summary>
    public List<HistoryState> history = new List<HistoryState>();
    private Dialogue currentDialogue;
    private int currentDialogueIndex = 0;

    [SerializeField] private TMP_Text textboxText;

    [SerializeField] private TMP_Text nameText;
    [SerializeField] private Image nameBackground;

    [Header("Narration text speed")]
    [SerializeField] private float narrationCharactersPerSecond = 50;

    [Header("Character speech text speed")]
    [SerializeField] private float speechCharactersPerSecond = 50;
    
    /// <summary>
    /// currentChar counts up through the page being revealed until it passes maxChars, the page's
    /// last character index.
    /// </summary>
    private int currentChar = 0;
    private int maxChars =  1;

    private int pageCount;

    /// <summary>
    /// True once the current page is fully revealed; Continue does nothing until then.
    /// </summary>
    private bool isFinished = false;

    [SerializeField] private Conversation testConvo;
    public List<CharacterActor> actors;
    public List<AudioFade> sounds;


    private void Awake() {
        singleton = this;
    }

    private void OnEnable() {
        OnDialogueLineChanged += OnDialogueNewLine;
    }

    private void OnDisable() {
        OnDialogueLineChanged -= OnDialogueNewLine;
    }

    private void OnDialogueNewLine() {
        // Sounds play only while the queue index is between 2 and 86 inclusive, and are turned off
        // on every other line.
        if (currentDialogueIndex >= 2 && currentDialogueIndex <= 86) {
            foreach (AudioFade sound in sounds) {
                sound.TurnOn();
            }
        }
        else {
            foreach (AudioFade sound in sounds) {
                sound.TurnOff();
            }
        }
    }

    private void Start() {
        ScreenWidth = GetComponent<RectTransform>().sizeDelta.x;
        // Starts the inspector-assigned conversation as soon as the scene loads.
        PlayConversation(testConvo);
    }

    /// <summary>
    /// Replaces the queue with the conversation's lines and starts at its debugInitialLine.
    /// </summary>
    private void PlayConversation(Conversation _conversation) {
        // Clearing first also empties history and resets the index, so B cannot go back into the
        // previous conversation, and a null conversation leaves an empty queue.
        ClearDialogueQueue();

        if (_conversation == null) {
            return;
        }

        foreach (Dialogue _dialogue in _conversation.dialogueLines) {
            AddDialogue(_dialogue);
        }

        StartDialogue(_conversation.debugInitialLine);
    }

    void Update()
    {
        
        // H is read even while the UI is hidden, so the UI can always be shown again.
        if (Input.GetKeyDown(KeyCode.H)) {
            ToggleUI();
        }

        if (!toggleUI) {
            return;
        }

        if (Input.GetKeyDown(KeyCode.Space)) {
            Continue();
        }
        else if (Input.GetKeyDown(KeyCode.B)) {
            PreviousPage();
        }
    }

    private void ToggleUI() {
        toggleUI = !toggleUI;
        hideUI.SetActive(toggleUI);
    }

    public static void AddDialogue(Dialogue _dialogue) {
        if(singleton == null) {
            return;
        }

        // The same Dialogue object is queued at most once, so a conversation listing one object
        // twice gets a shorter queue and later indices shift.
        if(singleton.currentDialogueQueue.Contains(_dialogue)) {
            return;
        }

        singleton.currentDialogueQueue.Add(_dialogue);
    }

    public static void RemoveDialogue(Dialogue _dialogue) {
        if(singleton == null) {
            return;
        }

        if(!singleton.currentDialogueQueue.Contains(_dialogue)) {
            return;
        }

        singleton.currentDialogueQueue.Remove(_dialogue);
    }

    public static void ClearDialogueQueue() {
        if(singleton == null) {
            return;
        }

        singleton.currentDialogueQueue.Clear();
        singleton.history.Clear();
        singleton.currentDialogueIndex = 0;
    }

    public static void StartDialogue(int _startingIndex = -1) {
        if(singleton == null) {
            return;
        }

        singleton._StartDialogue(_startingIndex);
    }

    private void _StartDialogue(int _startingIndex = -1) {
        if(currentDialogueQueue.Count == 0) {
            return;
        }
        // -1 keeps currentDialogueIndex, which callers such as NextLine and ChoiceSelect set
        // beforehand.
        if(_startingIndex != -1) {
            currentDialogueIndex = _startingIndex;
        }

        // An index past the end shows nothing and leaves the previous line on screen.
        if(currentDialogueIndex > currentDialogueQueue.Count - 1) {
            return;
        }

        currentDialogue = currentDialogueQueue[currentDialogueIndex];
        // Listeners run before the text is laid out and already see the new currentDialogueIndex.
        OnDialogueLineChanged?.Invoke();

        // Clearing and rebuilding the mesh, then forcing a full update with the new text, makes
        // textInfo's page data describe this line before it is read below.
        textboxText.text = "";
        textboxText.ForceMeshUpdate();
        textboxText.text = currentDialogue.text;
        textboxText.ForceMeshUpdate(true, true);

        nameText.text = "";
        nameText.ForceMeshUpdate();
        nameText.color = Color.white;
        // The name plate is hidden by default and shown again only for a line with a speaker.
        nameBackground.enabled = false;

        TransitionFade.SetEnabled(currentDialogue.blackFade);
        ApplyActorStates(currentDialogue.characterStates, currentDialogue.snapToPosition);

        if(currentDialogue.speaker != null) {
            Debug.Log(currentDialogue.speaker);
            nameText.text = currentDialogue.speaker.characterName;
            nameText.ForceMeshUpdate(true, true);
            nameText.color = currentDialogue.speaker.characterColor;
            nameBackground.enabled = true;
            // The speaker's actor talks unless the mode is none, and every other actor is
            // silenced; narration lines leave all talking states untouched.
            foreach(CharacterActor cActor in actors) {
                if(cActor.character == currentDialogue.speaker) {
                    if (talkingAnimaitonMode == TalkingAnimationMode.hold || talkingAnimaitonMode == TalkingAnimationMode.syncToText) {
                        cActor.SetIsTalking(true);
                    }
                }
                else {
                    cActor.SetIsTalking(false);
                }
            }
        }

        // pageToDisplay is 1-based while pageInfo is 0-based, hence the - 1. Visible characters
        // start at the page's first index, so text before this page stays hidden.
        textboxText.pageToDisplay = 1;
        currentChar = textboxText.textInfo.pageInfo[textboxText.pageToDisplay - 1].firstCharacterIndex;
        maxChars = textboxText.textInfo.pageInfo[textboxText.pageToDisplay - 1].lastCharacterIndex;
        pageCount = textboxText.textInfo.pageCount;

        isFinished = false;
        textboxText.maxVisibleCharacters = currentChar;
        // Stops any reveal still running from the previous line before starting a new one.
        CancelInvoke("NextChar");

        if(currentDialogue.speaker != null) {
            // One character per tick: at 50 characters per second a tick comes every 0.02 seconds,
            // the first one at once.
            InvokeRepeating("NextChar", 0f, 1f / speechCharactersPerSecond);
        }
        else {
            InvokeRepeating("NextChar", 0f, 1f / narrationCharactersPerSecond);
        }

        Debug.Log("Page to display: " + textboxText.pageToDisplay);
        Debug.Log("Page count: " + textboxText.textInfo.pageCount);
        Debug.Log("First character index: " + currentChar);
        Debug.Log("Last character index: " + maxChars);

        OnDialogueStarted?.Invoke();
    }

    private void ActorTalkingAnimation(bool _value = false) {
        // Narration has no speaker, so no actor is touched.
        if(currentDialogue == null) {
            return;
        }

        if(currentDialogue.speaker == null) {
            return;
        }

        foreach(CharacterActor cActor in actors) {
            if(cActor.character == currentDialogue.speaker) {
                cActor.SetIsTalking(_value);
            }
        }
    }

    /// <summary>
    /// Every actor whose character matches a state gets it; states for characters with no actor in
    /// the scene are skipped.
    /// </summary>
    private void ApplyActorStates(List<Dialogue.CharacterState> _characterStates, bool snap = false) {
        foreach (Dialogue.CharacterState characterState in _characterStates) {
            foreach (CharacterActor sceneCharacter in actors) {
                if (sceneCharacter.character == characterState.character) {
                    sceneCharacter.SetCharacterEmotion(characterState.emotion);
                    sceneCharacter.SetCharacterPose(characterState.pose);
                    sceneCharacter.SetCharacterPosition(characterState.screenPosition, snap);
                    sceneCharacter.SetCharacterFlipped(characterState.flipped);
                }
            }
        }
    }

    private void NextChar() {
        // While the textbox component is disabled, the timer keeps firing but reveals nothing.
        if(!textboxText.enabled) {
            return;
        }

        // An empty line stops the speaker's talking; otherwise talking is set again on every tick
        // in hold and sync modes.
        if(currentDialogue.text.Length < 1) {
            ActorTalkingAnimation(false);
        }
        else if (talkingAnimaitonMode == TalkingAnimationMode.hold || talkingAnimaitonMode == TalkingAnimationMode.syncToText) {
            ActorTalkingAnimation(true);
        }

        // For a page with characters 0 to 9, currentChar climbs from 0 to 10 as 10 characters
        // become visible. The next tick sees 10 > 9, clamps, stops the timer and marks the page
        // finished.
        if(currentChar > maxChars) {
            currentChar = maxChars;
            CancelInvoke("NextChar");
            isFinished = true;

            // In sync mode talking stops with the text; hold keeps it going until the line
            // changes.
            if (talkingAnimaitonMode == TalkingAnimationMode.syncToText) {
                ActorTalkingAnimation(false);
            }

            CreateChoices();
        }
        else {
            currentChar++;
            textboxText.maxVisibleCharacters = currentChar;
        }
    }

    private void CreateChoices() {
        // Choices appear only after the last page of the line is revealed.
        if(textboxText.pageToDisplay < pageCount) {
            return;
        }

        if(currentDialogue.choices.Count > 0) {
            ChoiceManager.CreateChoices(currentDialogue.choices);
            state = DialogueManagerStates.waitingForChoice;
        }
    }

    public static void ChoiceSelect(int _choiceIndex) {
        // An out-of-range index is ignored.
        if(_choiceIndex > singleton.currentDialogue.choices.Count - 1) {
            return;
        }

        Choice chosenOption = singleton.currentDialogue.choices[_choiceIndex];
        // As in NextLine, the speaker is stopped before the line changes.
        singleton.ActorTalkingAnimation(false);

        // A jump counts as a forward move and is recorded in history; changing conversation clears
        // history instead.
        if(chosenOption.choiceType == Choice.ChoiceTypes.JumpToLine) {
            singleton.SaveHistory();
            singleton.currentDialogueIndex = chosenOption.lineToJumpTo;
            // Called with -1, so the index set just above is kept.
            StartDialogue();
        }
        else {
            singleton.PlayConversation(chosenOption.conversationToChangeTo);
        }
        // Reset after either branch so Continue works again.
        singleton.state = DialogueManagerStates.normal;
    }

    public static void Continue() {
        if(singleton == null) {
            return;
        }

        singleton._Continue();
    }

    public void _Continue() {
        if(!toggleUI) {
            return;
        }

        // Space counts only once the page is fully revealed; pressing it earlier does not skip the
        // reveal.
        if(!isFinished) {
            return;
        }
        else{
            if(state == DialogueManagerStates.waitingForChoice) {
                return;
            }

            if (textboxText.pageToDisplay < pageCount) {
                NextPage();
            }
            else {
                // The last queued line ends the dialogue even if it has a jumpToLine.
                if (currentDialogueIndex < currentDialogueQueue.Count - 1) {
                    // The snapshot is taken before NextLine changes the index, so B returns to
                    // this line.
                    SaveHistory();
                    NextLine();
                }
                else {
                    EndDialogue();
                }
            }
        }
    }

    private void NextPage() {
        textboxText.pageToDisplay++;
        if(textboxText.pageToDisplay > pageCount) {
            return;
        }
        currentChar = textboxText.textInfo.pageInfo[textboxText.pageToDisplay - 1].firstCharacterIndex;
        maxChars = textboxText.textInfo.pageInfo[textboxText.pageToDisplay - 1].lastCharacterIndex;
        isFinished = false;
        textboxText.maxVisibleCharacters = currentChar;

        Debug.Log("Page to display: " + textboxText.pageToDisplay);
        Debug.Log("Page count: " + textboxText.textInfo.pageCount);
        Debug.Log("First character index: " + currentChar);
        Debug.Log("Last character index: " + maxChars);

        CancelInvoke("NextChar");
        if(currentDialogue.speaker != null) {
            InvokeRepeating("NextChar", 0f, 1f / speechCharactersPerSecond);
        }
        else {
            InvokeRepeating("NextChar", 0f, 1f / narrationCharactersPerSecond);
        }
    }

    public void PreviousPage() {
        if (!toggleUI) {
            return;
        }

        // Going back removes any shown choices; they reappear when the last page is revealed
        // again.
        if (state == DialogueManagerStates.waitingForChoice) {
            ChoiceManager.DeleteChoices();
            state = DialogueManagerStates.normal;
        }
        // On the first page, B goes to the previous line instead.
        if (textboxText.pageToDisplay <= 1) {
            PreviousLine();
            return;
        }
        else {
            textboxText.pageToDisplay--;

            currentChar = textboxText.textInfo.pageInfo[textboxText.pageToDisplay - 1].firstCharacterIndex;
            maxChars = textboxText.textInfo.pageInfo[textboxText.pageToDisplay - 1].lastCharacterIndex;
            isFinished = false;
            textboxText.maxVisibleCharacters = currentChar;

            Debug.Log("Page to display: " + textboxText.pageToDisplay);
            Debug.Log("Page count: " + textboxText.textInfo.pageCount);
            Debug.Log("First character index: " + currentChar);
            Debug.Log("Last character index: " + maxChars);

            CancelInvoke("NextChar");
            if (currentDialogue.speaker != null) {
                InvokeRepeating("NextChar", 0f, 1f / speechCharactersPerSecond);
            }
            else {
                InvokeRepeating("NextChar", 0f, 1f / narrationCharactersPerSecond);
            }
            // Raising the signal again makes OnDialogueNewLine recheck the sounds.
            OnDialogueLineChanged?.Invoke();
        }
    }

    private void NextLine() {

        ActorTalkingAnimation(false);

        // A line's jumpToLine overrides the usual step to the next index.
        if (currentDialogue.jumpToLine != -1) {
            currentDialogueIndex = currentDialogue.jumpToLine;
        }
        else {
            currentDialogueIndex++;
        }
        _StartDialogue();
    }

    private void SaveHistory() {
        HistoryState historyState = new HistoryState();
        historyState.dialogueIndex = currentDialogueIndex;

        foreach (CharacterActor cActor in actors) {
            Dialogue.CharacterState customState = new Dialogue.CharacterState
            (
                cActor.character,
                cActor.emotion,
                cActor.isShown ? cActor.pose : Character.Poses.disable,
                cActor.screenPosition,
                cActor.flipped
            );
            historyState.characterStates.Add(customState);
        }

        history.Add(historyState);
    }


    private void LoadHistory() {
        // Pops the most recent snapshot; the caller has to check that history is not empty.
        HistoryState latestState = history[history.Count - 1];
        currentDialogueIndex = latestState.dialogueIndex;

        // Applied with snap so actors appear in place instead of sliding back.
        ApplyActorStates(latestState.characterStates, true);

        history.RemoveAt(history.Count - 1);

    }

    public void PreviousLine() {
        if (history.Count < 1) {
            return;
        }

        ActorTalkingAnimation(false);

        LoadHistory();
        // _StartDialogue then applies the line's own characterStates over the snapshot and
        // restarts the reveal from page 1.
        _StartDialogue();
        // Moves to the last page without restarting the timer, so the running reveal continues
        // from that page's first character.
        JumpToLastPage();
    }

    private void JumpToLastPage() {
        if(textboxText.textInfo.pageCount < 1) {
            return;
        }
        pageCount = textboxText.textInfo.pageCount;
        textboxText.pageToDisplay = pageCount;
        currentChar = textboxText.textInfo.pageInfo[textboxText.pageToDisplay - 1].firstCharacterIndex;
        maxChars = textboxText.textInfo.pageInfo[textboxText.pageToDisplay - 1].lastCharacterIndex;
    }

    public void EndDialogue() {
        ActorTalkingAnimation(false);
        currentDialogue = null;
        textboxText.text = "";

        OnDialogueEnded?.Invoke();

        // Ending returns to the title scene, which has to be in the build settings to load.
        SceneManager.LoadScene("TitleScreen");
    }
}
