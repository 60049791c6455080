/*
 * Drives the whole game shell from one component: it starts analytics and Play Games, shows a
 * loading fade and intro video, then brings up the first page once every GUI screen element has
 * reported in. Each page maps to a screen-component set and a controller. LoadPage animates the
 * current set off and, through the animator's finish callback, animates the next set on. Update
 * runs the level engine, detects shakes, and routes taps and drags to the visible buttons and
 * controller. LoadLevel, UnloadLevel and ReloadLevel swap the LevelEngine behind fade screens,
 * firing the menu or level hooks when play crosses between the menu (level -1) and levels.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts;
using Assets.Scripts.UI;
using Assets.Scripts.UI.Controllers;
using UnityEngine;
using Animator = Assets.Scripts.UI.Animator;

/// <summary>
/// Instance is set in Awake so other code can reach this single controller; pages, buttons, input
/// state and the level engine are all owned here.
/// </summary>
public class MasterController : MonoBehaviour
{
    /// <summary>
    /// Unity serializes this public field, so the value set on the scene object replaces this
    /// initializer before Awake passes it to the Flurry session start.
    /// </summary>
    public string FlurryApiKey = "***SET_FROM_SCENE_DO_NOT_SET_HERE***";

    /// <summary>
    /// Each screen is a pair: a ScreenComponents holding its GUI textures, texts and objects, and a
    /// controller that GetController returns for the same page.
    /// </summary>
    private readonly ScreenComponents m_OptionsComponents 	  			= new ScreenComponents();
    private readonly OptionController m_OptionController	  			= new OptionController();

    private readonly ScreenComponents m_GameCenterComponents			= new ScreenComponents();
    private readonly GameCenterController m_GameCenterController		= new GameCenterController();

    private readonly ScreenComponents m_GameComponents			  		= new ScreenComponents();
    private readonly GameController m_GameController				  	= new GameController();

    private readonly ScreenComponents m_PauseComponents				  	= new ScreenComponents();
    private readonly PauseController m_PauseController				  	= new PauseController();

    private readonly ScreenComponents m_GameOverComponents		  		= new ScreenComponents();
    private readonly GameOverController m_GameOverController	  		= new GameOverController();

    private readonly ScreenComponents m_GameWonComponents		  		= new ScreenComponents();
    private readonly GameWonController m_GameWonController		  		= new GameWonController();

    private readonly ScreenComponents m_LevelStartComponents	  		= new ScreenComponents();
    private readonly LevelStartController m_LevelStartController  		= new LevelStartController();

    private readonly ScreenComponents m_TitleComponents				  	= new ScreenComponents();
    private readonly StartController m_StartController				  	= new StartController();

    /// <summary>
    /// Holds one entry per world, built in the constructor in step with m_LevelSelectController;
    /// both lists are indexed by the world chosen in m_WorldSelectController. It is not readonly
    /// because the LevelSelectComponents setter can replace it.
    /// </summary>
    private List<ScreenComponents> m_LevelSelectComponents       		= new List<ScreenComponents>();
    private readonly List<LevelSelectController> m_LevelSelectController   = new List<LevelSelectController>();

    private readonly ScreenComponents m_WorldSelectComponents     = new ScreenComponents();
    private readonly WorldSelectController m_WorldSelectController = new WorldSelectController();

    private readonly CutSceneController m_CutSceneController = new CutSceneController();
    private readonly ScreenComponents m_CutSceneComponents = new ScreenComponents();
    
    private readonly ImprintController m_ImprintController		  		= new ImprintController();
    private readonly ScreenComponents m_ImprintComponents		  		= new ScreenComponents();

    private readonly ParentalGateController m_ParentalGateController		= new ParentalGateController();
    private readonly ScreenComponents m_ParentalGateComponents				= new ScreenComponents();

    /// <summary>
    /// Shared by every page animation. Its finish callback is how AnimateOff chains into the next
    /// AnimateOn, and Update ignores input while it is animating.
    /// </summary>
    private readonly Animator m_Animator						  		= new Animator();
    /// <summary>
    /// Buttons that may be hit-tested this frame. A button joins only when its on-animation
    /// completes, and the list is emptied whenever a new page animates on.
    /// </summary>
    private readonly List<ButtonData> m_ButtonData                      = new List<ButtonData>();
    /// <summary>
    /// Compared with a squared pixel distance, so a press must move about 24.5 pixels (the square
    /// root of 600) before it becomes a drag.
    /// </summary>
    private const float DRAG_LEEWAY = 600;
    private const int NUM_UI_CLIP_SOURCES = 3;
    /// <summary>
    /// Page being loaded while the current one animates off. Update gives its controller the
    /// UpdateAnimatingOn calls during that phase, and AnimateOn resets it to NoPage.
    /// </summary>
    private PageEnum m_PendingPage = PageEnum.NoPage;

    public static MasterController Instance;
    public enum LeftOrRightEnum { Left, Right };
    public enum UpOrDownEnum { Up, Down };
    private ResolutionEnum m_Resolution;
	private AudioSource m_MusicAudioClip;

    /// <summary>
    /// Creates a level-select controller, given its world index, and a component set for each
    /// world, so worlds 0 to GetNumWorlds()-1 can each be indexed. The first page defaults to Start
    /// unless SetInitialPage changes it.
    /// </summary>
    protected MasterController()
    {
        for (int i = 0; i < WorldData.GetNumWorlds(); i++)
        {
            m_LevelSelectController.Add(new LevelSelectController(i));
            m_LevelSelectComponents.Add(new ScreenComponents());
        }

        m_InitialPage = PageEnum.Start;
    }


    public static Vector2[] BASELINES = new[]
    {
        new Vector2(600,400),
        new Vector2(960, 640),
        new Vector2(1536, 1024)
    };

    /// <summary>
    /// Sets the static Instance before any Start runs, then starts the analytics session and
    /// activates the Play Games platform with debug logging on.
    /// </summary>
    public void Awake()
    {
        Instance = this;
        FlurryAndroid.onStartSession(FlurryApiKey, false, false);

        GooglePlayGames.PlayGamesPlatform.DebugLogEnabled = true;
        GooglePlayGames.PlayGamesPlatform.Activate();
    }

    public PageEnum CurrentPage { get { return m_CurrentPage; } }

    // Protected methods
    protected void SetInitialPage(PageEnum page)
    {
        m_InitialPage = page;
    }


    /// <summary>
    /// Used as the animator's completion callback, so a button becomes clickable only after it has
    /// reached its place; OnAppear is called as it joins the list.
    /// </summary>
    private void AddButton(GUITexture guiTexture)
    {
        var myButton = guiTexture.GetComponent<MyButton>();
        myButton.OnAppear();
        m_ButtonData.Add(new ButtonData(myButton, guiTexture));
    }

    // Use this for initialization
    public void Start()
    {
        // Registers the activity for immersive mode once. When it was missing, the main thread
        // then blocks for two seconds before loading continues.
        if (!ImmersiveMode.ContainsCurrentActivity())
        {
            Debug.Log("adding current activity in master controller");
            ImmersiveMode.AddCurrentActivity();
            System.Threading.Thread.Sleep(2000);
        }
        
        // The loading screen is looked up before FinishLoading runs and is destroyed only in the
        // fade callback, after the intro video has been started. Setting m_Loaded there is what
        // lets Update begin its work.
        var loadingScreenObject = GameObject.Find("LoadingScreen");
        FinishLoading();
        LevelLoadFade.FadeAndLoadLevel(1.0f, 1.0f, () =>
        {
            PlayIntroVideo();
            DestroyImmediate(loadingScreenObject);
            m_Loaded = true;
        } , () => {  }, Color.white);
    }

    private void PlayIntroVideo()
    {
        StartCoroutine(PlayVideoCoroutine());
    }

    /// <summary>
    /// Picks the movie by the shorter side of the current resolution. At 800x480 the shorter side
    /// is 480, which is not above 480, so the 480 file plays; at 1280x720 it is 720, so the 1024
    /// file plays. Input cancels playback.
    /// </summary>
    private IEnumerator PlayVideoCoroutine()
    {
        int checkDimension = Screen.currentResolution.height < Screen.currentResolution.width ? Screen.currentResolution.height : Screen.currentResolution.width;
        if (checkDimension > 480)
        {
            Handheld.PlayFullScreenMovie("RV_Splash_Play_1024.mp4", Color.white, FullScreenMovieControlMode.CancelOnInput, FullScreenMovieScalingMode.AspectFit);
        }
        else
        {
            Handheld.PlayFullScreenMovie("RV_Splash_Play_480.mp4", Color.white, FullScreenMovieControlMode.CancelOnInput, FullScreenMovieScalingMode.AspectFit);
        }
        // Waits two frames after the playback call before logging that playback finished.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        Debug.Log("Video playback completed.");
    }


    /// <summary>
    /// Returns null when no engine exists or when the engine is on the menu (world -1); otherwise
    /// asks WorldData for the name of the current world and level.
    /// </summary>
    public string GetLevelName()
    {
        if (m_LevelEngine != null)
        {
            if (m_LevelEngine.WorldNumber != -1)
            {
                return WorldData.GetLevelName(m_LevelEngine.WorldNumber, m_LevelEngine.LevelNumber);
            }
        }
        return null;
    }

    public void OnApplicationPause (bool pause)
	{
		// mono sets audio to false as it pauses (inside InternalSetPaused), so re-set it
		// only problem with this is that if sound effect should be disabled, it'll be turned back on
		if(!pause && m_Loaded) 
		{
			SoundManager.SetMusicState();
			SoundManager.SetSfxState();
        }
	}

    private void FinishLoading()
    {
        // Resolution and locale are set first because GetGuiResourceName and GetLocalisedTexture
        // read them, and the controllers' OnLoad at the end of this method runs after both.
        Input.multiTouchEnabled = false;
        BuildScreenProperties();
        m_Locale = GetLocale();
        m_FenceModelCreator = new Assets.Scripts.Level.Unity.FenceModelCreator();

        // Level -1 marks the menu: OnUiLoaded and LoadLevel treat an engine with LevelNumber -1 as
        // the menu rather than a playable level.
        int worldNumber = -1;
        int levelNumber = -1;

        RenderSettings.ambientLight = new Color(84/255f, 84/255f, 67/255f); //ambience light of all scenes 
        
        // Three collision effect prefabs are instantiated up front, kept hidden, and handed to the
        // effect manager that OnEnteringLevelSystem enables.
        List<GameObject> collisions = new List<GameObject>() { LoadCollision("CollisionEffect01"), LoadCollision("CollisionEffect02"), LoadCollision("CollisionEffect03") };
        
        m_CollisionEffectManager = new Assets.Scripts.Level.Unity.CollisionEffectManager(collisions);

        m_LevelEngine = new LevelEngine(
            worldNumber,
            levelNumber,
            m_FenceModelCreator,
            this);

        SoundManager.SetupAudioSources();
        GameCenterManager.Initialise();
        OnLoad();
    }

    /// <summary>
    /// Instantiates the named resource, prepares it for iTween and deactivates it, so it stays
    /// hidden until it is used.
    /// </summary>
    private static GameObject LoadCollision(string name)
    {
        var result = Instantiate(Resources.Load(name) as GameObject) as GameObject;
        iTween.Init(result);
        result.SetActive(false);
        return result;
    }

    public void FlurryLogEvent(string eventName, Dictionary<string, string> parameters)
    {
        FlurryAndroid.logEvent(eventName, parameters); 
    }

    /// <summary>
    /// Runs once, from Update, when the pending screen-element count first reaches zero. A menu
    /// engine (level below 0) selects world 0; otherwise the engine's own world is selected.
    /// </summary>
    public void OnUiLoaded()
    {
        m_WorldSelectController.SetCurrentIndex(m_LevelEngine.LevelNumber < 0 ? 0 : m_LevelEngine.WorldNumber);

        if (LevelEngine.IsTutorialLevel)
        {
            m_IsPlayingTutorial = true;
        }


        GameController.OnNewLevelLoaded(this);
        // The main camera is cached for button hit tests before the first page animates on.
        m_Camera = Camera.main;
        AnimateOn(m_InitialPage);

        // A menu engine starts playing at once after the main-menu hooks run; a level engine gets
        // the level-system hooks instead.
        if (m_LevelEngine.LevelNumber == -1)
        {
            OnEnteringMainMenu();
            m_LevelEngine.Play();
        }
        else
        {
            OnEnteringLevelSystem();
        }
    }

    private void BuildScreenProperties()
    {
        m_Resolution = GetScreenResolution();
        ScreenElement.Init(m_Resolution);
    }

    /// <summary>
    /// Both dimensions must pass a bound. 1920x1080 is HiRes, 800x480 is LoRes and 1280x720 is
    /// Normal. 2048x540 is also Normal, because its height fails the HiRes test and its width fails
    /// the LoRes one.
    /// </summary>
    public static ResolutionEnum GetScreenResolution()
    {
        if (Screen.width >= HI_RES_MIN_WIDTH && Screen.height >= HI_RES_MIN_HEIGHT)
        {
            return ResolutionEnum.HiRes;
        }
        if (Screen.width <= LOW_RES_MAX_WIDTH && Screen.height <= LOW_RES_MAX_HEIGHT)
        {
            return ResolutionEnum.LoRes;
        }
        return ResolutionEnum.Normal;
    }

    /// <summary>
    /// Old buttons get OnDisappear and are dropped before the new page's elements start, so no
    /// button of the previous page stays clickable. SetCurrentPage resolves Root first, so all
    /// lookups use the resolved page. The controller's EnteringScreen runs after every element has
    /// begun animating.
    /// </summary>
    protected void AnimateOn(PageEnum page)
    {
        m_AnimatingOn = true;
        m_PendingPage = PageEnum.NoPage;
        SetCurrentPage(page);

        foreach(var buttonData in m_ButtonData)
        {
            buttonData.MyButton.OnDisappear();
        }
        m_ButtonData.Clear();

        List<GUITexture> guiTextures = GetTextureList(m_CurrentPage);
        foreach (GUITexture texture in guiTextures)
        {
            AnimateOn(texture);
        }

        List<GUIText> guiTexts = GetTextList(m_CurrentPage);
        foreach (GUIText text in guiTexts)
        {
            AnimateOn(text);
        }

        List<GameObject> gameObjects = GetGameObjects(m_CurrentPage);
        foreach (GameObject go in gameObjects)
        {
            AnimateOn(go);
        }

        GetController(m_CurrentPage).EnteringScreen(this);
    }

    /// <summary>
    /// Only textures carrying a MyButton receive AddButton as their completion callback; plain
    /// textures animate with none.
    /// </summary>
    protected void AnimateOn(GUITexture texture)
    {
        var screenElement = texture.GetComponent<ScreenElement>();
        Animator.OnComplete action = null;
        if (texture.gameObject.GetComponent<MyButton>())
        {
            action = AddButton;
        }
        screenElement.AnimateOn(m_Animator, texture, action);
    }

    protected void AnimateOn(GUIText text)
    {
        ScreenElement screenElement = text.GetComponent<ScreenElement>();
        screenElement.AnimateOn(m_Animator, text);
    }

    protected void AnimateOn(GameObject go)
    {
        ScreenElement screenElement = go.GetComponent<ScreenElement>();
        screenElement.AnimateOn(m_Animator, go);
    }

    /// <summary>
    /// Root and NoPage fall through to null; AnimateOn never passes Root here, because
    /// SetCurrentPage has already resolved it. LevelSelect picks the set for the world currently
    /// chosen in the world selector.
    /// </summary>
    protected virtual ScreenComponents GetScreenComponents(PageEnum page)
    {
        switch (page)
        {
            case PageEnum.Options:
                return OptionsComponents;

            case PageEnum.GameCenter:
                return GameCenterComponents;

            case PageEnum.Start:
                return m_TitleComponents;

            case PageEnum.LevelSelect:
                return m_LevelSelectComponents[GetCurrentWorld()];

            case PageEnum.WorldSelect:
                return m_WorldSelectComponents;

            case PageEnum.Game:
                return m_GameComponents;

            case PageEnum.Pause:
                return m_PauseComponents;

            case PageEnum.GameOver:
                return m_GameOverComponents;

            case PageEnum.GameWon:
                return m_GameWonComponents;

            case PageEnum.LevelStart:
                return m_LevelStartComponents;
            case PageEnum.CutScene:
                return m_CutSceneComponents;
            case PageEnum.Imprint:
                return m_ImprintComponents;
            case PageEnum.ParentalGate:
                return m_ParentalGateComponents;
        }
        return null;
    }

    /// <summary>
    /// The returned index goes straight into both per-world lists, so it has to lie between 0 and
    /// the world count minus one.
    /// </summary>
    private int GetCurrentWorld()
    {
        return m_WorldSelectController.CurrentWorld;
    }

    private List<GUITexture> GetTextureList(PageEnum page)
    {
        return GetScreenComponents(page).GuiTextures;
    }

    private List<GUIText> GetTextList(PageEnum page)
    {
        return GetScreenComponents(page).GuiTexts;
    }

    private List<GameObject> GetGameObjects(PageEnum page)
    {
        return GetScreenComponents(page).GameObjects;
    }

    /// <summary>
    /// Mirrors GetScreenComponents page for page. Update relies on the null returned for NoPage to
    /// skip controller work while nothing is shown.
    /// </summary>
    protected virtual IScreenController GetController(PageEnum page)
    {
        switch (page)
        {
            case PageEnum.Options:
                return m_OptionController;

            case PageEnum.GameCenter:
                return m_GameCenterController;

            case PageEnum.Start:
                return m_StartController;

            case PageEnum.LevelSelect:
                return m_LevelSelectController[GetCurrentWorld()];

            case PageEnum.WorldSelect:
                return m_WorldSelectController;

            case PageEnum.Game:
                return m_GameController;

            case PageEnum.Pause:
                return m_PauseController;

            case PageEnum.GameOver:
                return m_GameOverController;

            case PageEnum.GameWon:
                return m_GameWonController;

            case PageEnum.LevelStart:
                return m_LevelStartController;
            case PageEnum.CutScene:
                return m_CutSceneController;
            case PageEnum.Imprint:
                return m_ImprintController;
            case PageEnum.ParentalGate:
                return m_ParentalGateController;
        }
        return null;
    }

    /// <summary>
    /// Leaves m_ButtonData as it is. The old buttons cannot be hit while the animator runs, because
    /// Update returns early, and AnimateOn clears them afterwards.
    /// </summary>
    protected void AnimateOff(GUITexture texture)
    {
        ScreenElement screenElement = texture.GetComponent<ScreenElement>();
        screenElement.AnimateOff(m_Animator, texture, null);
    }

    protected void AnimateOff(GUIText text)
    {
        ScreenElement screenElement = text.GetComponent<ScreenElement>();
        screenElement.AnimateOff(m_Animator, text);
    }

    protected void AnimateOff(GameObject go)
    {
        ScreenElement screenElement = go.GetComponent<ScreenElement>();
        screenElement.AnimateOff(m_Animator, go);
    }

    /// <summary>
    /// Slides a collection sideways by xOffset from its current offsets. Texts get no callback, and
    /// buttons get AddButton so they become clickable on arrival. onComplete is attached only to
    /// the first non-button texture and then cleared, so it runs at most once, and never if the
    /// collection has no plain textures.
    /// </summary>
    public void AnimateX(GuiElementCollection collection, float xOffset, float speed, float acceleration, Animator.OnComplete onComplete)
    {
        foreach (GUIText text in collection.GuiTexts)
        {
            m_Animator.Animate(text, speed, acceleration, text.pixelOffset.x + xOffset, text.pixelOffset.y, false);
        }
        
        Animator.OnComplete action = onComplete;
        foreach (GUITexture texture in collection.GuiTextures)
        {
            if (texture.gameObject.GetComponent<MyButton>())
            {
                m_Animator.Animate(texture, speed, acceleration, texture.pixelInset.x + xOffset, texture.pixelInset.y, AddButton, false);
            }
            else
            {
                m_Animator.Animate(texture, speed, acceleration, texture.pixelInset.x + xOffset, texture.pixelInset.y, action, false);
                action = null;
            }
        }
    }

    /// <summary>
    /// With no page shown, the action runs at once. Otherwise the controller's ExitingScreen runs
    /// first, every element starts animating off, the page becomes NoPage, and the action is stored
    /// on the animator to run when the animation ends; LoadPage relies on this to start AnimateOn.
    /// </summary>
    protected void AnimateOff(Action action)
    {
        m_AnimatingOn = false;
        if (m_CurrentPage == PageEnum.NoPage)
        {
            if (action != null)
            {
                action();
            }
            return;
        }

        GetController(m_CurrentPage).ExitingScreen(this);

        List<GUITexture> guiTextures = GetTextureList(m_CurrentPage);
        foreach (GUITexture texture in guiTextures)
        {
            AnimateOff(texture);
        }

        List<GUIText> guiTexts = GetTextList(m_CurrentPage);
        foreach (GUIText text in guiTexts)
        {
            AnimateOff(text);
        }

        List<GameObject> gameObjects = GetGameObjects(m_CurrentPage);
        foreach (GameObject go in gameObjects)
        {
            AnimateOff(go);
        }

        SetCurrentPage(PageEnum.NoPage);

        m_Animator.SetOnFinishedAnimatingCallback(action);
    }

    /// <summary>
    /// Only Game and Start change m_GameMode; other pages keep it. So after Game then Options, Root
    /// resolves to Pause, while after Start then Options it resolves to Start.
    /// </summary>
    private void SetCurrentPage(PageEnum page)
    {
        PageEnum newPage = page;

        if (page == PageEnum.Game)
        {
            m_GameMode = true;
        }
        else if(page == PageEnum.Start)
        {
            m_GameMode = false;
        }

        if (newPage == PageEnum.Root)
        {
            if (m_GameMode)
            {
                newPage = PageEnum.Pause;
            }
            else
            {
                newPage = PageEnum.Start;
            }
        }

        m_CurrentPage = newPage;
    }

    // Update is called once per frame
    public void Update()
    {
        // Nothing runs until the startup fade has finished. After that, the UI waits until every
        // ScreenElement counted by LoadGuiPackage has called ScreenElementInitialised.
        if (!m_Loaded)
        {
            return;
        }
        if (!m_UiLoaded)
        {
            if (m_ScreenElementPendingInitialise == 0)
            {
                m_UiLoaded = true;
                // The registered callbacks run once, before OnUiLoaded; any added after this point
                // are stored but not called by this code.
                foreach(Action func in m_OnUiLoadedCallbacks)
                {
                    func();
                }
                OnUiLoaded();
            }
            return;
        }

        if (m_LevelEngine != null)
        {
            m_LevelEngine.Update();
        }

        // Sampled on every loaded frame, even while animating, so the low-pass filter keeps
        // tracking the accelerometer.
        bool isShaking = IsShaking(Time.deltaTime);

        IScreenController controller = GetController(m_CurrentPage);
        IScreenController pendingController = GetController(m_PendingPage);

        UpdateExtension();

        // While the animator runs, input is ignored. During an on-animation the shown page's
        // controller gets UpdateAnimatingOn; during an off-animation the pending page's controller
        // gets it.
        if (m_Animator.IsAnimating)
        {
            m_Animator.Update(Time.deltaTime);
            if (m_AnimatingOn && controller != null)
            {
                controller.UpdateAnimatingOn(this);
            }
            else if (!m_AnimatingOn && pendingController != null)
            {
                pendingController.UpdateAnimatingOn(this);
            }
            return;
        }

        if (controller == null)
        {
            return;
        }

        controller.Update(this);

        // Shakes are throttled: a shake is handled only if it comes more than one second after the
        // last handled one.
        if (isShaking && m_TimeOfLastShake < Time.time - MIN_SECONDS_BETWEEN_SHAKES)
        {
            m_TimeOfLastShake = Time.time;
            OnShake();
        }

        bool buttonOver = false;
        if (CanInteractWithUi)
        {

            // Past this point the button is held or was released this frame. With no press the
            // frame ends here, so the highlight reset below is skipped as well.
            if (!(Input.GetMouseButton(0) || Input.GetMouseButtonUp(0)))
            {
                return;
            }

            bool mouseDown = Input.GetMouseButton(0);
            if (Input.GetMouseButtonDown(0))
            {
                m_MouseDragStart = Input.mousePosition;
            }

            // Only dragging controllers see drags, and the start point is taken on press. For
            // example, moving 20 px right and 15 px down gives 400 + 225 = 625, which is above
            // 600, so OnMouseDragStart fires; later frames then pass the x change since the
            // previous frame.
            if (controller.SupportsDragging)
            {
                if (mouseDown && !m_MouseDragging)
                {
                    var delta = m_MouseDragStart - Input.mousePosition;

                    if (delta.sqrMagnitude > DRAG_LEEWAY)
                    {
                        m_MouseDragging = true;
                        m_LastMouseX = m_MouseDragStart.x;
                        controller.OnMouseDragStart(this);
                    }
                }


                if (m_MouseDragging)
                {
                    float delta = Input.mousePosition.x - m_LastMouseX;
                    m_LastMouseX = Input.mousePosition.x;
                    controller.OnMouseDrag(this, delta);
                }
            }

            // Buttons are hit-tested only when no drag is active, and the first hit ends the
            // search. Releasing over a button clicks it. Holding over it swaps in the mouse-over
            // texture, restores the previous button's texture, and calls MyOnMouseDown once for
            // each button entered.
            if (!m_MouseDragging)
            {
                Vector3 mousePosition = Input.mousePosition;

                foreach (ButtonData buttonData in m_ButtonData)
                {
                    if (buttonData.GuiTexture.HitTest(mousePosition, m_Camera))
                    {
                        if (Input.GetMouseButtonUp(0))
                        {
                            buttonData.MyButton.OnClick(this);
                        }
                        else if (Input.GetMouseButton(0))
                        {
                            buttonOver = true;
                            if (m_CurrentMouseOver != buttonData)
                            {
                                if (m_CurrentMouseOver != null)
                                {
                                    m_CurrentMouseOver.GuiTexture.texture = m_CurrentMouseOver.MyButton.NotMouseOverTexture;
                                }
                                buttonData.GuiTexture.texture = buttonData.MyButton.MouseOverTexture;
                                m_CurrentMouseOver = buttonData;
                                buttonData.MyButton.MyOnMouseDown(this);
                            }
                        }
                        break;
                    }
                }
            }
        }
        // Drag stop is sent on release after a drag, and also on every frame in which UI
        // interaction is blocked, whether or not a drag was under way.
        if (!CanInteractWithUi || (Input.GetMouseButtonUp(0) && m_MouseDragging))
        {
            m_MouseDragging = false;
            m_LastMouseX = Input.mousePosition.x;
            controller.OnMouseDragStop(this);
        }

        // When no button was held over this frame, for example after a release or after sliding
        // off, the last highlighted button returns to its normal texture.
        if (!buttonOver && m_CurrentMouseOver != null)
        {
            m_CurrentMouseOver.GuiTexture.texture = m_CurrentMouseOver.MyButton.NotMouseOverTexture;
            m_CurrentMouseOver = null;
        }
    }

    private void OnShake()
    {
        IScreenController controller = GetController(m_CurrentPage);
        controller.OnShake(this);
    }

    /// <summary>
    /// On the Game page, a cutting fence longer than 5 blocks the UI whatever DisableUi was set to;
    /// on other pages only m_UiDisabled decides.
    /// </summary>
    protected virtual bool CanInteractWithUi
    {
        get
        {
            if (m_CurrentPage == PageEnum.Game)
            {
                if (m_LevelEngine.GetCuttingFenceLength() > MIN_CUTTING_FENCE_LENGTH_TO_DISABLE_UI)
                {
                    return false;
                }
            }
            return !m_UiDisabled;
        }
    }

    public void OnExitingLevelSystem()
    {
        // Code in here called when we're moving from any kind of level back to the menu.
    }

    public void OnExitingMenuSystem()
    {
        // Code in here called when we're moving from any kind of menu back into a level.
    }

    /// <summary>
    /// Enables collision effects and switches to the game music; OnEnteringMainMenu does the
    /// reverse. LoadLevel calls these hooks before its fade starts.
    /// </summary>
    public void OnEnteringLevelSystem()
    {
        // Code in here called when we've moved from a menu into a level
        m_CollisionEffectManager.Enable();
        Assets.Scripts.Level.Unity.MovingObject.EnableCollisionEffects();
        SoundManager.PlayMusic(SoundManager.SoundEffectEnum.MusicGame, this);
    }

    public void OnEnteringMainMenu()
    {
        // Code in here called when we've moved from a level system into a menu.
      
        m_CollisionEffectManager.Disable();
        Assets.Scripts.Level.Unity.MovingObject.DisableCollisionEffects();
        SoundManager.PlayMusic(SoundManager.SoundEffectEnum.MusicMainMenu, this);
    }

    /// <summary>
    /// The sound plays at once, but the new page starts animating on only after the current page
    /// has finished animating off.
    /// </summary>
    public void LoadPage(PageEnum page)
    {
        SoundManager.PlaySound(SoundManager.SoundEffectEnum.SfxPageLoad, null, null, 1f);

        m_PendingPage = page;
        AnimateOff(() =>
        {
            AnimateOn(page);
        });
    }

    /// <summary>
    /// Called at the end of FinishLoading. OnDestroy calls OnExit on the same controllers in the
    /// same order, then clears immersive mode.
    /// </summary>
    protected void OnLoad()
    {
        m_OptionController.OnLoad(this);
        m_GameCenterController.OnLoad(this);
        m_GameController.OnLoad(this);
        m_PauseController.OnLoad(this);
        m_GameWonController.OnLoad(this);
        m_GameOverController.OnLoad(this);
        m_LevelStartController.OnLoad(this);
        m_StartController.OnLoad(this);
        m_WorldSelectController.OnLoad(this);
        foreach (LevelSelectController levelSelectController in m_LevelSelectController)
        {
            levelSelectController.OnLoad(this);
        }
        m_ImprintController.OnLoad(this);
        m_ParentalGateController.OnLoad(this);
    }

    public void OnDestroy()
    {
        m_OptionController.OnExit(this);
        m_GameCenterController.OnExit(this);
        m_GameController.OnExit(this);
        m_PauseController.OnExit(this);
        m_GameWonController.OnExit(this);
        m_GameOverController.OnExit(this);
        m_LevelStartController.OnExit(this);
        m_StartController.OnExit(this);
        m_WorldSelectController.OnExit(this);

        foreach (LevelSelectController levelSelectController in m_LevelSelectController)
        {
            levelSelectController.OnExit(this);
        }
        m_ImprintController.OnExit(this);
        m_ParentalGateController.OnExit(this);
        ImmersiveMode.Clear();
    }

    /// <summary>
    /// Instantiates a Resources prefab by name, without the resolution suffix; the cast expects a
    /// GameObject prefab.
    /// </summary>
    public static GameObject ProxyInstantiate(string prefabName)
    {
        return (GameObject)(GameObject.Instantiate(Resources.Load(prefabName)));
    }

    // UI
    public void DisableUi()
    {
        m_UiDisabled = true;
    }

    public void EnableUi()
    {
        m_UiDisabled = false;
    }

    /// <summary>
    /// Loads the resolution-specific prefab (name_LoRes, name_Normal or name_HiRes). It then swaps
    /// in locale textures for plain localised textures, for both button states (showing the
    /// not-over one), and for material main textures.
    /// </summary>
    public GameObject LoadGuiPackage(string guiName)
    {
        string resName = GetGuiResourceName(guiName);
        GameObject package = (GameObject)(GameObject.Instantiate(Resources.Load(resName)));

        LocalisedGuiTexture[] localisedTextureComponents = package.GetComponentsInChildren<LocalisedGuiTexture>();
        foreach (LocalisedGuiTexture localisedTextureComponent in localisedTextureComponents)
        {
            localisedTextureComponent.gameObject.guiTexture.texture = GetLocalisedTexture(localisedTextureComponent.gameObject.guiTexture.texture);
        }

        LocalisedButton[] localisedButtonComponents = package.GetComponentsInChildren<LocalisedButton>();
        foreach (LocalisedButton localisedButtonComponent in localisedButtonComponents)
        {
            MyButton myButton = localisedButtonComponent.gameObject.GetComponent<MyButton>();
            myButton.MouseOverTexture = GetLocalisedTexture(myButton.MouseOverTexture);
            myButton.NotMouseOverTexture = GetLocalisedTexture(myButton.NotMouseOverTexture);
            localisedButtonComponent.gameObject.guiTexture.texture = myButton.NotMouseOverTexture;
        }

        LocalisedMaterial[] localisedMaterialComponents = package.GetComponentsInChildren<LocalisedMaterial>();
        foreach (LocalisedMaterial localisedMaterialComponent in localisedMaterialComponents)
        {
            localisedMaterialComponent.gameObject.renderer.material.mainTexture = GetLocalisedTexture(localisedMaterialComponent.gameObject.renderer.material.mainTexture);
        }

        // Each ScreenElement is counted before its Initialise is called, so an element that
        // reports back at once still leaves the count covering the elements not yet started.
        // Update waits for the count to reach zero.
        var elements = package.GetComponentsInChildren<ScreenElement>();
        foreach (var element in elements)
        {
            m_ScreenElementPendingInitialise++;
            element.Initialise(this);
        }

        return package;
    }

    public void ScreenElementInitialised()
    {
        m_ScreenElementPendingInitialise--;
    }

    /// <summary>
    /// Loads locale_name: locale Eng with texture PlayButton gives Eng_PlayButton. Resources.Load
    /// returns null when no such texture exists.
    /// </summary>
    public Texture GetLocalisedTexture(Texture original)
    {
        return (Texture)Resources.Load(m_Locale + "_" + original.name);
    }


    /// <summary>
    /// The enum name becomes the suffix, so Title with LoRes gives Title_LoRes.
    /// </summary>
    public string GetGuiResourceName(string guiName)
    {
        return string.Format("{0}_{1}", guiName, m_Resolution);
    }

    public Texture2D LoadTexture(string textureName)
    {
        string resName = GetGuiResourceName(textureName);
        return Resources.Load(resName) as Texture2D;
    }

    public static Texture2D LoadTextureWithoutResolution(string textureName)
    {
        return Resources.Load(textureName) as Texture2D;
    }

    public void ProcessGuiPackage(ScreenComponents components, GameObject package)
    {
        ProcessGuiPackage(components, package, new Dictionary<string, bool>());
    }


    /// <summary>
    /// Walks only the direct children of the package. A child with a GUIText goes to texts,
    /// otherwise one with a GUITexture goes to textures, otherwise the object itself is added.
    /// Children whose names are keys in exclude are skipped, whatever the key's value.
    /// </summary>
    public void ProcessGuiPackage(ScreenComponents components, GameObject package, Dictionary<string, bool> exclude)
    {
        for (int i = 0; i < package.transform.childCount; i++)
        {
            var child = package.transform.GetChild(i);
            GUIText guiText = child.GetComponent<GUIText>();
            GUITexture guiTexture = child.GetComponent<GUITexture>();

            if (!exclude.ContainsKey(child.name))
            {
                if (guiText != null)
                {
                    components.GuiTexts.Add(guiText);
                }
                else if (guiTexture != null)
                {
                    components.GuiTextures.Add(guiTexture);
                }
                else
                {
                    components.GameObjects.Add(child.gameObject);
                }
            }
        }
    }

    /// <summary>
    /// Called on each loaded frame from Update, before the animator step; it has no body.
    /// </summary>
    protected void UpdateExtension()
    {
    }

    /// <summary>
    /// These overloads hide rather than move: GUI components are disabled and GameObjects are
    /// deactivated.
    /// </summary>
    public static void MoveOffScreen(ScreenComponents screenComponents)
    {
        MoveOffScreen(screenComponents.GuiTexts);
        MoveOffScreen(screenComponents.GuiTextures);
        MoveOffScreen(screenComponents.GameObjects);
    }

    private static void MoveOffScreen(List<GameObject> screenComponents)
    {
        foreach (GameObject go in screenComponents)
        {
            MoveOffScreen(go);
        }
    }

    private static void MoveOffScreen(GameObject go)
    {
        go.SetActive(false);
    }

    public static void MoveOffScreen(GUITexture button)
    {
        button.enabled = false;
    }

    public static void MoveOffScreen(GUIText text)
    {
        text.enabled = false;
    }

    public static void MoveOffScreen(List<GUITexture> buttons)
    {
        foreach (GUITexture button in buttons)
        {
            MoveOffScreen(button);
        }
    }

    public static void MoveOffScreen(List<GUIText> texts)
    {
        foreach (GUIText text in texts)
        {
            MoveOffScreen(text);
        }
    }

    #region Cached Pages

    /// <summary>
    /// The backing fields are readonly, so these return the same objects throughout. Only
    /// LevelSelectComponents can be replaced, and a new list needs one entry per world, since
    /// GetScreenComponents indexes it by world.
    /// </summary>
    public ScreenComponents OptionsComponents
    {
        get { return m_OptionsComponents; }
    }

    public ScreenComponents ImprintComponents
    {
        get { return m_ImprintComponents; }
    }

    public ScreenComponents ParentalGateComponents
    {
        get { return m_ParentalGateComponents; }
    }

    public ScreenComponents GameCenterComponents
    {
        get { return m_GameCenterComponents; }
    }

    public ScreenComponents GameComponents
    {
        get { return m_GameComponents; }
    }

    public ScreenComponents PauseComponents
    {
        get { return m_PauseComponents; }
    }

    public ScreenComponents GameOverComponents
    {
        get { return m_GameOverComponents; }
    }

    public ScreenComponents GameWonComponents
    {
        get { return m_GameWonComponents; }
    }

    public ScreenComponents LevelStartComponents
    {
        get { return m_LevelStartComponents; }
    }


    public ScreenComponents TitleComponents
    {
        get { return m_TitleComponents; }
    }

    public List<ScreenComponents> LevelSelectComponents
    {
        get { return m_LevelSelectComponents; }
        set { m_LevelSelectComponents = value; }
    }

    public ScreenComponents WorldSelectComponents
    {
        get { return m_WorldSelectComponents; }
    }

	public IScreenController GameCenterController
	{
		get { return m_GameCenterController; }
	}

    public GameController GameController
    {
        get { return m_GameController; }
    }

    public PauseController PauseController
    {
        get { return m_PauseController; }
    }

    public GameOverController GameOverController
    {
        get { return m_GameOverController; }
    }

    public GameWonController GameWonController
    {
        get { return m_GameWonController; }
    }

    public LevelStartController LevelStartController
    {
        get { return m_LevelStartController; }
    }

    public StartController StartController
    {
        get { return m_StartController; }
    }

    public List<LevelSelectController> LevelSelectController
    {
        get { return m_LevelSelectController; }
    }

    public WorldSelectController WorldSelectController
    {
        get { return m_WorldSelectController; }
    }

    #endregion

    /// <summary>
    /// Hides the page without animation: the controller's HideScreen runs, every element is
    /// disabled at once, and no page is current afterwards. A page must be showing, as
    /// GetController has no controller for NoPage.
    /// </summary>
    public void HideCurrentScreen()
    {
       
        GetController(m_CurrentPage).HideScreen(this);
        MoveOffScreen(GetScreenComponents(m_CurrentPage));

        SetCurrentPage(PageEnum.NoPage);
    }

    public int GetWorldNumber()
    {
        return m_WorldSelectController.CurrentWorld;
    }


    /// <summary>
    /// Low-pass filtered acceleration, carried between frames by IsShaking.
    /// </summary>
    private Vector3 m_LowPassValue = Vector3.zero;

    /// <summary>
    /// Pairs a button's behaviour with the texture used for its hit tests and texture swaps.
    /// </summary>
    protected class ButtonData
    {
        public ButtonData(MyButton mouseOver, GUITexture guiTexture)
        {
            MyButton = mouseOver;
            GuiTexture = guiTexture;
        }

        public MyButton MyButton { get; private set; }
        public GUITexture GuiTexture { get; private set; }
    }

    // Constants
    private const float LOW_PASS_KERNEL_WIDTH = 1.0f;
    private const double MIN_SECONDS_BETWEEN_SHAKES = 1.0;
    private const double ACCELERATION_SQUARED_DELTA_FOR_SHAKE = 5.0;
    private const float MIN_CUTTING_FENCE_LENGTH_TO_DISABLE_UI = 5.0f;
    public const int HI_RES_MIN_WIDTH = 1800;
    public const int HI_RES_MIN_HEIGHT = 1080;
    public const int LOW_RES_MAX_WIDTH = 900;
    public const int LOW_RES_MAX_HEIGHT = 600;
    private const float SPEED_OF_ANIMATION = 2.0f;
    protected delegate void ButtonClicked();
    public enum ResolutionEnum { LoRes, Normal, HiRes };

    /// <summary>
    /// NoPage means nothing is shown; GetController and GetScreenComponents return null for it and
    /// for Root.
    /// </summary>
    public enum PageEnum
    {
        Start = 0,
        LevelSelect = 1,
        Game = 2,
        Pause = 3,
        GameOver = 4,
        GameWon = 5,
        LevelStart = 6,
        Options = 7,
        Imprint = 8,
        ParentalGate = 9,
        GameCenter = 10,
        WorldSelect = 11,
        CutScene = 12,
        Root = 14,
        NoPage = 15
    };

    private static Vector3 LowPassFilter(Vector3 newSample, Vector3 oldSample, float lowPassFilterFactor)
    {
        return Vector3.Lerp(oldSample, newSample, lowPassFilterFactor);
    }

    /// <summary>
    /// Smooths the acceleration with a factor of deltaTime / 1.0, so at 60 frames per second the
    /// smoothed value moves about 1.7% toward each new sample. A shake is a sample that differs
    /// from this average by a squared magnitude above 5, that is, a difference longer than about
    /// 2.24 g.
    /// </summary>
    private bool IsShaking(float secondsElapsed)
    {
        Vector3 sample = Input.acceleration;
        Vector3 smoothedValue = LowPassFilter(sample, m_LowPassValue, secondsElapsed / LOW_PASS_KERNEL_WIDTH);

        m_LowPassValue = smoothedValue;

        return (sample - smoothedValue).sqrMagnitude > ACCELERATION_SQUARED_DELTA_FOR_SHAKE;
    }

    // Playing levels
    public LevelEngine LevelEngine
    {
        get { return m_LevelEngine; }
    }

    public bool IsPlayingTutorial
    {
        get { return m_IsPlayingTutorial; }
    }

    public string Locale
    {
        get { return m_Locale; }
    }

    public Assets.Scripts.Level.Unity.CollisionEffectManager CollisionEffectManager {
        get
        {
            return m_CollisionEffectManager;
        }
    }

    /// <summary>
    /// Does the work of LoadLevel, but doesn't check for a loading screen. This is designed to be called as the callback when we need to load a new level.
    /// </summary>
    public void LoadLevelCallback(int worldNumber, int levelNumber, Action additionalAction)
    {
        // The old engine is notified and destroyed first, and additionalAction runs between that
        // and building the new engine. The tutorial flag is set here but never cleared. The
        // unused-asset cleanup starts last.
        if (m_LevelEngine != null)
        {
            GameController.OnLevelAboutToBeDestroyed(this);
            m_LevelEngine.Destroy();
        }

        if (additionalAction != null)
        {
            additionalAction();
        }

        m_LevelEngine = new LevelEngine(
            worldNumber,
            levelNumber,
            m_FenceModelCreator,
            this
            );

        if (m_LevelEngine.IsTutorialLevel)
        {
            m_IsPlayingTutorial = true;
        }

        GameController.OnNewLevelLoaded(this);
        StartCoroutine(CleanUpResources());
    }

    /// <summary>
    /// Yielding the unload operation keeps the coroutine running until Unity has finished unloading
    /// assets that are no longer referenced.
    /// </summary>
    public IEnumerator CleanUpResources()
    {
        yield return Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Level -1 means the menu. Crossing between menu and level fires the exit hook for the side
    /// left and the entry hook for the side entered; with no engine, only the entry hook runs. For
    /// example, from the menu engine, LoadLevel(0, 2, LevelStart) calls OnExitingMenuSystem and
    /// then OnEnteringLevelSystem. Moving from level to level fires no hooks.
    /// </summary>
    public void LoadLevel(int worldNumber, int levelNumber, PageEnum pageEnum, Action additionalAction = null)
    {
        bool exitingSystem = false;
        if (m_LevelEngine != null)
        {
            if (m_LevelEngine.LevelNumber == -1 && levelNumber != -1)
            {
                OnExitingMenuSystem();
                exitingSystem = true;
            }
            else
            {
                if (levelNumber == -1 && m_LevelEngine.LevelNumber != -1)
                {
                    OnExitingLevelSystem();
                    exitingSystem = true;
                }
            }
        }

        if (exitingSystem || m_LevelEngine == null)
        {
            if (levelNumber == -1)
            {
                OnEnteringMainMenu();
            }
        }

        if (exitingSystem || m_LevelEngine == null)
        {
            if (levelNumber != -1)
            {
                OnEnteringLevelSystem();
            }
        }

        // The current page animates off with no follow-up. The engine swap happens in the fade's
        // first callback, and the requested page loads in the second.
        AnimateOff((Action)null);
        string loadingGraphicName = WorldData.GetLoadingGraphicName();

        Texture2D texture = LoadTexture(loadingGraphicName);

        LevelLoadFade.FadeAndLoadLevel(texture, 0.3f, 0.3f, () =>
        {
            LoadLevelCallback(worldNumber, levelNumber, additionalAction);
        }, () =>
        {
            LoadPage(pageEnum);
        });

    }

    /// <summary>
    /// Behind a fade, destroys the engine, leaves m_LevelEngine null and clears the static scene
    /// registries, then calls action, which is invoked without a null check.
    /// </summary>
    public void UnloadLevel(Action action)
    {
        string loadingGraphicName = WorldData.GetLoadingGraphicName();
        
        Texture2D texture = LoadTexture(loadingGraphicName);

        LevelLoadFade.FadeAndLoadLevel(texture, 0.3f, 0.3f, () =>
        {
            if (m_LevelEngine != null)
            {
                m_LevelEngine.Destroy();
                m_LevelEngine = null;
                Assets.Scripts.Level.Unity.MovingObject.ClearScene();
                Assets.Scripts.Level.Game.StaticColliders.ClearScene();
                Assets.Scripts.Level.Game.GoalArea.ClearScene();
                Assets.Scripts.Level.Game.Scenery.ClearScene();
                Assets.Scripts.Level.Game.AnimalContainer.ClearScene();
                Assets.Scripts.Level.Game.Touchables.ClearScene();
            }

            action();
        }, () =>
        {
        });

    }


    /// <summary>
    /// In a world of 10 levels, level 3 leads to level 4 on the LevelStart page. Level 9 gives 10,
    /// which is not below 10, so play returns to the menu.
    /// </summary>
    public void LoadNextLevel()
    {
        int nextLevelNumber = m_LevelEngine.LevelNumber + 1;

        if (nextLevelNumber >= WorldData.GetNumLevels(m_LevelEngine.WorldNumber))
        {
            LoadMainMenuFromGame();
        }
        else
        {
            LoadLevel(m_LevelEngine.WorldNumber, nextLevelNumber, PageEnum.LevelStart);
        }
    }

    /// <summary>
    /// World -1 and level -1 give a menu engine, and the LevelSelect page is shown once the fade
    /// ends.
    /// </summary>
    public void LoadMainMenuFromGame()
    {
        LoadLevel(-1, -1, PageEnum.LevelSelect);
    }

    public void OnRosetteInPlace()
    {
        m_GameWonController.OnRosetteInPlace(this);
    }

    public void OnNewLevelSelected()
    {
        m_LevelSelectController[GetCurrentWorld()].OnNewLevelSelected(this);
    }

    public void OnNewWorldSelected()
    {
        m_WorldSelectController.OnNewWorldSelected(this);
    }

    public void OnReloadLevel()
    {
        GameController.OnLevelAboutToBeDestroyed(this);
    }

    public void ReloadLevel()
    {
        // We need to load a new level object, this is a bit messy since we must not break the pointers that the game object maintains
        LevelEngine.Pause();
        DisableUi();
        // The engine is paused and the UI disabled before the fade to white, and the engine
        // reloads in place in the first callback. The second callback shows Game directly for a
        // tutorial level whose tutorial is off; otherwise it shows LevelStart.
        LevelLoadFade.FadeAndLoadLevel(0.1f, 0.1f, () =>
        {
            OnReloadLevel();
            LevelEngine.ReloadLevel();
        }, () =>
            {
                if (LevelEngine.IsTutorialLevel && !IsPlayingTutorial)
                {
                    LoadPage(PageEnum.Game);
                }
                else
                {
                    LoadPage(PageEnum.LevelStart);
                }
            } 
        ,Color.white );

    }

    // Tutorials
    public void StopTutorial()
    {
        m_IsPlayingTutorial = false;
    }

    public void RepeatInstructions()
    {
        // Raising the flag before the reload makes the reload land on LevelStart instead of going
        // straight to Game.
        m_IsPlayingTutorial = true;
        ReloadLevel();
    }

    // Locale
    public void SetNewLocale(string locale)
    {
        // Persists the choice. Textures already swapped by LoadGuiPackage keep the old locale;
        // only later lookups use the new one.
        m_Locale = locale;
        PlayerPrefConstants.SetString("Locale", m_Locale);
    }

    /// <summary>
    /// A stored choice wins. Null means none is stored, so the system language is mapped to a
    /// three-letter code and saved, which lets later launches read it directly. Languages not
    /// listed, and many that are listed, fall to Eng.
    /// </summary>
    private string GetLocale()
    {
        var locale = PlayerPrefConstants.GetStringOrDefault("Locale");

        if (locale == null)
        {
            switch (Application.systemLanguage)
            {
                case SystemLanguage.Basque:
                case SystemLanguage.Spanish:
                case SystemLanguage.Catalan:
                    locale = "Spa";
                    break;
                case SystemLanguage.Belarusian:
				case SystemLanguage.Bulgarian:
                case SystemLanguage.Russian:
                case SystemLanguage.Ukrainian:
				case SystemLanguage.Estonian:
                    locale = "Rus";
                    break;
                case SystemLanguage.Chinese:
                    locale = "Chn";
                    break;
                case SystemLanguage.English:
                    locale = "Eng";
                    break;
                case SystemLanguage.French:
                    locale = "Frn";
                    break;
                case SystemLanguage.German:
                    locale = "Ger";
                    break;
                case SystemLanguage.Italian:
                    locale = "Ita";
                    break;
                case SystemLanguage.Swedish:
                    locale = "Swe";
                    break;
                case SystemLanguage.Portuguese:
                    locale = "Bra";
                    break;
                case SystemLanguage.Afrikaans:
                case SystemLanguage.Arabic:
                case SystemLanguage.Czech:
                case SystemLanguage.Thai:
                case SystemLanguage.Turkish:
                case SystemLanguage.Vietnamese:
                case SystemLanguage.Hungarian:
                case SystemLanguage.Danish:
                case SystemLanguage.Dutch:
                case SystemLanguage.Faroese:
                case SystemLanguage.Finnish:
                case SystemLanguage.Japanese:
                case SystemLanguage.Korean:
                case SystemLanguage.Latvian:
                case SystemLanguage.Lithuanian:
                case SystemLanguage.Norwegian:
                case SystemLanguage.Polish:
                case SystemLanguage.Romanian:
                case SystemLanguage.SerboCroatian:
                case SystemLanguage.Slovak:
                case SystemLanguage.Slovenian:
                case SystemLanguage.Greek:
                case SystemLanguage.Hebrew:
                case SystemLanguage.Icelandic:
                case SystemLanguage.Indonesian:
                default:
                    locale = "Eng";
                    break;
            }
            SetNewLocale(locale);
        }

        return locale;
    }

    public void AddOnUiLoadedCallback(Action action)
    {
        m_OnUiLoadedCallbacks.Add(action);
    }

    /// <summary>
    /// Holds a single callback, so registering again replaces the previous one;
    /// CallParentalGateCallback does nothing when none is set.
    /// </summary>
    public void RegisterParentalGateCallback(Action<MasterController> parentalGateCallback)
    {
        m_ParentalGateCallback = parentalGateCallback;
    }

    public void CallParentalGateCallback()
    {
        if (m_ParentalGateCallback != null)
        {
            m_ParentalGateCallback(this);
        }
    }

    #region private members
    private readonly List<Action> m_OnUiLoadedCallbacks = new List<Action>();
    /// <summary>
    /// Starts as Bra, but FinishLoading replaces it with GetLocale before the controllers' OnLoad
    /// runs.
    /// </summary>
    private string m_Locale = "Bra";
    private PageEnum m_CurrentPage;
    private bool m_AnimatingOn;
    private bool m_GameMode;
    private Camera m_Camera;
    /// <summary>
    /// The button currently shown with its mouse-over texture, or null when there is none.
    /// </summary>
    private ButtonData m_CurrentMouseOver;
    private PageEnum m_InitialPage;

    private Vector3 m_MouseDragStart;
    private bool m_MouseDragging;
    private float m_LastMouseX;
    private bool m_UiDisabled;

    private double m_TimeOfLastShake;

    private LevelEngine m_LevelEngine;
    private Assets.Scripts.Level.Unity.FenceModelCreator m_FenceModelCreator;

    private bool m_IsPlayingTutorial;
    /// <summary>
    /// Count of screen elements started by LoadGuiPackage that have not yet reported back; Update
    /// treats zero as the UI being ready.
    /// </summary>
    private int m_ScreenElementPendingInitialise;

    private bool m_UiLoaded = false;
    private bool m_Loaded = false;

    private Action<MasterController> m_ParentalGateCallback;
    private Assets.Scripts.Level.Unity.CollisionEffectManager m_CollisionEffectManager;
    #endregion
}
