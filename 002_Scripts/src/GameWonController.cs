/*
 * Shows the level-complete results. On entry it records the level time in milliseconds and the
 * stars won, saves them, reports achievements and leaderboard times, and starts a ticking sound.
 * Update then counts the shown time up from zero and reveals the stars one by one over
 * SECONDS_TO_COUNT_SCORE seconds. When the count ends, it shows the best time and flies in a
 * rosette if there is a new best. OnLoad's UI-loaded callback must have found the texts, stars,
 * particles and rosette before EnteringScreen runs. Cleanup hides them and stops the tweens and
 * sound.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts;
using UnityEngine;

public class GameWonController : Assets.Scripts.UI.Controllers.IScreenController
{
	/// <summary>
	/// Milliseconds per second; all times here are whole milliseconds.
	/// </summary>
	public const int PARTS_TO_A_SECOND = 1000;
	/// <summary>
	/// Turns the 0 to 999 millisecond part into two display digits: 456 becomes 45.
	/// </summary>
	public const int DIVIDER_FOR_MILLISECOND_DISPLAY = 10;

	/// <summary>
	/// How long the count-up animation lasts, in seconds.
	/// </summary>
	private const float SECONDS_TO_COUNT_SCORE = 1;

#region private data members

	private GUIText m_GameWonTime;
	private GUIText m_GameWonTimeMilliseconds;
	private float m_CurrentAnimatingMilliSecondsFloat;
	private int m_CurrentAnimatingMilliSeconds;
	private int m_TimeTaken;
	private int m_StarsWon;
	private bool m_AnimatingResultsScreen;
	private int m_CurrentStarCount;
	private float m_StarsPerSecond;
	private float m_MilliSecondsPerSecond;
	private float m_CurrentAnimatingStars;
	private readonly List<GameObject> m_Stars = new List<GameObject>();
	private readonly List<GameObject> m_StarParticles = new List<GameObject>();
	private GameObject m_Rosette;
	/// <summary>
	/// Makes the best-time reveal in Update happen once per visit; it is reset in Cleanup.
	/// </summary>
	private bool m_DoneHighScore;
	private bool m_NewBestTime;
	private GUIText m_BestTimeMilliseconds;
	private GUIText m_BestTime;
	/// <summary>
	/// The rosette parent's starting position, restored before each reveal because OnRosetteInPlace
	/// shakes the parent.
	/// </summary>
	Vector3 m_RosetteParentPosition;
	private SoundManager.MyAudioSource m_TickingAudioSource;

#endregion

	public void EnteringScreen(MasterController baseController)
	{
		var screenElement = m_Rosette.GetComponent<ScreenElement>();
		screenElement.MoveToFinal();
		m_CurrentAnimatingStars = 0;
		// Rounded up to whole milliseconds: 12.3456 seconds gives 12346.
		m_TimeTaken = (int)Math.Ceiling(baseController.LevelEngine.FinalTimeTaken * PARTS_TO_A_SECOND);
		if (m_TimeTaken <= 0)
		{
			m_TimeTaken = 1;
		}
		m_StarsWon = baseController.LevelEngine.FinalNumberStars;
		m_CurrentAnimatingMilliSeconds = 0;
		m_CurrentAnimatingMilliSecondsFloat = 0;

		m_GameWonTime.text = m_CurrentAnimatingMilliSeconds.MinutesAndSecondsString();
		m_AnimatingResultsScreen = true;
		m_CurrentStarCount = 0;
		// These rates let the counter and the stars reach their final values in
		// SECONDS_TO_COUNT_SCORE seconds: 12346 ms over 1 second gives 12346 per second.
		m_MilliSecondsPerSecond = m_TimeTaken/SECONDS_TO_COUNT_SCORE;
		m_StarsPerSecond = m_StarsWon/SECONDS_TO_COUNT_SCORE;
		var world = baseController.GetWorldNumber();
		var levelNumber = baseController.LevelEngine.LevelNumber;

		// Two results come back. The return value decides the best time shown and the level
		// leaderboard report, while m_NewBestTime decides the world report here and the rosette in
		// Update.
		var newBestTime = WorldData.SetTimeAndStars(world, levelNumber, m_TimeTaken, m_StarsWon, out m_NewBestTime);
		var bestTime = m_TimeTaken;
		if (!newBestTime)
		{
			bestTime = WorldData.GetBestTime(world, levelNumber, m_TimeTaken);
		}

		// Example: 83456 ms shows 83 whole seconds and ".45".
		m_BestTime.text = (bestTime / PARTS_TO_A_SECOND).MinutesAndSecondsString();
		m_BestTimeMilliseconds.text = "." + ((bestTime % PARTS_TO_A_SECOND) / DIVIDER_FOR_MILLISECOND_DISPLAY).ToString("00");

		// Hidden until the count-up reaches the final time.
		m_BestTime.enabled = false;
		m_BestTimeMilliseconds.enabled = false;

		if (newBestTime)
		{
			GameCenterManager.ReportNewBestTime(WorldData.GetLevelName(world, levelNumber), m_TimeTaken);
		}
		if (world == 0 && levelNumber == 0)
		{
			GameCenterManager.ReportComplete(GameCenterManager.AchievementsEnum.CompleteTutorial);
		}
		if (WorldData.IsWorldComplete(world))
		{
			// World numbers start at 0 but achievement names start at 1, so world 0 parses
			// "CompleteWorld1". Enum.Parse throws if no member has the built name.
			GameCenterManager.ReportComplete(
				(GameCenterManager.AchievementsEnum)
				Enum.Parse(typeof(GameCenterManager.AchievementsEnum), "CompleteWorld" + (world + 1)));
			int numberStars;
			// A world star count of 3 passes both tests below, so both achievements are reported.
			WorldData.GetWorldStars(world, out numberStars);
			if (numberStars >= 2)
			{
				GameCenterManager.ReportComplete(
					(GameCenterManager.AchievementsEnum)
					Enum.Parse(typeof(GameCenterManager.AchievementsEnum), "World" + (world + 1) + "TwoStarsOrBetterOnEveryLevel"));
			}
			if (numberStars >= 3)
			{
				GameCenterManager.ReportComplete(
					(GameCenterManager.AchievementsEnum)
					Enum.Parse(typeof(GameCenterManager.AchievementsEnum), "World" + (world + 1) + "ThreeStarsOnEveryLevel"));
			}
			if (m_NewBestTime)
			{
				GameCenterManager.ReportNewBestTime(world);
			}
		}
		
		if (m_StarsWon == 3)
		{
			GameCenterManager.ReportComplete(GameCenterManager.AchievementsEnum.First3StarGame);
		}
		// The pitch scales with the count rate, which equals the time taken in milliseconds.
		var pitch = ((m_MilliSecondsPerSecond/10)*.21f);
		m_TickingAudioSource = SoundManager.PlaySound(SoundManager.SoundEffectEnum.SfxTick, null, -1f, pitch);
	}

	public void ExitingScreen(MasterController baseController)
	{
		Cleanup();
	}

	/// <summary>
	/// Shared by ExitingScreen and HideScreen. It needs OnLoad's callback to have found the
	/// rosette.
	/// </summary>
	private void Cleanup()
	{
		HideAllSpecialObjects();
		m_DoneHighScore = false;
		m_NewBestTime = false;
		iTween.Stop(m_Rosette);
		iTween.Stop(m_Rosette.transform.parent.gameObject);
		if (m_TickingAudioSource != null)
		{
			m_TickingAudioSource.Dispose();
			m_TickingAudioSource = null;
		}
	}

	public void HideScreen(MasterController masterController)
	{
		Cleanup();
	}

	public void OnLoad(MasterController baseController)
	{
		var guiPackage = baseController.LoadGuiPackage("GameWon");
		baseController.ProcessGuiPackage(baseController.GameWonComponents, guiPackage, new Dictionary<string, bool>
			{
				{"GameWonStar01", true},
				{"GameWonStar02", true},
				{"GameWonStar03", true},
				{"GameWonStar01Particle", true},
				{"GameWonStar02Particle", true},
				{"GameWonStar03Particle", true},
				{"Rosette", true}
			});

		baseController.AddOnUiLoadedCallback(() =>
		{
			MasterController.MoveOffScreen(baseController.GameWonComponents);
			m_GameWonTime = GameObject.Find("GameWonTime").GetComponent<GUIText>();
			m_GameWonTimeMilliseconds = GameObject.Find("GameWonTimeMilliseconds").GetComponent<GUIText>();
			m_BestTime = GameObject.Find("BestTime").GetComponent<GUIText>();
			m_BestTimeMilliseconds = GameObject.Find("BestTimeMilliseconds").GetComponent<GUIText>();
			m_Stars.Add(GameObject.Find("GameWonStar01"));
			m_Stars.Add(GameObject.Find("GameWonStar02"));
			m_Stars.Add(GameObject.Find("GameWonStar03"));
			foreach (var star in m_Stars)
			{

				var guiTexture = star.guiTexture;
				// Each star's pixel inset is moved to its final on-screen spot for a middle-middle
				// anchor, keeping its width and height.
				var oldPixelInset = new Vector2(guiTexture.pixelInset.x, guiTexture.pixelInset.y);
				var newPixelInset = ScreenElement.GetNon3dFinal(oldPixelInset, ScreenElement.AnchorEnum.MiddleMiddle);
				guiTexture.pixelInset = new Rect(newPixelInset.x, newPixelInset.y, guiTexture.pixelInset.width, guiTexture.pixelInset.height);
			}
			m_StarParticles.Add(GameObject.Find("GameWonStar01Particle"));
			m_StarParticles.Add(GameObject.Find("GameWonStar02Particle"));
			m_StarParticles.Add(GameObject.Find("GameWonStar03Particle"));
			m_Rosette = GameObject.Find("Rosette");
			iTween.Init(m_Rosette);
			iTween.Init(m_Rosette.transform.parent.gameObject);
			m_RosetteParentPosition = m_Rosette.transform.parent.position;
			// The stars, particles and rosette start hidden; Update reveals them.
			HideAllSpecialObjects();
		});
	}

	private void HideAllSpecialObjects()
	{
		foreach (var star in m_Stars)
		{
			star.SetActive(false);
		}
		foreach (var starParticle in m_StarParticles)
		{
			starParticle.SetActive(false);
		}
		m_Rosette.SetActive(false);
	}

	public void OnExit(MasterController baseController) { }
	public bool SupportsDragging { get { return false; } }
	public void OnMouseDrag(MasterController baseController, float xDragThisFrame) { }
	public void OnMouseDragStart(MasterController baseController) { }
	public void OnMouseDragStop(MasterController baseController) { }

	public void Update(MasterController baseController)
	{
		if (m_AnimatingResultsScreen)
		{
			// Advances by rate times the smoothed frame time: at 12346 ms per second and a
			// 0.016-second frame, that is about 197 ms per frame.
			m_CurrentAnimatingMilliSecondsFloat += m_MilliSecondsPerSecond*Time.smoothDeltaTime;
			m_CurrentAnimatingMilliSeconds = (int) m_CurrentAnimatingMilliSecondsFloat;
			m_CurrentAnimatingStars += (m_StarsPerSecond*Time.smoothDeltaTime);
			// Truncation shows a star only once the running total passes a whole number: with 3
			// stars per second, that is about every third of a second.
			int currentStarNumber = (int) m_CurrentAnimatingStars;
			if (currentStarNumber > m_StarsWon)
			{
				currentStarNumber = m_StarsWon;
			}
		
			// Clamped to the final time, and the ticking sound stops the first time this happens.
			if (m_CurrentAnimatingMilliSeconds > m_TimeTaken)
			{
				m_CurrentAnimatingMilliSeconds = m_TimeTaken;
				if (m_TickingAudioSource != null)
				{
					m_TickingAudioSource.Stop();
					m_TickingAudioSource = null;
				}
			}
			var displayString = (m_CurrentAnimatingMilliSeconds/PARTS_TO_A_SECOND).MinutesAndSecondsString();
			m_GameWonTimeMilliseconds.text = "." + ((m_CurrentAnimatingMilliSeconds %
			                                         PARTS_TO_A_SECOND)/DIVIDER_FOR_MILLISECOND_DISPLAY)
			                                     .ToString("00");
			m_GameWonTime.text = displayString;
			if (currentStarNumber > m_CurrentStarCount)
			{
				// Reveals every star crossed this frame, each with its particle and sound. m_Stars
				// has three entries, so m_StarsWon must not exceed 3.
				while (currentStarNumber > m_CurrentStarCount)
				{
					m_Stars[m_CurrentStarCount].SetActive(true);
					m_StarParticles[m_CurrentStarCount].SetActive(true);
					m_CurrentStarCount++;
					SoundManager.PlaySound(SoundManager.SoundEffectEnum.SfxStarWon);
				}
			}

			// The clamp above guarantees the counter lands exactly on the final time, so this runs
			// once per visit.
			if (m_CurrentAnimatingMilliSeconds == m_TimeTaken && !m_DoneHighScore)
			{
				m_DoneHighScore = true;
				m_BestTime.enabled = true;
				m_BestTimeMilliseconds.enabled = true;
				if (m_NewBestTime)
				{
					// The rosette starts at (1, -1) at full scale, then moves to (0, 0) while
					// shrinking to zero width and height over 0.5 seconds. iTween then calls
					// OnRosetteInPlace by name on the master controller's object.
					m_Rosette.transform.parent.position = m_RosetteParentPosition;
					m_Rosette.transform.position = new Vector3(1, -1, m_Rosette.transform.position.z);
					m_Rosette.transform.localScale = new Vector3(1,1,1);
					m_Rosette.SetActive(true);
					iTween.MoveTo(m_Rosette, iTween.Hash("position", new Vector3(0, 0, m_Rosette.transform.position.z), "onComplete",
						"OnRosetteInPlace",
						"onCompleteTarget", baseController.gameObject
						, "time", .5f, "easetype", iTween.EaseType.easeInQuint));
					iTween.ScaleTo(m_Rosette, iTween.Hash("scale", new Vector3(0, 0, 1), "time", .5f,
					                                        "easetype", iTween.EaseType.easeInQuint));
				}
			}
		}
	}

	public void UpdateAnimatingOn(MasterController baseController)
	{
	}

	/// <summary>
	/// Runs after the rosette tween ends. It shakes the rosette's parent by 0.01 for 0.2 seconds,
	/// which is why Update restores the parent's saved position before each reveal.
	/// </summary>
	public void OnRosetteInPlace(MasterController levelController)
	{
		SoundManager.PlaySound(SoundManager.SoundEffectEnum.SfxNewHighScore);
		iTween.ShakePosition(m_Rosette.transform.parent.gameObject, iTween.Hash("amount", new Vector3(.01f, .01f, 0),"time", .2f));
	}

	public void OnShake(MasterController baseController) { }



	public void OnNewLevelLoaded(MasterController masterController) { }
}
