/*
 * Runs a step-by-step tutorial as a state machine over TutorialStateEnum. The constructor finds
 * and hides the scene pieces (goal areas, fences, animals, finger) and each state's message
 * object. The first Update enters the initial state. After that, a mouse-button release advances
 * the state unless that state forbids skipping, and the two demo states advance by themselves once
 * their automatic fence drawer finishes. Entering a state pops up its message and reveals the
 * pieces it introduces. Reaching TutorialComplete stops the tutorial and reloads the level, and
 * Destroy reactivates everything that was hidden.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.UI.Controllers
{
    public class TutorialController
    {
        /// <summary>
        /// Duration of the scale-up tween that pops each message in.
        /// </summary>
        private const float SECONDS_SHOW_TUT_MESSAGE = 0.7f;
        private bool m_FirstUpdate = true;
        private readonly GameObject m_GoalAreas;
        private readonly GameObject m_FenceLines;
        private readonly GameObject m_MovingObjects;

        private readonly GameObject[] m_Stars;
        private readonly GameObject m_Finger;
        private bool m_AllowDrawing;

        /// <summary>
        /// Indexed by the state's numeric value; the 12 slots match the twelve enum values. A slot
        /// stays null when no matching object exists, and slot 11 is never filled because loading
        /// stops at 10.
        /// </summary>
        private GameObject[] m_TutorialMessages = new GameObject[12];

        private TutorialStateEnum m_CurrentState;

        private readonly FenceDrawer m_FenceDrawer;

        private AutoFenceDrawer m_AutoDrawer;

        /// <summary>
        /// Indexed by the state's numeric value, with 11 entries covering Before through NowYou.
        /// The two demo states are false so that clicks cannot cut short an automatic drawing.
        /// </summary>
        private bool[] m_AllowManualSkip = new[]
        {
            true, // Before,
            true, // Fence,
            true, // Goal,
            true, // Pig,
            true, // Aim,
            true, // Cut,
            true, // Demo,
            false, // DoingDemoPart1,
            true, // GoldFence,
            false, // DoingDemoPart2,
            true // NowYou
        };

        public TutorialController(GameObject[] stars, FenceDrawer fenceDrawer, MasterController masterController)
        {
            m_Stars = stars;
            m_FenceDrawer = fenceDrawer;

            // GameObject.Find returns only active objects and gives null otherwise. These four
            // objects must therefore exist and be active when the controller is built.
            m_GoalAreas = GameObject.Find("GoalAreas");
            m_GoalAreas.SetActive(false);

            m_FenceLines = GameObject.Find("FenceLines");
            m_FenceLines.SetActive(false);

            m_MovingObjects = GameObject.Find("Animals");
            m_MovingObjects.SetActive(false);

            m_Finger = GameObject.Find("Finger");
            m_Finger.SetActive(false);

            // Loads messages for states 0 to 10; for example, state 3 looks for an object named
            // "3-Pig".
            for (var i = 0; i <= 10; i++)
            {
                LoadTutMessage(i, (TutorialStateEnum)i);
            }

            m_CurrentState = TutorialStateEnum.Before;
        }

        private void LoadTutMessage(int i, TutorialStateEnum tutorialStateEnum)
        {
            var tutMessage = GameObject.Find(i + "-" + tutorialStateEnum);
            if (tutMessage != null)
            {
                // Prepared for tweening while still active, then hidden until its state is
                // entered.
                iTween.Init(tutMessage);
                tutMessage.SetActive(false);
                m_TutorialMessages[i] = tutMessage;
            }
        }

        public void EnteringScreen(MasterController baseController)
        {
            foreach (var star in m_Stars)
            {
                star.SetActive(false);
            }

            // Disable on entry so it does not appear on level selection
            var pauseBtn = GameObject.Find("PauseButton");
            if (pauseBtn != null)
            {
                pauseBtn.guiTexture.enabled = false;
            }

            m_FenceLines.SetActive(false);
        }

        /// <summary>
        /// Undoes every hiding done by the constructor and by the states, including each loaded
        /// message, so the scene is complete again afterwards.
        /// </summary>
        public void Destroy()
        {
            m_GoalAreas.SetActive(true);
            m_FenceLines.SetActive(true);
            m_MovingObjects.SetActive(true);
            m_Finger.SetActive(true);

            foreach (var star in m_Stars)
            {
                star.SetActive(true);
            }

            foreach (var tutMessage in m_TutorialMessages)
            {
                if (tutMessage != null)
                {
                    tutMessage.SetActive(true);
                }
            }
        }

        public void ExitingScreen(MasterController baseController)
        {
            
        }

        public void Update(FenceDrawer fenceDrawer, MasterController masterController)
        {
            // The first frame only enters the initial state and returns, so a click on that same
            // frame does not also advance it.
            if (m_FirstUpdate)
            {
                OnEnterState(m_CurrentState, masterController);
                m_FirstUpdate = false;
                return;
            }

            #region Allowed the User to press the screen to get to next about state
            // menu controls
            if (Input.GetMouseButtonUp(0))
            {
                // The TutorialComplete test must come first, because m_AllowManualSkip has no
                // entry for it and indexing with it would go out of range.
                if (m_CurrentState != TutorialStateEnum.TutorialComplete && m_AllowManualSkip[(int) m_CurrentState])
                {
                    NextState(masterController);
                    // Entering TutorialComplete has already called StopTutorial and ReloadLevel
                    // inside NextState before drawing is enabled here.
                    if (m_CurrentState == TutorialStateEnum.TutorialComplete)
                    {
                        m_AllowDrawing = true;
                    }
                }
            }

            #endregion
            if (m_CurrentState == TutorialStateEnum.DoingDemoPart1 ||
                   m_CurrentState == TutorialStateEnum.DoingDemoPart2)
            {
                // Ticked only in the demo states; each demo state's entry creates the drawer
                // before the next Update runs.
                m_AutoDrawer.Update();
                if (m_AutoDrawer.Finished)
                {
                    // The drawer is released before advancing, so the next demo state starts with
                    // a fresh one.
                    m_AutoDrawer.Destroy();
                    m_AutoDrawer = null;
                    NextState(masterController);
                }
            }
            // Player drawing is enabled only by clicking into TutorialComplete, not during the
            // demos.
            if (m_AllowDrawing == true)
            {
                    fenceDrawer.Update(masterController.LevelEngine, masterController.CollisionEffectManager);
            }
            
        }

        private void NextState(MasterController masterController)
        {
            OnLeftState(m_CurrentState);
            // Advances by enum value, so the order of the enum declaration is the order of the
            // tutorial.
            m_CurrentState = m_CurrentState + 1;
            OnEnterState(m_CurrentState, masterController);
        }

        private void OnEnterState(TutorialStateEnum currentState, MasterController masterController)
        {
            var tutMessage = m_TutorialMessages[(int) currentState];
            if (tutMessage != null)
            {
                // Will be an image that contains an instruction
                var t = tutMessage.transform;
                // Only the x scale is kept, so the message is restored to a uniform scale taken
                // from x.
                var originalScale = t.localScale.x;

                // Starts at zero size and grows back to its original size over
                // SECONDS_SHOW_TUT_MESSAGE.
                t.localScale = new Vector3(0, 0, 0);
                tutMessage.SetActive(true);
                iTween.ScaleTo(tutMessage, new Vector3(originalScale, originalScale, originalScale),
                               SECONDS_SHOW_TUT_MESSAGE);
            }

            switch (currentState)
            {
                case TutorialStateEnum.Before:
                    break;
                case TutorialStateEnum.Fence:
                    // Fences
                    m_FenceLines.SetActive(true);

                    break;
                case TutorialStateEnum.Goal:
                    m_GoalAreas.SetActive(true);
                    break;
                case TutorialStateEnum.Pig:
                    m_MovingObjects.SetActive(true);
                    break;

                case TutorialStateEnum.Aim:
                    // Nothing needed to be done here. 

                    break;

                case TutorialStateEnum.Cut:
                    break;

                case TutorialStateEnum.Demo:
                    break;
                case TutorialStateEnum.DoingDemoPart1:

                    // Draw a line from left to right, 2 second interval
                    m_AutoDrawer = new AutoFenceDrawer(m_Finger, m_FenceDrawer, masterController.LevelEngine);
                    // One cut across from x -35 to x 35 at z 8.
                    m_AutoDrawer.AddCut(new AutoFenceDrawer.AutoFenceCut(new Vector3(-35, 0, 8), new Vector3(35, 0, 8), 2));
                    m_AutoDrawer.StartCutting();

                    break;

                case TutorialStateEnum.GoldFence:
                    break;
                case TutorialStateEnum.DoingDemoPart2:

                    // Draw three cuts: downward, right to left, then upward
                    m_AutoDrawer = new AutoFenceDrawer(m_Finger, m_FenceDrawer, masterController.LevelEngine);
                    m_AutoDrawer.AddCut(new AutoFenceDrawer.AutoFenceCut(new Vector3(11, 0, 27), new Vector3(11, 0, -27), 1.5f));
                    m_AutoDrawer.AddCut(new AutoFenceDrawer.AutoFenceCut(new Vector3(35, 0, -8), new Vector3(-35, 0, -8), 2));
                    m_AutoDrawer.AddCut(new AutoFenceDrawer.AutoFenceCut(new Vector3(-11, 0, -27), new Vector3(-11, 0, 27), 1.5f));
                    m_AutoDrawer.StartCutting();


                    break;

                case TutorialStateEnum.NowYou:
                    break;

                case TutorialStateEnum.TutorialComplete:
                    // Ends the tutorial before reloading, so the reloaded level starts in normal
                    // play.
                    masterController.StopTutorial();
                    masterController.ReloadLevel();
                    break;
                default:
                    // Reached only by a value outside the enum's declared members.
                    throw new ArgumentOutOfRangeException("currentState");
            }
        }

        private void OnLeftState(TutorialStateEnum state)
        {
            // Hides the outgoing message at once, with no shrink tween.
            var tutMessage = m_TutorialMessages[(int)state];
            if (tutMessage != null)
            {
                tutMessage.SetActive(false);
            }
        }

        /// <summary>
        /// The numeric values index both arrays and form the "index-Name" message object names, so
        /// reordering or inserting members shifts all three.
        /// </summary>
        private enum TutorialStateEnum
        {
            Before,
            Fence,
            Goal,
            Pig,
            Aim,
            Cut,
            Demo,
            DoingDemoPart1,
            GoldFence,
            DoingDemoPart2,
            NowYou,
            TutorialComplete
        }
    }
}
