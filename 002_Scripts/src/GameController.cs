/*
 * Runs the in-game screen. It binds three on-screen star objects to countdown animations and feeds
 * the elapsed level time into them each frame. A star is taken away when its time runs out, or
 * when an animal that was not dizzy hits the fence. OnLoad must run first to create the fence
 * drawer and find Star1 to Star3. OnNewLevelLoaded then builds the star holders from the level's
 * target times and resets them, and EnteringScreen and ExitingScreen resume and pause play, stars
 * and sound. While a tutorial is played, a TutorialController takes over the per-frame work from
 * the star logic.
 */
using Assets.Scripts;
using UnityEngine;

public class GameController : Assets.Scripts.UI.Controllers.IScreenController
{
#region private how many stars

	private const int STAR_COUNT = 3;

#endregion

#region private data members

	/// <summary>
	/// Filled by name in OnLoad; each entry is wrapped in a StarHolder when a level loads.
	/// </summary>
	private readonly GameObject[] m_StarGameObjects = new GameObject[STAR_COUNT];
	private readonly StarHolder[] m_Stars = new StarHolder[STAR_COUNT];
	private float m_CurrentStarAnimationSpeed;
	private FenceDrawer m_FenceDrawer;
	/// <summary>
	/// Starts true, so Escape does nothing until EnteringScreen clears it. It is set again once
	/// Escape opens the pause page, so only one press acts per visit.
	/// </summary>
	private bool m_Escaped = true;
	/// <summary>
	/// Set by OnNewLevelLoaded so that the next EnteringScreen calls the level engine's OnAppear
	/// once per loaded level.
	/// </summary>
	private bool m_LevelLoadedAndNotEntered;
	/// <summary>
	/// Non-null only while a tutorial level is played in tutorial mode. While it is set, Update
	/// hands all work to it and skips the star logic.
	/// </summary>
	private Assets.Scripts.UI.Controllers.TutorialController m_TutorialController;
	/// <summary>
	/// The scenery object hidden when a tutorial level is played outside tutorial mode; it is
	/// reactivated in OnLevelAboutToBeDestroyed.
	/// </summary>
	private GameObject m_DisabledScenery;

#endregion

#region nested classes

	/// <summary>
	/// Drives one star's countdown clip across the window from StartTime to EndTime of level time.
	/// The playback speed is scaled so the clip ends exactly at EndTime. Complete stays true until
	/// the star is lost.
	/// </summary>
	private class StarHolder
	{
		private readonly GameObject m_Star;
		private bool m_Complete;
		private float m_SpeedWhenAnimating;
		private bool m_Animating;
		private float m_StartTime;
		private readonly float m_OriginalStartTime;
		private float m_EndTime;
		private readonly float m_OriginalEndTime;
		private float m_PauseTime;

		public StarHolder(
			GameObject star, float endTime, float startTime)
		{
			// The star is switched on only while its animation state is set up, and is then put
			// back as it was.
			var wasActive = star.activeSelf;
			star.SetActive(true);
			m_Animating = false;
			m_StartTime = m_OriginalStartTime = startTime;
			m_EndTime = m_OriginalEndTime = endTime;
			m_Star = star;
			// This speed makes the clip span the window: a 2-second clip over a 20-second window
			// gives 0.1.
			m_SpeedWhenAnimating = m_Star.animation["UI_Star_Countdown"].length / (m_EndTime - m_StartTime);
			// A speed of 0 holds the clip on its first frame until UnpauseAnimation applies the
			// real speed.
			m_Star.animation["UI_Star_Countdown"].speed = 0;
			m_Star.animation.Play("UI_Star_Countdown", AnimationPlayMode.Stop);
			m_Complete = true;
			m_PauseTime = 0;
			star.SetActive(wasActive);
		}

		public void PauseAnimation()
		{
			// Saves how far through the clip the star is, as a 0 to 1 fraction, so that
			// UnpauseAnimation can resume from there. Lost stars and stars not yet started are
			// left alone.
			if (m_Animating && m_Complete)
			{
				m_PauseTime = m_Star.animation["UI_Star_Countdown"].normalizedTime;
				m_Star.animation.enabled = false;
			}
		}

