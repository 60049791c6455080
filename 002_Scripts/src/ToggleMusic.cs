/*
 * Toggle button bound to music: its state is SoundManager.MusicEnabled, and a click swaps the
 * textures and then calls SoundManager.ToggleMusic.
 */
using Assets.Scripts;
using Assets.Scripts.UI.Buttons;

public class ToggleMusic : ToggleButton
{
    protected override void Toggle(MasterController controller)
    {
        SoundManager.ToggleMusic();
    }

    protected override bool CurrentState
    {
        get { return SoundManager.MusicEnabled; }
    }
}
