/*
 * Holds scene references for buttons, panels, inputs and cameras that are set in the Unity
 * inspector; it has no logic of its own. ManagerBottomPanel finds it with
 * GameObject.Find("ManagerNaznacheniya"), so the object needs that exact name and must be active.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ManagerNaznacheniya : MonoBehaviour
{
    /// <summary>
    /// Header only adds group labels in the inspector and does not change runtime behaviour.
    /// </summary>
    [Header("Buttons")]
    public GameObject button_toggle_rezhim_build;
    public GameObject button_ustanovka_object;
    public GameObject button_toggle_brush;
    public GameObject button_delete_object;
    public GameObject button_rotate_object_build;

    [Header("Panels")]

    public Button button_toggle_my_skins;
    public GameObject panel_my_skins;
    public GameObject parent_spisok_my_skins;
    public GameObject buttonsChangeTypeMySkins;
    public Button save_skin;
    public TMP_InputField inputChat;
    public Button buttonSendChat;
    public GameObject panelChat;
    public GameObject alertChat;

    public Button button_toggle_shop_skins;
    public GameObject panel_shop_skins;
    public GameObject parent_spisok_shop_skins;
    public GameObject buttonsChangeTypeShopSkins;

    public GameObject panelPlayer;
    public TextMeshProUGUI textNickPanelPlayer;
    public SliderValueDisplay sliderValueDisplay;
    /// <summary>
    /// ManagerBottomPanel shows and hides this panel and uses its active state to decide whether to
    /// rebuild the profile.
    /// </summary>
    public GameObject parent_profile_panel;
    public GameObject button_start_ruletka;
    public GameObject button_stop_ruletka;
    public GameObject button_like_ruletka;

    public GameObject panel_spisok_objects;
    public GameObject playerTextureCam;
    public GameObject playerAvatarCam;

    public GameObject button_start_casino;
    public GameObject panel_mini_game;
    public GameObject panel_find_para_game;

    public GameObject panel_viktorina;
    public GameObject panel_english;

    /// <summary>
    /// ManagerBottomPanel calls GetComponent&lt;Button&gt; on this object, so it needs a Button
    /// component.
    /// </summary>
    public GameObject button_open_ls;
    public GameObject panel_sobesedniki;
    public GameObject panel_perepiska;


    public Canvas gameCanvas;


    public Transform parentPlusMoneyInfo;

    public Image frontImage;
    public Image backImage;

    public GameObject gameCamera;

    // LS panel
    public GameObject parent_ls;
    public Transform parent_buttons_animations;

    // Rich
    public GameObject panel_rating_rich;
    public GameObject button_open_rating;
    public GameObject button_get_daily_nagrada;

    // Find
    public TMP_InputField input_findPlayers;
    public GameObject panel_find_players;
    public Button button_open_find_players;
}