		public void StartAnimation()
		{
			// A star that is already lost only gets the flag here, because UnpauseAnimation also
			// needs Complete.
			m_Animating = true;
			UnpauseAnimation();
		}

		public void UnpauseAnimation()
		{
			if (m_Animating && m_Complete)
			{
				m_Star.animation["UI_Star_Countdown"].speed = m_SpeedWhenAnimating;
				m_Star.animation.enabled = true;
				// Resumes at the saved fraction; on the first start this is 0, so the clip plays
				// from its beginning.
				m_Star.animation["UI_Star_Countdown"].normalizedTime = m_PauseTime;
				m_Star.animation.Play();
			}
		}

		public bool Complete { get { return m_Complete; } }

		/// <summary>
		/// Returns the additional time that should be added onto the column on the left
		/// so that the time can be recovered.
		/// </summary>
		public float LostStar()
		{
			float timeBeforeStarIsLost = (EndTime - StartTime);

			//account for partially animated star...
			if (m_Animating)
			{
				// For a star that has started, only the part of the window not yet played counts:
				// a 20-second window at normalizedTime 0.5 returns 10. A star not yet started
				// returns its whole window.
				timeBeforeStarIsLost -= (timeBeforeStarIsLost*m_Star.animation["UI_Star_Countdown"].normalizedTime);
			}

			m_Star.animation.Play("UI_Star_Disappear");
			m_Complete = false;
			SoundManager.PlaySound(SoundManager.SoundEffectEnum.SfxStarLost);
			return timeBeforeStarIsLost;
		}

		public float EndTime { get { return m_EndTime; } }

		public float StartTime { get { return m_StartTime; } }

		/// <summary>
		/// Puts the star back to full and frozen at the clip's start, with the times it was built
		/// with, which undoes any AddTime.
		/// </summary>
		public void ResetStar()
		{
			m_Star.animation.enabled = true;
			m_Star.animation.Play("UI_Star_Countdown");
			m_Star.animation.Rewind("UI_Star_Countdown");
			m_Star.animation["UI_Star_Countdown"].speed = 0;
			m_Animating = false;
			m_StartTime = m_OriginalStartTime;
			m_EndTime = m_OriginalEndTime;
			m_Complete = true;
			m_PauseTime = 0;
		}

		public bool Animating { get { return m_Animating; } }

		/// <summary>
		/// Moves the start of the countdown earlier by the given time.
		/// </summary>
		/// <param name="additionalTime">The time to add before the countdown starts.</param>
		public void AddTime(float additionalTime)
		{
			// Example: a window of 20 to 40 with 10 seconds added becomes 10 to 40, and the speed
			// is recomputed for a 30-second window. The clip takes the new speed when
			// UnpauseAnimation next runs.
			m_StartTime -= additionalTime;
			m_SpeedWhenAnimating = m_Star.animation["UI_Star_Countdown"].length / (m_EndTime - m_StartTime);
		}

	}

#endregion

	public void EnteringScreen(MasterController baseController)
	{
		Input.multiTouchEnabled = false;
		if (m_LevelLoadedAndNotEntered)
		{
			m_LevelLoadedAndNotEntered = false;
			baseController.LevelEngine.OnAppear(baseController);
		}
		// Hands the engine the fence-hit callback and the live star count. The stars then resume
		// from where ExitingScreen paused them.
		baseController.LevelEngine.Play(FenceHitListener, GetNumberStars);
		StartStarAnimation();
		SoundManager.PlayGameSounds();
		baseController.LevelEngine.AppearTutorialObjects();
		// The tutorial is involved only when the level is a tutorial and tutorial mode is on, the
		// same test under which m_TutorialController is created.
		if (baseController.LevelEngine.IsTutorialLevel && baseController.IsPlayingTutorial)
		{
			m_TutorialController.EnteringScreen(baseController);
		}
		m_Escaped = false;
	}

