/*
 * Plays queued fence cuts automatically. It moves a finger object in a straight line with iTween
 * and feeds the finger's position to a FenceDrawer, much as a drag would. Cuts are queued with
 * AddCut, and the first one starts through StartCutting or from Update once more than one second
 * has passed since the last cut ended. While a cut runs, Update passes the finger's position on
 * each frame. When the tween ends, the FingerScript on the finger calls OnCurrentLineComplete,
 * which finishes the cut and hides the finger.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.UI.Controllers
{
    public class AutoFenceDrawer
    {
        /// <summary>
        /// Immutable description of one automatic cut: the start point, the end point and the
        /// seconds the linear move takes.
        /// </summary>
        public class AutoFenceCut
        {
            public AutoFenceCut(Vector3 start, Vector3 end, float secondsToDraw)
            {
                m_Start = start;
                m_End = end;
                m_SecondsToDraw = secondsToDraw;
            }

            public Vector3 Start { get { return m_Start; } }
            public Vector3 End { get { return m_End; } }
            public float SecondsToDraw { get { return m_SecondsToDraw; } }

            private readonly Vector3 m_Start;
            private readonly Vector3 m_End;
            private readonly float m_SecondsToDraw;
        }

        readonly GameObject m_Finger;
        readonly Queue<AutoFenceCut> m_CutsToMake = new Queue<AutoFenceCut>();
        AutoFenceCut m_CurrentFence;
        readonly FenceDrawer m_FenceDrawer;
        readonly LevelEngine m_LevelEngine;

        /// <summary>
        /// Starts at float.MinValue so that the one-second gap check in Update passes for the first
        /// cut.
        /// </summary>
        float m_TimeOfLastCut = float.MinValue;

        public AutoFenceDrawer(GameObject finger, FenceDrawer fenceDrawer, LevelEngine levelEngine)
        {
            m_LevelEngine = levelEngine;
            m_Finger = finger;
            m_FenceDrawer = fenceDrawer;

            // Reuses a FingerScript already on the finger, so building another drawer with the
            // same finger sends its completion calls to the newest drawer.
            var fingerScript = finger.GetComponent<FingerScript>();
            if (fingerScript == null)
            {
                iTween.Init(finger);
                fingerScript = finger.AddComponent<FingerScript>();
            }

            fingerScript.m_AutoFenceDrawer = this;
        }

        public void OnCurrentLineComplete()
        {
            // The finger's final position is where the tween has taken it, which is the end of the
            // cut.
            m_FenceDrawer.AutoFinishCut(m_Finger.transform.position, m_LevelEngine);
            m_CurrentFence = null;
            // Starts the one-second pause that Update waits through before it begins the next
            // queued cut.
            m_TimeOfLastCut = Time.time;
            m_Finger.SetActive(false);
        }

        public void AddCut(AutoFenceCut cut)
        {
            m_CutsToMake.Enqueue(cut);
        }

        void StartDrawingFence()
        {
            // The finger is placed at the start before it is shown, so it does not appear at its
            // old position.
            m_Finger.transform.position = m_CurrentFence.Start;
            m_Finger.SetActive(true);

            // When the tween ends it sends an OnComplete message to the finger, and FingerScript
            // forwards that message to OnCurrentLineComplete.
            iTween.MoveTo(m_Finger, iTween.Hash(
				"position", m_CurrentFence.End,
				"time", m_CurrentFence.SecondsToDraw,
				"oncomplete", "OnComplete",
				"easetype", iTween.EaseType.linear));

            m_FenceDrawer.AutoStartCut(m_CurrentFence.Start, m_LevelEngine);
        }

        /// <summary>
        /// Starts the next cut at once, without the one-second wait; Queue.Dequeue throws
        /// InvalidOperationException if nothing is queued.
        /// </summary>
        public void StartCutting()
        {
            m_CurrentFence = m_CutsToMake.Dequeue();
            StartDrawingFence();
        }

        public void Update()
        {
            if (m_CurrentFence != null)
            {
                m_FenceDrawer.AutoUpdateCut(m_Finger.transform.position, m_LevelEngine);
            }
            else
            {
                if (Time.time - m_TimeOfLastCut > 1f && m_CutsToMake.Count > 0)
                {
                    m_CurrentFence = m_CutsToMake.Dequeue();
                    StartDrawingFence();
                }
            }
        }

        /// <summary>
        /// True only when no cut is running and none is queued.
        /// </summary>
        public bool Finished { get { return m_CurrentFence == null && m_CutsToMake.Count == 0; } }

        public void Destroy()
        {
            m_Finger.SetActive(false);
        }
    }
}
