/*
 * Shows a two-button message dialog, fills in its text, stores a callback for each button and
 * grows the box to fit the message. Each button handler hides the dialog and then runs its stored
 * callback, if one was given.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ReviewDialog : MonoBehaviour
{
    public Text Comment, ButtonL, ButtonR;
    public RectTransform Box;
    Action _OnLeftButton, _OnRightButton;

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void OnOpen(string comment, string left, string right, Action eventL, Action eventR)
    {
        gameObject.SetActive(true);
        Comment.text = comment;
        ButtonL.text = left;
        // A missing right-button label is allowed; its text is then skipped.
        if (ButtonR)
            ButtonR.text = right;
        _OnLeftButton = eventL;
        _OnRightButton = eventR;

        // Each whole 56 units of text height adds 54 to a base of 240, e.g. height 120 gives extra
        // 2 and a box height of 348.
        int extra = (int)(Comment.preferredHeight / 56);
        int height = 240 + 54 * extra;
        var sizeDelta = Box.sizeDelta;
        sizeDelta.y = height;
        Box.sizeDelta = sizeDelta;
        return;
    }

    public void OnClose()
    {
        gameObject.SetActive(false);
    }

    public void OnLeftButton()
    {
        // Hiding comes first, so a callback that calls OnOpen again leaves the dialog visible.
        OnClose();
        if (_OnLeftButton != null)
            _OnLeftButton();
    }

    public void OnRightButton()
    {
        OnClose();
        if (_OnRightButton != null)
            _OnRightButton();
    }
}