	/// <summary>
	/// Counts the stars not yet lost, from 0 to 3. It needs the holders built by OnNewLevelLoaded.
	/// </summary>
	public int GetNumberStars()
	{
		int count = 0;
		foreach (StarHolder star in m_Stars)
		{
			if (star.Complete)
			{
				count++;
			}
		}
		return count;
	}

	public void ExitingScreen(MasterController baseController)
	{
		// Mirrors EnteringScreen: it pauses the engine, fence drawing, stars and sounds, and hides
		// the tutorial objects.
		baseController.LevelEngine.Pause();
		m_FenceDrawer.StopDrawing(baseController.LevelEngine);
		StopStarAnimation();
		SoundManager.PauseGameSounds();
		baseController.LevelEngine.DisappearTutorialObjects();
		if (baseController.LevelEngine.IsTutorialLevel && baseController.IsPlayingTutorial)
		{
			m_TutorialController.ExitingScreen(baseController);
		}
	}

	private void StopStarAnimation()
	{
		foreach (var starHolder in m_Stars)
		{
			starHolder.PauseAnimation();
		}
	}

	private void StartStarAnimation()
	{
		foreach (var starHolder in m_Stars)
		{
			starHolder.UnpauseAnimation();
		}
	}

	public void OnLoad(MasterController baseController)
	{
		m_FenceDrawer = new FenceDrawer();
		var guiPackage = baseController.LoadGuiPackage("InGame");

		baseController.ProcessGuiPackage(baseController.GameComponents, guiPackage);

		// The stars are found by name, so the InGame package must contain active objects named
		// Star1, Star2 and Star3.
		m_StarGameObjects[0] = GameObject.Find("Star1");
		m_StarGameObjects[1] = GameObject.Find("Star2");
		m_StarGameObjects[2] = GameObject.Find("Star3");
		baseController.AddOnUiLoadedCallback(() =>
		{
			MasterController.MoveOffScreen(baseController.GameComponents);
		});
	}

	/// <summary>
	/// Each star's window runs from the next star's target time to its own. With target times 60,
	/// 40 and 20, Star3 counts down over 0 to 20, Star2 over 20 to 40 and Star1 over 40 to 60, so
	/// the stars drain from the last one backwards.
	/// </summary>
	private void InitStars(MasterController baseController)
	{
		m_Stars[0] = new StarHolder(m_StarGameObjects[0], baseController.LevelEngine.TargetStarTimes[0],
			baseController.LevelEngine.TargetStarTimes[1]);
		m_Stars[1] = new StarHolder(m_StarGameObjects[1], baseController.LevelEngine.TargetStarTimes[1],
			baseController.LevelEngine.TargetStarTimes[2]);
		m_Stars[2] = new StarHolder(m_StarGameObjects[2], baseController.LevelEngine.TargetStarTimes[2], 0);
		StopStarAnimation();
	}
	public void OnExit(MasterController baseController) { }
	public bool SupportsDragging { get { return false; } }
	public void OnMouseDrag(MasterController baseController, float xDragThisFrame) { }
	public void OnMouseDragStart(MasterController baseController) { }
	public void OnMouseDragStop(MasterController baseController) { }

	public void UpdateAnimatingOn(MasterController baseController)
	{
		// This runs only outside tutorial mode; with a tutorial, the tutorial controller drives
		// the fence drawer from Update.
		if (m_TutorialController == null)
		{
			m_FenceDrawer.Update(baseController.LevelEngine, baseController.CollisionEffectManager);
		}
	}

	public void Update(MasterController baseController)
	{
		if (Input.GetKeyDown(KeyCode.Escape) && !m_Escaped)
		{
			baseController.LoadPage(MasterController.PageEnum.Pause);
			m_Escaped = true;
		}
		if (m_TutorialController != null)
		{
			m_TutorialController.Update(m_FenceDrawer, baseController);
			return;
		}

		m_FenceDrawer.Update(baseController.LevelEngine, baseController.CollisionEffectManager);
		// Each frame, a complete star past its EndTime is lost, and a star past its StartTime that
		// is not yet animating starts its countdown. With the windows above at 25 seconds, Star3
		// is lost and Star2 starts.
		var currentTimeTaken = baseController.LevelEngine.FinalTimeTaken;
		foreach (var starHolder in m_Stars)
		{
			if (currentTimeTaken > starHolder.EndTime && starHolder.Complete)
			{
				starHolder.LostStar();
			}
			else if (currentTimeTaken > starHolder.StartTime && !starHolder.Animating)
			{
				starHolder.StartAnimation();
			}
		}
	}

