// The Base scene's tutorial pieces: the TutorialManager (a root object; it stays across scenes while the tutorial
// runs) with its Tutorial prefab (the background, the dialog that is tapped to go on, the name field, the reward
// amounts), the finger prefab and the empty garage slots' note, and the overlay's loading spinner that the name
// step shows, drawn over all the overlay. The same prefab is put into the race scene by
// TutorialManager.SpawnRaceTutorial, so, as a prefab asset of Unity's, it outlives the scene: it is made once, under a
// holder of its own kept by DontDestroyOnLoad.
using Shared.Tutorial;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class BaseScene
    {
        private static GameObject s_tutorialAssets;
        private static Tutorial s_tutorialPrefab;

        static partial void Tutorial()
        {
            // Drawn over the whole overlay, the tutorial's dialog too, by a canvas of its own that sorts above it.
            var spinner = Spinner(Overlay).AddComponent<Canvas>();
            spinner.overrideSorting = true;
            spinner.sortingOrder = 1;

            if (!s_tutorialAssets)
            {
                s_tutorialAssets = new GameObject("TutorialAssets");
                s_tutorialAssets.SetActive(false);
                Object.DontDestroyOnLoad(s_tutorialAssets);
                s_tutorialPrefab = TutorialPrefab();
            }
            var manager = new GameObject("TutorialManager").AddComponent<TutorialManager>();
            Wiring.Set(manager, "m_tutorialPrefab", s_tutorialPrefab);
        }

        private static Tutorial TutorialPrefab()
        {
            var go = Child(s_tutorialAssets, "Tutorial");
            var tutorial = go.AddComponent<Tutorial>();
            Wiring.Set(tutorial, "m_backgroundImage", Wiring.Add<Image>(go, "Background"));

            var dialog = Button(go, "Dialog", tutorial.DialogAction);
            Wiring.Set(tutorial, "m_dialogObject", dialog.gameObject);
            Wiring.Set(tutorial, "m_dialogButton", dialog);
            Wiring.Set(tutorial, "m_dialogText", Text(dialog.gameObject, "Text"));
            var nameField = Wiring.Add<InputField>(dialog.gameObject, "NameField");
            nameField.textComponent = Wiring.Add<Text>(nameField.gameObject, "Text");
            nameField.gameObject.SetActive(false);
            Wiring.Set(tutorial, "m_nameField", nameField);

            var rewards = Child(go, "Rewards", false);
            foreach (var name in new[] { "Coin", "Metal", "Diamond" }) Text(rewards, name);
            Wiring.Set(tutorial, "m_rewards", rewards);
            Wiring.Set(tutorial, "m_rewardShowDelay", 0.5f);
            Wiring.Set(tutorial, "m_rewardFlyDuration", 0.5f);
            Wiring.Set(tutorial, "m_coinTextX", -300);
            Wiring.Set(tutorial, "m_metalTextX", 0);
            Wiring.Set(tutorial, "m_diamondTextX", 300);
            Wiring.Set(tutorial, "m_currencyTextYOffset", 60f);

            Wiring.Set(tutorial, "m_fingerPrefab", FingerPrefab());
            var slotsNote = Button(s_tutorialAssets, "EmptyGarageSlotsText", null).gameObject;
            Text(slotsNote, "Text");
            Wiring.Set(tutorial, "m_emptyGarageSlotTextPrefab", slotsNote);
            Wiring.Set(tutorial, "m_emptyGarageSlotHighlightColor", Color.yellow);
            Wiring.Set(tutorial, "m_emptyGarageSlotHighlightAnimDuration", 0.5f);
            return tutorial;
        }

        private static TutorialFinger FingerPrefab()
        {
            var go = Child(s_tutorialAssets, "TutorialFinger");
            var finger = go.AddComponent<TutorialFinger>();
            Wiring.Set(finger, "m_hand", Wiring.Add<Image>(go, "Hand").transform);
            var panel = Child(go, "TextPanel", false);
            Wiring.Set(finger, "m_textPanel", panel);
            Wiring.Set(finger, "m_text", Text(panel, "Text"));
            return finger;
        }
    }
}
