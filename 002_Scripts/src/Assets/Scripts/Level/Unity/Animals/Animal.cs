using System;
using Box2DX.Common;

namespace Assets.Scripts.Level.Unity.Animals
{
    // what the animals share: each sound is the SoundManager effect named after the animal and the sound
    public abstract class Animal : MovingObject
    {
        protected Animal(PreAllocatedGameObject model, MovingObjectTypeEnum type, Vec2 position, Vec2 velocity)
            : base(model, type, position, velocity)
        {
        }

        protected override SoundManager.SoundEffectEnum GetAnimalSound(AnimalSoundEnum sound)
        {
            if (sound == AnimalSoundEnum.BounceStaticCollider)
            {
                return SoundManager.SoundEffectEnum.SfxBounceHaystack;
            }
            return GetSound(sound.ToString());
        }

        public override void OnTouch(LevelEngine gameEngine)
        {
            SoundManager.PlaySound(GetSound("Touch"), Position.ToWorld());
        }

        // how much footprints and smoke fade per unit the animal moves
        public override float AlphaChangePerDistanceFootprint { get { return 0.02f; } }
        public override float AlphaChangePerDistanceSmoke { get { return 0.05f; } }

        private SoundManager.SoundEffectEnum GetSound(string soundName)
        {
            return (SoundManager.SoundEffectEnum)Enum.Parse(typeof(SoundManager.SoundEffectEnum), "Sfx" + MovingObjectType + soundName);
        }
    }
}
