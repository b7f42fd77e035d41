/*
 * Wires two buttons to the Animator bools "obnimanie" and "dance". Each button toggles its own
 * bool, clears the other so at most one is on, and then hides the button panel.
 */
using Mirror;
using System;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class ProfileSkinInfo
{
    public string nick;
    public string string_avatarka;
    // Панель того, к кому перешли
    public GameObject panel_profile;
}

public class PlayerAnimations : MonoBehaviour
{
    Transform panel_animations;

    /// <summary>
    /// Child 0 of parent_buttons_animations toggles obnimanie and child 1 toggles dance; the panel
    /// is stored so both handlers can hide it.
    /// </summary>
    public void InicializationButtonsAnimations(Transform parent_buttons_animations)
    {
        panel_animations = parent_buttons_animations;

        // Обниматься
        Button buttonObnimanie = parent_buttons_animations.GetChild(0).GetComponent<Button>();
        buttonObnimanie.onClick.AddListener(() =>
        {
            if (!GetComponent<Animator>().GetBool("obnimanie"))
            {
                // Turning one animation on clears the other first; pressing the active one only
                // turns it off.
                SbrosAnim("obnimanie");
                GetComponent<Animator>().SetBool("obnimanie", true);
            }
            else
                GetComponent<Animator>().SetBool("obnimanie", false);

            panel_animations.gameObject.SetActive(false);
        });

        // Танцевать
        Button buttonDance = parent_buttons_animations.GetChild(1).GetComponent<Button>();
        buttonDance.onClick.AddListener(() =>
        {
            if (!GetComponent<Animator>().GetBool("dance"))
            {
                SbrosAnim("dance");
                GetComponent<Animator>().SetBool("dance", true);
            }
            else
                GetComponent<Animator>().SetBool("dance", false);

            panel_animations.gameObject.SetActive(false);
        });
    }

    /// <summary>
    /// Clears every known bool except exception, e.g. SbrosAnim("dance") clears only obnimanie; any
    /// other string clears both.
    /// </summary>
    public void SbrosAnim(string exception)
    {
        Animator anim = GetComponent<Animator>();

        if(exception != "obnimanie")
            anim.SetBool("obnimanie", false);

        if (exception != "dance")
            anim.SetBool("dance", false);
    }
}
