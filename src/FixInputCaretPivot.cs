/*
 * Applies FixedPivot to the first RectTransform under the input field that has no Text component.
 * This happens once in Start and again each time the field gains focus, which _previouslyFocused
 * detects.
 */
using UnityEngine;
using UnityEngine.UI;

public class FixInputCaretPivot : MonoBehaviour
{
    //Set this to your inputfield 
    public InputField input;
    private bool _previouslyFocused = false;

    //Set this to your target pivot
    public Vector2 FixedPivot;

    // Use this for initialization
    void Start()
    {
        DoFix();
    }

    void OnEnable()
    {
        _previouslyFocused = false;
    }

    void LateUpdate()
    {
        if (!input.isFocused)
        {
            _previouslyFocused = false;
            return;
        }

        if (!_previouslyFocused)
        {
            _previouslyFocused = true;
            DoFix();
        }
    }

    void DoFix()
    {
        // The results include the field's own transform, which is skipped, and follow hierarchy
        // order, so the first Text-less child wins.
        var carets = input.GetComponentsInChildren<RectTransform>();
        foreach (var c in carets)
        {
            if (c == input.transform)
            {
                continue;
            }

            var text = c.GetComponent<Text>();
            if (text == null)
            {
                c.pivot = FixedPivot;
                break;
            }
        }
    }
}
