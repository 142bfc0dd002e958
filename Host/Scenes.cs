// The scenes the game loads, built in code with the game's own components (Unity's scene files are not here).
using Shared;
using Shared.Effects;
using Shared.PlayFab;
using StandIn;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// Each scene is a method that builds its objects in code; Register maps the names Runtime
    /// loads to those methods.
    /// </summary>
    public static class Scenes
    {
        public static void Register()
        {
            Runtime.RegisterScene("LoadingScreen", LoadingScreen);
            Runtime.RegisterScene("TermsOfServicePrompt", TermsOfServicePrompt);
            Runtime.RegisterScene("Base", Base);
            // The race scene is keyed by PreraceScreen.RaceSceneName, so the name that screen
            // loads and the name registered here stay the same.
            Runtime.RegisterScene(global::Base.UI.PreraceScreen.RaceSceneName, RaceScene.Build);
        }

        private static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name);
            // Passing false keeps the child's local position, rotation and scale as set, rather
            // than changing them to hold its world placement.
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        private static Text Label(GameObject parent, string name, string text)
        {
            var label = Child(parent, name).AddComponent<Text>();
            label.text = text;
            return label;
        }

        private static void LoadingScreen()
        {
            new GameObject("TransitionHandler").AddComponent<TransitionHandler>();
            new GameObject("PlayFabManager").AddComponent<PlayFabManager>();
            Label(new GameObject("Canvas"), "Loading", "Loading...");
        }

        private static void TermsOfServicePrompt()
        {
            var canvas = new GameObject("Canvas");
            var prompt = Child(canvas, "TermsOfServicePrompt").AddComponent<TermsOfServicePrompt>();
            Label(prompt.gameObject, "Text", "Please read and accept the terms of service to play.");
            var accept = Child(prompt.gameObject, "Accept").AddComponent<Button>();
            Label(accept.gameObject, "Text", "Accept");
            accept.onClick.AddListener(prompt.Accept);
        }

        private static void Base() => BaseScene.Build();
    }
}
