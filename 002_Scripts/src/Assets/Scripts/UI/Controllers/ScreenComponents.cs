/*
 * Groups the game objects, GUI texts and GUI textures of one screen so they can be shown or hidden
 * together.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.UI.Controllers
{
    public class ScreenComponents
    {
        private readonly List<GameObject> m_GameObjects = new List<GameObject>();
        /// <summary>
        /// Returns the live list itself, so callers fill it by adding to it directly; the field can
        /// never be replaced.
        /// </summary>
        public List<GameObject> GameObjects
        {
            get
            {
                return m_GameObjects;
            }
        }

        private readonly List<GUIText> m_GuiTexts = new List<GUIText>();
        public List<GUIText> GuiTexts
        {
            get
            {
                return m_GuiTexts;
            }
        }

        private readonly List<GUITexture> m_GuiTextures = new List<GUITexture>();
        public List<GUITexture> GuiTextures
        {
            get
            {
                return m_GuiTextures;
            }
        }

        /// <summary>
        /// Sets every entry's game object to the given state; for GUI texts and textures this is
        /// the object that owns the component. Empty lists do nothing.
        /// </summary>
        public void SetActive(bool state)
        {
            foreach (var go in this.m_GameObjects)
            {
                go.SetActive(state);
            }
            foreach (var go in this.m_GuiTexts)
            {
                go.gameObject.SetActive(state);
            }
            foreach (var go in this.m_GuiTextures)
            {
                go.gameObject.SetActive(state);
            }
        }
    }
}
