/*
 * Two seconds after this component starts, a coroutine activates the assigned GameObject.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SetActiveTrue : MonoBehaviour
{
    public GameObject objectt;

    private void Start()
    {
        StartCoroutine(ActivateObjectAfterDelay());
    }

    private IEnumerator ActivateObjectAfterDelay()
    {
        // Scaled time, so a zero timeScale postpones activation.
        yield return new WaitForSeconds(2f);
        objectt.SetActive(true);
    }
}
