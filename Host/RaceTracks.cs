// The track data (Unity's Track Container asset is not here): one plain loop track per track index the
// game server can send (GameData.json "Duels"/"Tracks"), built in code into a TrackContainer.
using System.Collections.Generic;
using System.Reflection;
using Race.Track;
using UnityEngine;

namespace Host
{
    public static class RaceTracks
    {
        /// <summary>Ellipse half-axes, surface and weather of tracks 0 to 4: one lap each, the even ones with two traffic cars.</summary>
        private static readonly (float a, float b, Surface.SurfaceType type, Surface.WeatherType weather)[] Shapes =
        {
            (20f, 12f, Surface.SurfaceType.Asphalt, Surface.WeatherType.Standard),
            (22f, 10f, Surface.SurfaceType.Gravel, Surface.WeatherType.Standard),
            (18f, 14f, Surface.SurfaceType.Asphalt, Surface.WeatherType.Rain),
            (24f, 12f, Surface.SurfaceType.Gravel, Surface.WeatherType.Rain),
            (20f, 16f, Surface.SurfaceType.Asphalt, Surface.WeatherType.Standard),
        };

        private const float TrackWidth = 4.8f;
        private const float WallWidth = 0.5f;
        /// <summary>From the road's centre line to the centre line of each wall.</summary>
        private const float WallDistance = 3.4f;

        public static TrackContainer Container()
        {
            var container = ScriptableObject.CreateInstance<TrackContainer>();
            container.Tracks = new List<TrackObject>();
            for (int i = 0; i < Shapes.Length; i++)
            {
                var (a, b, type, weather) = Shapes[i];
                var track = new Track
                {
                    Name = "TRACK_" + i,
                    TrackNumber = i,
                    Surface = new Surface { Type = type, Weather = weather },
                    TrackWidth = TrackWidth,
                    WallWidth = WallWidth,
                    NumberOfLaps = 1,
                    NumberOfCars = i % 2 == 0 ? 4 : 2,
                    Loop = true,
                    // Counter-clockwise from (a, 0), so the road runs toward +y at the start line.
                    TrackPoints = Ellipse(a, b),
                    LeftWallPoints = Ellipse(a - WallDistance, b - WallDistance),
                    RightWallPoints = Ellipse(a + WallDistance, b + WallDistance),
                    StartLinePosition = new Vector2(a, 0f),
                    StartingPositions = new List<Track.StartingPosition>(),
                };
                Set(track, "m_numberOfLanes", 5);
                Set(track, "m_obstacles", new Obstacles());
                Set(track, "m_fixedObstacles", new FixedObstacles { Obstacles = new FixedObstacles.FixedObstacle[0] });
                var trackObject = ScriptableObject.CreateInstance<TrackObject>();
                trackObject.Track = track;
                container.Tracks.Add(trackObject);
            }
            return container;
        }

        /// <summary>An ellipse as 4 cubic Bezier segments (13 points, the last equal to the first).</summary>
        private static Vector2[] Ellipse(float a, float b)
        {
            const float k = 0.5523f;
            return new[]
            {
                new Vector2(a, 0), new Vector2(a, k * b), new Vector2(k * a, b), new Vector2(0, b),
                new Vector2(-k * a, b), new Vector2(-a, k * b), new Vector2(-a, 0),
                new Vector2(-a, -k * b), new Vector2(-k * a, -b), new Vector2(0, -b),
                new Vector2(k * a, -b), new Vector2(a, -k * b), new Vector2(a, 0),
            };
        }

        /// <summary>A private [SerializeField] of the track, as the asset file would hold it.</summary>
        private static void Set(Track track, string field, object value)
            => typeof(Track).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(track, value);
    }
}
