/*
 * Wraps one goal region of a level: the polygon given as points, plus two more polygons built by
 * extending it about its centre by GOAL_AREA_POINTS_EXTENSION and GOAL_AREA_ALMOST_EXTENSION, and
 * different queries test against different polygons. CreateGoalArea instantiates the scene object
 * and its counter. The constructor derives the polygons and edge lists and prepares a hidden
 * completion particle effect. OnAppear and SetToComplete then drive the animations, sound and
 * counter. Every point test goes through MyCollision.SimpleConvexPolyContainsPoint, so each
 * polygon's vertex order decides which side counts as inside.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Box2DX.Common;
using Assets.Scripts.MyMath;
using UnityEngine;
using Assets.Scripts.Level.Types;
using Object = UnityEngine.Object;

namespace Assets.Scripts.Level.Game
{
    public class GoalArea
    {
        private const float GOAL_AREA_ALMOST_EXTENSION = 3.0f;
        private const float GOAL_AREA_POINTS_EXTENSION = 2.0f;
        private const string HOLDER_NAME = "GoalAreas";

        /// <summary>
        /// Polygon used by ContainsPoint, ContainsPointArray, NumPointsInside and GetIntersections.
        /// </summary>
        private readonly Vec2[] m_CompletePoints;
        private readonly Vec2[] m_ActualPoints;

        /// <summary>
        /// Polygon used only by the "almost" queries.
        /// </summary>
        private readonly Vec2[] m_AlmostPoints;
        private readonly Target m_Target;

        private readonly Line[] m_ExtendedActualLines;
        private readonly Line[] m_CompleteLines;
        private readonly Line[] m_ActualLines;
        
        private bool m_IsComplete;
        /// <summary>
        /// Holds -1 until SetToComplete stores the frame count at completion.
        /// </summary>
        private int m_TurnCompleted = -1;

        private readonly GameObject m_GoalAreaObject;

        private readonly Counter m_CounterObject;
        private readonly ParticleSystem m_GoalCompleteParticleSystem;

        public GoalArea(Vec2[] points, Target target, GameObject goalArea, Counter counterObject)
        {
            m_GoalAreaObject = goalArea;
            m_CounterObject = counterObject;

            m_ActualPoints = points;
            m_Target = target;

            // Both extended polygons are built about the same centre, so they stay aligned with
            // the given points.
            Vec2 centre = ConvexPolygonUtils.CentreOfConvexPolygon(m_ActualPoints);
            m_AlmostPoints = ConvexPolygonUtils.ExtendConvexPolygon(m_ActualPoints, GOAL_AREA_ALMOST_EXTENSION, centre);
            m_CompletePoints = ConvexPolygonUtils.ExtendConvexPolygon(m_ActualPoints, GOAL_AREA_POINTS_EXTENSION, centre);
            m_ExtendedActualLines = ConvexPolygonUtils.CreateExtendedLines(m_ActualPoints);
            m_CompleteLines = ConvexPolygonUtils.CreateLines(m_CompletePoints);
            m_ActualLines = ConvexPolygonUtils.CreateLines(m_ActualPoints);
            // The effect is parented to the goal area at its local origin and left inactive until
            // SetToComplete switches it on.
            GameObject partObj = Object.Instantiate(Resources.Load("Effects/Goal_Complete_Particle")) as GameObject;
            partObj.transform.parent = goalArea.transform;
            partObj.transform.localPosition = new Vector3(0, 0, 0);
            partObj.SetActive(false);

            m_GoalCompleteParticleSystem = partObj.GetComponent<ParticleSystem>();
        }

        public static GoalArea CreateGoalArea(Data.GoalAreaData goalAreaData)
        {
            GameObject goalArea = goalAreaData.PrefabData.CreateInstance(HOLDER_NAME);
            // Unity defers Destroy to the end of the frame; the polygon used here comes from
            // goalAreaData.Points, not from this child.
            MonoBehaviour.Destroy(goalArea.GetChildObjectByName("Points"));
            GameObject counter = goalArea.GetChildObjectByName("Counter");


            return new GoalArea(goalAreaData.Points, goalAreaData.Target, goalArea, new Counter(counter));
        }

        public Vec2[] CompletePoints { get { return m_CompletePoints; } }

        public Target Target { get { return m_Target; } }

        /// <summary>
        /// True only when every point lies in the complete polygon, stopping at the first point
        /// outside; an empty sequence returns true.
        /// </summary>
        public bool ContainsPointArray(IEnumerable<Vec2> points)
        {
            foreach (Vec2 point in points)
            {
                if (MyCollision.SimpleConvexPolyContainsPoint(point, m_CompletePoints) == false)
                    return false;
            }
            return true;
        }

        public int NumPointsInside(IEnumerable<Vec2> points)
        {
            return InsideCheck(points, m_CompletePoints);
        }

        /// <summary>
        /// Counts points inside or on the edge of the given polygon; shared by the complete and
        /// unextended queries.
        /// </summary>
        private static int InsideCheck(IEnumerable<Vec2> points, Vec2[] areaPoints)
        {
            int count = 0;
            foreach (Vec2 point in points)
            {
                if (MyCollision.SimpleConvexPolyContainsPoint(point, areaPoints))
                {
                    ++count;
                }
            }
            return count;
        }

        /// <summary>
        /// Same count as NumPointsInside, but against the unextended points.
        /// </summary>
        public int NumPointsWellInside(IEnumerable<Vec2> points)
        {
            return InsideCheck(points, m_ActualPoints);
        }

        public int NumPointsAlmostInside(List<Vec2> points)
        {
            int count = 0;
            foreach (Vec2 point in points)
            {
                if (MyCollision.SimpleConvexPolyContainsPoint(point, m_AlmostPoints))
                {
                    ++count;
                }
            }
            return count;
        }

        public bool ContainsPointAlmost(Vec2 point)
        {
            return MyCollision.SimpleConvexPolyContainsPoint(point, m_AlmostPoints);
        }

        public bool IsComplete { get { return m_IsComplete; } }

        public int TurnCompleted { get { return m_TurnCompleted; } }

        [Conditional("UNITY_EDITOR")]
        public void DebugWrite()
        {
        }

        /// <summary>
        /// Runs its effects at most once; later calls do nothing because m_IsComplete stays set.
        /// TurnCompleted receives Time.frameCount, so it records a frame number.
        /// </summary>
        public void SetToComplete()
        {
            if (m_IsComplete == false)
            {
                m_IsComplete = true;
                m_TurnCompleted = Time.frameCount;
                Animation animation = m_GoalAreaObject.GetComponent<Animation>();
                animation.Play("goal_area_complete");
                m_GoalCompleteParticleSystem.gameObject.SetActive(true);
                m_GoalCompleteParticleSystem.Play();
                SoundManager.PlaySound(SoundManager.SoundEffectEnum.SfxGoalComplete, m_GoalAreaObject.transform.position);
                m_CounterObject.OnComplete();
            }
        }

        public void Dispose()
        {

        }

        /// <summary>
        /// Destroys the object named HOLDER_NAME, the parent name CreateGoalArea passes to
        /// CreateInstance, together with all its children at once; does nothing if none exists.
        /// </summary>
        public static void ClearScene()
        {
            GameObject goalAreas = GameObject.Find(HOLDER_NAME);
            if (goalAreas != null)
            {
                Object.DestroyImmediate(goalAreas);
            }
        }

        public void OnAppear()
        {
            Animation animation = m_GoalAreaObject.GetComponent<Animation>();
            animation.Play("goal_area_appear");
            m_CounterObject.OnAppear();
        }

        /// <summary>
        /// Returns null when the segment crosses no edge and starts outside. Otherwise it returns
        /// the crossings in edge order, and when there is only one crossing it appends the inside
        /// endpoint (start if inside, else end). With no crossing and start inside, it returns
        /// start and end, the whole segment. Example: square (0,0),(4,0),(4,4),(0,4) and segment
        /// (2,2)-(6,2): the segment crosses the x=4 edge once and start is inside, giving
        /// [(4,2),(2,2)].
        /// </summary>
        public List<Vec2> GetIntersections(Vec2 start, Vec2 end)
        {
            List<Vec2> intersections = null;
            bool containsStart = MyCollision.SimpleConvexPolyContainsPoint(start, m_CompletePoints);
            for (int i = 0; i < m_CompletePoints.Length; ++i)
            {
                // Wraps so the last vertex links back to vertex 0.
                int next = (i + 1) % m_CompletePoints.Length;
                Vec2 intersection;

                // A crossing exactly at a vertex is found by both edges that meet there.
                bool hasIntersection = MyCollision.LinesIntersect(start, end, m_CompletePoints[i], m_CompletePoints[next], out intersection);
                if (hasIntersection)
                {
                    if (intersections == null)
                        intersections = new List<Vec2>();

                    intersections.Add(intersection);
                }
            }

            if (intersections != null && intersections.Count < 2)
            {
                if (containsStart)
                    intersections.Add(start);
                else
                    intersections.Add(end);
            }
            else if (intersections == null && containsStart)
            {
                intersections = new List<Vec2>();
                intersections.Add(start);
                intersections.Add(end);
            }

            return intersections;
        }

        public bool ContainsPoint(Vec2 point)
        {
            return MyCollision.SimpleConvexPolyContainsPoint(point, m_CompletePoints);
        }

        /// <summary>
        /// These properties return the internal arrays themselves, so changes made by callers
        /// affect this goal area.
        /// </summary>
        public Line[] ExtendedActualLines { get { return m_ExtendedActualLines; } }

        public Line[] CompleteLines { get { return m_CompleteLines; } }

        public Line[] ActualLines { get { return m_ActualLines; } }

        public Vec2[] ActualPoints { get { return m_ActualPoints; } }
    }

    /// <summary>
    /// Immutable start/end pair used for the edge lists above and by MyCollision.LinesIntersect.
    /// </summary>
    public struct Line
    {
        private readonly Vec2 m_Start;
        private readonly Vec2 m_End;

        public Line(Vec2 start, Vec2 end)
        {
            m_Start = start;
            m_End = end;
        }

        public Vec2 Start { get { return m_Start; } }
        public Vec2 End { get { return m_End; } }
    }
}
