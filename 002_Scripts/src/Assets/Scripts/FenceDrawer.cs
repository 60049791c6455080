/*
 * Turns the first touch on screen into a cutting line for the level engine. Update runs once per
 * frame: each touch point is cast from the main camera onto the curved world and converted to
 * physics coordinates, then offered to containers and touchables. A press that no touchable uses
 * starts a line, later frames move its end, and lifting the finger makes the engine cut. The Auto
 * methods drive the same start point, end point and drawing flag from given positions, and
 * StopDrawing cancels without cutting.
 */
namespace Assets.Scripts
{
    using Assets.Scripts.Level.Game.TouchableTypes;
    using Assets.Scripts.Level.Unity;
    using Box2DX.Common;
    using UnityEngine;

    public class FenceDrawer
    {
        private const float CAMERA_DISTANCE_FROM_GAME_OBJECTS = 20.0f;
        private const float MAX_RAY_CAST_DISTANCE = 200.0f;
        private const int GRASS_LAYER_MASK = 1 << 8;
        private const float EXTRA_RADII_FOR_TOUCH = 1.0f;
        public const float MIN_TOUCH_AREA = 6.0f;

        private readonly Camera m_Camera;
        private Vec2 m_StartPoint;
        private Vec2 m_EndPoint;
        private bool m_DrawingLine;

        public FenceDrawer()
        {
            // Camera.main is cached once, so a main camera must exist when this object is built;
            // every touch ray in Update comes from it.
            m_Camera = Camera.main;
        }

        private Vector2 GetFingerPosition()
        {
            return Input.GetTouch(0).position;
        }

        private static bool FingerUp()
        {
            // Having no touches at all also counts as up, so losing every touch ends a line being
            // drawn.
            if (Input.touchCount == 0)
            {
                return true;
            }

            return Input.GetTouch(0).phase == TouchPhase.Ended || Input.GetTouch(0).phase == TouchPhase.Canceled;
        }

        private static bool FingerDown()
        {
            if (Input.touchCount > 0)
            {
                return Input.GetTouch(0).phase == TouchPhase.Began || Input.GetTouch(0).phase == TouchPhase.Moved ||
                       Input.GetTouch(0).phase == TouchPhase.Stationary;
            }

            return false;
        }

        public void Update(LevelEngine levelEngine, CollisionEffectManager effectManager)
        {
            var levelDirty = false;

            if (FingerDown())
            {
                var ray = m_Camera.ScreenPointToRay(GetFingerPosition());
                var positionInPhysics = GetPositionInPhysicsSystem(ray);
                if (positionInPhysics.HasValue)
                {
                    // Containers see every frame the finger is down, whether or not a line is
                    // being drawn.
                    levelEngine.Level.CheckContainersMouseDown(positionInPhysics.Value);
                }
            }

            if (!IsDrawingLine())
            {
                if (FingerDown())
                {
                    var ray = m_Camera.ScreenPointToRay(GetFingerPosition());
                    var positionInPhysics = GetPositionInPhysicsSystem(ray);
                    if (positionInPhysics.HasValue)
                    {
                        // check for tools
                        var touchable = levelEngine.CheckIfTouchTouchable(positionInPhysics.Value, EXTRA_RADII_FOR_TOUCH);
                        var touchableUsed = false;
                        if (touchable != null)
                        {
                            bool levelFinished;
                            // A touchable that reports itself used blocks the line; while the
                            // finger stays on it, OnTouch runs again on each later frame because
                            // drawing never started.
                            touchableUsed = touchable.OnTouch(levelEngine, out levelFinished, effectManager);
                            if (levelFinished)
                            {
                                // The win check is deferred to the engine's next update instead of
                                // being done here.
                                levelEngine.CheckForWinNextUpdate();
                            }
                        }

                        if (!touchableUsed)
                        {
                            // no other actions blocked us, so start drawing
                            m_DrawingLine = true;

                            // Start and end begin at the same point, so the first line sent is
                            // zero length.
                            m_EndPoint = m_StartPoint = positionInPhysics.Value;

                            levelDirty = true;
                        }
                    }
                }
            }
            else
            {
                if (FingerDown())
                {
                    var ray = m_Camera.ScreenPointToRay(GetFingerPosition());
                    var positionInPhysics = GetPositionInPhysicsSystem(ray);
                    if (positionInPhysics.HasValue)
                    {
                        m_EndPoint = positionInPhysics.Value;

                        levelDirty = true;
                    }
                }

                // On release no new end point is read, so the cut uses the line last sent by
                // UpdateLine.
                if (FingerUp())
                {
                    if (m_DrawingLine)
                    {
                        levelEngine.DoCut();
                    }

                    m_DrawingLine = false;
                }
            }

            if (levelDirty)
            {
                UpdateLine(levelEngine);
            }
        }

        private static Vec2? GetPositionInPhysicsSystem(Ray ray)
        {
            var pos = new Vector3();
            // The ray origin is raised by WORLD_RADIUS for the sphere test and the hit is lowered
            // by the same amount, so the point comes back in the ray's own frame; no hit gives
            // null and the caller ignores that frame.
            if (MyUtilities.RaySphereIntersect(ray.origin + new Vector3(0, LevelEngine.WORLD_RADIUS, 0), ray.direction.normalized, LevelEngine.WORLD_RADIUS, out pos))
            {
                pos.y -= LevelEngine.WORLD_RADIUS;
                return pos.ToPhysics();
            }
            return null;
        }

        private bool IsDrawingLine()
        {
            return m_DrawingLine;
        }

        private void UpdateLine(LevelEngine levelEngine)
        {
            levelEngine.UpdateCuttingLine(m_StartPoint, m_EndPoint);
        }

        public void StopDrawing(LevelEngine levelEngine)
        {
            // Clearing the flag first means a later finger release does not trigger DoCut.
            m_DrawingLine = false;
            levelEngine.RemoveCutterAndHide();
        }

        public void AutoFinishCut(Vector3 position, LevelEngine levelEngine)
        {
            levelEngine.DoCut();
            m_DrawingLine = false;
        }

        public void AutoStartCut(Vector3 start, LevelEngine levelEngine)
        {
            m_DrawingLine = true;
            m_StartPoint = start.ToPhysics();
            m_EndPoint = m_StartPoint;
            UpdateLine(levelEngine);
        }

        public void AutoUpdateCut(Vector3 position, LevelEngine levelEngine)
        {
            // Updates that arrive before AutoStartCut or after the cut has finished are ignored.
            if (m_DrawingLine)
            {
                m_EndPoint = position.ToPhysics();
                UpdateLine(levelEngine);
            }
        }
    }
}
