/*
 * Handles the login form: it restores the saved nick and password on startup, sends one login per
 * attempt, and reacts to the server's reply. Credentials are stored in PlayerPrefs as "nick;pass"
 * with every character shifted by encryptionShift, and read back with the reverse shift. The
 * boolAuth flag blocks repeat sends until a wrong-password reply clears it.
 */
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace NetManager {
    public class SendNick : MonoBehaviour
    {
        // Сдвиг для шифрования
        private int encryptionShift = 3;
        /// <summary>
        /// Set in Awake, so the most recently awakened instance is the one other code reaches.
        /// </summary>
        public static SendNick singleton { get; private set; }
        public TMP_InputField inputNick;
        public TMP_InputField inputPass;
        public GameObject panel_canvas;
        public bool auto_auth;
        public bool boolAuth;
        public TextMeshProUGUI otvetAuthText;
        public GameObject panel_download_update;
        public string urlToOpen = "https://downloads.example/game";

        public void Awake() {
            singleton = this;
            if (PlayerPrefs.HasKey("Fg95g1g94A")) {
                string zachifrovannoeSoobschenie = PlayerPrefs.GetString("Fg95g1g94A");
                // DecryptString undoes EncryptString with the same shift, giving back "nick;pass";
                // a nick or password containing ';' splits into more than two parts and leaves the
                // fields empty.
                string dannie = DecryptString(zachifrovannoeSoobschenie, encryptionShift);
                Debug.Log("НАШЛО ДАННЫЕ");

                // Разделяем строку на части, используя ";" в качестве разделителя
                string[] chasti = dannie.Split(';');

                // Проверяем, что разделение успешно произошло и получены две части
                if (chasti.Length == 2) {
                    // Первая часть - это первое слово
                    string nick = chasti[0];

                    // Вторая часть - это второе слово
                    string pass = chasti[1];

                    // Присваиваем значения полям ввода
                    inputNick.text = nick;
                    inputPass.text = pass;
                    Debug.Log("вписали");
                }
            }
        }
        public void SendAuthVoid() { // отправка на сервер данных об авторизации
            Debug.Log("отправляем");
            // boolAuth stays true after a send and is cleared only by a "0" reply, so until then
            // further clicks only log.
            if(!boolAuth) {
                // Trims the input and swaps Cyrillic letters that look like Latin ones for their
                // Latin forms, so "Сам" becomes "Caм"; the password gets the same mapping.
                string nick = inputNick.text.Trim().Replace("а", "a").Replace("о", "o").Replace("е", "e").Replace("с", "c").Replace("р", "p").Replace("у", "y").Replace("А", "A").Replace("В", "B").Replace("Т", "T").Replace("В", "B").Replace("О", "O").Replace("Р", "P").Replace("М", "M").Replace("Н", "H").Replace("К", "K").Replace("Е", "E").Replace("С", "C");
                string pass = inputPass.text.Trim().Replace("а", "a").Replace("о", "o").Replace("е", "e").Replace("с", "c").Replace("р", "p").Replace("у", "y").Replace("А", "A").Replace("В", "B").Replace("Т", "T").Replace("В", "B").Replace("О", "O").Replace("Р", "P").Replace("М", "M").Replace("Н", "H").Replace("К", "K").Replace("Е", "E").Replace("С", "C");
                Debug.Log(nick);
                // Both values need at least 4 characters after trimming; shorter input is ignored
                // without a message, and boolAuth stays false.
                if (nick.Length > 3 && pass.Length > 3) {
                    string dannie = nick + ";" + pass; // Пример сообщения
                    // The pair is saved before the server answers, so even a rejected pair is what
                    // Awake restores next time.
                    string shifr = EncryptString(dannie, encryptionShift);
                    PlayerPrefs.SetString("Fg95g1g94A", shifr);
                    CustomNetworkManager.singleton.SendAuthNaServer(nick, pass);
                    boolAuth = true;
                }
            }else
            {
                Debug.Log("уже отправлена");
            }
        }

        // Методы шифрования и дешифрования
        private string EncryptString(string input, int shift) {
            char[] buffer = input.ToCharArray();
            for (int i = 0; i < buffer.Length; i++) {
                char letter = buffer[i];
                // Adding the shift wraps within the 16-bit char range; with shift 3, 'a' (97)
                // becomes 'd' (100) and ';' becomes '>'.
                letter = (char)(letter + shift);
                buffer[i] = letter;
            }
            return new string(buffer);
        }

        private string DecryptString(string input, int shift) {
            char[] buffer = input.ToCharArray();
            for (int i = 0; i < buffer.Length; i++) {
                char letter = buffer[i];
                letter = (char)(letter - shift);
                buffer[i] = letter;
            }
            return new string(buffer);
        }

        public void RpcOtvetResultAuth(string code_otvet) {
            // Only two codes are handled; after "oldversion" or any other code boolAuth stays
            // true, so no new login can be sent.
            if(code_otvet == "oldversion") {
                //информируем что нужно скачать новую версию

                panel_download_update.SetActive(true);
            }else if(code_otvet == "0") {
                otvetAuthText.text = "Неверный пароль!";
                boolAuth = false;
            }
        }
        public void OpenURLInBrowser() {
            // Открываем URL в браузере
            Application.OpenURL(urlToOpen);
        }
    }
}
