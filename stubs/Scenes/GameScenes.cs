// Stand-in for the Unity scenes ("Auth", "GameScene") and prefabs of the game, which are not in the repository:
// builds in code the objects that the scripts look up, are handed or instantiate, and no more.
// This file: the entry point and the small helpers that make UI nodes, sprites and the drawn body.
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Scenes
{
    public static partial class GameScenes
    {
        /// <summary>Builds the prefabs and registers the builders of the "Auth" and "GameScene" scenes.
        /// Call it once after each engine reset.</summary>
        public static void Register()
        {
            blank = null;
            Kit kit = BuildPrefabs();
            SceneManager.RegisterBuilder("Auth", () => BuildAuth(kit));
            SceneManager.RegisterBuilder("GameScene", () => BuildGame(kit));
        }

        /// <summary>What the scenes take from the prefabs: the assets that scene objects reference.</summary>
        sealed class Kit
        {
            public RenderTexture avatarTexture;
            public GameObject player, miniGameManager, casino, findPara, victorina, english, cloud;
        }

        // ---------------- helpers ----------------

        static Sprite blank;
        static Sprite Blank() => blank ?? (blank = Sprite.Create(new Texture2D(16, 16), new Rect(0, 0, 16, 16), new Vector2(0.5f, 0.5f)));

        static GameObject Prefab(string name, Action<GameObject> fill) => Prefabs.Build(name, fill);

        /// <summary>A plain node (every node has a RectTransform) under parent (null: a root), active or not.</summary>
        static GameObject Node(string name, GameObject parent, bool active = true)
        {
            var go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent.transform, false);
            if (!active) go.SetActive(false);
            return go;
        }

        static GameObject Img(string name, GameObject parent, bool active = true)
        {
            var go = Node(name, parent, active);
            go.AddComponent<Image>();
            return go;
        }

        static GameObject AsBtn(GameObject go)
        {
            go.AddComponent<Image>();
            go.AddComponent<Button>();
            return go;
        }

        /// <summary>An Image + Button; with a label, child 0 is its text.</summary>
        static GameObject Btn(string name, GameObject parent, string label = null, bool active = true)
        {
            var go = AsBtn(Node(name, parent, active));
            if (label != null) Label("Text", go, label);
            return go;
        }

        static GameObject Label(string name, GameObject parent, string text = "", bool active = true)
        {
            var go = Node(name, parent, active);
            go.AddComponent<TextMeshProUGUI>().text = text;
            return go;
        }

        static TextMeshProUGUI Tmp(GameObject go) => go.GetComponent<TextMeshProUGUI>();
        static Button B(GameObject go) => go.GetComponent<Button>();

        /// <summary>A TMP_InputField with its text component as child 0.</summary>
        static GameObject Field(string name, GameObject parent)
        {
            var go = Img(name, parent);
            var field = go.AddComponent<TMP_InputField>();
            field.textComponent = Tmp(Label("Text", go));
            return go;
        }

        /// <summary>An avatar picture: a RawImage whose child 0 is the "online" mark SkinHR switches.</summary>
        static GameObject AvatarImg(string name, GameObject parent)
        {
            var go = Node(name, parent);
            go.AddComponent<RawImage>();
            Img("Online", go, false);
            return go;
        }

        /// <summary>A scroll view: child 0 is the content that lists fill.</summary>
        static GameObject Scroll(string name, GameObject parent)
        {
            var go = Img(name, parent);
            Node("Content", go);
            return go;
        }

        /// <summary>A player row of a list (button): 0 nick text, 1 frame, 2 avatar.</summary>
        static void PlayerRow(GameObject root)
        {
            AsBtn(root);
            Label("Nick", root);
            Img("Frame", root);
            AvatarImg("Avatar", root);
        }

        /// <summary>A list panel of the profile: 0 close-all button, 1 scroll (0 content), 2 close button, 3 title.</summary>
        static void ListPanel(GameObject root)
        {
            root.AddComponent<Image>();
            Btn("ButtonCloseAll", root, "×");
            Scroll("Scroll", root);
            Btn("ButtonClose", root, "<");
            Label("Title", root);
        }

        /// <summary>A close button of a scene panel, wired to ClosePanel as the inspector would.</summary>
        static GameObject CloseBtn(GameObject panel)
        {
            var go = Btn("ButtonClose", panel, "×");
            var close = go.AddComponent<ClosePanel>();
            close.panel = panel;
            B(go).onClick.AddListener(close.VoidClosePanel);
            return go;
        }

        static TMP_Dropdown Dropdown(string name, GameObject parent, string first)
        {
            var dropdown = Img(name, parent).AddComponent<TMP_Dropdown>();
            dropdown.AddOptions(new List<string> { first });
            return dropdown;
        }

        static SpriteRenderer Spr(string name, GameObject parent, int order = 0)
        {
            var sr = Node(name, parent).AddComponent<SpriteRenderer>();
            sr.sprite = Blank();
            sr.sortingOrder = order;
            return sr;
        }

        /// <summary>A map piece: a sprite and a box that taps hit.</summary>
        static void Tile(GameObject root, Vector2 size, Vector2 offset)
        {
            root.AddComponent<SpriteRenderer>().sprite = Blank();
            var box = root.AddComponent<BoxCollider2D>();
            box.size = size;
            box.offset = offset;
        }

        /// <summary>The drawn body under bodyParent: skin-coloured parts (returned as body) and the clothes slots
        /// that SkinHR dresses, held by a SkinNaznachenie on owner (returned as clothes).</summary>
        static (SpriteRenderer[] body, GameObject[] clothes) Mannequin(GameObject owner, GameObject bodyParent)
        {
            SpriteRenderer[] Parts(string prefix, int count, int order) =>
                Enumerable.Range(0, count).Select(i => Spr(prefix + i, bodyParent, order)).ToArray();

            SpriteRenderer[] body = new[] { "Head", "Torso", "ArmLeft", "ArmRight", "LegLeft", "LegRight" }
                .Select(n => Spr(n, bodyParent)).ToArray();
            var sn = owner.AddComponent<SkinNaznachenie>();
            sn.spriteRenderersJackets = Parts("Jacket", 5, 2);
            sn.spriteRenderersTrousers = Parts("Trousers", 5, 1);
            sn.hatSpriteRenderer = Spr("Hat", bodyParent, 4);
            sn.hairFrontSpriteRenderer = Spr("HairFront", bodyParent, 3);
            sn.hairBackSpriteRenderer = Spr("HairBack", bodyParent, -1);
            sn.spriteRenderersEyes = Parts("Eye", 10, 2);
            GameObject[] clothes = sn.spriteRenderersJackets.Concat(sn.spriteRenderersTrousers)
                .Concat(new[] { sn.hatSpriteRenderer, sn.hairFrontSpriteRenderer, sn.hairBackSpriteRenderer })
                .Select(r => r.gameObject).ToArray();
            return (body, clothes);
        }
    }
}
