/*
 * Runs the intro cut scene screen. On entry it unloads the current level, loads the intro GUI
 * package and silences game music, remembering the earlier music setting. Update ends the scene on
 * Escape (to level select), or on a mouse click or four seconds after the intro animation stops
 * (to level start). Finished restores the music setting and asks the MasterController to load the
 * target, passing a callback that destroys the intro. The remaining interface members do nothing,
 * and dragging is reported as unsupported.
 */
using System;
using Assets.Scripts;
using UnityEngine;

namespace Assets.Scripts.UI.Controllers
{
    public class CutSceneController : IScreenController
    {
        const float SECONDS_TO_WAIT_AFTER_FINISHED = 4f; //The extra time after the end of the intro animation to wait before going to the next level or whatever
        GameObject m_Intro;
        MasterController m_MasterController;
        /// <summary>
        /// Set only once the intro has loaded and cleared by Finished, so Finished acts at most
        /// once per entry and does nothing before the intro exists.
        /// </summary>
        bool m_Enabled;

        /// <summary>
        /// Music setting to restore when the scene ends; null until the intro has loaded.
        /// </summary>
        bool? m_OldMusicState;

        //Timing
        float? m_FinishedAt;

        public void EnteringScreen(MasterController baseController)
        {
            m_MasterController = baseController;
            // The intro is loaded only inside this callback, so m_Intro can still be null on early
            // Updates, which is why Update checks for it.
            baseController.UnloadLevel(() =>
            {
                m_Intro = baseController.LoadGuiPackage("Intro/Intro");

                // When music is already off, the intro's own audio source is disabled as well and
                // false is stored for the later restore.
                if (!SoundManager.MusicEnabled)
                {
                    AudioSource source = m_Intro.transform.GetComponent<AudioSource>();
                    source.enabled = false;
                    m_OldMusicState = false;
                }
                else
                {
                    bool oldMusicState;
                    // Otherwise music is stopped, and its previous state is kept so that Finished
                    // can restore it.
                    SoundManager.StopAndDisableMusic(out oldMusicState);
                    m_OldMusicState = oldMusicState;
                }

                m_Enabled = true;
            });

            // Reset on every entry, so the wait after the animation starts over.
            m_FinishedAt = null;
        }

        public void ExitingScreen(MasterController baseController)
        {
        }

        public void OnLoad(MasterController baseController)
        {
        }

        public void OnExit(MasterController baseController)
        {
        }

        public bool SupportsDragging { get { return false; } }

        public void OnMouseDrag(MasterController baseController, float xDragThisFrame)
        {}

        public void OnMouseDragStart(MasterController baseController)
        {
        }

        public void OnMouseDragStop(MasterController baseController)
        {
        }

        public void Update(MasterController baseController)
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                // Escape skips straight to the level select page with -1 as the world and level,
                // the same values GoToMainMenu passes.
                Finished(-1, -1, MasterController.PageEnum.LevelSelect);
            }
            else
            {
                bool mouseClicked = Input.GetMouseButtonDown(0);

                // Needs the intro loaded, its animation stopped and a recorded stop time more than
                // SECONDS_TO_WAIT_AFTER_FINISHED seconds old. For example, a stop recorded at 10.0
                // finishes on the first frame after 14.0.
                bool introFinished = m_Intro != null && !m_Intro.animation.isPlaying &&
                                     m_FinishedAt.HasValue && Time.time - m_FinishedAt.Value > SECONDS_TO_WAIT_AFTER_FINISHED;

                if (mouseClicked || introFinished)
                {
                    if (introFinished)
                    {
                        // The achievement is reported only when introFinished holds, so a click
                        // before then skips it.
                        GameCenterManager.ReportComplete(GameCenterManager.AchievementsEnum.WatchedIntroVideo);
                    }

                    Finished(0, 0, MasterController.PageEnum.LevelStart);
                }
                else
                {
                    // Records the first frame on which the animation is seen stopped; later frames
                    // keep that time.
                    if (m_Intro != null && !m_Intro.animation.isPlaying && !m_FinishedAt.HasValue)
                    {
                        m_FinishedAt = Time.time;
                    }
                }
            }
        }

        public void UpdateAnimatingOn(MasterController baseController)
        {
        }

        public void Finished(int worldNumber, int levelNumber, MasterController.PageEnum page)
        {
            // Ignores repeated calls, such as Escape followed by a click, and calls made before
            // the intro has loaded.
            if (m_Enabled)
            {
                if (m_OldMusicState.HasValue)
                {
                    SoundManager.ResetMusicState(m_OldMusicState.Value);
                }

                m_Enabled = false;
                // The intro object is destroyed by the callback handed to LoadLevel rather than
                // here.
                m_MasterController.LoadLevel(worldNumber, levelNumber, page, () => UnityEngine.Object.DestroyImmediate(m_Intro));
            }
        }

        public void OnShake(MasterController baseController)
        {
        }

        public void OnNewLevelLoaded(MasterController masterController)
        {
        }

        public void HideScreen(MasterController masterController)
        {
        }
    }
}
