/*
 * Builds and drives a sideways-scrolling strip of world-select items: one item per world plus a
 * closing "End" item. OnLoad loads each item as a GUI package and parents them all under one
 * holder transform. The holder's x position encodes the selection, with item n centred at x =
 * -0.5n. Drags move the holder. On release, the average of the last few drag velocities picks the
 * item to snap to, and iTween animates there. UpdateData works out unlock state from the running
 * star total, and HideHiddenWorlds renders only items near the current one. OnLoad must run first,
 * since it creates the boxes, the holder, the star counter and the velocity samples the other
 * methods use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.UI;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Assets.Scripts.UI.Controllers
{
    public class WorldSelectController : IScreenController
    {
        /// <summary>
        /// One collection per item, indexed like the selection; the last entry is the End item.
        /// </summary>
        private GuiElementCollection[] m_WorldBoxes;
        private const float DRAG_PAST_DISTANCE = 10f;
        private const float WORLD_PAN_SPEED = 2500f;
        private const float SNAP_GRAVITY = 0f;
        private const float MINIMUM_VELOCITY_FOR_MOVE = 0.0001f;
        /// <summary>
        /// Minimum pixel gap kept between the items and the star holder in OnLoad.
        /// </summary>
        public const int MINIMUM_COUNTER_PADDING = 4;
        /// <summary>
        /// Gap between neighbouring items. OnLoad chooses it so that item spacing is exactly half
        /// the screen width.
        /// </summary>
        private int m_PerWorldPadding;
        private int m_CurrentIndex;
        private float m_WorldSelectItemWidth;
        private float m_WorldSelectItemHeight;

        /// <summary>
        /// Latest drag speed in pixels per second, clamped to ±WORLD_PAN_SPEED by ProcessDrag.
        /// </summary>
        private float m_Velocity;
        private Transform m_WorldHolder;
        /// <summary>
        /// Item count, used as an exclusive upper bound for the index.
        /// </summary>
        private int m_MaxIndex;
        private GUIText m_StarCounter;
        private static Texture m_PadlockTexture;

        public void EnteringScreen(MasterController baseController)
        {
            UpdateData();

            HideHiddenWorlds();
        }

        public void ExitingScreen(MasterController baseController)
        {
        }

        private int NumberWorldSelectItems
        {
            // The +1 is the End item that follows the last world.
            get { return WorldData.GetNumWorlds() + 1; }
        }

        public void OnExit(MasterController baseController)
        {
            // Saves the selection so GetWorldSelectIndex restores it the next time the screen
            // loads.
            SetWorldSelectIndex(m_CurrentIndex);
        }

        public void UpdateData()
        {
            // Running total over worlds in order. A world's threshold is tested against stars from
            // all worlds up to and including itself: with worlds holding 10 and 4 stars, world 1
            // with a threshold of 12 sees 14 and unlocks.
            int starsSoFar = 0;
            // Loops over real worlds only, so the End item is never updated here.
            for (int worldIndex = 0; worldIndex < WorldData.GetNumWorlds(); worldIndex++)
            {
                GuiElementCollection byWorld = m_WorldBoxes[worldIndex];

                int lowestStarCount;
                int starsInWorld = WorldData.GetWorldStars(worldIndex, out lowestStarCount);
                starsSoFar += starsInWorld;

                bool unlocked = starsSoFar >= WorldData.GetStarsToUnlockWorld(worldIndex);

                // SetupWorld adds the item's root texture first, so index 0 is the root, which
                // carries the level-select component.
                GoToLevelSelectForWorld goToLevelSelect = byWorld.GuiTextures[0].GetComponent<GoToLevelSelectForWorld>();
                goToLevelSelect.Enabled = unlocked;
                goToLevelSelect.WorldNumber = worldIndex;

                if (unlocked)
                {
                    GUITexture padlock = byWorld.GuiTextures.Find(x => x.name == "Padlock");
                    if (padlock != null)
                    {
                        // Clearing the texture hides the padlock without removing the element.
                        padlock.texture = null;
                    }
                }

                GUIText starsToUnlock = byWorld.GuiTexts.Find(x => x.name == "StarsToUnlock");
                if (starsToUnlock != null)
                {
                    if (unlocked)
                    {
                        starsToUnlock.text = String.Empty;
                    } else {
                        starsToUnlock.text = WorldData.GetStarsToUnlockWorld(worldIndex).ToString();
                    }
                }

                GUIText starsSoFarGui = byWorld.GuiTexts.Find(x => x.name == "StarsSoFar");
                if (starsSoFarGui != null)
                {
                    // Shows stars earned in this world against its maximum, e.g. "7/9".
                    starsSoFarGui.text = starsInWorld + "/" + WorldData.GetNumPossibleStarsInWorld(worldIndex);
                }
            }
            // The counter shows the total across all worlds.
            m_StarCounter.text = starsSoFar.ToString();
        }

        /// <summary>
        /// Parents an item's root under the strip holder and sorts its children into the given
        /// lists by name. Every child must be one of the four names handled below; any other name
        /// throws, so item packages may contain only these children.
        /// </summary>
        private static void SetupWorld(Transform parent, GUITexture root,
                                      List<GUITexture> guiTextures, List<GUIText> guiTexts)
        {
            root.transform.parent = parent;
            guiTextures.Add(root);
            for (int i = 0; i < root.transform.childCount; i++)
            {
                var child = root.transform.GetChild(i);
                var text = child.GetComponent<GUIText>();
                var texture = child.GetComponent<GUITexture>();
                switch (child.name)
                {
                    case "StarsToUnlock":
                    case "StarsSoFar":
                        guiTexts.Add(text);
                        break;

                    case "Padlock":
                    case "Shadow":
                        guiTextures.Add(texture);
                        break;

                    default:
                        throw new ArgumentOutOfRangeException("child of world select item not recognized: " +
                                                              child.name);
                }
            }
        }

        public void SetCurrentIndex(int index)
        {
            // An out-of-range index is ignored and the previous one kept. The current index is
            // still written to preferences either way.
            if (index >= 0 && index < m_MaxIndex)
            {
                m_CurrentIndex = index;
            }
            SetWorldSelectIndex(m_CurrentIndex);
        }

        public int CurrentWorld
        {
            get
            {
                // Maps the End item back to the last real world: with 5 worlds, index 5 gives 4.
                return Math.Min(m_CurrentIndex, WorldData.GetNumWorlds() -1);
            }
        }

        private void HideHiddenWorlds()
        {
            // Only the current item and three on each side render, seven items at most. Visible
            // items at or right of the current one get transition targets off the right edge; the
            // rest get targets off the left.
            int currentItem = m_CurrentIndex;
            for (int i = 0; i < m_WorldBoxes.Length; i++)
            {
                if (i < currentItem - 3 || i > currentItem + 3)
                {
                    m_WorldBoxes[i].DisableRendering();
                } else {
                    m_WorldBoxes[i].EnableRendering();
                    m_WorldBoxes[i].SetScreenElement(i >= currentItem);
                }
            }
        }

        private void SetWorldHolderPositionFromCurrentIndex()
        {
            // Each step of 0.5 in GUI viewport units is half a screen, which matches the item
            // spacing, so index 2 puts the holder at -1.0.
            m_WorldHolder.position = new Vector3(-0.5f * m_CurrentIndex, 0, 0);
        }

        public void OnLoad(MasterController baseController)
        {
            m_WorldBoxes = new GuiElementCollection[NumberWorldSelectItems];
            // Must be set before SetCurrentIndex below, or its range check would reject every
            // index.
            m_MaxIndex = NumberWorldSelectItems;

            // Pre-fills the velocity queue so it always holds exactly AVERAGE_VELOCITY_FRAMES
            // values; ProcessDrag dequeues one before each enqueue.
            for (int i = 0; i < AVERAGE_VELOCITY_FRAMES; i++)
            {
                m_AverageVelocity.Enqueue(0);
            }

            GameObject root = baseController.LoadGuiPackage("WorldSelect");
            baseController.ProcessGuiPackage(baseController.WorldSelectComponents, root, new Dictionary<string, bool>());
            m_StarCounter = GameObject.Find("WorldSelectStarCounter").GetComponent<GUIText>();

            GameObject starHolder = GameObject.Find("WorldSelectStarHolder");

            // Item 00 is loaded only to read the item size and is destroyed below.
            GameObject worldSelectItem = baseController.LoadGuiPackage("WorldSelectItem00");
            var worldSelectItemGui = worldSelectItem.GetComponent<GUITexture>();
            m_WorldSelectItemWidth = worldSelectItemGui.pixelInset.width;
            m_WorldSelectItemHeight = worldSelectItemGui.pixelInset.height;
            // Centres items vertically. For an 800 px screen and a 300 px item, ypos is 250.
            float ypos = (Screen.height/2f) - (m_WorldSelectItemHeight/2);

            // Items start no nearer than the star holder's far edge plus padding. A holder at y
            // 200 with height 80 raises a ypos of 250 to 284.
            float starHolderBottom = starHolder.guiTexture.pixelInset.y + starHolder.guiTexture.pixelInset.height + MINIMUM_COUNTER_PADDING;
            if (ypos < starHolderBottom)
            {
                ypos = starHolderBottom;
            }

            // A stored index beyond the current item count is rejected, leaving the index at 0.
            SetCurrentIndex(GetWorldSelectIndex());
            // For a 1000 px screen and 300 px items, padding is 200 and spacing 500, half the
            // screen; this ties pixel layout to the 0.5 holder step.
            m_PerWorldPadding = (int)((Screen.width - (m_WorldSelectItemWidth * 2f))/2f) ;

            var holder = new GameObject("WorldHolder");
            iTween.Init(holder);
            holder.AddComponent<iTween>();
            m_WorldHolder = holder.transform;
            // Left edge that centres item 0 on screen, e.g. 500 - 150 = 350.
            float startPos = (Screen.width/2) - (m_WorldSelectItemWidth/2);
                
            UnityEngine.Object.Destroy(worldSelectItem);
            for (int i = 0; i < NumberWorldSelectItems; i++)
            {
                float targetX = (i*(m_WorldSelectItemWidth + m_PerWorldPadding)) + startPos;
                float targetY = ypos;

                // The item after the last world loads the "End" package; the others load two-digit
                // numbered packages.
                bool isEnd = i == WorldData.GetNumWorlds();
                GameObject go = baseController.LoadGuiPackage("WorldSelectItem" + (!isEnd ? i.ToString("00") : "End"));
                var worldSelectItemRoot = go.GetComponent<GUITexture>();

                var rect = worldSelectItemRoot.pixelInset;
                // Zeroing the root's y lets targetY alone set the vertical position; children keep
                // their own offsets.
                rect.y = 0;
                worldSelectItemRoot.pixelInset = rect;

                var guiTextures = new List<GUITexture>();
                var guiTexts = new List<GUIText>();
                var worldBox = new GuiElementCollection();
                SetupWorld(m_WorldHolder, worldSelectItemRoot, worldBox.GuiTextures, worldBox.GuiTexts);
                guiTexts.AddRange(worldBox.GuiTexts);
                guiTextures.AddRange(worldBox.GuiTextures);
                m_WorldBoxes[i] = worldBox;
                foreach (var text in guiTexts)
                {
                    var screenElement = text.GetComponent<ScreenElement>();
                    // Final position is the item slot plus the element's offset inside the item.
                    // Start is that offset shifted one screen right, and end is that offset
                    // shifted one item width left. The element is then placed at its final
                    // position.
                    screenElement.SetFinal(targetX + text.pixelOffset.x, targetY + text.pixelOffset.y);
                    screenElement.SetStart(text.pixelOffset.x + Screen.width, screenElement.GetFinalY());
                    screenElement.SetEnd(text.pixelOffset.x - m_WorldSelectItemWidth, screenElement.GetFinalY());
                    text.pixelOffset = new Vector2(screenElement.GetFinalX(), screenElement.GetFinalY());
                }

                foreach (var texture in guiTextures)
                {
                    var screenElement = texture.GetComponent<ScreenElement>();
                    screenElement.SetFinal(targetX + texture.pixelInset.x, targetY + texture.pixelInset.y);
                    screenElement.SetStart(texture.pixelInset.x + Screen.width, screenElement.GetFinalY());
                    screenElement.SetEnd(texture.pixelInset.x - m_WorldSelectItemWidth, screenElement.GetFinalY());
                    texture.pixelInset = new Rect(screenElement.GetFinalX(), screenElement.GetFinalY(), texture.pixelInset.width, texture.pixelInset.height);
                }

                // Registering the elements with the master's component collection lets shared
                // screen transitions move them with the rest of this screen.
                baseController.WorldSelectComponents.GuiTextures.AddRange(guiTextures);
                baseController.WorldSelectComponents.GuiTexts.AddRange(guiTexts);
            }
            // Layout is in place, so the holder, labels and visible window are brought in line
            // with the restored index.
            SetWorldHolderPositionFromCurrentIndex();
            UpdateData();
            HideHiddenWorlds();
            baseController.AddOnUiLoadedCallback(() => MasterController.MoveOffScreen(baseController.WorldSelectComponents));
        }

        private int CalculateCurrentWorld(out float distanceAway)
        {
            // Casting truncates toward zero. At x = -1.3 this gives 2, distanceAway 0.3 > 0.25, so
            // the result becomes 3 with distanceAway -0.2. A positive distanceAway means the
            // holder is past the chosen item toward the next one; negative means it falls short.
            var result = (int)(-m_WorldHolder.position.x / 0.5f);
            distanceAway = (-m_WorldHolder.position.x) - (result * 0.5f);
            if (distanceAway > 0.25f)
            {
                result += 1;
                distanceAway -= 0.5f;
            }

            if (result < 0)
            {
                result = 0;
            } else if (result > NumberWorldSelectItems - 1)
            {
                result = NumberWorldSelectItems - 1;
            }
            return result;
        }

        public bool SupportsDragging
        {
            get { return true; }
        }

        private readonly Queue<float> m_AverageVelocity = new Queue<float>();
        private const int AVERAGE_VELOCITY_FRAMES = 3;
        private const float DRAG_PER_SECOND = 1000f;

        private void ProcessDrag(float xDragThisFrame)
        {
            // Converts this frame's pixel drag into pixels per second. A 100 px drag at 0.02 s
            // gives 5000, which the clamp below cuts to 2500.
            m_Velocity = xDragThisFrame/Time.smoothDeltaTime;
            if (Math.Abs(m_Velocity) > WORLD_PAN_SPEED)
            {
                if (m_Velocity > 0)
                {
                    m_Velocity = WORLD_PAN_SPEED;
                }
                else
                {
                    m_Velocity = -WORLD_PAN_SPEED;
                }
            }

            m_AverageVelocity.Dequeue();
            m_AverageVelocity.Enqueue(m_Velocity);
        }

        public void OnMouseDrag(MasterController baseController, float xDragThisFrame)
        {
            ProcessDrag(xDragThisFrame);
            // The move uses the clamped velocity, so a fast flick moves less than the finger did:
            // 50 px instead of 100 in the example above.
            MoveWorldSelect(m_Velocity*Time.smoothDeltaTime);
        }

        private void MoveWorldSelect(float xDragThisFrame)
        {
            // we move the sum total of every world's start....
            float numWorlds = xDragThisFrame/Screen.width;
            m_WorldHolder.position = new Vector3(m_WorldHolder.position.x + (numWorlds), 0, 0);
        }

        public void OnMouseDragStart(MasterController baseController)
        {
            // Stops any running snap animation so the drag controls the holder directly.
            iTween.Stop(m_WorldHolder.gameObject);
        }

        public void OnMouseDragStop(MasterController baseController)
        {
            float averageVelocity = 0f;
            foreach (var f in m_AverageVelocity)
            {
                averageVelocity += f;
            }
            // Averages the last three samples, so a single odd final frame does not decide the
            // snap direction.
            averageVelocity /= m_AverageVelocity.Count;

            float distanceTowards;
            int index = CalculateCurrentWorld(out distanceTowards);
            if (Math.Abs(averageVelocity) > MINIMUM_VELOCITY_FOR_MOVE)
            {
                // A leftward drag heads toward higher indices. If rounding picked an item the
                // holder has already reached or passed, move on one: x = -1.1 gives index 2 with
                // distance 0.1, which becomes 3.
                if (averageVelocity < 0)
                {
                    if (distanceTowards >= 0) // we're more to the left pillar than right one
                    {
                        index += 1;
                    }
                } else if (averageVelocity > 0)
                {
                    // Mirror case for rightward drags: step back when the holder sits at or short
                    // of the rounded item.
                    if (distanceTowards <= 0)
                    {
                        index -= 1;
                    }
                }
            }

            if (index < 0)
            {
                index = 0;
            } else if (index >= m_MaxIndex)
            {
                index = m_MaxIndex - 1;
            }

            SetCurrentIndex(index);

            float finalPosition = -(m_CurrentIndex * 0.5f);
            // Animates the holder over one second to the chosen slot; on completion iTween calls
            // OnNewWorldSelected on the master controller's game object.
            iTween.MoveTo(m_WorldHolder.gameObject, iTween.Hash("position", new Vector3(finalPosition, 0, 0), "onComplete", "OnNewWorldSelected", "onCompleteTarget", baseController.gameObject, "time", SECONDS_FOR_SWITCH_WORLD_ANIM));
            // Runs at once with the new index, so the target item is visible while the strip
            // slides.
            HideHiddenWorlds();
        }

        private const float SECONDS_FOR_SWITCH_WORLD_ANIM = 1f;

        public void OnNewWorldSelected(MasterController controller)
        {
            SoundManager.PlaySound(SoundManager.SoundEffectEnum.SfxLevelSelected);
        }

        private const float REMAINING_SPEED_BEFORE_STOP = 150;

        public static void SetWorldSelectIndex(int worldNumber)
        {
            PlayerPrefConstants.SetInt(PlayerPrefConstants.CURRENT_WORLD, worldNumber);
        }

        public static int GetWorldSelectIndex()
        {
            // Falls back to the first item when nothing is stored.
            return PlayerPrefConstants.GetIntOrDefault(PlayerPrefConstants.CURRENT_WORLD, 0);
        }

        public void Update(MasterController baseController)
        {
        }

        public void UpdateAnimatingOn(MasterController baseController)
        {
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
