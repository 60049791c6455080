/*
 * Recognises a two-finger swipe from left to right and, when one completes, calls the master
 * controller's parental gate callback. Update runs each frame and reads the touches. Tracking
 * starts when two fingers are down and one has just begun. While two remain, the latest positions
 * are recorded. A third finger, or either finger moving left past a threshold, cancels the swipe.
 * When the fingers lift, FingerSwiped judges each finger's travel. Multi-touch is switched on
 * while the screen is active and off when it exits; with it off, one touch stands in for both
 * fingers.
 */
using UnityEngine;

namespace Assets.Scripts.UI.Controllers
{
    public class ParentalGateController : IScreenController
    {
        private bool m_Swiping;
        private Vector2 m_Finger1Start, m_Finger2Start;
        private Vector2 m_Finger1End, m_Finger2End;

        /// <summary>
        /// Both thresholds are fractions of the screen width: on a 1080 px wide screen they are 108
        /// px forward and 54 px backward.
        /// </summary>
        private readonly float m_MinXMovement, m_MinReverseDirectionMovement;
        /// <summary>
        /// Horizontal travel must exceed this many times the vertical travel for a finger to count
        /// as swiped.
        /// </summary>
        private const float MIN_MULTIPLIER = 2;

        public ParentalGateController()
        {
            // Computed once in the constructor, so a later change of resolution does not change
            // the thresholds.
            m_MinXMovement = Screen.width/10f;
            m_MinReverseDirectionMovement = Screen.width/20f;
        }

        public void EnteringScreen(MasterController baseController)
        {
            // Clears any half-finished swipe from an earlier visit, so a stale start position
            // cannot complete a gate.
            m_Swiping = false;
            // Update picks its touch-reading branch from this flag, so it must be set before the
            // first Update on this screen.
            Input.multiTouchEnabled = true;
        }

        public void ExitingScreen(MasterController baseController)
        {
            // With multi-touch off, Update treats a single touch as both fingers.
            Input.multiTouchEnabled = false;
        }

        public void OnLoad(MasterController baseController)
        {
            var parentalGate = baseController.LoadGuiPackage("ParentalGate");

            var dictionary = new System.Collections.Generic.Dictionary<string, bool>();


            // The dictionary is empty, so no component names are flagged for this screen.
            baseController.ProcessGuiPackage(  baseController.ParentalGateComponents, parentalGate, dictionary );

            // Deferred until the whole UI has loaded, so the gate starts hidden off screen.
            baseController.AddOnUiLoadedCallback(() =>
                MasterController.MoveOffScreen(baseController.ParentalGateComponents));
        }

        public void OnExit(MasterController baseController)
        {
        }

        public bool SupportsDragging { get{ return false; } }

        public void OnMouseDrag(MasterController baseController, float xDragThisFrame)
        {}

        public void OnMouseDragStart(MasterController baseController)
        {}

        public void OnMouseDragStop(MasterController baseController)
        {}

        public void Update(MasterController baseController)
        {
            // Handle native touch events
            bool multiTouchEnabled = Input.multiTouchEnabled;
            Vector2 finger1 = Vector2.zero;
            Vector2 finger2 = Vector2.zero;
            bool isTouchBegin = false;
            int touchCount = Input.touchCount;
            // With multi-touch on and three or more touches, neither branch runs and touchCount
            // keeps its raw value, which the swiping branch treats as a cancel.
            if( multiTouchEnabled && touchCount == 2 ) {
                finger1 = Input.touches[0].position;
                finger2 = Input.touches[1].position;
                if( Input.touches[0].phase == TouchPhase.Began || Input.touches[1].phase == TouchPhase.Began ) {
                    isTouchBegin = true;
                }
            }
            else if( !multiTouchEnabled && touchCount == 1 ) {
                // Forcing the count to 2 and copying the one position into both fingers lets one
                // finger pass the same two-finger checks.
                touchCount = 2;
                finger1 = Input.touches[0].position;
                finger2 = Input.touches[0].position;
                if( Input.touches[0].phase == TouchPhase.Began ) {
                    isTouchBegin = true;
                }
            }

            if( !m_Swiping ) {
                // Requiring a Began phase means fingers already resting on the screen cannot start
                // a swipe; one of them must be newly placed.
                if( touchCount == 2 && isTouchBegin ) {
                    m_Swiping = true;
                    m_Finger1Start = finger1;
                    m_Finger2Start = finger2;
                }
            }
            else {

                if( touchCount > 2 ) {
                    // invalid swipe because the user decided to use more than two fingers.
                    m_Swiping = false;
                    return;
                }

                // Lifting a finger ends the swipe. The judgement uses the positions last recorded
                // while two fingers were down, not the positions at release.
                if( touchCount < 2 ) {//too few fingers
                    m_Swiping = false;
                    if( FingerSwiped( m_Finger1Start, m_Finger1End ) && FingerSwiped( m_Finger2Start, m_Finger2End ) ) {
                        baseController.CallParentalGateCallback();
                    }
                }
                else {
                    // Each frame with two fingers overwrites the end positions, so they always
                    // hold the latest pair.
                    m_Finger1End = finger1;
                    m_Finger2End = finger2;

                    Vector2 finger1Delta = m_Finger1End - m_Finger1Start;
                    Vector2 finger2Delta = m_Finger2End - m_Finger2Start;

                    // Any backtrack beyond the reverse threshold cancels. For example, with a 54
                    // px threshold, a finger that started at x 500 and is now at x 440 has a delta
                    // of -60, which cancels the swipe.
                    if( finger1Delta.x < -m_MinReverseDirectionMovement ||
                        finger2Delta.x < -m_MinReverseDirectionMovement ) {
                        m_Swiping = false;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// compare the mMinMovement and the dimension which is in correct direction left to right.
        /// also use a factor with y dimension to get smooth swipes.
        /// </summary>
        /// <param name="start">Vector2 start position</param>
        /// <param name="end">Vector2 end position</param>
        /// <returns></returns>
        bool FingerSwiped( Vector2 start, Vector2 end)
        {
            // Only the net start-to-end displacement is judged; the path between the two points is
            // ignored.
            Vector2 moved = end-start;
            // Vertical travel is clamped to at least 1, which avoids dividing by zero or by a
            // fraction on a perfectly flat swipe.
            float multiplier = Mathf.Abs(moved.y);
            
            if (multiplier < 1)
                multiplier = 1;
            // Worked example with a 108 px minimum: a move of (200, 80) passes, since 200 > 108
            // and 200 / 80 = 2.5 > 2. A move of (200, 120) fails, since 200 / 120 ≈ 1.67.
            if (moved.x > m_MinXMovement && moved.x/multiplier > MIN_MULTIPLIER)
            {
                return true;   
            }
            return false;
        }
        public void UpdateAnimatingOn(MasterController baseController)
        {}

        public void OnShake(MasterController baseController)
        {}

        public void OnNewLevelLoaded(MasterController masterController)
        {
        }

        public void HideScreen(MasterController masterController)
        {
        }
    }
}
