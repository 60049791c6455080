/*
 * Switches a button between two pairs of textures, one pair for each on/off state, and has a
 * subclass flip the setting it represents. Start shows the alternate pair when the subclass
 * reports the setting as off, so the inspector's primary textures stand for the on state. Each
 * click swaps the pairs again and then calls Toggle.
 */
using UnityEngine;

namespace Assets.Scripts.UI.Buttons
{
    public abstract class ToggleButton : MyButton
    {
        public Texture OtherMouseOverTexture;
        public Texture OtherNotMouseOverTexture;

        /// <summary>
        /// Passes false, so the button accepts repeated clicks.
        /// </summary>
        protected ToggleButton()
            : base(false)
        {
        }

        protected abstract void Toggle(MasterController controller);

        protected abstract bool CurrentState { get; }

        public new void Start()
        {
            base.Start();
            if (!CurrentState)
            {
                ToggleImages();
            }
        }

        protected override void OnClickConcrete(MasterController controller)
        {
            ToggleImages();
            Toggle(controller);
        }

        private void ToggleImages()
        {
            var temp0 = MouseOverTexture;
            var temp1 = NotMouseOverTexture;

            MouseOverTexture = OtherMouseOverTexture;
            NotMouseOverTexture = OtherNotMouseOverTexture;

            OtherMouseOverTexture = temp0;
            OtherNotMouseOverTexture = temp1;

            // Shows the not-hovered texture of the new pair at once.
            guiTexture.texture = NotMouseOverTexture;
        }
    }
}
