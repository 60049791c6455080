/*
 * Groups the text and texture components that make up one on-screen item so they can be shifted,
 * shown, hidden or retargeted together. Callers fill the exposed lists directly. DisableRendering,
 * EnableRendering and SetScreenElement require every element to carry a ScreenElement component,
 * because they call it without a null check.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.UI
{
    public class GuiElementCollection
    {
        private readonly List<GUIText> m_GuiTexts = new List<GUIText>();
        private readonly List<GUITexture> m_GuiTextures = new List<GUITexture>();

        public GuiElementCollection()
        {
            
        }

        public List<GUIText> GuiTexts
        {
            get { return m_GuiTexts; }
        }

        public List<GUITexture> GuiTextures
        {
            get { return m_GuiTextures; }
        }

        /// <summary>
        /// Shifts every element horizontally by the same pixel amount: text through pixelOffset,
        /// textures through pixelInset.
        /// </summary>
        public void Move(float xoffset)
        {
            foreach (var t in m_GuiTexts)
            {
                var v = t.pixelOffset;
                v.x += xoffset;
                t.pixelOffset = v;
            }

            foreach (var gui in m_GuiTextures)
            {
                var v = gui.pixelInset;
                v.x += xoffset;
                gui.pixelInset = v;
            }
        }

        public void DisableRendering()
        {
            foreach (GUIText text in m_GuiTexts)
            {
                text.enabled = false;
                // Tells each element's ScreenElement after hiding, so its own state follows the
                // visibility change.
                text.GetComponent<ScreenElement>().OnDisableRendering();
            }

            foreach (GUITexture texture in m_GuiTextures)
            {
                texture.enabled = false;
                texture.GetComponent<ScreenElement>().OnDisableRendering();
            }
        }

        public void EnableRendering()
        {
            foreach (GUIText text in m_GuiTexts)
            {
                text.enabled = true;
                text.GetComponent<ScreenElement>().OnEnableRendering();
            }

            foreach (GUITexture texture in m_GuiTextures)
            {
                texture.enabled = true;
                texture.GetComponent<ScreenElement>().OnEnableRendering();
            }
        }

        public void SetScreenElement(bool goRight)
        {

            // One full screen width to the right or to the left.
            int offScreenCalc = goRight ? Screen.width : -Screen.width;
            foreach (GUIText text in m_GuiTexts)
            {
                var screenElement = text.GetComponent<ScreenElement>();
                // The element's current x becomes its resting position. Start and end are both
                // placed one screen off the chosen side, and y values are kept. On a 1000 px
                // screen, an element at 350 going right gets 1350 for both.
                screenElement.SetFinal(text.pixelOffset.x, screenElement.GetFinalY());
                screenElement.SetStart(screenElement.GetFinalX() + offScreenCalc, screenElement.GetStartY());
                screenElement.SetEnd(screenElement.GetFinalX() + offScreenCalc, screenElement.GetEndY());
            }

            foreach (GUITexture texture in m_GuiTextures)
            {
                var screenElement = texture.GetComponent<ScreenElement>();
                screenElement.SetFinal(texture.pixelInset.x, screenElement.GetFinalY());
                screenElement.SetStart(screenElement.GetFinalX() + offScreenCalc, screenElement.GetStartY());
                screenElement.SetEnd(screenElement.GetFinalX() + offScreenCalc, screenElement.GetEndY());
            }
        }
    }
}
