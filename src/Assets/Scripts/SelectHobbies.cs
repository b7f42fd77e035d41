/*
 * Keeps a player's chosen hobbies in step with two UI lists and a comma-joined string.
 * Initialization caches both containers, loads the saved list and draws the UI, so it must run
 * before any other call. AddNewHobby and DestroyMyHobby change myHobbiesList, rebuild new_hobbies
 * and then redraw every row. The click handlers on the rows call back into those two methods.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SelectHobbies : MonoBehaviour
{
    public GameObject prefab_vibrannoe_hobbi, prefab_hobbi_v_spiske;
    public int maxHobbies = 6; // Максимальное количество хобби
    /// <summary>
    /// The order of entries here is the order in which the chosen rows are drawn and joined.
    /// </summary>
    private List<string> myHobbiesList = new List<string>();
    /// <summary>
    /// Mirrors myHobbiesList as text, for example ["Chess","Music"] gives "Chess,Music".
    /// </summary>
    public string new_hobbies;
    public List<string> all_hobbies;

    private Transform selectedHobbiesParent;
    private Transform availableHobbiesParent;

    public void Initialization(string my_hobbies)
    {
        new_hobbies = my_hobbies;
        // Получаем ссылки на родительские контейнеры
        selectedHobbiesParent = transform.GetChild(1);
        availableHobbiesParent = transform.GetChild(2).GetChild(0);

        // Заполняем список выбранных хобби
        if(my_hobbies != "")
        {
            // An empty string skips this step, so the list stays as it was, which is empty on the
            // first call.
            myHobbiesList = my_hobbies.Split(',').ToList();
        }

        UpdateHobbiesUI();
    }

    private void UpdateHobbiesUI()
    {
        // Очищаем контейнеры перед обновлением
        foreach (Transform child in selectedHobbiesParent)
        {
            // Every row is rebuilt on each change, so the handlers never point at stale rows.
            Destroy(child.gameObject);
        }

        foreach (Transform child in availableHobbiesParent)
        {
            Destroy(child.gameObject);
        }

        // Отображаем выбранные хобби
        if (myHobbiesList.Count > 0)
        {
            foreach (string hobby in myHobbiesList)
            {
                GameObject newPrefabMyHobby = Instantiate(prefab_vibrannoe_hobbi, selectedHobbiesParent);
                newPrefabMyHobby.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = hobby;

                // Привязываем обработчик события после инстанцирования
                newPrefabMyHobby.transform.GetChild(1).GetComponent<Button>().onClick.AddListener(() =>
                {
                    // Each iteration captures its own row, so each button removes only its own
                    // hobby.
                    DestroyMyHobby(newPrefabMyHobby);
                });
            }
        }

        // Отображаем все хобби, исключая те, что уже в списке "Мое"
        LayoutRebuilder.ForceRebuildLayoutImmediate(selectedHobbiesParent.GetComponent<RectTransform>());
        // Except also drops duplicates in all_hobbies, and the rest is sorted alphabetically, so
        // the list only shows hobbies that are not chosen.
        List<string> availableHobbies = all_hobbies.Except(myHobbiesList).OrderBy(hobby => hobby).ToList();
        foreach (var currentHobby in availableHobbies)
        {
            GameObject newPrefabHobby = Instantiate(prefab_hobbi_v_spiske, availableHobbiesParent);
            newPrefabHobby.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = currentHobby;

            // Привязываем обработчик события к кнопке
            newPrefabHobby.GetComponent<Button>().onClick.AddListener(() =>
            {
                AddNewHobby(currentHobby);
            });
        }
        LayoutRebuilder.ForceRebuildLayoutImmediate(availableHobbiesParent.GetComponent<RectTransform>());
    }

    public void AddNewHobby(string newHobby)
    {
        // Проверяем, что количество хобби не превышает максимальное и хобби не существует в списке
        if (myHobbiesList.Count < maxHobbies && !myHobbiesList.Contains(newHobby))
        {
            myHobbiesList.Add(newHobby);
            UpdateNewHobbiesString();
            UpdateHobbiesUI();
        }
        else
        {
            Debug.Log("Невозможно добавить больше 6 хобби.");
        }
    }

    public void DestroyMyHobby(GameObject hobbyToDestroy)
    {
        // The hobby is found by its label text, and Remove drops only the first matching entry.
        string extractedText = hobbyToDestroy.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text;

        // Удаляем хобби из списка
        myHobbiesList.Remove(extractedText);
        UpdateNewHobbiesString();
        UpdateHobbiesUI();
    }

    private void UpdateNewHobbiesString()
    {
        // Объединяем список хобби в строку с запятой в качестве разделителя
        new_hobbies = string.Join(",", myHobbiesList);
    }
}
