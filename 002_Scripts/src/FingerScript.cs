/*
 * Receives the tween's completion message on the finger object and passes it to the
 * AutoFenceDrawer stored in m_AutoFenceDrawer.
 */
using Assets.Scripts.UI.Controllers;
using UnityEngine;

public class FingerScript : MonoBehaviour
{
    public AutoFenceDrawer m_AutoFenceDrawer;

    public void OnComplete()
    {
        m_AutoFenceDrawer.OnCurrentLineComplete();
    }
}
