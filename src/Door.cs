/*
 * Shows a loading panel, waits transationTime seconds and then runs the given callback; Start
 * hides the panel and publishes this instance as mainLoading.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Door : MonoBehaviour
{
    public static Door mainLoading;
    [SerializeField] private PanelScript loading;
    [SerializeField] private float transationTime = 1.5f;

    void Start()
    {
        mainLoading = this;    
        loading.SetActive(false);
    }

    public void CloseDoor(System.Action next)
    {
        loading.SetActive(true);
        StartCoroutine(Close(next));
    }

    private IEnumerator Close(System.Action next)
    {
        yield return new WaitForSeconds(transationTime);
        // next is invoked without a null check, so callers must pass an action; the panel is left
        // showing, since only Start hides it.
        next();
    }
}
