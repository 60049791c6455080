/*
 * Single-click button that stores Locale as the new locale, stops the music and loads scene index
 * 0.
 */
using Assets.Scripts;
using UnityEngine;

public class SelectLocale : MyButton
{
    public string Locale;

    public SelectLocale()
        : base(true)
    { }

    protected override void OnClickConcrete(MasterController controller)
    {
        controller.SetNewLocale(Locale);

        SoundManager.StopMusic();
        Application.LoadLevel(0);
    }
}
