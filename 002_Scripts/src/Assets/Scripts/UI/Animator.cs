/*
 * Moves GUI textures, GUI texts and game objects toward 2D target positions a frame at a time,
 * with a speed that grows by an acceleration on each frame. Callers queue moves with the Animate
 * overloads. Each overload wraps its target in a subclass of AnimateThis that knows how to read
 * and write that kind of position. Update then steps every queued entry, snaps it to the target
 * when the step would pass it, runs the entry's completion step and drops the entries that
 * arrived. When the list is empty at the end of an Update, a one-shot callback set with
 * SetOnFinishedAnimatingCallback runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.UI
{
    public class Animator
    {
        /// <summary>
        /// Signature of the callback a GUITexture animation runs on arrival; it is passed the
        /// texture that has just arrived.
        /// </summary>
        public delegate void OnComplete(GUITexture guiTexture);

        /// <summary>
        /// Animations in progress; an entry stays here until an Update finds it exactly at its
        /// target.
        /// </summary>
        private readonly List<AnimateThis> m_AnimateList = new List<AnimateThis>();
        /// <summary>
        /// One-shot callback that Update runs the first time it ends with no animations left; the
        /// field is cleared before the callback is invoked.
        /// </summary>
        private Action m_FinishedAnimatingCallback;

        public bool IsAnimating
        {
            // Becomes false only after Update has removed the last arrived entry.
            get { return m_AnimateList.Count > 0; }
        }

        /// <summary>
        /// Only this overload takes a per-animation callback. With movingOffscreen the texture is
        /// disabled when it arrives. Queuing a second animation for the same texture keeps both
        /// entries, each pulling toward its own target.
        /// </summary>
        public void Animate(GUITexture guiTexture, float speed, float acceleration, float targetx, float targety, OnComplete callback, bool movingOffscreen)
        {
            m_AnimateList.Add(new AnimateThisGuiTexture(guiTexture, targetx, targety, speed, acceleration, callback, movingOffscreen));
        }

        /// <summary>
        /// For a game object, targetx maps to world x and targety to world z, and y is left
        /// unchanged. With movingOffscreen the object is deactivated on arrival.
        /// </summary>
        public void Animate(GameObject go, float speed, float acceleration, float targetx, float targety, bool movingOffscreen)
        {
            m_AnimateList.Add(new AnimateThisGameObject(go, targetx, targety, speed, acceleration, movingOffscreen));
        }

        /// <summary>
        /// Moves the text's pixel offset; with movingOffscreen the GUIText component is disabled on
        /// arrival.
        /// </summary>
        public void Animate(GUIText guiText, float speed, float acceleration, float targetx, float targety, bool movingOffscreen)
        {
            m_AnimateList.Add(new AnimateThisGuiText(guiText, targetx, targety, speed, acceleration, movingOffscreen));
        }

        /// <summary>
        /// Advances every animation by delta seconds. Each axis moves on its own at the entry's
        /// current speed, so a diagonal move covers speed*delta on both axes and one axis can reach
        /// its target before the other.
        /// </summary>
        public void Update(float delta)
        {
            var arrivedThisFrame = new List<AnimateThis>();
            // Iterates over a copy, so a completion callback that queues a new animation does not
            // disturb this loop; the new entry is first moved on the next Update.
            foreach (var ani in m_AnimateList.ToArray())
            {
                // Worked example: x at 0, target 10, speed 100 and delta 0.05 give a step of 5, so
                // x becomes 5. On the next frame, with acceleration 200, speed is 110 and the step
                // of 5.5 would reach 10.5, which Move clamps to 10.
                var newPos = new Vector2(Move(ani.Targetx, ani.Currentx, ani.Speed, delta), Move(ani.Targety, ani.Currenty, ani.Speed, delta));
                ani.SetPosition(newPos);
                // Exact float equality works because Move returns the target value itself once a
                // step reaches or passes it.
                var arrived = Arrived(ani.Targetx, ani.Targety, newPos.x, newPos.y);
                if (arrived)
                {
                    arrivedThisFrame.Add(ani);
                    // Completion runs while the entry is still in the list, so IsAnimating is
                    // still true inside the callback.
                    ani.OnComplete();
                }

                // Speed grows after the move, so acceleration first affects the next frame.
                ani.Speed += ani.Acceleration * delta;
            }

            // Arrived entries are removed only after every entry has moved this frame.
            foreach (var ani in arrivedThisFrame)
            {
                m_AnimateList.Remove(ani);
            }

            // Runs whenever the list is empty after this frame, including an Update with nothing
            // queued, so a callback set while idle runs on the next Update.
            if (!IsAnimating && m_FinishedAnimatingCallback != null)
            {
                // The field is cleared before the call, so the callback can register a new
                // callback without it being wiped, and each registration runs at most once.
                var finishedAnimatingCallback = m_FinishedAnimatingCallback;
                m_FinishedAnimatingCallback = null;
                finishedAnimatingCallback();
            }
        }

        /// <summary>
        /// Returns the next coordinate on one axis: a step of speed*delta toward target, or target
        /// itself when the step reaches or passes it. When current equals target, Direction gives
        /// +1 and any non-negative step lands on or past target, so the axis stays where it is.
        /// </summary>
        private static float Move(float target, float current, float speed, float delta)
        {
            var direction = Direction(target, current);
            var newCurr = current + (direction * (speed * delta));
            return Overshot(target, newCurr, direction) ? target : newCurr;
        }

        private static bool Arrived(float targetx, float targety, float currentx, float currenty)
        {
            return targetx == currentx && targety == currenty;
        }

        private static float Direction(float target, float current)
        {
            // A difference of zero counts as positive, so an axis already at its target gets
            // direction +1.
            return ((target - current) >= 0) ? 1F : -1F;
        }

        /// <summary>
        /// Landing exactly on the target counts as overshooting, so Move returns the exact target
        /// value and Arrived sees a match.
        /// </summary>
        private static bool Overshot(float target, float current, float direction)
        {
            if (direction > 0)
                return target <= current;

            return current <= target;
        }

        #region Animation waypoints

        /// <summary>
        /// Per-animation state shared by the three kinds of target: a fixed target, a changing
        /// speed, a fixed acceleration and whether the target leaves the screen. Subclasses map the
        /// 2D position onto their component and decide what happens on arrival.
        /// </summary>
        private abstract class AnimateThis
        {
            private readonly float m_Targetx;
            private readonly float m_Targety;
            private float m_Speed;
            private readonly float m_Acceleration;
            private readonly bool m_MovingOffScreen;

            public abstract float Currentx { get; set; }
            public abstract float Currenty { get; set; }
            public abstract void SetPosition(Vector2 newPos);

            protected AnimateThis(float targetx, float targety, float speed, float acceleration, bool movingOffscreen)
            {
                m_Targetx = targetx;
                m_Targety = targety;
                m_Speed = speed;
                m_Acceleration = acceleration;
                m_MovingOffScreen = movingOffscreen;
            }

            /// <summary>
            /// Read by the subclasses' OnComplete to hide the target on arrival.
            /// </summary>
            protected bool MovingOffScreen { get { return m_MovingOffScreen; } }

            public float Targetx { get { return m_Targetx; } }
            public float Targety { get { return m_Targety; } }
            /// <summary>
            /// Settable because Update adds acceleration*delta to it on every frame.
            /// </summary>
            public float Speed { get { return m_Speed; } set { m_Speed = value; } }
            public float Acceleration { get { return m_Acceleration; } }

            public virtual void OnComplete() {}
        }

        /// <summary>
        /// Animates a GUITexture through its pixelInset rectangle: x and y are the position, and
        /// width and height are kept.
        /// </summary>
        private sealed class AnimateThisGuiTexture : AnimateThis
        {
            private readonly GUITexture m_GuiTexture;
            private readonly OnComplete m_Callback;

            public AnimateThisGuiTexture(GUITexture guiTexture, float targetx, float targety, float speed, float acceleration, OnComplete callback, bool movingOffscreen)
                : base(targetx, targety, speed, acceleration, movingOffscreen)
            {
                m_GuiTexture = guiTexture;
                m_Callback = callback;
            }

            public override float Currentx
            {
                get { return m_GuiTexture.pixelInset.x; }
                set
                {
                    // pixelInset is a Rect struct property, so it has to be copied, changed and
                    // assigned back for the texture to move.
                    var pixelInset = m_GuiTexture.pixelInset;
                    pixelInset.x = value;
                    m_GuiTexture.pixelInset = pixelInset;
                }
            }

            public override float Currenty
            {
                get { return m_GuiTexture.pixelInset.y; }
                set
                {
                    var pixelInset = m_GuiTexture.pixelInset;
                    pixelInset.y = value;
                    m_GuiTexture.pixelInset = pixelInset;
                }
            }

            public override void SetPosition(Vector2 newPos)
            {
                // Sets both coordinates and writes pixelInset back once.
                var newInset = m_GuiTexture.pixelInset;
                newInset.x = newPos.x;
                newInset.y = newPos.y;
                m_GuiTexture.pixelInset = newInset;
            }

            /// <summary>
            /// The texture is disabled before the callback runs, so when it is moving offscreen the
            /// callback sees it already hidden.
            /// </summary>
            public override void OnComplete()
            {
                if (MovingOffScreen)
                {
                    m_GuiTexture.enabled = false;
                }

                if (m_Callback != null)
                {
                    m_Callback(m_GuiTexture);
                }
            }
        }

        /// <summary>
        /// Animates a GUIText through its pixelOffset, using the same copy-and-assign pattern as
        /// the texture case.
        /// </summary>
        private sealed class AnimateThisGuiText : AnimateThis
        {
            private readonly GUIText m_GuiText;

            public AnimateThisGuiText(GUIText guiText, float targetx, float targety, float speed, float acceleration, bool movingOffscreen)
                : base(targetx, targety, speed, acceleration, movingOffscreen)
            {
                m_GuiText = guiText;
            }

            public override float Currentx
            {
                get { return m_GuiText.pixelOffset.x; }
                set
                {
                    var pixelOffset = m_GuiText.pixelOffset;
                    pixelOffset.x = value;
                    m_GuiText.pixelOffset = pixelOffset;
                }
            }

            public override float Currenty
            {
                get { return m_GuiText.pixelOffset.y; }
                set
                {
                    var pixelOffset = m_GuiText.pixelOffset;
                    pixelOffset.y = value;
                    m_GuiText.pixelOffset = pixelOffset;
                }
            }

            public override void SetPosition(Vector2 newPos)
            {
                var pixelOffset = m_GuiText.pixelOffset;
                pixelOffset.x = newPos.x;
                pixelOffset.y = newPos.y;
                m_GuiText.pixelOffset = pixelOffset;
            }

            public override void OnComplete()
            {
                if (MovingOffScreen)
                {
                    m_GuiText.enabled = false;
                }
            }
        }

        /// <summary>
        /// Animates a game object in the horizontal plane: the 2D x is world x and the 2D y is
        /// world z.
        /// </summary>
        private sealed class AnimateThisGameObject : AnimateThis
        {
            private readonly GameObject m_GameObject;

            public AnimateThisGameObject(GameObject go, float targetx, float targety, float speed, float acceleration, bool movingOffscreen)
                : base(targetx, targety, speed, acceleration, movingOffscreen)
            {
                m_GameObject = go;
            }

            public override float Currentx
            {
                get { return m_GameObject.transform.position.x; }
                set
                {
                    var pos = m_GameObject.transform.position;
                    pos.x = value;
                    m_GameObject.transform.position = pos;
                }
            }

            public override float Currenty
            {
                // Reads world z, which matches the way SetPosition maps targety.
                get { return m_GameObject.transform.position.z; }
                set
                {
                    var pos = m_GameObject.transform.position;
                    pos.z = value;
                    m_GameObject.transform.position = pos;
                }
            }

            public override void SetPosition(Vector2 newPos)
            {
                var position = m_GameObject.transform.position;
                position.x = newPos.x;
                position.z = newPos.y;
                m_GameObject.transform.position = position;
            }

            public override void OnComplete()
            {
                if (MovingOffScreen)
                {
                    // Deactivates the whole object rather than disabling one component.
                    m_GameObject.SetActive(false);
                }
            }
        }

        #endregion

        /// <summary>
        /// Replaces any callback already set, so only the latest one runs.
        /// </summary>
        public void SetOnFinishedAnimatingCallback(Action action)
        {
            m_FinishedAnimatingCallback = action;
        }
    }
}
