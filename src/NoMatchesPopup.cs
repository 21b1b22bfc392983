/*
 * Wraps a PopupManager for the no-matches notice. Show opens it at once, while Hide closes it
 * after a one-second delay in a coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NoMatchesPopup : MonoBehaviour
{
    public Rainbow.PopupManager Popup;

    public void Show()
    {
        Popup.Show();        
    }

    public void Hide()
    {
        StartCoroutine(StartHide());
    }

    IEnumerator StartHide()
    {
        yield return new WaitForSeconds(1.0f);
        Popup.Hide();
    }
}
