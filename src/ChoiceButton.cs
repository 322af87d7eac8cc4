/*
 * Shows one choice's text and, when clicked, reports its sibling index to ChoiceManager, so the
 * button order has to match the choice list order.
 */
using UnityEngine;
using TMPro;

public class ChoiceButton : MonoBehaviour
{
    [SerializeField] private TMP_Text choiceText;

    public void CreateChoice(string _buttonText) {
        choiceText = GetComponentInChildren<TMP_Text>();
        choiceText.text = _buttonText;
    }

    public void ChoiceSelected() {
        ChoiceManager.ChoiceSelected(transform.GetSiblingIndex());
    }
}
