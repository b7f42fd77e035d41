/*
 * Shows tutorial steps one at a time for the local player. Start copies the synced step index and,
 * if it is not negative, shows that step. EndStep advances the index. Each step's text appears one
 * second later in a new panel under the object named Canvas.
 */
using Mirror;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class PlayerTutorial : NetworkBehaviour
{
    [SyncVar]
    public int cmd_id_step;
    public int id_step;
    public string[] text_tutorial;
    public GameObject prefab_panel_tutorial;

    void Start()
    {
        if (isLocalPlayer)
        {
            id_step = cmd_id_step;
            if(id_step >= 0)
            {
                ShowTutorialStep();
            }
        }
    }

    public void EndStep()
    {
        // Only the local index advances here; cmd_id_step is left unchanged.
        id_step++;
        StartCoroutine(DelayedShowTutorialStep(1f));
    }

    IEnumerator DelayedShowTutorialStep(float delay)
    {
        yield return new WaitForSeconds(delay);

        // An index past the last text, such as 3 with three entries, logs a warning and shows
        // nothing.
        if (id_step < 0 || id_step >= text_tutorial.Length)
        {
            Debug.LogWarning("Tutorial step index out of bounds.");
            yield break;
        }

        string text = text_tutorial[id_step];
        // Turns literal backslash-n sequences in the stored strings into real line breaks.
        text = text.Replace("\\n", "\n");

        GameObject canvas = GameObject.Find("Canvas");
        // Each step spawns a new panel; earlier ones are not removed here.
        GameObject panelTutorialInstance = Instantiate(prefab_panel_tutorial, canvas.transform);
        panelTutorialInstance.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = text;
    }

    private void ShowTutorialStep()
    {
        StartCoroutine(DelayedShowTutorialStep(1f));
    }
}
