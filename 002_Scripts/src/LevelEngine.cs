/*
 * Runs one level. The constructor loads the level's bytes, builds scenery, grass, light and
 * camera, then calls CreateLevel to build the fenced level, animals, static colliders and
 * touchables. Each Update turns frame time into fixed physics steps. It then applies a cut
 * requested through DoCut, using the cutter lines last set by UpdateCuttingLine, advances animals
 * and touchables, and runs any pending win check. The fence-hit listener and the star callback are
 * set only by the two-argument Play, and OnFenceStruck and the game-won coroutine call them. The
 * game-over and game-won paths wait with the UI disabled before loading their result page.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts;
using Assets.Scripts.Engine;
using Assets.Scripts.Level.Data;
using Assets.Scripts.Level.Game;
using Assets.Scripts.Level.Game.TouchableTypes;
using Assets.Scripts.Level.Types;
using Assets.Scripts.Level.Unity;
using Assets.Scripts.SimpleCollision;
using Assets.Scripts.UI;
using Box2DX.Common;
using UnityEngine;
using Touchable = Assets.Scripts.Level.Game.TouchableTypes.Touchable;

public class LevelEngine : IGameEventListener
{
  public enum FencePostTypeEnum
  {
    Start,
    Middle,
    InGoalStart,
    InGoalMiddle,
    InGoalStartStrutOutside,
  }

  /// <summary>
  /// Name of the parent object for the grass and light instances; Destroy finds it by this name and
  /// destroys it.
  /// </summary>
  public const string MISC_OBJECT_PARENT = "MiscLevelEngine";

  /// <summary>
  /// Size of one physics step. Update consumes the time backlog in steps of this size.
  /// </summary>
  private const float SMALLEST_TIMESTEP = 0.0016666667f;
  /// <summary>
  /// A long frame adds at most this much to the backlog, which caps a frame at 20 steps
  /// (0.033333335 / 0.0016666667).
  /// </summary>
  private const float MAX_TIME_PER_FRAME = 0.033333335f;

  /// <summary>
  /// Seconds the UI stays disabled before the result page loads.
  /// </summary>
  private const float GAME_WON_WAIT = 0.8f;
  private const float GAME_OVER_WAIT = 1.0f;

  private const int VELOCITYITERATIONS = 4;
  private const int POSITIONITERATIONS = 4;

  private const float MOVING_RESTITUTION = 0.975f;
  private const float STATIC_DENSITY = 1.0f;

  /// <summary>
  /// Distance added to each end of the cutter line when a cut fails and is retried.
  /// </summary>
  private const float LINE_EXTENSION_ON_FAILED_CUT = 4f;

  public const float WORLD_RADIUS = 150f;
  /// <summary>
  /// Equals 2π times WORLD_RADIUS: 2 × 3.14159 × 150 ≈ 942.478.
  /// </summary>
  public const float WORLD_CIRCUMFERENCE = 942.47784f;

  /// <summary>
  /// Set only for world -1, the menu scene, and passed to FencedLevel.
  /// </summary>
  private readonly bool m_NeverComplete;

  /// <summary>
  /// Scenery objects that carry SceneryProperties. CreateLevel deactivates them, and
  /// AppearTutorialObjects reactivates them.
  /// </summary>
  private readonly List<GameObject> m_DisappearOnGameOver = new List<GameObject>();

  private GameObject m_LevelLight;
  private FencedLevel m_Level;

  private readonly MasterController m_MasterController;

  /// <summary>
  /// Endpoints from the last cutter update. They are used for the cut attempt and as the previous
  /// end when forming the triangle.
  /// </summary>
  private Vec2 m_CuttingLineStart = new Vec2(0f, 0f);
  private Vec2 m_CuttingLineEnd = new Vec2(0f, 0f);

  /// <summary>
  /// Holds up to three lines for physics; m_CuttingLinesCount says how many are valid, and 0 means
  /// there is no cutter.
  /// </summary>
  private readonly CollisionLine[] m_CuttingLines = new CollisionLine[3];
  private int m_CuttingLinesCount;
  /// <summary>
  /// A cut request that is kept until an active Update applies it. Update and RemoveCutterAndHide
  /// clear it.
  /// </summary>
  private bool m_DoCut;

  private Action<float, bool> m_FenceHitListener;

  private readonly int m_LevelNumber;
  private readonly int m_WorldNumber;

  /// <summary>
  /// Stays 3 until the game-won coroutine replaces it from the star callback.
  /// </summary>
  private int m_FinalNumberStars = 3;

  private readonly FenceModelCreator m_FenceModelCreator;
  private int m_FencesUsed;
  private float m_SecondsElapsed;
  private bool m_CountingSeconds = true;

  /// <summary>
  /// Starts paused. The constructor unpauses only the menu scene; other levels wait for Play.
  /// </summary>
  private bool m_Paused = true;

  /// <summary>
  /// Time left over after the last whole step, carried to the next frame.
  /// </summary>
  private float m_DeltaBacklog;
  private bool m_HasLoaded;
  private Func<int> m_GetNumberStars;

  private readonly LevelData m_LevelData;
  /// <summary>
  /// Reused by UpdateCutter so that each cutter update allocates no arrays.
  /// </summary>
  private readonly Vec2[] m_TempTriList = new Vec2[3];
  private readonly TriangleCcwSorter m_TriangleCcwSorter = new TriangleCcwSorter();
  private bool m_TutorialObjectsVisible;
  /// <summary>
  /// Set by a cut, by an animal stopping in a goal, or by CheckForWinNextUpdate. Update handles it
  /// once and clears it.
  /// </summary>
  private bool m_CheckForWin;

  private readonly List<StaticColliderCircle> m_StaticColliderCircle = new List<StaticColliderCircle>();
  private readonly List<StaticColliderRectangle> m_StaticColliderRectangle = new List<StaticColliderRectangle>();
  private readonly List<Touchable> m_Touchables = new List<Touchable>();

  public LevelEngine(int worldNumber, int levelNumber, FenceModelCreator fenceModelCreator,
                     MasterController masterController)
  {
    Scenery.ClearScene();
    m_MasterController = masterController;
    m_WorldNumber = worldNumber;
    m_LevelNumber = levelNumber;
    m_FenceModelCreator = fenceModelCreator;

    byte[] levelBytes;
    // World -1 loads the main menu scene and makes the level one that never completes.
    if (worldNumber == -1)
    {
      m_NeverComplete = true;
      levelBytes = LoadLevelBytes(WorldData.MAIN_MENU_SCENE_NAME);
    }
    else
    {
      levelBytes = LoadLevelBytes(WorldData.GetLevelName(worldNumber, levelNumber));
    }
    m_LevelData = LevelData.CreateLevelData(levelBytes);

    MISC_OBJECT_PARENT.InstantiateAsChild(Resources.Load("Grass/" + m_LevelData.GameData.GrassName));
    MISC_OBJECT_PARENT.InstantiateAsChild(Resources.Load("Lights/" + m_LevelData.GameData.LevelLightName));

    Camera.mainCamera.transform.position = m_LevelData.GameData.CameraPosition;
    Camera.mainCamera.transform.rotation = Quaternion.Euler(m_LevelData.GameData.CameraRotation);

    //Local overrides of main camera settings
    Camera.mainCamera.fieldOfView = 30f;

    // Scenery must come before CreateLevel, because CreateLevel deactivates the
    // m_DisappearOnGameOver list that AddScenery fills.
    AddScenery(m_LevelData.Scenery);

    CreateLevel();

    m_HasLoaded = true;

    if (worldNumber == -1)
    {
      Play();
    }
  }

  public bool IsTutorialLevel
  {
    get
    {
      // A -1 world or level is never the tutorial; otherwise the generated level name is compared
      // with a fixed name.
      if (WorldNumber == -1 || LevelNumber == -1) return false;

      return WorldData.GetLevelName(m_WorldNumber, m_LevelNumber) == "W01_Tut00";
    }
  }

  private static byte[] LoadLevelBytes( string levelName )
  {
    // If the asset is missing or is not a TextAsset, the as cast gives null and reading bytes
    // throws.
    return ( Resources.Load( "LevelData/" + levelName ) as TextAsset ).bytes;
  }

  /// <summary>
  /// The scene containers and old touchables are cleared before the new FencedLevel is built.
  /// m_Level must exist before AddMovingObjects, which hands each animal to it. Touchables are
  /// initialised only after every touchable has been added.
  /// </summary>
  public void CreateLevel()
  {
    GoalArea.ClearScene();
    MovingObject.ClearScene();
    AnimalContainer.ClearScene();
    StaticColliders.ClearScene();
    ClearTouchables();

    m_Level = new FencedLevel( m_LevelData.FenceAreas, m_FenceModelCreator, m_LevelData.GoalAreas,
                               m_LevelData.AnimalContainers, m_FenceModelCreator.FenceLineRoot, this, m_NeverComplete);

    AddMovingObjects( m_LevelData.MovingObjects );
    AddStaticColliders( m_LevelData.CircleStaticColliders, m_LevelData.LinesStaticColliders );
    AddTouchables( m_LevelData.Touchables );

    // Tutorial scenery is hidden and marked not visible, so the next AppearTutorialObjects call
    // runs.
    foreach ( GameObject gameObject in m_DisappearOnGameOver ) gameObject.SetActive( false );
    m_TutorialObjectsVisible = false;

    foreach ( Touchable touchable in m_Touchables )
    {
      touchable.Init( this );
    }
  }

  private void ClearTouchables()
  {
    foreach ( Touchable touchable in m_Touchables )
    {
      touchable.Destroy();
    }
    Touchables.ClearScene();
    m_Touchables.Clear();
  }

  /// <summary>
  /// Tears down the current FencedLevel and cutter and rebuilds from the same m_LevelData, then
  /// resets the time and fence counters and re-enables the UI.
  /// </summary>
  public void ReloadLevel()
  {
    m_Level.Dispose( m_FenceModelCreator );
    m_Level = null;
    RemoveCutterAndHide();

    GC.Collect();

    m_MasterController.HideCurrentScreen();

    CreateLevel();

    m_MasterController.GameController.OnNewLevelLoaded( m_MasterController );

    m_CountingSeconds = true;
    m_SecondsElapsed = 0;
    m_FencesUsed = 0;
    m_MasterController.EnableUi();
  }

  public bool HasLoaded
  {
    get { return m_HasLoaded; }
  }

  /// <summary>
  /// True only when unpaused and the level reports it is playing.
  /// </summary>
  public bool GameIsActive()
  {
    if ( m_Paused || !m_Level.IsPlaying() ) return false;
    return true;
  }

  public void Update()
  {
    if ( !GameIsActive() ) return;

    float deltaTime = Time.deltaTime;

    // prevent the game from running too many ticks per frame
    if ( deltaTime > MAX_TIME_PER_FRAME ) deltaTime = MAX_TIME_PER_FRAME;
    m_DeltaBacklog += deltaTime;

    if ( m_CountingSeconds )
    {
      // The elapsed time adds the unclamped frame delta, so it can grow faster than simulated time
      // on slow frames.
      m_SecondsElapsed += Time.deltaTime;
    }

    bool anyUnpause = false;
    bool wasCut = false;
    float gameSecondsElapsed = 0;

    // UpdatePhysics fills this list with moving objects that touch the cutter.
    List<MovingObject> cutterTouchingMoving = new List<MovingObject>();

    // The comparison is strict, so less than one step stays in the backlog. A backlog of 0.004
    // runs two steps and carries about 0.00067 to the next frame.
    while ( m_DeltaBacklog > SMALLEST_TIMESTEP )
    {
      m_Level.UpdatePhysics( SMALLEST_TIMESTEP, m_CuttingLines, m_CuttingLinesCount, cutterTouchingMoving,
                             m_StaticColliderCircle, m_StaticColliderRectangle, m_MasterController.CollisionEffectManager );
      // Stays false when no step ran this frame, and then animals and touchables are not updated.
      anyUnpause = true;
      m_DeltaBacklog -= SMALLEST_TIMESTEP;
      gameSecondsElapsed += SMALLEST_TIMESTEP;
    }

    // A moving object touching the cutter takes priority, and m_DoCut is still cleared at the end,
    // which drops that cut request.
    if ( cutterTouchingMoving.Count > 0 )
    {
      m_Level.CutterTouchedByMoving( cutterTouchingMoving );
    }
    else if ( m_DoCut )
    {
      List<Vec2> newFenceGoalSectionPoints = new List<Vec2>();
      wasCut = m_Level.DoCut( m_CuttingLineStart, m_CuttingLineEnd, newFenceGoalSectionPoints );
      if ( !wasCut )
      {
        // try to extend the cut line if we are still allowed
        // to help the player so there is no need for double tap
        Vec2 diff = m_CuttingLineEnd - m_CuttingLineStart;
        diff.Normalize();
        // For example, start (0,0) and end (10,0) give the direction (1,0) and an extended line
        // from (-4,0) to (14,0). The retry runs only if no moving object touches it.
        Vec2 newLineStart = m_CuttingLineStart - ( diff * LINE_EXTENSION_ON_FAILED_CUT );
        Vec2 newLineEnd = m_CuttingLineEnd + ( diff * LINE_EXTENSION_ON_FAILED_CUT );

        CollisionLine extendedLine = CollisionLine.Create( newLineStart, newLineEnd );
        if ( !m_Level.AreAnyMovingTouchingLine( extendedLine ) )
        {
          wasCut = m_Level.DoCut(newLineStart, newLineEnd, newFenceGoalSectionPoints);
        }
      }

      // A successful cut counts a fence, lets touchables react to the new areas, schedules a win
      // check and builds posts from the points DoCut filled.
      if ( wasCut )
      {
        SoundManager.PlaySound( SoundManager.SoundEffectEnum.SfxFenceComplete );
        m_FencesUsed++;

        UpdateTouchables();
        m_CheckForWin = true;

        m_FenceModelCreator.NewPosts( newFenceGoalSectionPoints );
      }

      // The cutter is removed whether or not the cut succeeded.
      RemoveCutterAndHide();
    }

    if ( anyUnpause )
    {
      // Animals are advanced by the total time simulated this frame, after every physics step has
      // run.
      bool stoppedInGoal = m_Level.UpdateMovingObjects( gameSecondsElapsed, m_MasterController.CollisionEffectManager );

      if ( stoppedInGoal )
      {
        m_CheckForWin = true;
      }
      foreach ( Touchable touchable in m_Touchables )
      {
        touchable.Update( this );
      }
    }

    // CheckForWin may end play, so redundant areas are checked only if the level is still playing.
    if ( m_CheckForWin )
    {
      m_CheckForWin = false;

      bool gameWon;
      m_Level.CheckForWin( out gameWon, m_MasterController.CollisionEffectManager );
      if ( m_Level.IsPlaying() )
      {
        m_Level.CheckForRedundantAreas( m_FenceModelCreator );
      }

      m_Level.RefreshLevelRendering( wasCut, gameWon );
    }

    m_DoCut = false;
  }

  public void UpdateTouchables()
  {
    foreach ( Touchable touchable in m_Touchables ) touchable.OnAreasChanged( this );
  }

  /// <summary>
  /// The combiner's Init is called only after every moving object has been created.
  /// </summary>
  private void AddMovingObjects( IEnumerable<MovingObjectData> movingObjects )
  {
    foreach ( MovingObjectData movingData in movingObjects )
    {
      AddMovingObject( movingData );
    }

    GameObject root = GameObject.Find("Animals");
    SkinnedMeshCombiner animalSkinnedMeshCombiner = root.AddComponent<SkinnedMeshCombiner>();
    animalSkinnedMeshCombiner.Init();
  }

  /// <summary>
  /// Localised textures are swapped in, and the tutorial list is rebuilt from this scenery,
  /// replacing any earlier entries.
  /// </summary>
  private void AddScenery( PrefabData scenery )
  {
    GameObject go = scenery.CreateInstance("Scenery", convertToWorldSpace: false);

    // Going to assume that localised materials are never going to be under a tutorial disappearing object
    LocalisedMaterial[] localisedMaterials = go.GetComponentsInChildren<LocalisedMaterial>();
    foreach (LocalisedMaterial localisedMaterial in localisedMaterials)
    {
      localisedMaterial.gameObject.renderer.material.mainTexture =
        m_MasterController.GetLocalisedTexture(localisedMaterial.gameObject.renderer.material.mainTexture);
    }

    SceneryProperties[] props = go.GetComponentsInChildren<SceneryProperties>();
    m_DisappearOnGameOver.Clear();

    foreach ( SceneryProperties prop in props )
    {
      m_DisappearOnGameOver.Add(prop.gameObject);
    }
  }

  /// <summary>
  /// Both lists are cleared first, so repeated calls do not stack colliders. Circles are added
  /// before line colliders.
  /// </summary>
  private void AddStaticColliders( IEnumerable<StaticColliderDataCircle> circles, IEnumerable<StaticColliderDataLines> lines)
  {
    m_StaticColliderCircle.Clear();
    m_StaticColliderRectangle.Clear();

    foreach ( StaticColliderDataCircle staticDataCircle in circles )
    {
      AddStatic( staticDataCircle );
    }

    foreach ( StaticColliderDataLines staticDataLines in lines )
    {
      AddStatic( staticDataLines );
    }
  }

  /// <summary>
  /// Appends to the list; CreateLevel empties it first through ClearTouchables.
  /// </summary>
  private void AddTouchables(IEnumerable<TouchableData> touchables)
  {
    foreach (TouchableData touchableData in touchables)
    {
      m_Touchables.Add(touchableData.Create());
    }
  }

  private void AddStatic( StaticColliderDataCircle staticDataCircle )
  {
    var staticColliderCircle = StaticColliderCircle.Create(staticDataCircle);
    m_StaticColliderCircle.Add( staticColliderCircle );
  }

  private void AddStatic( StaticColliderDataLines staticDataLines )
  {
    var staticColliderRectangle = StaticColliderRectangle.Create(staticDataLines);
    m_StaticColliderRectangle.Add( staticColliderRectangle );
  }

  private void AddMovingObject( MovingObjectData movingObjectData )
  {
    MovingObject movingObj = MovingObject.Create( movingObjectData );
    m_Level.AddMovingObject( movingObj );
  }

  // echos what the player does with the mouse to move the cut object in the scene
  public void UpdateCuttingLine( Vec2? start, Vec2? end )
  {
    if ( !m_Level.IsPlaying() ) return;

    if ( start.HasValue ) UpdateCutter( start.Value, end.Value );
  }

  /// <summary>
  /// Clears the pending cut, hides the cutter model and sets the physics line count to 0, so later
  /// steps no longer see a cutter.
  /// </summary>
  public void RemoveCutterAndHide()
  {
    m_DoCut = false;
    m_FenceModelCreator.RemoveCutterAndHide();
    RemovePhysicsCutter();
  }

  private void RemovePhysicsCutter()
  {
    m_CuttingLinesCount = 0;
  }

  private void UpdateCutter( Vec2 start, Vec2 end )
  {
    // For example, with start (0,0), previous end (5,0) and new end (6,1), the three points are
    // sorted counter-clockwise about (11/3, 1/3). If the end has not moved, or there was no
    // cutter, two lines are used instead.
    if ( m_CuttingLinesCount > 0 && end != m_CuttingLineEnd )
    {
      //If the circle's last point is not the same as the first point we need to make the shape a triangle so the circle collision always works.
      //Instead I create the extra line, sort the points to be valid and pass in 3 lines

      // add the 3rd line
      m_TempTriList[0] = start;
      m_TempTriList[1] = end;
      m_TempTriList[2] = m_CuttingLineEnd;

      m_TriangleCcwSorter.Centre = ( start + end + m_CuttingLineEnd ) * ( 1f / 3f );
      Array.Sort( m_TempTriList, m_TriangleCcwSorter );
      m_CuttingLinesCount = 3;

      m_CuttingLines[0] = CollisionLine.Create( m_TempTriList[0], m_TempTriList[1] );
      m_CuttingLines[1] = CollisionLine.Create( m_TempTriList[1], m_TempTriList[2] );
      m_CuttingLines[2] = CollisionLine.Create( m_TempTriList[2], m_TempTriList[0] );
    }
    else
    {
      //Just a single line render/line
      m_CuttingLinesCount = 2;
      // The same segment is stored in both directions.
      m_CuttingLines[0] = CollisionLine.Create( start, end );

      m_CuttingLines[1] = CollisionLine.Create( end, start );
    }

    // Stored after the lines are built, so the next call compares against this end.
    m_CuttingLineStart = start;
    m_CuttingLineEnd = end;

    m_FenceModelCreator.UpdateCuttingFence( start, end, m_Level.GoalAreas );
  }

  /// <summary>
  /// This only sets a flag. The cut happens in the first active Update; a paused game keeps the
  /// request until then, unless RemoveCutterAndHide clears it.
  /// </summary>
  public void DoCut()
  {
    m_DoCut = true;
  }

  /// <summary>
  /// Clears the pause and unpauses animals and touchables. It leaves the listener and star callback
  /// unchanged.
  /// </summary>
  public void Play()
  {
    m_Paused = false;

    UnPauseMovingObjects();
    UnPauseTouchables();
  }

  private void UnPauseTouchables()
  {
    foreach ( Touchable touchable in m_Touchables )
    {
      touchable.UnPause();
    }
  }

  private void PauseTouchables()
  {
    foreach ( Touchable touchable in m_Touchables )
    {
      touchable.Pause();
    }
  }

  /// <summary>
  /// Plays the disappear animation on objects that have both an Animation and SceneryProperties;
  /// the objects stay active.
  /// </summary>
  public void DisappearTutorialObjects()
  {
    if ( !m_TutorialObjectsVisible ) return;

    for ( int i = 0; i < m_DisappearOnGameOver.Count; i++ )
    {
      var go = m_DisappearOnGameOver[ i ];
      Animation animation = go.GetComponent<Animation>();
      SceneryProperties properties = go.GetComponent<SceneryProperties>();
      if ( properties != null && animation != null )
      {
        // Could use PlayQueued, but this implies the disappear animations will reset on calling AppearTutorialObjects()
        animation.Play( properties.DisappearAnimName );
      }
    }

    m_TutorialObjectsVisible = false;
  }

  /// <summary>
  /// Activates every tutorial object. It plays the appear animation with idle queued after it, or
  /// plays idle alone when there is no appear name.
  /// </summary>
  public void AppearTutorialObjects()
  {
    if ( m_TutorialObjectsVisible ) return;

    foreach ( GameObject go in m_DisappearOnGameOver )
    {
      go.SetActive( true );
      Animation animation = go.GetComponent<Animation>();
      SceneryProperties properties = go.GetComponent<SceneryProperties>();
      if ( properties != null && animation != null )
      {
        if ( !string.IsNullOrEmpty( properties.AppearAnimName ) )
        {
          animation.Play( properties.AppearAnimName );
          if ( !string.IsNullOrEmpty( properties.IdleAnimName ) )
          {
            animation.PlayQueued( properties.IdleAnimName );
          }
        }
        else if ( !string.IsNullOrEmpty( properties.IdleAnimName ) )
        {
          animation.Play( properties.IdleAnimName );
        }
      }
    }

    m_TutorialObjectsVisible = true;
  }

  /// <summary>
  /// This is the only place the fence-hit listener and star callback are set.
  /// </summary>
  public void Play( Action<float, bool> fenceHitListener, Func<int> getNumberStars )
  {
    m_FenceHitListener = fenceHitListener;
    m_GetNumberStars = getNumberStars;
    Play();
  }

  public void Pause()
  {
    m_Paused = true;
    PauseMovingObjects();
    PauseTouchables();
  }

  public bool Paused
  {
    get { return m_Paused; }
  }

  public float FinalTimeTaken
  {
    get { return m_SecondsElapsed; }
  }

  public int FinalNumberStars
  {
    get { return m_FinalNumberStars; }
  }

  public int FencesUsed
  {
    get { return m_FencesUsed; }
  }

  /// <summary>
  /// Calls the listener with the elapsed seconds and the dizzy flag, explodes and removes the
  /// cutter, then tells the game controller.
  /// </summary>
  public void OnFenceStruck(bool animalWasDizzy)
  {
    m_FenceHitListener.Invoke( FinalTimeTaken, animalWasDizzy );
    m_FenceModelCreator.ExplodeCuttingFence();
    RemoveCutterAndHide();
    m_MasterController.GameController.OnFenceStruck( this );
  }

  private void OnGameComplete()
  {
    m_MasterController.GameController.OnGameComplete();
    DisappearTutorialObjects();
  }

  public void OnGameOver()
  {
    //OnGameComplete() might trigger a life should be removed event which will trigger save data being saved, which is useful for states where a life is lost.
    m_FenceModelCreator.ExplodeCuttingFence();
    m_CountingSeconds = false;
    OnGameComplete();

    m_MasterController.StartCoroutine( OnGameOverAfterPause() );
  }

  public bool CountingSeconds
  {
    get { return m_CountingSeconds; }
  }

  /// <summary>
  /// Runs on the master controller, because LevelEngine is not a MonoBehaviour. The UI stays
  /// disabled for GAME_OVER_WAIT seconds.
  /// </summary>
  private IEnumerator OnGameOverAfterPause()
  {
    m_MasterController.DisableUi();
    yield return new WaitForSeconds( GAME_OVER_WAIT );

    m_MasterController.EnableUi();

    m_MasterController.LoadPage( MasterController.PageEnum.GameOver );
  }

  public void OnGameWon()
  {
    // The achievement needs 21 or more fences.
    if ( FencesUsed > 20 )
    {
      GameCenterManager.ReportComplete( GameCenterManager.AchievementsEnum.CompleteLevelUsingMoreThan20Fences, true );
    }

    m_CountingSeconds = false;
    SoundManager.PlaySound( SoundManager.SoundEffectEnum.SfxLevelComplete );
    OnGameComplete();

    m_MasterController.StartCoroutine( OnGameWonAfterPause() );
  }

  private IEnumerator OnGameWonAfterPause()
  {
    // The star count is read before the wait, right when the win is handled.
    m_FinalNumberStars = m_GetNumberStars.Invoke();
    m_MasterController.DisableUi();

    yield return new WaitForSeconds( GAME_WON_WAIT );
    m_MasterController.EnableUi();
    m_MasterController.LoadPage( MasterController.PageEnum.GameWon );
  }

  /// <summary>
  /// Returns 0 with no cutter. Otherwise it returns the distance between the endpoints: (0,0) to
  /// (3,4) gives 5.
  /// </summary>
  public float GetCuttingFenceLength()
  {
    if ( m_CuttingLinesCount == 0 ) return 0;
    return ( m_CuttingLineEnd - m_CuttingLineStart ).Length();
  }

  private void PauseMovingObjects()
  {
    m_Level.PauseMovingObjects();
  }

  private void UnPauseMovingObjects()
  {
    m_Level.UnPauseMovingObjects();
  }

  public void Shake()
  {
    SoundManager.PlaySound( SoundManager.SoundEffectEnum.SfxGameEngineShake);
    m_Level.Shake();
  }

  public MovingObject CheckIfTouchMoving( Vec2 physicsPos, float extraRadiiForTouch )
  {
    return m_Level.CheckIfTouchMoving( physicsPos, extraRadiiForTouch );
  }

  /// <summary>
  /// Returns the first touchable in list order that is both touched and active, or null.
  /// </summary>
  public Touchable CheckIfTouchTouchable( Vec2 physicsPos, float extraRadiiForTouch )
  {
    foreach ( Touchable touchable in m_Touchables )
    {
      if (touchable.IsTouching(physicsPos, extraRadiiForTouch) && touchable.IsActive(this))
      {
        return touchable;
      }
    }

    return null;
  }

  public int LevelNumber
  {
    get { return m_LevelNumber; }
  }

  public int WorldNumber
  {
    get { return m_WorldNumber; }
  }

  /// <summary>
  /// Falls back to the "Eng" entry when the locale has no name.
  /// </summary>
  public string GetLevelName(string locale)
  {
    if (m_LevelData.GameData.LocalisedLevelNames.ContainsKey(locale))
      return m_LevelData.GameData.LocalisedLevelNames[locale];
    return m_LevelData.GameData.LocalisedLevelNames["Eng"];
  }

  public int[] TargetStarTimes
  {
    get { return m_LevelData.GameData.TargetStarTimes; }
  }

  /// <summary>
  /// Clears touchables, disposes the level, destroys the grass and light parent, and clears the
  /// scenery.
  /// </summary>
  public void Destroy()
  {
    ClearTouchables();
    m_Level.Dispose( m_FenceModelCreator );
    GameObject miscObjects = GameObject.Find( MISC_OBJECT_PARENT );
    UnityEngine.Object.DestroyImmediate( miscObjects );

    Scenery.ClearScene();
  }

  public MovingObject CheckClosestMovingWhoseCentreIsInsideCircleNotJumpingOrDizzy( MovingCircle circle,
                                                                                    bool includeAnimalRadius )
  {
    return m_Level.CheckClosestMovingWhoseCentreIsInsideCircleNotJumpingOrDizzy( circle, includeAnimalRadius );
  }

  public MovingObject CheckClosestMovingWhoseCentreIsInsideCircleNotJumpingOrDizzy( Vec2 position,
                                                                                    CollisionPolygon polygon )
  {
    return m_Level.CheckClosestMovingWhoseCentreIsInsideCircleNotJumpingOrDizzy( position, polygon );
  }

  public FencedArea FindAreaPointIsInside( Vec2 point )
  {
    return m_Level.IsPointInArea( point );
  }

  /// <summary>
  /// Only sets the flag; the check runs in the next active Update.
  /// </summary>
  public void CheckForWinNextUpdate()
  {
    m_CheckForWin = true;
  }

  public FencedLevel Level
  {
    get { return m_Level; }
  }

  public void OnAppear(MasterController baseController)
  {
    m_Level.OnAppear(baseController);
  }
}
