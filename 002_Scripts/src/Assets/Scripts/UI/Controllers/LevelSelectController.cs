/*
 * Drives a horizontally swiped level-select screen for one world. OnLoad builds one box per level
 * from a template item, parents every box under a single holder object, and spaces them half a
 * screen apart so that the holder's x position (-0.5 per level) picks the centred level. Drag
 * callbacks move the holder with a capped velocity and record recent velocities. On release, the
 * holder snaps to a neighbouring index with an iTween move. UpdateData derives locks, stars and
 * best times from WorldData, and the chosen index is persisted per world through player prefs.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace Assets.Scripts.UI.Controllers
{
    public class LevelSelectController : IScreenController
    {

        #region 1 = Member Variables - Const/Static

        private const float DRAG_PAST_DISTANCE = 10.0f;
        private const float LEVEL_PAN_SPEED = 2500.0f;
        private const float SNAP_GRAVITY = 0.0f;
        private const float MINIMUM_VELOCITY_FOR_MOVE = 0.0001f;
        private const int AVERAGE_VELOCITY_FRAMES = 3;
        private const float DRAG_PER_SECOND = 1000.0f;
        private const float REMAINING_SPEED_BEFORE_STOP = 150.0f;
        private const float SECONDS_FOR_SWITCH_LEVEL_ANIM = 1.0f;

        #endregion

        #region 2 = Member Variables - Private

        /// <summary>
        /// Velocities from the last three drag frames, oldest first; OnLoad fills it with three
        /// zeros so the dequeue/enqueue pair in ProcessDrag keeps the count fixed at three.
        /// </summary>
        private readonly Queue<float> m_AverageVelocity = new Queue<float>();

        /// <summary>
        /// One entry per level, indexed by level number; in each entry GuiTextures[0] is the box
        /// root, because SetupLevel adds the root before its children.
        /// </summary>
        private GuiElementCollection[] m_LevelBoxes;
        private readonly int m_WorldNumber;
        private int m_PerLevelPadding;
        /// <summary>
        /// Selected level; the holder sits at x = -0.5 * m_CurrentIndex when settled.
        /// </summary>
        private int m_CurrentIndex;
        private float m_LevelSelectItemWidth;
        private float m_LevelSelectItemHeight;
        private float m_Velocity;

        private GameObject m_LevelHolder;
        private GameObject m_ScreenHolder;
        private Texture2D[] m_StarRatings;
        private GUIText m_StarCounter;
        /// <summary>
        /// Taken from the template's Padlock child in SetupLevel so UpdateData can put it back
        /// after clearing it for unlocked levels.
        /// </summary>
        private static Texture m_PadlockTexture;

        #endregion

        public LevelSelectController(int worldNumber)
        {
            m_WorldNumber = worldNumber;
        }

        #region 3.0 OnEnable and EnteringScreen/Exiting Code

        public void EnteringScreen(MasterController baseController)
        {
            m_CurrentIndex = GetLevelSelectIndex(m_WorldNumber);
            // Same mapping as SetLevelHolderPositionFromCurrentIndex; index 3 gives x = -1.5, i.e.
            // three half-screen steps left.
            float xPos = -m_CurrentIndex * 0.5f;
            m_LevelHolder.transform.position = new Vector3(xPos, 0.0f, 0.0f);

            HideHiddenLevels();
            UpdateData();

            // The event name uses a 1-based world number, so world 0 logs "World 1 level select".
            baseController.FlurryLogEvent("World " + (m_WorldNumber + 1) + " level select", new Dictionary<string, string>());
        }

        public void ExitingScreen(MasterController baseController)
        {
        }

        public void OnExit(MasterController baseController)
        {
            // Saves the index so the next EnteringScreen reopens at the same level.
            SetLevelSelectIndex(m_WorldNumber, m_CurrentIndex);
        }

        /// <summary>
        /// Refreshes every box from WorldData, then writes the world total as "earned/possible"
        /// stars.
        /// </summary>
        public void UpdateData()
        {
            int numOfStars = 0;
            bool passedLastCompletedLevel = true;
            for (int i = 0; i < m_LevelBoxes.Length; i++)
            {
                var guiElementCollection = m_LevelBoxes[i];
                // -1 is the fallback meaning no recorded time, which is treated as not beaten.
                int bestTime = WorldData.GetBestTime(m_WorldNumber, i, -1);
                int stars = WorldData.GetStars(m_WorldNumber, i, 0);
                numOfStars += stars;

                bool levelBeaten = bestTime != -1;
                // A level is unlocked only if every earlier level is beaten; e.g. with level 0
                // beaten and 1 not, levels 0 and 1 are unlocked and 2 onward are locked.
                bool levelUnlocked = passedLastCompletedLevel || i == 0;

                // The LoadLevel component sits on the box root, which is GuiTextures[0]; disabling
                // it blocks starting a locked level.
                LoadLevel loadLevelComponent = guiElementCollection.GuiTextures[0].GetComponent<LoadLevel>();
                loadLevelComponent.Enabled = levelUnlocked;
                if (!levelBeaten) passedLastCompletedLevel = false;

                foreach (GUITexture guiTexture in guiElementCollection.GuiTextures)
                {
                    switch (guiTexture.name)
                    {
                        case "Padlock":
                        {
                            if (levelUnlocked)
                            {
                                // Clearing the texture hides the padlock without disabling the
                                // element.
                                guiTexture.texture = null;
                            }
                            else
                            {
                                guiTexture.texture = m_PadlockTexture;
                            }

                            break;
                        }
                        case "Stars":
                        {
                            // m_StarRatings has four entries, so stars must be 0 to 3 here.
                            guiTexture.texture = m_StarRatings[stars];
                            break;
                        }
                    }
                }

                foreach (GUIText guiText in guiElementCollection.GuiTexts)
                {
                    switch (guiText.name)
                    {
                        case "BestTime":
                        {
                            if (levelBeaten)
                            {
                                // Integer division gives whole seconds for the minutes:seconds
                                // text.
                                guiText.text = MyUtilities.MinutesAndSecondsString(bestTime / GameWonController.PARTS_TO_A_SECOND);
                            }
                            else
                            {
                                guiText.text = "-";
                            }
                            break;
                        }
                        case "BestTimeMilliseconds":
                        {
                            if (levelBeaten)
                            {
                                // The remainder below one second is scaled down and shown as two
                                // digits after a dot.
                                guiText.text = "." + (((bestTime % GameWonController.PARTS_TO_A_SECOND) / GameWonController.DIVIDER_FOR_MILLISECOND_DISPLAY).ToString("00"));
                            }
                            else
                            {
                                guiText.text = string.Empty;
                            }
                            break;
                        }
                    }
                }
            }

            m_StarCounter.text = numOfStars + "/" + WorldData.GetNumPossibleStarsInWorld(m_WorldNumber);
        }

        /// <summary>
        /// Reparents the template root to the holder and sorts its children into the text and
        /// texture lists by child name, filling in the level image and the two-digit 1-based level
        /// number texture. Any child name not listed throws, so new children in the item package
        /// need a case here.
        /// </summary>
        private static void SetupLevel(MasterController controller, Transform parent, GUITexture root, int levelNumber,
            List<GUITexture> guiTextures, List<GUIText> guiTexts, Texture levelTexture)
        {
            root.transform.parent = parent;
            guiTextures.Add(root);
            for (int i = 0; i < root.transform.childCount; i++)
            {
                Transform child = root.transform.GetChild(i);
                var guiText = child.GetComponent<GUIText>();
                var guiTexture = child.GetComponent<GUITexture>();
                switch (child.name)
                {
                    case "BestTime":
                    case "BestTimeMilliseconds":
                    {
                        guiTexts.Add(guiText);
                        break;
                    }
                    case "Padlock":
                    {
                        m_PadlockTexture = guiTexture.texture;
                        guiTextures.Add(guiTexture);
                        break;
                    }
                    case "Stars":
                    case "Shadow":
                    {
                        guiTextures.Add(guiTexture);
                        break;
                    }
                    case "LevelImage":
                    {
                        guiTexture.texture = levelTexture;

                        guiTextures.Add(guiTexture);
                        break;
                    }
                    case "LevelNumber":
                    {
                        guiTexture.texture = controller.LoadTexture((levelNumber + 1).ToString("00"));
                        guiTextures.Add(guiTexture);
                        break;
                    }
                    default:
                        throw new ArgumentOutOfRangeException("child of level select item not recognized: " + child.name);
                }
            }
        }

        /// <summary>
        /// Out-of-range indices are ignored, but the current index is saved either way.
        /// </summary>
        public void SetCurrentIndex(int index)
        {
            if (index >= 0 && index < WorldData.GetNumLevels(m_WorldNumber))
            {
                m_CurrentIndex = index;
            }

            SetLevelSelectIndex(m_WorldNumber, m_CurrentIndex);
        }

        /// <summary>
        /// Only boxes within three levels of the current one render; e.g. at index 5, boxes 2 to 8
        /// are shown.
        /// </summary>
        private void HideHiddenLevels()
        {
            int visibleRange = 3;

            int currentIndex = m_CurrentIndex;
            for (int i = 0; i < m_LevelBoxes.Length; i++ )
            {
                if (i < currentIndex - visibleRange || i > currentIndex + visibleRange)
                {
                    m_LevelBoxes[i].DisableRendering();
                }
                else
                {
                    m_LevelBoxes[i].EnableRendering();
                    // Passes whether the box is at or after the current index.
                    m_LevelBoxes[i].SetScreenElement(i >= currentIndex);
                }
            }
        }

        private void SetLevelHolderPositionFromCurrentIndex()
        {
            var newPosition = new Vector3(-0.5f * m_CurrentIndex, 0, 0);
            m_LevelHolder.transform.position = newPosition;
        }

        #endregion

        #region 3 = Load - Called from Awake

        /// <summary>
        /// Builds the screen once: star textures, the world's GUI package, then one positioned box
        /// per level, and finally the holder position, data, visibility and an off-screen move
        /// queued for after the UI loads.
        /// </summary>
        public void OnLoad(MasterController baseController)
        {
            m_LevelBoxes = new GuiElementCollection[WorldData.GetNumLevels(m_WorldNumber)];
            m_LevelHolder = new GameObject("LevelHolder - World " + m_WorldNumber.ToString("00"));
            m_ScreenHolder = new GameObject("LevelScreenHolder - World " + m_WorldNumber.ToString("00"));


            // Pre-fills the velocity window so later averages start from zero rather than from an
            // empty queue.
            for (int i = 0; i < AVERAGE_VELOCITY_FRAMES; i++)
            {
                m_AverageVelocity.Enqueue(0.0f);
            }

            m_StarRatings = new Texture2D[4];
            m_StarRatings[0] = baseController.LoadTexture("0Stars");
            m_StarRatings[1] = baseController.LoadTexture("1Stars");
            m_StarRatings[2] = baseController.LoadTexture("2Stars");
            m_StarRatings[3] = baseController.LoadTexture("3Stars");

            GameObject levelScreenGameObject = baseController.LoadGuiPackage("LevelSelect" + m_WorldNumber.ToString("00"));
            levelScreenGameObject.transform.parent = m_ScreenHolder.transform;
            baseController.ProcessGuiPackage(baseController.LevelSelectComponents[m_WorldNumber], levelScreenGameObject, new Dictionary<string, bool>());

            // Child 0 of the screen holder is the loaded LevelSelect package.
            m_StarCounter = m_ScreenHolder.transform.GetChild(0).Find("LevelSelectStarCounter").GetComponent<GUIText>();
            Transform worldSpecific = m_ScreenHolder.transform.GetChild(0).Find("LevelSelectStarHolder");

            GameObject levelItem = baseController.LoadGuiPackage("LevelSelectItem");
            GUITexture levelBox = levelItem.GetComponent<GUITexture>();
            m_LevelSelectItemWidth = levelBox.pixelInset.width;
            m_LevelSelectItemHeight = levelBox.pixelInset.height;


            // Pixel coordinates run up from the bottom: the box is centred vertically but kept at
            // least 4 px above the top edge of the star holder.
            float boxY = (Screen.height / 2f) - (m_LevelSelectItemHeight / 2f);
            float yCoord = worldSpecific.guiTexture.pixelInset.y + worldSpecific.guiTexture.pixelInset.height + 4;
            if (boxY < yCoord)
            {
                boxY = yCoord;
            }

            // Runs the saved index through SetCurrentIndex's range check and saves it back.
            SetCurrentIndex(GetLevelSelectIndex(m_WorldNumber));

            // Makes the item width plus padding equal half the screen; e.g. width 1024 and item
            // 300 gives padding 212, so boxes are 512 px apart, matching the 0.5 holder step.
            m_PerLevelPadding = (int)((Screen.width - m_LevelSelectItemWidth * 2) / 2.0f); //whats half of empty

            // The iTween component is needed on the holder for the Stop and MoveTo calls in the
            // drag handlers.
            iTween.Init(m_LevelHolder);
            m_LevelHolder.AddComponent<iTween>();

            // Level 0 starts centred horizontally, and level z sits z half-screens to its right.
            float xOffsetForLevelHolderCenter = (Screen.width / 2) - (m_LevelSelectItemWidth / 2.0f);

            for (int z = 0; z < WorldData.GetNumLevels(m_WorldNumber); z++)
            {
                float xPos = z * (m_LevelSelectItemWidth + m_PerLevelPadding) + xOffsetForLevelHolderCenter;
                float yPos = boxY;

                GameObject levelBoxGameObject = (GameObject)UnityEngine.Object.Instantiate(levelItem);
                GUITexture levelBoxGuiTexture = levelBoxGameObject.GetComponent<GUITexture>();
                Rect levelBoxPixelInset = levelBoxGuiTexture.pixelInset;
                // Zeroing the root's y offset puts the box bottom exactly at boxY.
                levelBoxPixelInset.y = 0;
                levelBoxGuiTexture.pixelInset = levelBoxPixelInset;

                var guiTexts = new List<GUIText>();
                var guiTextures = new List<GUITexture>();

                var guiElementCollection = new GuiElementCollection();

                // Fills the collection's lists directly; the local lists below are copies used for
                // positioning and registration.
                SetupLevel(baseController, m_LevelHolder.transform, levelBoxGuiTexture, z, guiElementCollection.GuiTextures, guiElementCollection.GuiTexts, MasterController.LoadTextureWithoutResolution(WorldData.GetLevelName(m_WorldNumber, z)));

                guiTexts.AddRange(guiElementCollection.GuiTexts);
                guiTextures.AddRange(guiElementCollection.GuiTextures);

                m_LevelBoxes[z] = guiElementCollection;

                foreach (var guiText in guiTexts)
                {
                    var screenElement = guiText.GetComponent<ScreenElement>();
                    // Final position is the box position plus the element's own offset inside the
                    // item; start is a screen width to the right, and end is one item width past
                    // the left edge.
                    screenElement.SetFinal(xPos + guiText.pixelOffset.x, yPos + guiText.pixelOffset.y);
                    screenElement.SetStart(guiText.pixelOffset.x + Screen.width, screenElement.GetFinalY());
                    screenElement.SetEnd(guiText.pixelOffset.x - m_LevelSelectItemWidth, screenElement.GetFinalY());

                    guiText.pixelOffset = new Vector2(screenElement.GetFinalX(), screenElement.GetFinalY());
                }

                foreach (var guiTexture in guiTextures)
                {
                    var screenElement = guiTexture.GetComponent<ScreenElement>();
                    screenElement.SetFinal(xPos + guiTexture.pixelInset.x, yPos + guiTexture.pixelInset.y);
                    screenElement.SetStart(guiTexture.pixelInset.x + Screen.width, screenElement.GetFinalY());
                    screenElement.SetEnd(guiTexture.pixelInset.x - m_LevelSelectItemWidth, screenElement.GetFinalY());

                    guiTexture.pixelInset = new Rect(screenElement.GetFinalX(), screenElement.GetFinalY(), guiTexture.pixelInset.width, guiTexture.pixelInset.height);
                }

                // Adds the elements to the world's shared component set that the master controller
                // moves with the screen.
                baseController.LevelSelectComponents[m_WorldNumber].GuiTextures.AddRange(guiTextures);
                baseController.LevelSelectComponents[m_WorldNumber].GuiTexts.AddRange(guiTexts);

                LoadLevel loadLevelComponent = levelBoxGameObject.GetComponent<LoadLevel>();
                loadLevelComponent.LevelNumber = z;
                loadLevelComponent.WorldNumber = m_WorldNumber;
            }

            SetLevelHolderPositionFromCurrentIndex();

            UpdateData();

            HideHiddenLevels();

            // Deferred until the UI has loaded, so the whole level-select set starts off screen.
            baseController.AddOnUiLoadedCallback(() => MasterController.MoveOffScreen(baseController.LevelSelectComponents[m_WorldNumber]));

            // The template exists only to be cloned and measured.
            UnityEngine.Object.Destroy(levelItem);
        }

        /// <summary>
        /// Rounds the holder position to the nearest index and returns the signed remainder in
        /// (-0.25, 0.25], clamped to valid levels. E.g. x = -1.4 gives 2.8, truncated to 2, with
        /// remainder 0.4 &gt; 0.25, so the result is 3 and distanceAway is -0.1.
        /// </summary>
        private int CalculateCurrentLevel(out float distanceAway)
        {
            var currentPosition = m_LevelHolder.transform.position;

            // X / 0.5 (spacing)... e.g. 2 / 0.5 = 4 then element 4 is current
            int adjustment = (int)(-currentPosition.x / 0.5f);
            distanceAway = -currentPosition.x - (adjustment * 0.5f);
            if (distanceAway > 0.25f)
            {
                adjustment += 1;
                distanceAway -= 0.5f;
            }
            if (adjustment < 0)
            {
                adjustment = 0;
            }
            else if (adjustment > WorldData.GetNumLevels(m_WorldNumber) - 1)
            {
                adjustment = WorldData.GetNumLevels(m_WorldNumber) - 1;
            }
            return adjustment;
        }

        #endregion

        #region 4 = Public/Inheritance-Based Methods

        #region 4.1 DetectCollision

        public bool SupportsDragging
        {
            get { return true; }
        }

        private void ProcessDrag(float xDragThisFrame)
        {
            // Converts this frame's pixel drag to pixels per second, then caps it at ±2500.
            m_Velocity = xDragThisFrame / Time.smoothDeltaTime;

            if (Math.Abs(m_Velocity) > LEVEL_PAN_SPEED)
            {
                if (m_Velocity > 0)
                {
                    m_Velocity = LEVEL_PAN_SPEED;
                }
                else
                {
                    m_Velocity = -LEVEL_PAN_SPEED;
                }
            }

            // Keeps the window at three samples by dropping the oldest.
            m_AverageVelocity.Dequeue();
            m_AverageVelocity.Enqueue(m_Velocity);
        }

        public void OnMouseDrag(MasterController baseController, float xDragThisFrame)
        {
            ProcessDrag(xDragThisFrame);
		    // Moves by the capped velocity, so a very fast swipe moves the holder less than the
		    // finger did.
		    MoveLevelSelect(m_Velocity * Time.smoothDeltaTime);
        }

        private void MoveLevelSelect(float xDragThisFrame)
        {
            var currentPosition = m_LevelHolder.transform.position;
            // Dividing by screen width converts pixels to the holder's screen-fraction units.
            float newX = currentPosition.x + (xDragThisFrame / Screen.width);
            m_LevelHolder.transform.position = new Vector3(newX, 0, 0);
        }

        public void OnMouseDragStart(MasterController baseController)
        {
            // Cancels any snap still running so the drag takes over from the current position.
            iTween.Stop(m_LevelHolder);
        }

        public void OnMouseDragStop(MasterController baseController)
        {
            float avgVelocity = 0;
            foreach (float totalDragThisFrame in m_AverageVelocity)
            {
                avgVelocity += totalDragThisFrame;
            }

            // Averages the last three frame velocities; the count is always three after OnLoad.
            avgVelocity /= m_AverageVelocity.Count;

            float distanceAway;
            int adjustment = CalculateCurrentLevel(out distanceAway);

            // A noticeable fling moves one level in the fling's direction unless rounding already
            // landed past the nearest index that way.
            if (Math.Abs(avgVelocity) > MINIMUM_VELOCITY_FOR_MOVE)
            {
                if (avgVelocity < 0)
                {
                    // Negative velocity moves the holder left, toward higher indices; e.g.
                    // distanceAway 0.1 means rounding went down, so the index advances.
                    if (distanceAway >= 0)
                    {
                        adjustment += 1;
                    }
                }
                else if (avgVelocity > 0)
                {
                    // Positive velocity goes toward lower indices; rounding that already landed
                    // above the nearest index is stepped back.
                    if (distanceAway <= 0)
                    {
                        adjustment -= 1;
                    }
                }
            }

            // The ±1 step can leave the range again, so it is clamped once more.
            if (adjustment < 0)
            {
                adjustment = 0;
            }
            else if (adjustment >= WorldData.GetNumLevels(m_WorldNumber))
            {
                adjustment = WorldData.GetNumLevels(m_WorldNumber) - 1;
            }

            SetCurrentIndex(adjustment);

            float xPos = -m_CurrentIndex * 0.5f;
            // Animates to the settled position over one second; on completion iTween sends
            // OnNewLevelSelected to the master controller's game object.
            iTween.MoveTo(m_LevelHolder, iTween.Hash(
                "position", new Vector3(xPos, 0, 0),
                "onComplete", "OnNewLevelSelected",
                "onCompleteTarget", baseController.gameObject,
                "time", SECONDS_FOR_SWITCH_LEVEL_ANIM));
			// Visibility is set for the destination index immediately, before the animation
			// finishes.
			HideHiddenLevels();
        }

        public void OnNewLevelSelected(MasterController controller)
        {
            // Plays the level-selected sound.
            SoundManager.PlaySound(SoundManager.SoundEffectEnum.SfxLevelSelected);
        }

        public static void SetLevelSelectIndex(int worldNumber, int levelNumber)
        {
            // The key is built from WORLD_INDEX with the world number formatted as two digits, so
            // each world stores its own index.
            PlayerPrefConstants.SetInt(string.Format(PlayerPrefConstants.WORLD_INDEX, worldNumber.ToString("00")), levelNumber);
        }

        public static int GetLevelSelectIndex(int worldNumber)
        {
            // Returns 0 when nothing has been saved for the world.
            return PlayerPrefConstants.GetIntOrDefault(string.Format(PlayerPrefConstants.WORLD_INDEX, worldNumber.ToString("00")), 0);
        }

        #endregion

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

        #endregion
    }
}
