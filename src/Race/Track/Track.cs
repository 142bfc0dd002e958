/*
 * Describes one race track as serialized data and builds its scene content from it. GenerateTrack
 * samples the Bezier control arrays into parallel point lists through SplinePointsToVector2 and
 * GetPoint. It then hands those lists to helpers that place checkpoints and the start line, fit
 * wall and off-road colliders, build optional meshes, spawn obstacles and set up the background.
 * Each helper finds its target by GameObject name, so objects such as Road, LeftWall, Checkpoint
 * and FixedObstacles must already be in the scene. Waypoints are filled only when
 * generateWaypoints is true, and SetStartingPositions must run after that because it reads them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using TrackEditor;

namespace Race.Track
{
    [System.Serializable]
    public class Track
    {
        public Surface Surface;
        public float TrackWidth;
        public float WallWidth;
        public string Name;
        public int NumberOfLaps;
        public int NumberOfCars;
        public bool Loop;

        /// <summary>
        /// Number of driving lanes; the track spline is sampled into this many lists plus two more
        /// for the left and right track edges.
        /// </summary>
        [SerializeField]
        private int m_numberOfLanes;
        [SerializeField]
        private Material m_trackMaterial;
        [SerializeField]
        private Material m_wallsMaterial;
        [SerializeField]
        private Material m_backgroundMaterial;
        [SerializeField]
        private Material m_leftOffRoadMaterial;
        [SerializeField]
        private Material m_rightOffRoadMaterial;
        [SerializeField]
        private GameObject m_wallObjectPrefab;
        [SerializeField]
        private bool m_generateTrackMesh;
        [SerializeField]
        private bool m_generateWallMesh;
        [SerializeField]
        private bool m_generateOffRoadMesh;
        [SerializeField]
        private bool m_generateBackground;
        [SerializeField]
        private bool m_generateBackgroundObject;
        [SerializeField]
        private Obstacles m_obstacles = null;
        [SerializeField]
        private FixedObstacles m_fixedObstacles = null;
        [SerializeField]
        private Sprite m_backgroundSprite = null;
        [SerializeField]
        private Vector2 m_backgroundPosition = Vector2.zero;
        [SerializeField]
        private Vector3 m_backgroundScale;
        [SerializeField]
        private GameObject m_backgroundObject = null;
        [SerializeField]
        private float m_startLineScale = 1;
        [SerializeField]
        private GameObject m_finishLinePrefab = null;

        public List<StartingPosition> StartingPositions;

        /// <summary>
        /// Filled by GenerateWaypoints with one list per lane; index 0 is the lane next to the left
        /// track edge.
        /// </summary>
        [HideInInspector]
        //A list containing all lanes of waypoints
        public List<Vector2>[] Waypoints;

        /// <summary>
        /// Chained cubic Bezier control points read by GetPoint, so the length should be 3n+1 for n
        /// segments; the wall arrays use the same layout.
        /// </summary>
        [HideInInspector]
        public Vector2[] TrackPoints;
        [HideInInspector]
        public Vector2[] LeftWallPoints;
        [HideInInspector]
        public Vector2[] RightWallPoints;

        [HideInInspector]
        public int TrackNumber;

        //Starting positions
        private const float StartingPositionsFirstOffsetY = -1.1f;
        /// <summary>
        /// Each further car in the grid sits this much lower in y than the one before it.
        /// </summary>
        private const float StartingPositionsOffsetY = -1f;
        private const float StartingPositionsLeftOffsetX = -0.8f;
        private const float StartingPositionsRightOffsetX = 0.8f;
        /// <summary>
        /// Indices into Waypoints of the lanes the grid's left and right slots take.
        /// </summary>
        private const int StartingPositionsLeftLane = 1;
        private const int StartingPositionsRightLane = 3;
        private const float DistanceBetweenStartingPositions = 1f;

        private const float DistanceBetweenWallTires = 0.6f;

        /// <summary>
        /// Origin for both the StartLine object and every grid slot.
        /// </summary>
        public Vector2 StartLinePosition;

        /// <summary>
        /// Used only when Loop is false, to place the finish line prefab.
        /// </summary>
        public Vector2 FinishLinePosition;

        [System.Serializable]
        public class StartingPosition
        {
            public int Lane;
            public int Waypoint;
            public int StartingNumber;
            public Vector2 Position;
            public Quaternion Rotation;

            public StartingPosition(int lane, int startingNumber, Vector2 position, Quaternion rotation)
            {
                this.Lane = lane;
                this.StartingNumber = startingNumber;
                this.Position = position;
                this.Rotation = rotation;
            }
        }

        /// <summary>
        /// Maps a global t in 0..1 across all segments of a Bezier chain. Example: 7 points gives 2
        /// segments; t = 0.75 scales to 1.5, so segment 1 (points 3 to 6) is used with local t =
        /// 0.5. Negative t clamps to the first point. For t &gt;= 1 the last segment is forced at t
        /// = 1, since the general formula would start at index 3n and read past the end.
        /// </summary>
        public Vector2 GetPoint(float t, Vector2[] points)
        {
            int segments = (points.Length - 1) / 3;
            int i;

            if (t >= 1f)
            {
                t = 1f;
                i = points.Length - 4;
            }

            else
            {
                t = Mathf.Clamp01(t) * segments;
                i = (int)t;
                t -= i;
                i *= 3;
            }

            return Bezier.GetPoint(points[i], points[i + 1], points[i + 2], points[i + 3], t);
        }

        /// <summary>
        /// Returns numberOfPointSets parallel polylines: a center line sampled at roughly even
        /// spacing, and the others offset sideways from it so that the outermost two lie width
        /// apart.
        /// </summary>
        private List<Vector2>[] SplinePointsToVector2(Vector2[] splinePoints, int numberOfPointSets, float pointInterval, float width)
        {
            List<Vector2>[] result = new List<Vector2>[numberOfPointSets];
            List<Vector2> centerPoints = new List<Vector2>();

            //The middle point set
            int middlePoints = numberOfPointSets / 2;

            for(int i=0; i<numberOfPointSets; i++)
            {
                result[i] = new List<Vector2>();
            }
           
            //How many points after each spline point to generate
            int sampleCount = splinePoints.Length * 10;

            // Example: 7 control points give 70 steps and 71 samples; more control points mean
            // denser sampling.
            float lastPointDistance = 0;
            Vector3 currentPoint = Vector3.zero;
            Vector3 previousPoint = Vector3.zero;

            //First generate points in the middle
            for (int i = 0; i <= sampleCount; i++)
            {
                // The spline is sampled at even parameter steps, and the chord lengths between
                // samples are summed to measure distance along the curve.
                currentPoint = GetPoint((float)i / sampleCount, splinePoints);

                if(i == 0 || i == sampleCount)
                {
                    centerPoints.Add(currentPoint);
                }
                else
                {
                    lastPointDistance += (Vector3.Distance(currentPoint, previousPoint));

                    // Resetting to zero rather than subtracting the overshoot makes every kept gap
                    // at least pointInterval. The first and last samples are kept regardless, so
                    // the final gap may be shorter.
                    if (lastPointDistance >= pointInterval)
                    {
                        lastPointDistance = 0;
                        centerPoints.Add(currentPoint);
                    }
                }

                previousPoint = currentPoint;
            }

            //Then add and remove depending on number of lanes
            for (int i=0;i< numberOfPointSets; i++)
            {
                if(i == middlePoints)
                {
                    // The center set is the same list object as centerPoints, not a copy.
                    result[i] = centerPoints;
                }
                else
                {
                    // An open track has no direction after its last center point, so each offset
                    // set ends up one point shorter than the center set.
                    for(int j = 0; j < (Loop?centerPoints.Count:centerPoints.Count-1); j++)
                    {
                        Vector3 point1 = centerPoints[j];
                        // On a loop the last point takes its direction toward the second center
                        // point, wrapping to the start of the list.
                        Vector3 point2 = j < centerPoints.Count - 1 ? centerPoints[j + 1] : centerPoints[1];

                        Vector3 dir = point2 - point1;
                        dir = dir.normalized;
                        // Rotating the unit direction 90 degrees counterclockwise gives the
                        // left-hand normal. If two consecutive points coincide, normalized yields
                        // zero and that offset point stays on the center line.
                        dir = new Vector3(-dir.y, dir.x, 0f);

                        // Example: 3 sets with width W gives middle 1 and step W/2, so set 0 lies
                        // W/2 to the left and set 2 lies W/2 to the right. With 5 sets the step is
                        // W/4, and sets 0 and 4 are the edges.
                        result[i].Add(point1 + dir * (middlePoints - i) * width * (1f / (numberOfPointSets - 1)));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Builds a quad strip between two polylines of possibly different lengths. Each side is
        /// stepped in proportion to its own length and rounded to the nearest index. Example: 11
        /// left and 6 right points give count 10, leftStep 1 and rightStep 0.5. Quad 2 then uses
        /// left points 2 and 3 and right points 1 and 2. If neither list has two points, count is
        /// at most zero and the mesh is empty.
        /// </summary>
        private Mesh GenerateMesh(List<Vector2> leftPoints, List<Vector2> rightPoints)
        {
            Mesh mesh = new Mesh();
            List<Vector3> vertices = new List<Vector3>();
            List<Vector2> uvs = new List<Vector2>();
            List<int> triangles = new List<int>();

            int count = Mathf.Max(leftPoints.Count - 1, rightPoints.Count - 1);
            float leftStep = (float)(leftPoints.Count - 1) / count;
            float rightStep = (float)(rightPoints.Count - 1) / count;

            for (int i = 0; i < count; i++)
            {
                // Each quad gets its own four vertices, so the UVs restart at 0..1 and the texture
                // repeats once per segment.
                vertices.Add(leftPoints[Mathf.RoundToInt(i * leftStep)]);
                vertices.Add(rightPoints[Mathf.RoundToInt(i * rightStep)]);
                vertices.Add(leftPoints[Mathf.RoundToInt((i + 1) * leftStep)]);
                vertices.Add(rightPoints[Mathf.RoundToInt((i + 1) * rightStep)]);

                uvs.Add(new Vector2(0f, 0));
                uvs.Add(new Vector2(1f, 0));
                uvs.Add(new Vector2(0, 1f));
                uvs.Add(new Vector2(1, 1f));

                // Vertices are left i, right i, left i+1 and right i+1, split into triangles
                // (0,2,3) and (3,1,0).
                triangles.Add(0 + i * 4);
                triangles.Add(2 + i * 4);
                triangles.Add(3 + i * 4);

                triangles.Add(3 + i * 4);
                triangles.Add(1 + i * 4);
                triangles.Add(0 + i * 4);
            }

            mesh.vertices = vertices.ToArray();
            mesh.uv = uvs.ToArray();
            mesh.triangles = triangles.ToArray();

            return mesh;
        }

        public void GenerateTrack(bool generateWaypoints = true, bool startFromMiddle = false)
        {
            // The outer two track sets become the road edges and the inner ones become the lanes.
            // Each wall is sampled as three sets, its two faces and its center line.
            List<Vector2>[] trackPoints = SplinePointsToVector2(TrackPoints, m_numberOfLanes + 2, 0.5f, TrackWidth);
            List<Vector2>[] leftWallPoints = SplinePointsToVector2(LeftWallPoints, 3, 0.5f, WallWidth);
            List<Vector2>[] rightWallPoints = SplinePointsToVector2(RightWallPoints, 3, 0.5f, WallWidth);

            GenerateRoad(trackPoints);
            // GenerateWall resamples the raw wall splines itself rather than reusing the lists
            // above.
            GenerateWall(LeftWallPoints, GameObject.Find("LeftWall"));
            GenerateWall(RightWallPoints, GameObject.Find("RightWall"));
            // The left off-road area spans from the inner face of the left wall (its rightmost
            // set) to the left track edge. The right area spans from the right track edge to the
            // inner face of the right wall.
            GenerateOffRoad(leftWallPoints[leftWallPoints.Length-1], trackPoints[0], GameObject.Find("LeftOffRoad"), m_leftOffRoadMaterial);
            GenerateOffRoad(trackPoints[trackPoints.Length-1], rightWallPoints[0], GameObject.Find("RightOffRoad"), m_rightOffRoadMaterial);

            if (m_generateOffRoadMesh)
            {
                // This single mesh runs from the left wall's center line to the right wall's and
                // goes on LeftOffRoad with the left material.
                GenerateOffRoadMesh(leftWallPoints[1], rightWallPoints[1], GameObject.Find("LeftOffRoad"), m_leftOffRoadMaterial);
            }

            GenerateFixedObstacles();

            if (generateWaypoints)
            {
                // Must precede SetStartingPositions, which looks up the nearest point in
                // Waypoints.
                GenerateWaypoints(trackPoints);
                SetStartingPositions();
            }

            if (m_obstacles.GenerateObstacles)
            {
                GenerateObstacles(trackPoints);
            }

            if (m_generateBackground)
            {
                CreateBackground();
            }

            if (m_generateBackgroundObject)
            {
                CreateBackgroundObject();
            }
        }

        private void GenerateFixedObstacles()
        {
            // Old children are cleared first so that repeated generation does not stack copies.
            // DestroyImmediate also works outside play mode.
            Transform obs = GameObject.Find("FixedObstacles").transform;

            //Remove old objects, last first, since each removal shifts the later children down
            for (int i = obs.childCount - 1; i >= 0; i--)
            {
                GameObject.DestroyImmediate(obs.GetChild(i).gameObject);
            }
            
            m_fixedObstacles.CreateObstacles(obs);
        }

        private void CreateBackground()
        {
            SpriteRenderer spriteRenderer = GameObject.Find("Background").GetComponent<SpriteRenderer>();
            spriteRenderer.sprite = m_backgroundSprite;
            spriteRenderer.transform.localPosition = m_backgroundPosition;
            spriteRenderer.transform.localScale = m_backgroundScale;
        }
        private void CreateBackgroundObject()
        {
            Transform parent;

            // In play mode the track is an instantiated copy, which Unity names with a "(Clone)"
            // suffix.
            if (Application.isPlaying)
            {
                parent = GameObject.Find("Track(Clone)").transform;
            }

            else
            {
                parent = GameObject.Find("Track").transform;

                //If we already have background, destroy it
                GameObject backgroundObject = GameObject.Find("BackgroundObject");
                // Keeps a single background object when generating again in the editor. The
                // spawned copy is renamed below so that this lookup finds it next time.
                if(backgroundObject != null)
                {
                    GameObject.DestroyImmediate(backgroundObject);
                }
            }

            GameObject spawned = GameObject.Instantiate(m_backgroundObject, parent.transform);
            spawned.name = "BackgroundObject";
            
        }

        private void GenerateObstacles(List<Vector2>[] trackPoints)
        {
            GameObject parent = GameObject.Find("Obstacles");
            List<GameObject> obstacleObjects = m_obstacles.GetObstacleObjects();

            // Obstacles are spread evenly by point index over 10% to 90% of each lane's length.
            // Example: 4 obstacles give delta 0.2 and positions 0.1, 0.3, 0.5 and 0.7.
            float startPosition = 0.1f;
            float endPosition = 0.9f;

            float currentPosition = startPosition;
            float delta = (endPosition - startPosition) / obstacleObjects.Count;

            for (int i = 0; i < obstacleObjects.Count; i++)
            {
                //Random lane - don't want to spawn on finish line
                int lane = Random.Range(1, trackPoints.Length-1);

                Vector2 spawningPoint = trackPoints[lane][(int)(trackPoints[lane].Count * currentPosition)];
                GameObject spawned = GameObject.Instantiate(obstacleObjects[i], parent.transform);
                // The obstacle's own z is kept so that its prefab depth is preserved.
                spawned.transform.position = new Vector3(spawningPoint.x, spawningPoint.y, spawned.transform.position.z);

                currentPosition += delta;
            }
        }

        private void GenerateWaypoints(List<Vector2>[] trackPoints)
        {
            // Drops the two edge sets, leaving exactly m_numberOfLanes lists. These are the same
            // list objects as trackPoints, not copies.
            List<Vector2>[] waypoints = new List<Vector2>[trackPoints.Length - 2];

            for(int i=1; i< trackPoints.Length - 1; i++)
            {
                waypoints[i - 1] = trackPoints[i];
            }

            this.Waypoints = waypoints;
        }

        private void GenerateRoad(List<Vector2>[] trackPoints)
        {
            GameObject checkPoint = GameObject.Find("Checkpoint");

            int middlePoints = trackPoints.Length / 2;

            //Checkpoint is the start line
            int checkPointIndex = trackPoints[middlePoints].Count / 4;
            checkPoint.transform.localPosition = trackPoints[middlePoints][checkPointIndex];
            // The checkpoint faces along the direction from its point to the next one.
            checkPoint.transform.rotation = GetRotation(trackPoints[middlePoints][checkPointIndex + 1] - trackPoints[middlePoints][checkPointIndex]);

            checkPoint = GameObject.Find("Checkpoint_2");

            //Checkpoint2 is the finish line
            checkPointIndex = trackPoints[middlePoints].Count * 3 / 4;
            checkPoint.transform.localPosition = trackPoints[middlePoints][checkPointIndex];
            checkPoint.transform.rotation = GetRotation(trackPoints[middlePoints][checkPointIndex + 1] - trackPoints[middlePoints][checkPointIndex]);

            GameObject startLine = GameObject.Find("StartLine");

            startLine.transform.localPosition = StartLinePosition;
            // The factor is multiplied onto whatever scale StartLine already has.
            startLine.transform.localScale *= m_startLineScale;

            if (!Loop)
            {
                GameObject finishLine = GameObject.Instantiate(m_finishLinePrefab, startLine.transform.parent);
                finishLine.transform.localPosition = new Vector3(FinishLinePosition.x, FinishLinePosition.y, -0.05f);
            }


            if (m_generateTrackMesh)
            {
                GameObject road = GameObject.Find("Road");

                // A second AddComponent of either gives null, so those already on Road from an
                // earlier run are reused.
                MeshRenderer renderer = road.GetComponent<MeshRenderer>();
                MeshFilter filter = road.GetComponent<MeshFilter>();
                if (renderer == null) renderer = road.AddComponent<MeshRenderer>();
                if (filter == null) filter = road.AddComponent<MeshFilter>();
                renderer.sharedMaterial = m_trackMaterial;
                // The road surface spans the two outer track sets, the left and right edges.
                filter.sharedMesh = GenerateMesh(trackPoints[0], trackPoints[trackPoints.Length-1]);
            }
        }

        private void GenerateWall(Vector2[] splinePoints, GameObject wallObject)
        {
            List<Vector2>[] points = SplinePointsToVector2(splinePoints, 3, 0.5f, WallWidth);

            EdgeCollider2D collider = wallObject.GetComponent<EdgeCollider2D>();
            // The collider follows the center line, and an edge radius of half the wall width
            // gives it the same thickness as the mesh. Example: WallWidth 1 gives radius 0.5,
            // matching faces at ±0.5.
            collider.points = points[points.Length / 2].ToArray();
            collider.edgeRadius = WallWidth / 2f;

            if (m_generateWallMesh)
            {
                MeshRenderer renderer = wallObject.GetComponent<MeshRenderer>();
                MeshFilter filter = wallObject.GetComponent<MeshFilter>();
                if (renderer == null) renderer = wallObject.AddComponent<MeshRenderer>();
                if (filter == null) filter = wallObject.AddComponent<MeshFilter>();
                renderer.sharedMaterial = m_wallsMaterial;
                renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                renderer.receiveShadows = false;

                filter.sharedMesh = GenerateMesh(points[0], points[points.Length - 1]);
                // Normals are recomputed because GenerateMesh sets none.
                filter.sharedMesh.RecalculateNormals();
            }
        }

        private void GenerateOffRoad(List<Vector2> leftSide, List<Vector2> rightSide, GameObject offRoadObject, Material material)
        {
            // Walking back along one side and then forward along the other forms a closed outline.
            // Example: left [a,b,c] and right [d,e,f] give [c,b,a,d,e,f], and the polygon closes
            // from f back to c.
            List<Vector2> outline = new List<Vector2>(leftSide);
            outline.Reverse();
            outline.AddRange(rightSide);

            PolygonCollider2D collider = offRoadObject.GetComponent<PolygonCollider2D>();
            collider.points = outline.ToArray();
        }

        private void GenerateOffRoadMesh(List<Vector2> leftSide, List<Vector2> rightSide, GameObject offRoadObject, Material material)
        {
            
            MeshRenderer renderer = offRoadObject.GetComponent<MeshRenderer>();
            MeshFilter filter = offRoadObject.GetComponent<MeshFilter>();
            if (renderer == null) renderer = offRoadObject.AddComponent<MeshRenderer>();
            if (filter == null) filter = offRoadObject.AddComponent<MeshFilter>();
            renderer.sharedMaterial = material;
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            renderer.receiveShadows = false;

            filter.sharedMesh = GenerateMesh(leftSide, rightSide);
            filter.sharedMesh.RecalculateNormals();
        }

        private Quaternion GetRotation(Vector2 direction)
        {
            // The 90-degree subtraction turns the object's local up axis, rather than its right
            // axis, toward the direction. Example: direction (1,0) gives -90, which rotates +Y
            // onto +X.
            float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg - 90;

            return Quaternion.AngleAxis(angle, Vector3.forward);
        }

        private void GenerateBackgroundMesh()
        {
            // Reads the Road mesh, so it needs the road mesh to be generated first.
            Mesh roadMesh = GameObject.Find("Road").GetComponent<MeshFilter>().sharedMesh;
            Bounds bounds = roadMesh.bounds;

            GameObject background = GameObject.CreatePrimitive(PrimitiveType.Quad);

            Transform parent;

            if (Application.isPlaying)
            {
                // Unity's Quad primitive comes with a MeshCollider. Destroy is deferred and used
                // in play mode, while the editor needs DestroyImmediate.
                Object.Destroy(background.GetComponent<MeshCollider>());
                parent = GameObject.Find("Track(Clone)").transform;
            }
            else
            {
                Object.DestroyImmediate(background.GetComponent<MeshCollider>());
                parent = GameObject.Find("Track").transform;
            }

            MeshRenderer renderer = background.GetComponent<MeshRenderer>();

            background.name = "Background";
            background.transform.parent = parent;
            background.transform.position = roadMesh.bounds.center;
            // Moves the quad one unit further along +z, behind the track, and sizes it to the road
            // bounds plus 20 units on each axis.
            background.transform.position += Vector3.forward;

            background.transform.localScale = new Vector3(bounds.size.x + 20, bounds.size.y + 20, 1);

            renderer.sharedMaterial = m_backgroundMaterial;
            renderer.sortingLayerName = "Background";
        }

        private void SetStartingPositions()
        {
            this.StartingPositions.Clear();
            for (int i=0; i<this.NumberOfCars; i++)
            {
                // Even cars take the left lane at x -0.8 and odd cars the right lane at x +0.8;
                // each car is one unit lower than the last, starting at -1.1. Example: car 0 at
                // (-0.8,-1.1), car 1 at (0.8,-2.1), car 2 at (-0.8,-3.1). The offsets are fixed
                // world x/y and are not rotated with the track. Lanes 1 and 3 need at least four
                // lanes.
                StartingPositions.Add(new StartingPosition((i%2==0?StartingPositionsLeftLane:StartingPositionsRightLane), i, StartLinePosition + new Vector2((i%2==0? StartingPositionsLeftOffsetX:StartingPositionsRightOffsetX),StartingPositionsFirstOffsetY + StartingPositionsOffsetY*i), Quaternion.identity));
                FindClosestWaypoint(StartingPositions[i]);
            }
        }

        /// <summary>
        /// Linear scan for the nearest point in the slot's lane. Ties keep the first index, and an
        /// empty lane leaves 0.
        /// </summary>
        private void FindClosestWaypoint(StartingPosition startingPos)
        {
            float minDistance = float.PositiveInfinity;
            float currentDistance = 0;
            int minIndex = 0;
            for(int i=0; i<this.Waypoints[startingPos.Lane].Count; i++)
            {
                currentDistance = Vector2.Distance(startingPos.Position, this.Waypoints[startingPos.Lane][i]);

                if (currentDistance < minDistance)
                {
                    minDistance = currentDistance;
                    minIndex = i;
                }
            }

            startingPos.Waypoint = minIndex;
        }
    }
}
