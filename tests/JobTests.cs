/*
 * Plays the example through its public entry points and checks the printed screen and the static
 * objects Program keeps. The constructor reloads everything before each test. Play sends commands
 * one at a time, each worth one second of frames, and returns the screen that follows. StartAt
 * must be called after a Load and before "begin", because Load replaces the data it edits.
 * Parallel runs are switched off because Program and Engine keep all their state in static fields.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts the example at the title screen and plays commands through it, as a player would.
/// </summary>
public class JobTests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so every test starts from a freshly loaded title
    /// screen.
    /// </summary>
    public JobTests() {
        Program.Load();
    }

    /// <summary>
    /// An empty command presses nothing and only lets one second pass.
    /// </summary>
    private static string Play(params string[] _commands) {
        foreach (string command in _commands) {
            Program.Do(command);
        }
        return Program.Screen();
    }

    private static void StartAt(int _line) {
        // Edits the conversation Load just read. A later Load replaces it, which is why the tests
        // that reload call this again.
        Program.data.conversation.debugInitialLine = _line;
    }

    [Fact]
    public void Begin_LoadsSampleSceneAndStartsConversation() {
        string screen = Play("begin");
        Assert.StartsWith("== SampleScene ==", screen);
        Assert.Contains("text: The last train pulls into the empty seaside station.", screen);
    }

    [Fact]
    public void Exit_EndsTheProgram() {
        Play("exit");
        Assert.True(Engine.quit);
    }

    [Fact]
    public void Conversation_RevealsAtSpeechOrNarrationSpeedWithSpeakerName() {
        // The full text is taken before the run so the expected prefixes can be cut from it.
        string text = Program.data.conversation.dialogueLines[2].text;
        StartAt(2);
        // The scene runs 0.96 s after the frame that loads it, with a first character at once.
        string screen = Play("begin");
        Assert.Contains("name: Mika #5999E5", screen);
        // 49 is one character at once plus 0.96 s at the speech rate of 50 set in BuildSampleScene
        // (48 more).
        Assert.Contains("text: " + text.Substring(0, 49) + "\n", screen);

        Program.Load();
        StartAt(2);
        // With no speaker the line is narration, so it reveals at 80 characters per second.
        Program.data.conversation.dialogueLines[2].speaker = null;
        screen = Play("begin");
        Assert.Contains("name: none", screen);
        // 77 is one plus 0.96 s at 80, which is 76.8, counted as 76 whole characters.
        Assert.Contains("text: " + text.Substring(0, 77) + "\n", screen);
    }

    [Fact]
    public void Continue_TurnsPagesFollowsJumpsAndEnds() {
        StartAt(2);
        // The empty commands let the reveal finish, so the space then continues rather than being
        // ignored.
        Assert.Contains("text: I promised", Play("begin", "", "", "space"));
        Assert.Contains("text: Night falls", Play("", "space"));
        Assert.Contains("text: Where should we go first?", Play("", "space"));

        Program.Load();
        StartAt(7);
        // Continuing past the last line ends the dialogue and the title screen comes back.
        Assert.StartsWith("== TitleScreen ==", Play("begin", "", "space", "space"));
    }

    [Fact]
    public void Continue_IsIgnoredWhileRevealingOrWaitingForChoice() {
        StartAt(2);
        // A space during the reveal is ignored, so the first line is still showing.
        Assert.Contains("text: Coming! I slept through half the ride, so forgive me", Play("begin", "space"));

        Program.Load();
        StartAt(5);
        string screen = Play("begin", "space");
        Assert.Contains("text: Where should we go first?", screen);
        Assert.Contains("[1] The old shrine", screen);
    }

    [Fact]
    public void StepBack_RestoresPreviousLineAndPage() {
        // Walks forward to the choice line, waiting after each line so every space counts, then
        // steps back from there.
        Play("begin", "", "space", "", "space", "", "", "space", "", "space", "", "space", "");
        string screen = Play("b");
        Assert.Contains("text: Night falls", screen);
        Assert.DoesNotContain("[1]", screen);
        Assert.Contains("Ren: shown, x -400, angle -30, pose neutral, expression smiling", screen);
        Assert.Contains("text: I promised", Play("", "b"));
        Assert.Contains("text: Coming!", Play("", "b"));
    }

    [Fact]
    public void StepBack_KeepsAFlipOrHidingThatTheLineDidNotSet() {
        StartAt(1);
        Play("begin", "space", "", "", "space", "", "space", "");
        string screen = Play("b");
        Assert.Contains("text: I promised", screen);
        Assert.Contains("Ren: shown, x 0, angle -30", screen);

        // Mika was hidden by line 0 and line 1 does not list her.
        Program.Load();
        Play("begin", "space", "space", "");
        Assert.Contains("Mika: hidden", Play("b"));
    }

    [Fact]
    public void HideUI_HidesTheBoxAndBlocksInput() {
        // While the box is hidden, the space and b both leave the first line in place. A second h
        // shows it again.
        string screen = Play("begin", "h", "space", "b");
        Assert.Contains("ui: hidden", screen);
        Assert.False(Program.hideUI.activeSelf);
        Assert.Contains("text: The last train", Play("h"));
    }

    [Fact]
    public void Choices_AreStackedAndJumpToTheirLine() {
        StartAt(5);
        string screen = Play("begin");
        // The three buttons sit 40 apart around height 0, in the order the choices are listed.
        Assert.Contains("[1] The old shrine (height 40)\n[2] The harbour (height 0)\n[3] Go back home (height -40)", screen);
        screen = Play("2");
        Assert.Contains("text: The harbour, then.", screen);
        Assert.DoesNotContain("[1]", screen);

        // In hold mode a jump to a narration line stops the speaker.
        Program.Load();
        StartAt(4);
        Program.data.conversation.dialogueLines[5].choices[1].lineToJumpTo = 8;
        Play("begin");
        // The field name is used as the manager spells it.
        Program.manager.talkingAnimaitonMode = DialogueManager.TalkingAnimationMode.hold;
        Assert.Contains("doubt, talking", Play("space"));
        screen = Play("2");
        Assert.Contains("text: And so their evening began.", screen);
        Assert.DoesNotContain("talking", screen);
    }

    [Fact]
    public void Choices_ChangeConversationPlaysTheOtherConversation() {
        StartAt(5);
        Assert.Contains("text: Let's just go home.", Play("begin", "3"));
        Assert.Contains("text: They take the next train back.", Play("space"));
        Assert.StartsWith("== TitleScreen ==", Play("space"));
    }

    [Fact]
    public void Staging_SetsPoseExpressionPositionAndFlip() {
        string screen = Play("begin");
        Assert.Contains("Ren: shown, x -400, angle 30, pose neutral, expression neutral", screen);
        Assert.Contains("Mika: hidden, x 400", screen);
        // Line 1 holds Ren's pose and keeps its place with a zero position.
        Assert.Contains("Ren: shown, x -400, angle -30, pose neutral, expression smiling", Play("space"));
        // Line 2 eases Mika toward 240 rather than snapping.
        screen = Play("space");
        Assert.Contains("Mika: shown, x 262, angle 30, pose flex, expression happy, talking", screen);
    }

    [Theory]
    [InlineData(DialogueManager.TalkingAnimationMode.syncToText, true, false)]
    [InlineData(DialogueManager.TalkingAnimationMode.hold, true, true)]
    [InlineData(DialogueManager.TalkingAnimationMode.none, false, false)]
    public void Staging_TalkingFollowsTheMode(DialogueManager.TalkingAnimationMode _mode, bool _whileRevealing, bool _afterwards) {
        StartAt(1);
        Play("begin");
        Program.manager.talkingAnimaitonMode = _mode;
        Assert.Equal(_whileRevealing, Play("space").Contains("happy, talking"));
        // Two more seconds let the reveal finish, so this checks the talking state afterwards.
        Assert.Equal(_afterwards, Play("", "").Contains("happy, talking"));
    }

    [Fact]
    public void Ambient_PlaysFromLineTwo() {
        Play("begin", "space");
        Assert.Equal(0, Program.ambient.volume);
        Play("space");
        float raised = Program.ambient.volume;
        Assert.True(raised > 0);
        Play("b");
        Assert.True(Program.ambient.volume < raised);
    }

    [Fact]
    public void BlackFade_FadesInOnItsLineAndOutAfter() {
        StartAt(3);
        Play("begin");
        // TransitionFade closes 0.06 of the remaining gap to 1 each frame (fadeSpeed 3 × 0.02 s).
        // About fifty frames of this leave roughly 5 percent, so alpha is above 0.9.
        Assert.True(Program.fade.color.a > 0.9f);
        Play("space");
        Assert.True(Program.fade.color.a < 0.1f);
    }

    [Fact]
    public void OtherScripts_EditTheQueueStartAndHearSignals() {
        Play("begin");
        int started = 0, changed = 0, ended = 0;
        // Counts each signal raised after subscribing. The start that "begin" caused came before
        // this and is not counted.
        DialogueManager.Signal onStarted = () => started++, onChanged = () => changed++, onEnded = () => ended++;
        DialogueManager.OnDialogueStarted += onStarted;
        DialogueManager.OnDialogueLineChanged += onChanged;
        DialogueManager.OnDialogueEnded += onEnded;
        try {
            Dialogue hello = Line("Hello there."), bye = Line("Goodbye."), extra = Line("Never shown.");
            DialogueManager.ClearDialogueQueue();
            DialogueManager.AddDialogue(hello);
            // Adding the same line twice still leaves it in the queue once, as the expected list
            // shows.
            DialogueManager.AddDialogue(hello);
            DialogueManager.AddDialogue(bye);
            DialogueManager.AddDialogue(extra);
            DialogueManager.RemoveDialogue(extra);
            Assert.Equal(new List<Dialogue> { hello, bye }, Program.manager.currentDialogueQueue);

            DialogueManager.StartDialogue(0);
            // Sets Ren's state directly before any frame runs, so the screen shows the script's
            // call.
            Program.actors[0].SetCharacterState(Character.Emotions.happy, Character.Poses.flex, true);
            string screen = Play("");
            Assert.Contains("text: Hello there.", screen);
            Assert.Contains("Ren: shown, x -400, angle 30, pose flex, expression happy, talking", screen);
            Assert.StartsWith("== TitleScreen ==", Play("space", "space"));
            // Pins how many times each signal fired while the queued lines were played and ended.
            Assert.Equal((2, 2, 1), (started, changed, ended));
        }
        finally {
            DialogueManager.OnDialogueStarted -= onStarted;
            DialogueManager.OnDialogueLineChanged -= onChanged;
            DialogueManager.OnDialogueEnded -= onEnded;
        }
    }

    [Fact]
    public void Manager_IgnoresEmptyHistoryAndIndicesPastTheEnd() {
        StartAt(5);
        Play("begin");
        DialogueManager.ChoiceSelect(3);
        DialogueManager.StartDialogue(9);
        string screen = Play("");
        Assert.Contains("text: Where should we go first?", screen);
        Assert.Contains("[1] The old shrine", screen);
        // With no earlier line to go back to, b keeps the same line but the choice buttons are
        // gone.
        screen = Play("b");
        Assert.Contains("text: Where should we go first?", screen);
        Assert.DoesNotContain("[1]", screen);
    }

    private static Dialogue Line(string _text) {
        // Gives the new line empty lists, as Fill does for lines loaded from JSON.
        return new Dialogue { text = _text, choices = new List<Choice>(), characterStates = new List<Dialogue.CharacterState>() };
    }
}