	/// <summary>
	/// A hit by an animal that was not dizzy costs the held star that ends earliest. That star's
	/// unused time moves the start of the next star earlier.
	/// </summary>
	public void FenceHitListener(float secondsSoFar, bool animalWasDizzy)
	{
		if (!animalWasDizzy)
		{
			//find last complete star
			int? lastCompleteStar = null;
			float oldTime = 0;
			// Scans from index 2 down, so the still-complete star with the earliest EndTime goes
			// first.
			for (var i = m_Stars.Length - 1; i >= 0; i--)
			{
				if (m_Stars[i].Complete)
				{
					lastCompleteStar = i;
					oldTime = m_Stars[i].LostStar();
					break;
				}
			}
			if (lastCompleteStar.HasValue)
			{
				// Example: with windows 0-20, 20-40 and 40-60 and a hit at 10 seconds, Star3 is
				// lost with 10 seconds left. Star2's window then becomes 10-40, so it starts
				// counting down straight away.
				var indexForLastStar = lastCompleteStar.Value - 1;
				if (indexForLastStar >= 0)
				{
					m_Stars[indexForLastStar].AddTime(oldTime);
				}
				else if (secondsSoFar <= 3)
				{
					GameCenterManager.ReportComplete(GameCenterManager.AchievementsEnum.LoseThreeStarsInThreeSeconds);
				}
			}
		}

	}

	/// <summary>
	/// Requires m_Stars to be filled, so InitStars must have run first.
	/// </summary>
	public void RestartLevel(LevelEngine levelEngine)
	{
		foreach (var starHolder in m_Stars)
		{
			starHolder.ResetStar();
		}
		m_FenceDrawer.StopDrawing(levelEngine);
	}

	public void OnGameComplete()
	{
		StopStarAnimation();
	}

	public void OnShake(MasterController baseController)
	{
		baseController.LevelEngine.Shake();
	}

	public void OnNewLevelLoaded(MasterController masterController)
	{
		m_LevelLoadedAndNotEntered = true;
		// A level number of -1 is not recorded as the level-select position.
		if (masterController.LevelEngine.LevelNumber != -1)
		{
			Assets.Scripts.UI.Controllers.LevelSelectController.SetLevelSelectIndex(masterController.GetWorldNumber(),
				masterController.LevelEngine.LevelNumber);
		}
		// Order matters here: InitStars builds the holders before RestartLevel resets them.
		InitStars(masterController);
		RestartLevel(masterController.LevelEngine);
		if (masterController.LevelEngine.IsTutorialLevel)
		{
			if (masterController.IsPlayingTutorial)
			{
				m_TutorialController = new Assets.Scripts.UI.Controllers.TutorialController(m_StarGameObjects, m_FenceDrawer,
				                                                                            masterController);
				masterController.LevelEngine.Level.SetNeverComplete(true);
			}
			else
			{
				// GameObject.Find returns only active objects; this one is reactivated before the
				// level is destroyed.
				m_DisabledScenery = GameObject.Find("Scenery");
				m_DisabledScenery.SetActive(false);
			}
		}
	}

	public void HideScreen(MasterController masterController)
	{

	}

	public void OnFenceStruck(LevelEngine levelEngine)
	{
		m_FenceDrawer.StopDrawing(levelEngine);
	}

	public void OnLevelAboutToBeDestroyed(MasterController masterController)
	{
		// Undoes the tutorial-only state set up in OnNewLevelLoaded.
		if (masterController.LevelEngine.IsTutorialLevel)
		{
			if (m_TutorialController != null)
			{
				m_TutorialController.Destroy();
				m_TutorialController = null;
			}
			if (m_DisabledScenery != null)
			{
				m_DisabledScenery.SetActive(true);
			}
		}
	}
}
