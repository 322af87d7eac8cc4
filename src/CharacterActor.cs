/*
 * Drives one on-screen character. DialogueManager calls the Set methods to choose emotion, pose,
 * talking, flip and horizontal slot, and Update eases the sprite toward that slot each frame.
 * Emotion and pose are played by name on separate Animator layers, and talking is a layer weight
 * switched between 0 and 1. Awake has to run before any Set call, because it caches the Animator,
 * its layer indices and the base y rotation.
 */
using UnityEngine;

public class CharacterActor : MonoBehaviour
{
    public Character character;
    [SerializeField] private GameObject characterUiSprite;
    [HideInInspector] public float screenPosition;
    public Character.Emotions emotion { get; private set; } = Character.Emotions.neutral;
    public Character.Poses pose { get; private set; } = Character.Poses.neutral;
    public bool isShown => characterUiSprite.activeSelf;
    private float currentPosition;
    private float startingPosition;
    private const float moveSpeed = 0.7f;
    private const float lerpSpeed = 2f;
    
    private float angle;
    public bool flipped = false;

    private Animator anim;
    private int talkingLayer;
    private int poseLayer;
    private int expressionLayer;
    private bool isTalking = false;

    
    private void Awake() {

        // Base y rotation, mirrored by SetCharacterFlipped; for example 20 becomes -20 when
        // flipped.
        angle = transform.localEulerAngles.y;

        anim = GetComponent<Animator>();
        poseLayer = anim.GetLayerIndex("Pose");
        expressionLayer = anim.GetLayerIndex("Expression");
        talkingLayer = anim.GetLayerIndex("Talking");
    }

    void Start()
    {
    }

    void Update()
    {
        if (currentPosition != screenPosition)
        {
            // Each frame covers a fraction lerpSpeed * deltaTime of the remaining gap, about 0.033
            // at 60 fps, so the motion slows as it nears the target.
            currentPosition = Mathf.Lerp(currentPosition, screenPosition, lerpSpeed * Time.deltaTime);
            // Converts half-screen units to pixels: 0.5 on a 1600-wide screen gives 0.5 * 1600 / 2
            // = 400 right of centre.
            characterUiSprite.transform.localPosition = Vector3.right * currentPosition * DialogueManager.ScreenWidth / 2;
        }
    }

    private void ResetCharacter() {
        SetCharacterState(Character.Emotions.neutral, Character.Poses.neutral);
        SetCharacterPosition(0, true);
    }

    public void SetCharacterState(Character.Emotions _emotion = Character.Emotions.hold, Character.Poses _pose = Character.Poses.hold, bool _isTalking = false) {
        SetCharacterEmotion(_emotion);
        SetCharacterPose(_pose);
        SetIsTalking(_isTalking);
    }

    public void SetCharacterPosition(float _xPosition, bool snap = false) {
        // - 1 position is exactly half the screen to the left
        // - 0 position is exactly half screen position
        // - 1 position is exactly half the screen to the right
        if (_xPosition == 0) {
            return;
        }

        screenPosition = _xPosition;
        // Snap skips the easing in Update by jumping straight to the target.
        if (snap) {
            currentPosition = screenPosition;
        }
        characterUiSprite.transform.localPosition = Vector3.right * currentPosition * DialogueManager.ScreenWidth / 2;
    }

    public void SetCharacterFlipped(bool _flipped = false) {
        flipped = _flipped;
        transform.localEulerAngles = new Vector3(0, flipped ? -angle : angle, 0);
        Debug.Log("Set the character's angle to: " + angle);
    }

    public void SetIsTalking(bool _value = false) {
        isTalking = _value;
        anim.SetLayerWeight(talkingLayer, isTalking ? 1 : 0);
    }

    public void SetCharacterEmotion(Character.Emotions _emotion = Character.Emotions.hold) {
        if (_emotion != Character.Emotions.hold) {

            emotion = _emotion;
            // The Expression layer needs a state named exactly like the enum member, such as
            // "happyEyesClosed".
            anim.Play(_emotion.ToString(), expressionLayer);
        }
    }

    public void SetCharacterPose(Character.Poses _pose = Character.Poses.hold) {
        if (_pose == Character.Poses.disable) {
            characterUiSprite.SetActive(false);
        }
        else if (_pose != Character.Poses.hold) {
            characterUiSprite.SetActive(true);
        }
        
        // A concrete pose also becomes the stored pose and plays the Pose-layer state of the same
        // name.
        if (_pose != Character.Poses.hold && _pose != Character.Poses.disable) {
            pose = _pose;
            anim.Play(_pose.ToString(), poseLayer);
        }
    }
}
