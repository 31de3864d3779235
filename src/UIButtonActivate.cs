/*
 * Makes a Button open its TargetObject and look highlighted while that target is active. Awake
 * saves the normal colour, hooks clicks and registers this button on the target's UIPanel;
 * HasBeenActivated and HasBeenDeactivated swap the normal colour between highlighted and saved.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class UIButtonActivate : MonoBehaviour
{
    public GameObject TargetObject;
    private Color _savColor;

    void Awake()
    {
        Button button = GetComponent<Button>();
        ColorBlock colors = button.colors;
        _savColor = colors.normalColor;
        button.onClick.AddListener( () =>{ DoClick();});
        TargetObject.GetComponent<UIPanel>().MyButton = gameObject;
    }

    public void DoClick() {
        if (!TargetObject.activeSelf)
        {
            TargetObject.SetActive(true);
        }
    }

    public void HasBeenActivated() {
        // A zero-delay Invoke runs the recolouring on a later update rather than inside the
        // caller.
        Invoke("_HasBeenActivated",0);
    }

    private void _HasBeenActivated()
    {
        Button button = GetComponent<Button>();
        ColorBlock colors = button.colors;
        button.Select();button.OnSelect(null);
        colors.normalColor = colors.highlightedColor;
        button.colors = colors;
    }

    public void HasBeenDeactivated()
    {
        Button button = GetComponent<Button>();
        ColorBlock colors = button.colors;
        colors.normalColor = _savColor;
        button.colors = colors;
    }
}
