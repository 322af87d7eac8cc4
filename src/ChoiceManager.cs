/*
 * Uses the scene's one instance to spawn a vertical column of choice buttons under its transform.
 * It forwards the picked index to DialogueManager and destroys the buttons.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChoiceManager : MonoBehaviour
{
    private static ChoiceManager singleton;

    [SerializeField] private GameObject choiceButtonPrefab;
    [SerializeField] private Canvas canvas;
    public float spacing = 40;

    private void Awake() {
        singleton = this;
    }

    public static void CreateChoices(List<Choice> _choices) {
        
        // Reset position to 0
        singleton.transform.localPosition = Vector3.zero;
        float offset = 0;
        foreach (Choice choice in _choices) {
            GameObject buttonObject = Instantiate(singleton.choiceButtonPrefab, singleton.transform);
            buttonObject.transform.position -= Vector3.up * offset * singleton.canvas.transform.localScale.y;
            offset += singleton.spacing;
            buttonObject.GetComponent<ChoiceButton>().CreateChoice(choice.choiceDescription);
        }
        // Buttons stack downward by spacing scaled by the canvas, then the parent is raised by
        // half the span to centre them. With 3 choices, spacing 40 and scale 1, buttons sit at 0,
        // -40 and -80, and the parent rises 40, giving 40, 0 and -40.
        singleton.transform.position += Vector3.up * singleton.spacing * singleton.canvas.transform.localScale.y * (_choices.Count - 1) / 2;
    }

    public static void ChoiceSelected(int index) {
        DeleteChoices();
        DialogueManager.ChoiceSelect(index);
        Debug.Log("Selected option: " + index);
    }

    public static void DeleteChoices() {
        // Destroy takes effect at the end of the frame, so childCount stays fixed during the loop
        // and every button is removed.
        for(int i = 0; i < singleton.transform.childCount; i++) {
            Destroy(singleton.transform.GetChild(i).gameObject);
        }
    }
}
