/*
 * Moves one animal through a level, keeping its pre-allocated model, animations, shadow, smoke,
 * footprints and daze stars in step with a circular physics body. PhysicsUpdate caps speed and
 * advances the body, and SetLastHit records a collision for the next UpdateModel to replay as
 * sound and effects. UpdateModel also fires the one pending timed event, scales walk and run
 * animation speeds, slides the jump offset, toggles smoke, lays footprints and clamps speed
 * between limits set by RecalculateMinMaxSpeeds. StopMovement moves the animal into Complete,
 * Dazed or Jumping; dazes and jumps schedule StartMovingAgain, which restores the velocity saved
 * when movement stopped. Subclasses supply sounds, speeds, spacings and physics sizes, and the
 * static Create methods pick the subclass from the type enum.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Level.Data;
using Assets.Scripts.Level.Types;
using Assets.Scripts.Level.Unity.Animals;
using Box2DX.Common;
using UnityEngine;
using Math = System.Math;

namespace Assets.Scripts.Level.Unity
{
    // ReSharper disable once ClassNeverInstantiated.Global
    public abstract class MovingObject
    {
        /// <summary>
        /// Walking, Running and Stationary are picked from speed by UpdateAnimationState; Complete,
        /// Dazed and Jumping are set by StopMovement and are left alone by that speed logic.
        /// </summary>
        public enum MovingObjectState
        {
            Walking,
            Running,
            Stationary,
            Jumping,
            Complete,
            Dazed,
            InContainer
        }

        /// <summary>
        /// Why StopMovement is called: GoalComplete and GameOver end movement for good,
        /// FenceCollision dazes for a fixed pause, and Jump freezes the body for the length of the
        /// jump animation.
        /// </summary>
        public enum StopMovementType
        {
            GoalComplete,
            FenceCollision,
            GameOver,
            Jump
        }

        /// <summary>
        /// Keys that each subclass maps to its own sound effect through GetAnimalSound.
        /// </summary>
        protected enum AnimalSoundEnum
        {
            HitFence,
            Stationary,
            Walk,
            Run,
            BounceAnimal,
            BounceFence,
            Sit,
            Dazed,
            BounceStaticCollider
        }

        private const float ABSOLUTE_MAX_SPEED = 35f; // used ONLY to stop things going crazy fast
        private const float MIN_AREA_FOR_MAX_SPEED = 1000f; // for the current map_border
        private const float ABSOLUTE_MIN_SPEED = 2f; // used ONLY to stop things creeping too slowly
        private const float ABSOLUTE_MAX_MIN_SPEED = 5f; // used ONLY to stop things creeping too slowly
        private const float MIN_AREA_FOR_MAX_MIN_SPEED = 144f; // for the current map_border
        /// <summary>
        /// UpdateModel plays smoke at or above this speed, while IsSmoking, which picks smoke
        /// spacing for footprints, needs a speed strictly above it.
        /// </summary>
        public const float SPEED_FOR_SMOKE = 25f;

        /// <summary>
        /// Prints are reused in a ring of this size, so each new print takes over the oldest of the
        /// three.
        /// </summary>
        private const int FOOTPRINT_COUNT = 3;
        private const float AFTER_FENCE_HIT_PAUSE_FOR_SECONDS = 2.5f;
        /// <summary>
        /// Create puts new models under a scene node with this name, and ClearScene finds and
        /// destroys that node by the same name.
        /// </summary>
        public const string HOLDER_NAME = "Animals";
        /// <summary>
        /// Passed as restitution to every MovingCircle this class creates.
        /// </summary>
        private const float DEFAULT_RESTITUTION = 1f;

        /// <summary>
        /// Timed callback held in m_NextEvent; its return value becomes the result of UpdateModel,
        /// so true reports a restart to the caller.
        /// </summary>
        public delegate bool EventFunction();
        private readonly ParticleSystem m_Smoke;

        private readonly Assets.Scripts.SimpleCollision.MovingCircle m_PhysicsData;

        // model
        private readonly PreAllocatedGameObject m_Model;
        private readonly MovingObjectTypeEnum m_MovingObjectType;
        private readonly Animation m_Animation;
        private MovingObjectState m_MovingObjectState = MovingObjectState.Stationary;

        /// <summary>
        /// Position at the end of the previous UpdateModel; the difference from the current
        /// position is the distance that drives footprints.
        /// </summary>
        private Vec2 m_PositionLastUpdate;
        /// <summary>
        /// Velocity saved when movement stops, so StartMovingAgain can restore it after a daze or a
        /// jump.
        /// </summary>
        private Vec2 m_LastVelocity;

        private readonly List<FootPrint> m_Footprints = new List<FootPrint>();
        private readonly GameObject m_StarsObject;
        /// <summary>
        /// Written by SetLastHit during physics, then replayed and reset to Nothing by
        /// ProcessLastHit on the next UpdateModel.
        /// </summary>
        private MovingCollisionTypeEnum m_LastHit = MovingCollisionTypeEnum.Nothing;

        /// <summary>
        /// Seconds left before m_NextEvent fires. Only one event can be pending, so each
        /// SetNextEvent call replaces the one before it.
        /// </summary>
        private float m_TimeToEvent;
        private EventFunction m_NextEvent;
        /// <summary>
        /// Last non-zero distance per update; footprints receive it even on frames without
        /// movement.
        /// </summary>
        private float m_LastPositiveDistanceMoved;

        /// <summary>
        /// Index of the next print to reuse in m_Footprints; it wraps back to 0.
        /// </summary>
        private byte m_CurrentFootprint;
        private float m_DistanceSinceLastFootprint;

        private GameObject m_Stars;
        /// <summary>
        /// These start at the widest limits (35 and 5) until RecalculateMinMaxSpeeds narrows them
        /// for the current area.
        /// </summary>
        private float m_MaxSpeed = ABSOLUTE_MAX_SPEED, m_MinSpeed = ABSOLUTE_MAX_MIN_SPEED;
        /// <summary>
        /// Contact point from SetLastHit; collision effects and the static-collider sound are
        /// placed here.
        /// </summary>
        private Vec2 m_LastHitPosition;

        // stuff for freezing the animations when menuing
        private float m_OldAnimationSpeed;
        /// <summary>
        /// Shadow child's animation; it is played alongside the model only for jumps.
        /// </summary>
        private readonly Animation m_ShadowAnimation;
        /// <summary>
        /// Visual offset added to the physics position. A jump sets it to start minus landing point
        /// and UpdateModel shrinks it to zero, so the model appears to travel while the body
        /// already sits at the landing point.
        /// </summary>
        private Vec2 m_RenderOffset = new Vec2(0, 0);

        #region Position, Velocity

        public Vec2 Position { get { return m_PhysicsData.Position; } }

        public Vec2 RenderPosition { get { return m_PhysicsData.Position + m_RenderOffset; } }

        /// <summary>
        /// Resets the last-update position together with the body, so a teleport is not counted as
        /// walked distance for footprints.
        /// </summary>
        private void SetPosition(Vec2 newPosition)
        {
            m_PositionLastUpdate = newPosition;
            m_PhysicsData.Position = newPosition;
        }

        public Vec2 Velocity { get { return m_PhysicsData.Velocity; } }

        #endregion Position, Velocity

        public MovingObjectTypeEnum MovingObjectType
        {
            get
            {
                return m_MovingObjectType;
            }
        }
        protected abstract SoundManager.SoundEffectEnum GetAnimalSound(AnimalSoundEnum sound);

        /// <summary>
        /// Plays the sit sound at the model, then queues the idle loop to follow the sit animation.
        /// </summary>
        private void OnSit(string sitAnimName, string sitIdleAnimName)
        {
            SoundManager.PlaySound(GetAnimalSound(AnimalSoundEnum.Sit), m_Model.Transform.position);
            m_Animation.Play(sitAnimName);
            m_Animation.PlayQueued(sitIdleAnimName);
        }

        /// <summary>
        /// Stops the animal for the given reason and always zeroes the body velocity at the end,
        /// except in the deferred and already-Complete cases, which return early.
        /// </summary>
        public void StopMovement(
            StopMovementType stopType, CollisionEffectManager effectManager, object data = null)
        {
            if (stopType == StopMovementType.GoalComplete || stopType == StopMovementType.GameOver)
            {
                // A goal or game over during a jump waits for the landing. The pending
                // StartMovingAgain is replaced by a callback with the same remaining time, which
                // sets Stationary and repeats this call; it returns false, so no restart is
                // reported.
                if (m_MovingObjectState == MovingObjectState.Jumping)
                {
                    SetNextEvent(m_TimeToEvent, () =>
                        {
                            m_MovingObjectState = MovingObjectState.Stationary;
                            StopMovement(stopType, effectManager);
                            return false;
                        });
                    return;
                }
            }

            // Cleared here so the next UpdateModel does not replay a collision that was recorded
            // before this stop.
            m_LastHit = MovingCollisionTypeEnum.Nothing; // clear it
            // Complete is final; later stops of any kind are ignored.
            if (m_MovingObjectState == MovingObjectState.Complete) return;

            // Not saved while dazed, so a second hit during the daze restarts with the speed from
            // before the first hit, not the zero set below.
            if (m_MovingObjectState != MovingObjectState.Dazed)
            {
                m_LastVelocity = m_PhysicsData.Velocity;
            }

            switch (stopType)
            {
                case StopMovementType.GoalComplete:
                    DestroyStars();
                    OnSit("Sit", "SitIdle");
                    m_MovingObjectState = MovingObjectState.Complete;
                    break;

                case StopMovementType.FenceCollision:
                    AddCollisionEffect(m_Model.Transform.position, effectManager);

                    // A repeat hit while dazed only adds the effect and restarts the pause timer,
                    // because the stars, the animation and the static flag are already in place.
                    if (m_MovingObjectState != MovingObjectState.Dazed)
                    {
                        SoundManager.PlaySound(GetAnimalSound(AnimalSoundEnum.HitFence), m_Model.Transform.position);
                        m_Animation.Play("SitFenceCollision");
                        m_Animation.PlayQueued("SitIdleFenceCollision");

                        // Stars are parented to the model's StarNode child so they follow it until
                        // DestroyStars.
                        m_Stars = UnityEngine.Object.Instantiate(m_StarsObject) as GameObject;
                        Transform starsTransform = m_Stars.transform;
                        Transform starsGuideTransform = m_Model.Transform.FindChildTransform("StarNode");
                        starsTransform.parent = starsGuideTransform;
                        starsTransform.position = starsGuideTransform.position;

                        var starsAnimation = m_Stars.GetComponent<Animation>();
                        starsAnimation.PlayQueued("Idle");

                        m_PhysicsData.SetStatic(true);
                    }

                    // Each fence hit pushes the restart to 2.5 s from now.
                    SetNextEvent(AFTER_FENCE_HIT_PAUSE_FOR_SECONDS, StartMovingAgain);
                    m_MovingObjectState = MovingObjectState.Dazed;
                    break;

                case StopMovementType.Jump:
                    // For this case data must be a JumpData; Jump builds one.
                    var jumpData = (JumpData)data;
                    string animName = jumpData.AnimationName;
                    m_RenderOffset = jumpData.RenderOffset;
                    m_Animation.Play(animName);
                    m_ShadowAnimation.Play(animName);
                    m_MovingObjectState = MovingObjectState.Jumping;
                    m_PhysicsData.SetStatic(true);

                    // The restart fires when the jump animation ends. The same timer also sets the
                    // rate at which UpdateModel slides the render offset to zero.
                    SetNextEvent(m_Animation[animName].length, StartMovingAgain);
                    // Runs before the velocity is zeroed below, so the model is drawn at the start
                    // point and turned to face the jump direction.
                    UpdatePositionAndRotation(Velocity.LengthSquared());
                    break;

                case StopMovementType.GameOver:
                    DestroyStars();
                    OnSit("SitGameOver", "SitIdleGameOver");
                    m_MovingObjectState = MovingObjectState.Complete;
                    break;

                default:
                    throw new ArgumentOutOfRangeException("stopType");
            }
            m_PhysicsData.Velocity = new Vec2(0, 0); // because setting in the shape def doesnt reset them, must be after the animation change 
        }

        private void SetNextEvent(float seconds, EventFunction eventFunction)
        {
            m_TimeToEvent = seconds;
            m_NextEvent = eventFunction;
        }

        /// <summary>
        /// Restarts motion after a daze or a jump unless the animal completed in between. It clears
        /// the static flag, restores the saved velocity and plays Stationary; on the same
        /// UpdateModel, UpdateAnimationState then switches to Walk or Run from the restored speed.
        /// </summary>
        private bool StartMovingAgain()
        {
            if (m_MovingObjectState != MovingObjectState.Complete)
            {
                var wasJumping = m_MovingObjectState == MovingObjectState.Jumping;
                m_PhysicsData.SetStatic(false);
                m_PhysicsData.Velocity = m_LastVelocity;
                DestroyStars();
                OnStationary();

                if (wasJumping)
                {
                    // Drops whatever remains of the jump offset so the model lands exactly on the
                    // physics position.
                    m_RenderOffset.SetZero();
                }

                return true; // a restart after a daze or a landing: LevelEngine checks for a win on it
            }
            return false;
        }

        private void OnStationary()
        {
            m_MovingObjectState = MovingObjectState.Stationary;
            m_Animation.Play("Stationary");
        }

        private void OnRunning()
        {
            m_MovingObjectState = MovingObjectState.Running;
            m_Animation.Play("Run");
        }

        private void OnWalking()
        {
            m_MovingObjectState = MovingObjectState.Walking;
            m_Animation.Play("Walk");
        }

        private void DestroyStars()
        {
            if (m_Stars != null)
            {
                UnityEngine.Object.Destroy(m_Stars);
                m_Stars = null;
            }
        }

        /// <summary>
        /// Freezes the walk or run cycle by setting its speed to zero and keeps the old speed for
        /// UnPause; the other states have no speed-driven clip. Footprints pause and smoke stops.
        /// UnPause does not restart the smoke; the next UpdateModel plays it again if speed is
        /// still at the threshold.
        /// </summary>
        public void Pause()
        {
            switch (m_MovingObjectState)
            {
                case MovingObjectState.Walking:
                    m_OldAnimationSpeed = m_Animation["Walk"].speed;
                    m_Animation["Walk"].speed = 0;
                    break;

                case MovingObjectState.Running:
                    m_OldAnimationSpeed = m_Animation["Run"].speed;
                    m_Animation["Run"].speed = 0;
                    break;

                case MovingObjectState.Stationary:
                case MovingObjectState.Jumping:
                case MovingObjectState.Complete:
                case MovingObjectState.Dazed:
                case MovingObjectState.InContainer:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            foreach (FootPrint footprint in m_Footprints)
            {
                footprint.Pause();
            }

            m_Smoke.Stop();
        }

        public void UnPause()
        {
            switch (m_MovingObjectState)
            {
                case MovingObjectState.Walking:
                    m_Animation["Walk"].speed = m_OldAnimationSpeed;
                    break;

                case MovingObjectState.Running:
                    m_Animation["Run"].speed = m_OldAnimationSpeed;
                    break;

                case MovingObjectState.Stationary:
                case MovingObjectState.Jumping:
                case MovingObjectState.Complete:
                case MovingObjectState.Dazed:
                case MovingObjectState.InContainer:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            foreach (FootPrint footprint in m_Footprints)
            {
                footprint.Play();
            }
        }

        public void AddCollisionEffect(Vector3 position, CollisionEffectManager effectManager)
        {
            effectManager.AddCollisionEffect(position);
        }

        /// <summary>
        /// Both animals play the bounce sound, but only a left-hand hit adds the visual effect.
        /// When one animal of a pair is recorded as left-hand and the other as right-hand, the
        /// contact shows a single effect.
        /// </summary>
        public void OnHitOtherMoving(bool isLhs,CollisionEffectManager effectManager)
        {
            if (isLhs)
            {
                AddCollisionEffect(m_LastHitPosition.ToWorld(), effectManager);
            }

            SoundManager.PlaySound(GetAnimalSound(AnimalSoundEnum.BounceAnimal), m_Model.Transform.position);
        }

        public void OnHitFence()
        {
            SoundManager.PlaySound(GetAnimalSound(AnimalSoundEnum.BounceFence), m_Model.Transform.position);
        }

        public MovingObjectState State { get { return m_MovingObjectState; } }

        public Assets.Scripts.SimpleCollision.MovingCircle PhysicsData { get { return m_PhysicsData; } }

        /// <summary>
        /// Unlike the other hit sounds, this one plays at the contact point rather than at the
        /// model.
        /// </summary>
        public void OnHitStaticCollider(CollisionEffectManager effectManager)
        {
            Vector3 worldPosition = m_LastHitPosition.ToWorld();
            SoundManager.PlaySound(GetAnimalSound(AnimalSoundEnum.BounceStaticCollider), worldPosition);
            AddCollisionEffect(worldPosition, effectManager);
        }

        /// <summary>
        /// Static setup shared by all animals: turns collision effects on and stores the effect
        /// list.
        /// </summary>
        public static void Init(List<GameObject> collisionEffects)
        {
            m_EnableCollisionEffects = true;
            m_CollisionEffects = collisionEffects;
        }

        /// <summary>
        /// Resets the animation and removes the stars and footprints; the model itself is not
        /// destroyed here.
        /// </summary>
        public void Dispose()
        {
            m_Animation.Play("Stationary");
            DestroyStars();
            foreach (FootPrint footprint in m_Footprints)
            {
                footprint.Destroy();
            }
        }

        public abstract void OnTouch(LevelEngine gameEngine);

        /// <summary>
        /// Only the last call before the next UpdateModel counts, because each call overwrites the
        /// earlier hit.
        /// </summary>
        public void SetLastHit(MovingCollisionTypeEnum movingCollisionTypeEnum, Vec2 collision)
        {
            m_LastHit = movingCollisionTypeEnum;
            m_LastHitPosition = collision;
        }

        public static void DisableCollisionEffects()
        {
            m_EnableCollisionEffects = false;
        }

        public static void EnableCollisionEffects()
        {
            m_EnableCollisionEffects = true;
        }

        /// <summary>
        /// Doubles the speed. PhysicsUpdate then caps it at the current maximum, so with the full
        /// limit 20 becomes 40 and is cut to 35.
        /// </summary>
        public void Shake()
        {
            m_PhysicsData.Velocity *= 2;
        }

        /// <summary>
        /// Parks the model and the body at half of float.MaxValue, far outside the level, and
        /// deactivates the model; IsCollidable is false in this state. Velocity is not changed.
        /// </summary>
        public void OnAddedToContainer()
        {
            m_MovingObjectState = MovingObjectState.InContainer;
            m_Model.Transform.position = new Vector3(float.MaxValue / 2, 0, float.MaxValue / 2);
            m_PhysicsData.Position = new Vec2(float.MaxValue / 2, float.MaxValue / 2);
            m_Model.GameObject.SetActive(false);
        }

        /// <summary>
        /// Reactivates the model with state Stationary. Its position stays at the parking spot set
        /// by OnAddedToContainer.
        /// </summary>
        public void OnRemovedFromContainer()
        {
            m_MovingObjectState = MovingObjectState.Stationary;
            m_Model.GameObject.SetActive(true);
        }

        public bool IsSmoking(float velocity)
        {
            return velocity > SPEED_FOR_SMOKE;
        }

        public bool IsStatic
        {
            get
            {
                return m_PhysicsData.IsStatic;
            }
        }

        /// <summary>
        /// Jumping and contained animals are skipped for collisions; every other state, Dazed
        /// included, can collide.
        /// </summary>
        public bool IsCollidable
        {
            get
            {
                return m_MovingObjectState != MovingObjectState.Jumping
                    && m_MovingObjectState != MovingObjectState.InContainer;
            }
        }

        public bool IsDizzy { get { return m_MovingObjectState == MovingObjectState.Dazed; } }

        /// <summary>
        /// Instantiates the prefab named after the type at the data position, under the Animals
        /// holder, then builds the matching subclass.
        /// </summary>
        public static MovingObject Create(MovingObjectData movingObjectData)
        {
            var objectPrefab = new PrefabData(
                movingObjectData.MovingObjectType.ToString(),
                movingObjectData.Position,
                0f);
            var modelObject = objectPrefab.CreateInstance(HOLDER_NAME, true);
            var model = new PreAllocatedGameObject(modelObject.transform);
            return Create(model, movingObjectData.MovingObjectType, movingObjectData.Position, movingObjectData.Velocity);
        }

        /// <summary>
        /// Any type other than the four animals throws.
        /// </summary>
        public static MovingObject Create(
            PreAllocatedGameObject model,
            MovingObjectTypeEnum type,
            Vec2 position, 
            Vec2 velocity)
        {
            switch (type)
            {
                case MovingObjectTypeEnum.Cow:
                    return new Cow(model, position, velocity);
                case MovingObjectTypeEnum.Sheep:
                    return new Sheep(model, position, velocity);
                case MovingObjectTypeEnum.Pig:
                    return new Pig(model, position, velocity);
                case MovingObjectTypeEnum.Chicken:
                    return new Chicken(model, position, velocity);
                default:
                    throw new ArgumentOutOfRangeException("type");
            }
        }

        /// <summary>
        /// DestroyImmediate removes the holder and every model under it at once.
        /// </summary>
        public static void ClearScene()
        {
            GameObject holderObject = GameObject.Find(HOLDER_NAME);
            if (holderObject != null)
            {
                UnityEngine.Object.DestroyImmediate(holderObject);
            }
        }

        /// <summary>
        /// Teleports the body to the landing point and keeps its speed while turning it along
        /// normalisedDirection, which must be unit length. StopMovement saves that redirected
        /// velocity, unless the animal is dazed, and StartMovingAgain restores it on landing. Start
        /// (0,0) with landing (4,0) gives a render offset of (-4,0), so the model starts drawn at
        /// the start point.
        /// </summary>
        public void Jump(
            Vec2 startingPosition,
            Vec2 normalisedDirection,
            string animationName,
            Vec2 finalPosition,
            CollisionEffectManager effectManager)
        {
            SetPosition(finalPosition);
            m_PhysicsData.Velocity = normalisedDirection * m_PhysicsData.Velocity.Length();
            var data = new JumpData(animationName, startingPosition - finalPosition);
            StopMovement(StopMovementType.Jump, effectManager, data);
        }

        /// <summary>
        /// Caps speed at the current maximum before stepping the body; zero or slow velocity passes
        /// unchanged.
        /// </summary>
        public void PhysicsUpdate(float timestep)
        {
            float velocitySquared = m_PhysicsData.Velocity.LengthSquared();
            if (velocitySquared > m_MaxSpeed * m_MaxSpeed)
            {
                var normalisedVelocity = Velocity;
                normalisedVelocity *= 1 / m_PhysicsData.Velocity.Length();
                m_PhysicsData.Velocity = normalisedVelocity * m_MaxSpeed;
            }

            m_PhysicsData.Update(timestep);
        }

        /// <summary>
        /// Scales the limits with the playable area. Area 500 gives a maximum of 35 × 500/1000 =
        /// 17.5 and a minimum of 5, because 500 is above 144. Area 72 gives 2.52, raised to the
        /// floor of 5, and a minimum of 5 × 72/144 = 2.5. An area of 0 or less gives a maximum of 5
        /// and a minimum of 2, and any area of 1000 or more keeps 35 and 5.
        /// </summary>
        public void RecalculateMinMaxSpeeds(float currentArea)
        {
            m_MaxSpeed = ABSOLUTE_MAX_SPEED;
            if (currentArea <= 0) m_MaxSpeed = ABSOLUTE_MAX_MIN_SPEED;
            else if (currentArea <= MIN_AREA_FOR_MAX_SPEED)
            {
                m_MaxSpeed = ABSOLUTE_MAX_SPEED * (currentArea / MIN_AREA_FOR_MAX_SPEED);
                m_MaxSpeed = Mathf.Max(m_MaxSpeed, ABSOLUTE_MAX_MIN_SPEED);
            }

            m_MinSpeed = ABSOLUTE_MAX_MIN_SPEED;
            if (currentArea <= 0) m_MinSpeed = ABSOLUTE_MIN_SPEED;
            else if (currentArea <= MIN_AREA_FOR_MAX_MIN_SPEED)
            {
                m_MinSpeed = ABSOLUTE_MAX_MIN_SPEED * (currentArea / MIN_AREA_FOR_MAX_MIN_SPEED);
                m_MinSpeed = Mathf.Max(m_MinSpeed, ABSOLUTE_MIN_SPEED);
            }
        }

        /// <summary>
        /// Radius and Density are read here, before the subclass constructor body runs, so their
        /// overrides must not depend on fields that body sets.
        /// </summary>
        protected MovingObject(
            PreAllocatedGameObject model,
            MovingObjectTypeEnum type,
            Vec2 position, 
            Vec2 velocity)
        {
            m_PhysicsData = new Assets.Scripts.SimpleCollision.MovingCircle(
                position,
                velocity,
                Radius,
                Density,
                DEFAULT_RESTITUTION);
            m_Model = model;
            m_MovingObjectType = type;

            m_Animation = model.GameObject.GetComponent<Animation>();

            var properties = model.GameObject.GetComponent<MovingObjectProperties>();
            m_StarsObject = properties.Stars;

            // Each animal owns three footprint instances taken from its properties component.
            for (int n = 0; n < FOOTPRINT_COUNT; n++)
            {
                m_Footprints.Add(new FootPrint(properties.GetFootprint()));
            }

            m_PositionLastUpdate = Position;

            // Places the model at once and turns it to face the initial velocity, if there is one.
            UpdatePositionAndRotation(Velocity.LengthSquared());

            // The model must have children named Shadow and Smoke that carry these components.
            Transform shadowTransform = model.Transform.FindChild("Shadow");
            m_ShadowAnimation = shadowTransform.GetComponent<Animation>();

            var smokeTransform = model.Transform.FindChild("Smoke");
            m_Smoke = smokeTransform.GetComponent<ParticleSystem>();
        }

        private static List<GameObject> m_CollisionEffects = null;
        private static bool m_EnableCollisionEffects;

        /// <summary>
        /// Replays the recorded hit first, so a Cutter hit can daze the animal before anything else
        /// is updated. It then runs any due event and returns that event's result, so true means a
        /// restart happened on this call. Speeds read for visuals come before this call's clamp, so
        /// the clamp only shows on the next call.
        /// </summary>
        public bool UpdateModel(float timeElapsed, CollisionEffectManager effectManager)
        {
            bool anEvent = false;

            ProcessLastHit(effectManager);

            if (m_NextEvent != null)
            {
                m_TimeToEvent -= timeElapsed;
                if (m_TimeToEvent <= 0)
                {
                    // The event slot is cleared after the call, so an event cannot schedule a
                    // follow-up through SetNextEvent.
                    anEvent = m_NextEvent();
                    m_NextEvent = null;
                }
            }

            // Read after the event, so a velocity restored by StartMovingAgain already drives this
            // frame's animation.
            float velocitySquared = Velocity.LengthSquared();

            var velocity = Velocity.Length();
            bool isSmoking = IsSmoking(velocity);
            switch (m_MovingObjectState)
            {
                case MovingObjectState.Walking:
                    // The clip plays in proportion to speed: twice the normal walking speed plays
                    // Walk at double speed.
                    m_Animation["Walk"].speed = velocity / NormalWalkSpeed;
                    break;

                case MovingObjectState.Running:
                    m_Animation["Run"].speed = velocity / NormalRunSpeed;
                    break;

                case MovingObjectState.Jumping:
                    // Moves the offset linearly toward zero over the time left at the start of
                    // this call. With an offset of (-4,0), 0.5 s left and a 0.1 s frame, it moves
                    // by 0.1/0.5 of the offset, leaving (-3.2,0).
                    Vec2 amountTowardsFinalPosition = m_RenderOffset * (1 / (m_TimeToEvent + timeElapsed));
                    m_RenderOffset -= amountTowardsFinalPosition * timeElapsed;
                    break;

                case MovingObjectState.Stationary:
                case MovingObjectState.Complete:
                case MovingObjectState.Dazed:
                case MovingObjectState.InContainer:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            if (m_Smoke.isPlaying && velocity < SPEED_FOR_SMOKE)
            {
                m_Smoke.Stop();
            }
            else if ((!m_Smoke.isPlaying) && velocity >= SPEED_FOR_SMOKE)
            {
                m_Smoke.Play();
            }

            UpdatePositionAndRotation(velocitySquared);
            CheckSpeedBoundaries(velocitySquared, velocity);
            UpdateAnimationState(velocitySquared);

            // Distance covered since the last update; it is zero after a SetPosition teleport.
            Vec2 distanceMoved = Position - m_PositionLastUpdate;
            float len = distanceMoved.Length();
            if (len > 0)
            {
                m_LastPositiveDistanceMoved = len;
            }

            foreach (FootPrint footprint in m_Footprints)
            {
                footprint.Update(m_LastPositiveDistanceMoved, AlphaChangePerDistanceFootprint, AlphaChangePerDistanceSmoke);
            }

            m_DistanceSinceLastFootprint += len;
            // Prints are spaced further or closer apart when smoking, depending on the subclass
            // values.
            if (m_DistanceSinceLastFootprint > (isSmoking ? DistanceBetweenSmoke : DistanceBetweenFootprints))
            {
                // Reuses the oldest print in the ring, placing it at the model's current position
                // and rotation.
                FootPrint thisFootPrint = m_Footprints[m_CurrentFootprint];
                thisFootPrint.Init(velocity, m_Model.Transform.position, m_Model.Transform.rotation);

                m_CurrentFootprint++;
                if (m_CurrentFootprint >= m_Footprints.Count) { m_CurrentFootprint = 0; }
                m_DistanceSinceLastFootprint = 0;
            }

            m_PositionLastUpdate = Position;

            return anEvent;
        }

        /// <summary>
        /// Turns the recorded hit into sound and effects. A Cutter hit dazes the animal just like a
        /// fence collision.
        /// </summary>
        private void ProcessLastHit(CollisionEffectManager effectManager)
        {
            switch (m_LastHit)
            {
                case MovingCollisionTypeEnum.Fence:
                    OnHitFence();
                    break;
                case MovingCollisionTypeEnum.Bumper:
                    OnHitStaticCollider(effectManager);
                    break;
                case MovingCollisionTypeEnum.OtherMovingLhs:
                case MovingCollisionTypeEnum.OtherMovingRhs:
                    OnHitOtherMoving(m_LastHit == MovingCollisionTypeEnum.OtherMovingLhs,effectManager);
                    break;
                case MovingCollisionTypeEnum.Nothing:
                    break;
                case MovingCollisionTypeEnum.Cutter:
                    StopMovement(StopMovementType.FenceCollision,effectManager);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            m_LastHit = MovingCollisionTypeEnum.Nothing;
        }

        /// <summary>
        /// The heading is updated only while moving, so a stopped model keeps its last facing. The
        /// angle comes from the velocity with Y negated and is converted to degrees.
        /// </summary>
        private void UpdatePositionAndRotation(float velocitySquared)
        {
            // update visual
            m_Model.Transform.position = RenderPosition.ToWorld();

            if (velocitySquared > 0)
            {
                float angle = (float) Math.Atan2(-Velocity.Y, Velocity.X) * Mathf.Rad2Deg;
                m_Model.Transform.localRotation = UnityExtensions.GameOrientation(m_Model.Transform.position, angle);
            }
        }

        /// <summary>
        /// Zero speed is left alone so stopped animals stay stopped. Otherwise the direction is
        /// kept and the length is clamped: with a minimum of 5, a speed of 3 becomes 5.
        /// </summary>
        private void CheckSpeedBoundaries(float velocitySquared, float velocityScalar)
        {
            if (velocitySquared != 0)
            {
                if (velocitySquared < m_MinSpeed * m_MinSpeed)
                {
                    var normalisedVelocity = Velocity;
                    normalisedVelocity *= 1 / velocityScalar;
                    m_PhysicsData.Velocity = normalisedVelocity * m_MinSpeed;
                }
                else if (velocitySquared > m_MaxSpeed * m_MaxSpeed)
                {
                    var normalisedVelocity = Velocity;
                    normalisedVelocity *= 1 / velocityScalar;
                    m_PhysicsData.Velocity = normalisedVelocity * m_MaxSpeed;
                }
            }
        }

        // needed to sychronise in kludgy ways with jumps
        protected void PlayAnimation(string name)
        {
            m_Animation.Play(name);
        }

        /// <summary>
        /// Speeds at or above RunningSpeedSquared run, zero stands, and anything in between walks.
        /// Each clip is restarted only when the state actually changes.
        /// </summary>
        private void UpdateAnimationState(float velocitySquared)
        {
            if (m_MovingObjectState == MovingObjectState.Complete
                || m_MovingObjectState == MovingObjectState.Dazed
                || m_MovingObjectState == MovingObjectState.Jumping)
            {
                return;
            }

            if (m_MovingObjectState != MovingObjectState.Running
                && velocitySquared >= RunningSpeedSquared)
            {
                OnRunning();
            }
            else if (m_MovingObjectState != MovingObjectState.Stationary 
                     && velocitySquared == 0)
            {
                OnStationary();
            }
            else if (m_MovingObjectState != MovingObjectState.Walking 
                     && velocitySquared < RunningSpeedSquared 
                     && velocitySquared > 0)
            {
                OnWalking();
            }

        }

        #region Animation Type Parameters (frequencies, speeds, radii etc)
        public abstract float AlphaChangePerDistanceFootprint { get; }
        public abstract float AlphaChangePerDistanceSmoke { get; }

        public abstract float NormalWalkSpeed { get; }
        public abstract float NormalRunSpeed { get; }
        public abstract float DistanceBetweenSmoke { get; }
        public abstract float DistanceBetweenFootprints { get; }
        #endregion Animation Type Parameters (frequencies, speeds, radii etc)

        #region PhysicsType Parameters (mass, radius, grippiness etc)
        protected abstract float Height { get; }
        protected abstract float Radius { get; }
        protected abstract float Density { get; }
        /// <summary>
        /// Compared against the squared speed, so a subclass returns the square of its running
        /// threshold.
        /// </summary>
        protected abstract float RunningSpeedSquared { get; }
        #endregion PhysicsType Parameters (mass, radius, grippiness etc)
    }
}
