/// <summary>
/// Button that opens the level start page for WorldNumber and LevelNumber, except that world 0,
/// level 0 opens the cut scene page instead. Clicks are ignored while Enabled is false and repeated
/// clicks are accepted. Disabling stores the hover texture and shows the normal texture on hover,
/// and enabling restores the stored texture.
/// </summary>
public class LoadLevel : MyButton
{
    public int LevelNumber;
    public int WorldNumber;

    private UnityEngine.Texture m_MouseOverTexture;
    private bool m_Enabled = true;

    public LoadLevel()
        : base(false)
    {}

    protected override void OnClickConcrete(MasterController controller)
    {
        if (Enabled)
        {
            if (WorldNumber == 0 && LevelNumber == 0)
            {
                controller.LoadPage(MasterController.PageEnum.CutScene);
            }
            else
            {
                controller.LoadLevel(WorldNumber, LevelNumber, MasterController.PageEnum.LevelStart, null);
            }
        }
    }

    public bool Enabled
    {
        get { return m_Enabled; }
        set
        {
            if (value != m_Enabled)
            {
                if (!value)
                {
                    m_MouseOverTexture = MouseOverTexture;
                    MouseOverTexture = NotMouseOverTexture;
                }
                else
                {
                    MouseOverTexture = m_MouseOverTexture;
                }

                m_Enabled = value;
            }
        }
    }
}
