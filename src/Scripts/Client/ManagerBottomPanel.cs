/*
 * Switches the bottom navigation between the profile panel, the private-message panel and the map
 * view. Inicialization must run first: it keeps the player object and adds click handlers that use
 * panels on the scene object named ManagerNaznacheniya and the player's PanelPlayer, PlayerNick
 * and PlayerLS components. CloseDialog reads dialog_open_from_profile to decide where a closed
 * conversation returns.
 */
using UnityEngine;
using UnityEngine.UI;

public class ManagerBottomPanel : MonoBehaviour
{
    /// <summary>
    /// Set to false when the message button opens the panel; if true, CloseDialog shows the profile
    /// panel again.
    /// </summary>
    public bool dialog_open_from_profile;
    public GameObject player;
    /// <summary>
    /// Each call adds another listener to each button, so a second call makes one click run each
    /// handler twice.
    /// </summary>
    public void Inicialization(GameObject player_param)
    {
        player = player_param;

        GameObject.Find("ButtonProfile").GetComponent<Button>().onClick.AddListener(delegate {
            // If the shared profile panel is already showing, its old children are destroyed and
            // the player's own profile, found by nick, is built again.
            if (GameObject.Find("ManagerNaznacheniya").GetComponent<ManagerNaznacheniya>().parent_profile_panel.activeInHierarchy)
            {
                foreach(Transform t in player.GetComponent<PanelPlayer>().parent_profile_panel.transform)
                {
                    Destroy(t.gameObject);
                }
                player.GetComponent<PanelPlayer>().OpenProfile(player.GetComponent<PlayerNick>().nick);
            }
            else
            {
                GameObject.Find("ManagerNaznacheniya").GetComponent<ManagerNaznacheniya>().parent_profile_panel.SetActive(true);
                // An empty profile container means no profile has been built yet, so the own
                // profile is opened and both cached profile collections are cleared.
                if(player.GetComponent<PanelPlayer>().parent_profile_panel.transform.childCount < 1)
                {
                    player.GetComponent<PanelPlayer>().OpenProfile(player.GetComponent<PlayerNick>().nick);
                    player.GetComponent<PanelPlayer>().info_profiles.Clear();
                    player.GetComponent<PanelPlayer>().profilesDictionary.Clear();
                }
            }
            // Each profile click also hides the message panel and closes any open conversation.
            GameObject.Find("ManagerNaznacheniya").GetComponent<ManagerNaznacheniya>().parent_ls.SetActive(false);
            player.GetComponent<PlayerLS>().ClosePerepiska();
        });

        GameObject.Find("ManagerNaznacheniya").GetComponent<ManagerNaznacheniya>().button_open_ls.GetComponent<Button>().onClick.AddListener(delegate {

            player.GetComponent<PlayerLS>().LoadSobesedniki();

            GameObject.Find("ManagerNaznacheniya").GetComponent<ManagerNaznacheniya>().parent_ls.SetActive(true);
            // parent_ls child index 1 is hidden each time the message panel opens, so the panel's
            // child order matters.
            if(GameObject.Find("ManagerNaznacheniya").GetComponent<ManagerNaznacheniya>().parent_ls.transform.GetChild(1).gameObject.activeInHierarchy)
            {
                GameObject.Find("ManagerNaznacheniya").GetComponent<ManagerNaznacheniya>().parent_ls.transform.GetChild(1).gameObject.SetActive(false);
            }
            GameObject.Find("ManagerNaznacheniya").GetComponent<ManagerNaznacheniya>().parent_profile_panel.SetActive(false);
            dialog_open_from_profile = false;
        });

        GameObject.Find("ButtonMap").GetComponent<Button>().onClick.AddListener(delegate {
            GameObject.Find("ManagerNaznacheniya").GetComponent<ManagerNaznacheniya>().parent_profile_panel.SetActive(false);
            GameObject.Find("ManagerNaznacheniya").GetComponent<ManagerNaznacheniya>().parent_ls.SetActive(false);
            player.GetComponent<PlayerLS>().ClosePerepiska();
        });

    }


    public void CloseDialog()
    {
        
        // When the flag is false, only child index 1 of the message panel is hidden and the rest
        // of that panel stays visible.
        if(dialog_open_from_profile)
        {
            GameObject.Find("ManagerNaznacheniya").GetComponent<ManagerNaznacheniya>().parent_profile_panel.SetActive(true);
            GameObject.Find("ManagerNaznacheniya").GetComponent<ManagerNaznacheniya>().parent_ls.SetActive(false);
        }
        else
        {
            GameObject.Find("ManagerNaznacheniya").GetComponent<ManagerNaznacheniya>().parent_ls.transform.GetChild(1).gameObject.SetActive(false);
        }
        player.GetComponent<PlayerLS>().ClosePerepiska();
    }

    public void DeleteAllChilds()
    {
    }
    public void ClickOnMap()
    {
    }

    public void ClickOnLs()
    {
    }

    public void ClickOnProfile()
    {
    }
}
