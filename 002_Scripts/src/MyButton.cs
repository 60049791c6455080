/*
 * Base class for GUITexture buttons. Callers use MyOnMouseDown and OnClick, which play click
 * sounds and run the subclass's OnClickConcrete only while the texture is enabled. A single-click
 * button ignores further clicks until OnAppear or ResetClick clears its clicked flag. A back
 * button also clicks itself when Escape is pressed while it is shown.
 */
using Assets.Scripts;
using UnityEngine;

public abstract class MyButton : MonoBehaviour
{
    public Texture MouseOverTexture;
    public Texture NotMouseOverTexture;
    /// <summary>
    /// Set by every accepted click; it blocks further clicks only when m_SingleClickOnly is true.
    /// </summary>
    bool m_Clicked;
    readonly bool m_SingleClickOnly;

    /// <summary>
    /// True between OnAppear and OnDisappear; Update checks it so that Escape triggers only a back
    /// button that is currently shown.
    /// </summary>
    bool m_Appear;

    public bool IsBackButton;

    protected abstract void OnClickConcrete(MasterController controller);

    protected MyButton(bool singleClickOnly)
    {
        m_SingleClickOnly = singleClickOnly;
    }

    /// <summary>
    /// Empty and not virtual; ToggleButton hides it with new and calls it.
    /// </summary>
    public void Start() {}

    public void MyOnMouseDown(MasterController controller)
    {
        if (guiTexture.enabled)
        {
            SoundManager.PlaySound(SoundManager.SoundEffectEnum.SfxButtonClickDown);
        }
    }

    public void OnClick(MasterController controller)
    {
        if (guiTexture.enabled)
        {
            if (!(m_SingleClickOnly && m_Clicked))
            {
                m_Clicked = true;
                SoundManager.PlaySound(SoundManager.SoundEffectEnum.SfxButtonClickUp);
                OnClickConcrete(controller);
            }
        }
    }

    /// <summary>
    /// Re-arms a single-click button each time it is shown.
    /// </summary>
    public void OnAppear()
    {
        m_Appear = true;
        m_Clicked = false;
    }

    public void ResetClick()
    {
        m_Clicked = false;
    }

    public void OnDisappear()
    {
        m_Appear = false;
    }

    protected bool Appear { get { return m_Appear; } }

    public void Update()
    {
        if (IsBackButton && Appear && Input.GetKeyDown(KeyCode.Escape))
        {
            // Goes through OnClick, so the enabled check and the single-click guard still apply.
            OnClick(MasterController.Instance);
        }
    }

}
