/*
 * Toggle button bound to sound effects: its state is SoundManager.SfxEnabled, and a click swaps
 * the textures and then calls SoundManager.ToggleSfx.
 */
using Assets.Scripts;
using Assets.Scripts.UI.Buttons;

public class ToggleSfx : ToggleButton
{
    protected override void Toggle(MasterController controller)
    {
        SoundManager.ToggleSfx();
    }

    protected override bool CurrentState
    {
        get { return SoundManager.SfxEnabled; }
    }
}
