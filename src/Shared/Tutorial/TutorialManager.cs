using System.Collections;
using Shared.Logic;
using UnityEngine;

namespace Shared.Tutorial
{
    /// <summary>
    /// Runs the first-time tutorial across scene loads. It is a root object of the Base scene: the
    /// first copy stays for the whole tutorial and puts the tutorial into every Base scene and into
    /// the first two races; later copies hand over to it and go. Once the tutorial is finished, the
    /// copy in the scene removes itself, so I stays empty.
    /// </summary>
    public class TutorialManager : MonoBehaviour
    {
        public static TutorialManager I { get; private set; }

        /// <summary>
        /// The tutorial dialog, instantiated over the scene's canvas.
        /// </summary>
        [SerializeField] private Tutorial m_tutorialPrefab;

        /// <summary>
        /// True while the tutorial runs in the Base scene, where it hides the navigation bar and
        /// shows its buttons one at a time.
        /// </summary>
        public bool Base;

        /// <summary>
        /// The tutorial race the player is on: 1 and 2 have a race tutorial, 3 is a plain race.
        /// </summary>
        public int CurrentMatch;

        /// <summary>
        /// The car the server lends the player for the tutorial races.
        /// </summary>
        public Shared.Cars.Car TemporaryCar;

        private void Awake()
        {
            if (Player.TutorialProgress.Finished)
            {
                Destroy(gameObject);
                return;
            }

            if (I != null && I != this)
            {
                // The Base scene was loaded again; the running tutorial continues in it once the
                // scene is complete.
                I.Base = true;
                I.StartCoroutine(I.ISpawnTutorial());
                Destroy(gameObject);
                return;
            }

            I = this;
            DontDestroyOnLoad(gameObject);

            // A tutorial left halfway restarts from the last step that can be resumed.
            Tutorial.ResumeTutorial();
            Base = true;
        }

        private void Start()
        {
            // A copy that handed over or found the tutorial finished is on its way out.
            if (I == this)
            {
                SpawnTutorial();
            }
        }

        private void OnDestroy()
        {
            if (I == this)
            {
                I = null;
            }
        }

        /// <summary>
        /// Puts the race tutorial into the race scene; called by the race in the first two
        /// tutorial matches.
        /// </summary>
        public void SpawnRaceTutorial()
        {
            Base = false;
            SpawnTutorial();
        }

        private IEnumerator ISpawnTutorial()
        {
            yield return null;
            SpawnTutorial();
        }

        private void SpawnTutorial()
        {
            // In the Base scene the tutorial covers the overlay canvas, in a race the race canvas.
            var canvas = GameObject.FindWithTag("OverlayCanvas") ?? GameObject.FindWithTag("Canvas");
            var tutorial = Instantiate(m_tutorialPrefab, canvas != null ? canvas.transform : null);
            tutorial.transform.SetAsLastSibling();
        }
    }
}
