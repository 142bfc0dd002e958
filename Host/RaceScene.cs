// The race scene ("Race"), built in code with the game's own components (Unity's scene file is not here):
// Game with its track data and prefabs (track, cars, effects, name tags) kept under an inactive holder,
// the camera and light, the start lights, and the race UI with its buttons.
using Race.Audio;
using Race.Cars;
using Race.Effects;
using Race.Race;
using Race.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static class RaceScene
    {
        /// <summary>
        /// Everything is built at the scene root, and Game receives its pieces through Wiring.Set.
        /// Fill on the Game runs last, after every Set.
        /// </summary>
        public static void Build()
        {
            var prefabs = new GameObject("Prefabs");
            // The templates under this inactive holder don't run while held there. They keep
            // activeSelf true, so a copy instantiated outside the holder comes out active.
            prefabs.SetActive(false);

            var game = new GameObject("Game").AddComponent<Game>();
            Wiring.Set(game, "m_container", RaceTracks.Container());
            Wiring.Set(game, "m_trackPrefab", Track(prefabs));
            var collisionParticles = Wiring.Add<CollisionParticles>(prefabs, "CollisionParticles");
            var sparks = collisionParticles.gameObject.AddComponent<ParticleSystem>();
            // main is a module handle: writing duration through this local copy still changes the
            // particle system.
            var main = sparks.main;
            main.duration = 0.5f;
            Wiring.Set(collisionParticles, "m_particleSystem", sparks);
            var skidmarks = Wiring.Add<Skidmarks>(prefabs, "Skidmarks");
            Wiring.Set(skidmarks, "m_trailRenderer", skidmarks.gameObject.AddComponent<TrailRenderer>());
            Wiring.Set(skidmarks, "m_lingerTime", 0.5f);
            Wiring.Set(skidmarks, "m_fadeOutTime", 1f);
            // All four cars share one collision-particles template and one skidmarks template. The
            // autoplay player car uses AICarController, the same as the enemy car.
            Wiring.Set(game, "m_playerCarPrefab", Car<PlayerCarController>(prefabs, "PlayerCar", collisionParticles, skidmarks));
            Wiring.Set(game, "m_playerCarAutoPlayPrefab", Car<AICarController>(prefabs, "PlayerCarAutoPlay", collisionParticles, skidmarks));
            Wiring.Set(game, "m_enemyCarPrefab", Car<AICarController>(prefabs, "EnemyCar", collisionParticles, skidmarks));
            Wiring.Set(game, "m_trafficCarPrefab", Car<TrafficCarController>(prefabs, "TrafficCar", collisionParticles, skidmarks));
            Wiring.Set(game, "m_playerNameTextPrefab", Wiring.Add<TextMeshPro>(prefabs, "PlayerName").gameObject);
            Wiring.Set(game, "m_enemyNameTextPrefab", Wiring.Add<TextMeshPro>(prefabs, "EnemyName").gameObject);
            Wiring.Set(game, "m_rainParticlesPrefab", Wiring.Add<ParticleSystem>(prefabs, "RainParticles").gameObject);

            // The MainCamera tag lets Camera.main find it. At z -40 with no rotation, it looks
            // along +z at objects placed at z 0.
            var camera = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
            camera.transform.position = new Vector3(0f, 0f, -40f);
            new GameObject("Light").AddComponent<Light>();
            var soundFX = new GameObject("SoundFX").AddComponent<SoundFX>();
            Wiring.Set(soundFX, "m_victorySound", Wiring.Add<AudioSource>(soundFX.gameObject, "VictorySound"));

            // "Canvas", like the Wall, OffRoad, Checkpoint, Checkpoint_2, StartLine and Car tags
            // below, must be defined in the project's tags. Assigning an undefined tag throws
            // UnityException.
            var canvas = new GameObject("Canvas") { tag = "Canvas" };
            canvas.AddComponent<Canvas>();
            Wiring.Set(game, "m_standingText", Wiring.Add<TextMeshProUGUI>(canvas, "StandingText"));
            Wiring.Set(game, "m_lapText", Wiring.Add<TextMeshProUGUI>(canvas, "LapText"));
            Wiring.Set(game, "m_autoPlayText", Wiring.Add<TextMeshProUGUI>(canvas, "AutoPlayText"));
            Wiring.Set(game, "m_resultText", Wiring.Add<TextMeshProUGUI>(canvas, "ResultText"));
            var raceTimer = Wiring.Add<RaceTimer>(canvas, "RaceTimer");
            Wiring.Set(raceTimer, "m_timeText", Wiring.Add<TextMeshProUGUI>(raceTimer.gameObject, "Time"));
            Wiring.Set(game, "m_raceTimer", raceTimer);

            var startTimer = Wiring.Add<StartTimer>(canvas, "StartLights");
            startTimer.StartingLights = new GameObject[3];
            for (int i = 0; i < startTimer.StartingLights.Length; i++) Wiring.Add<Image>(startTimer.gameObject, "Lights_" + i);
            Wiring.Set(game, "m_startTimer", startTimer);

            // Held and released through Game.TurnLeft/TurnRight(bool), as the touch areas' pointer down and up.
            Wiring.Add<Image>(canvas, "TurnLeftImage");
            Wiring.Add<Image>(canvas, "TurnRightImage");

            var raceUI = Wiring.Add<RaceUI>(canvas, "RaceUI");
            // The pause menu is a plain child object; RaceUI receives it and the pause button as
            // GameObjects.
            var pauseButton = Wiring.Add<Button>(raceUI.gameObject, "PauseButton");
            pauseButton.onClick.AddListener(raceUI.Pause);
            var pauseMenu = new GameObject("PauseMenu");
            pauseMenu.transform.SetParent(raceUI.transform, false);
            Wiring.Add<Button>(pauseMenu, "Resume").onClick.AddListener(raceUI.Resume);
            Wiring.Add<Button>(pauseMenu, "Quit").onClick.AddListener(raceUI.Quit);
            Wiring.Set(raceUI, "m_pauseButton", pauseButton.gameObject);
            Wiring.Set(raceUI, "m_pauseMenu", pauseMenu);
            Wiring.Set(game, "m_raceUI", raceUI);

            // The trophy, victory particles and continue panel start inactive. The continue
            // listener is added before its panel is hidden, and hiding doesn't remove it.
            var trophy = new GameObject("Trophy");
            trophy.transform.SetParent(canvas.transform, false);
            trophy.SetActive(false);
            Wiring.Set(game, "m_trophyObject", trophy);
            var victoryParticles = Wiring.Add<ParticleSystem>(canvas, "VictoryParticles").gameObject;
            victoryParticles.SetActive(false);
            Wiring.Set(game, "m_victoryParticles", victoryParticles);
            var continuePanel = new GameObject("ContinuePanel");
            continuePanel.transform.SetParent(canvas.transform, false);
            Wiring.Add<Button>(continuePanel, "Continue").onClick.AddListener(game.Continue);
            continuePanel.SetActive(false);
            Wiring.Set(game, "m_continuePanel", continuePanel);
            Wiring.Fill(game);
        }

        /// <summary>The track prefab: the named parts that Track.GenerateTrack shapes.</summary>
        private static GameObject Track(GameObject holder)
        {
            // The walls are solid edge colliders. The off-road strips are triggers, so cars pass
            // over them instead of bouncing off.
            var track = new GameObject("Track");
            track.transform.SetParent(holder.transform, false);
            foreach (var name in new[] { "LeftWall", "RightWall" })
                Wiring.Add<EdgeCollider2D>(track, name).gameObject.tag = "Wall";
            foreach (var name in new[] { "LeftOffRoad", "RightOffRoad" })
            {
                var offRoad = Wiring.Add<PolygonCollider2D>(track, name);
                offRoad.isTrigger = true;
                offRoad.gameObject.tag = "OffRoad";
            }
            // Triggers across the road and both off-road strips; local up runs along the road.
            foreach (var name in new[] { "Checkpoint", "Checkpoint_2", "StartLine" })
            {
                var line = Wiring.Add<BoxCollider2D>(track, name);
                line.isTrigger = true;
                // Each line is 8 across the road and 0.5 along it, and each object's tag equals
                // its name.
                line.size = new Vector2(8f, 0.5f);
                line.gameObject.tag = name;
            }
            foreach (var name in new[] { "FixedObstacles", "Obstacles", "Road" })
                new GameObject(name).transform.SetParent(track.transform, false);
            return track;
        }

        /// <summary>A car prefab: a body tagged Car with one box collider, dust on both sides, and rear tires for skid marks.</summary>
        private static GameObject Car<T>(GameObject holder, string name, CollisionParticles collisionParticles, Skidmarks skidmarks) where T : CarController
        {
            var car = new GameObject(name) { tag = "Car" };
            car.transform.SetParent(holder.transform, false);
            var body = car.AddComponent<Rigidbody2D>();
            // With no gravity, the car stays in the 2D plane; drag 1 makes it lose speed over
            // time.
            body.gravityScale = 0f;
            body.drag = 1f;
            // The body is 0.5 wide and 0.9 long. The rear tires below, at x ±0.2 and y -0.35, fall
            // inside its half-sizes of 0.25 and 0.45.
            car.AddComponent<BoxCollider2D>().size = new Vector2(0.5f, 0.9f);
            var controller = car.AddComponent<T>();
            Wiring.Set(controller, "m_collisionParticles", collisionParticles);
            Wiring.Set(controller, "m_skidmarksPrefab", skidmarks);
            Wiring.Set(controller, "m_leftOffRoadParticles", Wiring.Add<ParticleSystem>(car, "LeftOffRoadParticles"));
            Wiring.Set(controller, "m_rightOffRoadParticles", Wiring.Add<ParticleSystem>(car, "RightOffRoadParticles"));
            foreach (var (field, tire, x) in new[] { ("m_leftRearTire", "LeftRearTire", -0.2f), ("m_rightRearTire", "RightRearTire", 0.2f) })
            {
                var t = new GameObject(tire).transform;
                t.SetParent(car.transform, false);
                t.localPosition = new Vector3(x, -0.35f, 0f);
                Wiring.Set(controller, field, t);
            }
            return car;
        }
    }
}
