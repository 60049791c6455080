/*
 * Shows a frame-rate reading on the attached guiText, averaging timeScale/deltaTime per frame over
 * half-second windows and then resetting.
 */
using UnityEngine;

public class FpsCounter : MonoBehaviour
{
    private const float UPDATE_INTERVAL = 0.5f;
    private float m_Accum;
    private int m_Frames;
    private float m_Timeleft;

    private void Start()
    {
        m_Timeleft = UPDATE_INTERVAL;
    }

    private void Update()
    {
        m_Timeleft -= Time.deltaTime;
        // E.g. a deltaTime of 0.02 at timeScale 1 adds 50.
        m_Accum += Time.timeScale / Time.deltaTime;
        ++m_Frames;

        if (m_Timeleft <= 0.0)
        {
            guiText.text = (m_Accum / m_Frames).ToString("f2");
            m_Timeleft = UPDATE_INTERVAL;
            m_Accum = 0.0f;
            m_Frames = 0;
        }
    }
}
