/// <summary>
/// Button that opens the level select page for WorldNumber, ignoring clicks while Enabled is false
/// or WorldNumber is -1. Turning Enabled off stores the hover texture and replaces it with the
/// normal one, so a disabled button shows no hover change. Turning Enabled back on restores the
/// stored texture.
/// </summary>
public class GoToLevelSelectForWorld : MyButton
{
    public int WorldNumber;

    private UnityEngine.Texture m_MouseOverTexture;
    private bool m_Enabled = true;

    public GoToLevelSelectForWorld()
        : base(false)
    {}

    protected override void OnClickConcrete(MasterController controller)
    {
        if (Enabled)
        {
            if (WorldNumber != -1)
            {
                controller.WorldSelectController.SetCurrentIndex(WorldNumber);
                controller.LoadPage(MasterController.PageEnum.LevelSelect);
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
