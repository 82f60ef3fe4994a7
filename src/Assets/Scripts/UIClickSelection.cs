/*
 * Makes the items under one parent act as a single-choice group. A click hides every sibling's
 * "SelectedBackground" child and then shows this item's selectedBackground.
 */
using UnityEngine;

public class UIClickSelection : MonoBehaviour
{
    public GameObject selectedBackground;

    private void Start() {
        RemoveAllSelections();
    }

    private void Update () {}

    public void RemoveAllSelections() {
        // The search starts at the parent, so it includes this item. Each item found must have a
        // child named SelectedBackground.
        UIClickSelection[] siblings = transform.parent.GetComponentsInChildren<UIClickSelection>();
        foreach (UIClickSelection s in siblings) {
            NGUITools.SetActive(s.transform.Find("SelectedBackground").gameObject, false);
        }
    }


    private void OnClick()
    {
        RemoveAllSelections();
        NGUITools.SetActive(selectedBackground, true);
    }
}
