/*
 * Plays game audio through a fixed pool of effect sources and one looping music source. A static
 * constructor maps each SoundEffectEnum value to a loaded clip and a priority. SetupAudioSources
 * must run before anything plays, because it builds the pool and finds or creates the music
 * object. PlaySound picks an idle pooled source, or else steals the lowest-priority playing source
 * whose priority is below the new sound's. Music and effects each have an enabled flag, stored in
 * player prefs, that playback and the toggle, pause and resume helpers all read.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

namespace Assets.Scripts
{
    public static class SoundManager
    {
        /// <summary>
        /// Keys into m_Clips. Several values share one clip file: the Lamb entries load the Sheep
        /// clips, and every Touch entry loads SfxSheepHitFence.
        /// </summary>
        public enum SoundEffectEnum
        {
            MusicGame,
            MusicMainMenu,
            SfxButtonClickUp,
            SfxButtonClickDown,
            SfxFenceComplete,
            SfxFencePostPlant,
            SfxFencePostRemove,
            SfxGoalComplete,
            SfxLevelComplete,
            SfxLevelFailed,
            SfxLevelSelected,
            SfxNewHighScore,
            SfxPageLoad,
            SfxStarAllLost,
            SfxStarAlmostGone,
            SfxStarLost,
            SfxStarWon,
            SfxTick,
            SfxJump,
            SfxBounceHaystack,
            SfxGameEngineShake,
            SfxChickenBounceAnimal,
            SfxChickenBounceFence,
            SfxChickenDazed,
            SfxChickenHitFence,
            SfxChickenRun,
            SfxChickenSit,
            SfxChickenStationary,
            SfxChickenWalk,
            SfxChickenTouch,
            SfxPigBounceAnimal,
            SfxPigBounceFence,
            SfxPigHitFence,
            SfxSheepBounceAnimal,
            SfxSheepBounceFence,
            SfxSheepHitFence,
            SfxSheepTouch,
            SfxSheepWalk,
            SfxSheepRun,
            SfxSheepSit,
            SfxSheepDazed,
            SfxSheepStationary,
            SfxCowStationary,
            SfxCowWalk,
            SfxCowRun,
            SfxCowSit,
            SfxCowDazed,
            SfxCowBounceAnimal,
            SfxCowBounceFence,
            SfxCowHitFence,
            SfxCowTouch,
            SfxPigStationary,
            SfxPigWalk,
            SfxPigRun,
            SfxPigSit,
            SfxPigDazed,
            SfxPigTouch,
            SfxLambBounceAnimal,
            SfxLambBounceFence,
            SfxLambDazed,
            SfxLambHitFence,
            SfxLambRun,
            SfxLambSit,
            SfxLambStationary,
            SfxLambWalk,
            SfxLambTouch,
        }

        /// <summary>
        /// Wraps one AudioSource on its own GameObject and remembers the priority and start time of
        /// the clip last started on it, so the pool can judge which source to replace.
        /// </summary>
        public class MyAudioSource : System.IComparable<MyAudioSource>
        {
            /// <summary>
            /// Every pooled source starts at this volume; the music volumes are read by
            /// GetMusicVolume for the shared music source.
            /// </summary>
            public const float SOUND_VOLUME = 0.9f;
            public const float MUSIC_VOLUME = 0.7f;
            public const float MUSIC_VOLUME_GAME = 1.0f;

            private readonly AudioSource m_Source;
            private readonly GameObject m_GameObject;
            /// <summary>
            /// Stays 0 until the first Play. An unplayed source is never playing, so the idle check
            /// in GetNextAvailableAudioSource picks it before this value is compared.
            /// </summary>
            private int m_Priority;
            private float m_TimeStarted;
            private float m_Duration;

            /// <summary>
            /// Creates a new scene GameObject for each instance.
            /// </summary>
            public MyAudioSource(string gameObjectName = "MyAudioSource")
            {
                m_GameObject = new GameObject(gameObjectName);
                m_Source = m_GameObject.AddComponent<AudioSource>();
                m_Source.volume = SOUND_VOLUME;
            }

            public int Priority
            {
                get { return m_Priority; }
            }

            public bool IsPlaying
            {
                get { return m_Source.isPlaying; }
            }

            /// <summary>
            /// Only the sign of duration is read here: a negative value makes the clip loop, and
            /// null or any non-negative value plays it once. A null position leaves the object
            /// where the previous sound put it, which matters for 3D sounds.
            /// </summary>
            public void Play(AudioClip clip, int priority, Vector3? position = null, float? duration = null, float pitch = 1.0f)
            {
                if (duration != null && duration.Value < 0.0f)
                {
                    m_Source.loop = true;
                }
                else
                {
                    m_Source.loop = false;
                }
                if (position != null)
                {
                    m_GameObject.transform.position = position.Value;
                }
                m_Source.clip = clip;
                m_Source.pitch = pitch;
                m_Priority = priority;
				m_TimeStarted = Time.time;
                m_Source.Play();
            }

            /// <summary>
            /// Playing sources score about 20000 above idle ones, then rank by priority plus whole
            /// seconds since they started. Example: a playing priority-50 clip started 3.6 s ago
            /// gives 10000 + 50 + 3 = 10053, and an idle priority-99 source started 2 s ago gives
            /// -10000 + 99 + 2 = -9899.
            /// </summary>
            private int CompareValue()
            {
                return (IsPlaying ? 10000 : -10000) + m_Priority + (int)(Time.time - m_TimeStarted);
            }

            /// <summary>
            /// Orders idle sources before playing ones, and within each group by priority plus age,
            /// using the scores from CompareValue.
            /// </summary>
            public int CompareTo(MyAudioSource other)
            {
                return CompareValue() - other.CompareValue();
            }

            public void Pause()
            {
                m_Source.Pause();
            }

            public void Stop()
            {
                m_Source.Stop();
            }

            /// <summary>
            /// Stops playback, clears looping and drops the clip, but keeps the GameObject and
            /// AudioSource in the pool.
            /// </summary>
            public void Dispose()
            {
                Stop();
                m_Source.loop = false;
                m_Source.clip = null;
            }

            /// <summary>
            /// Restarts the current clip without touching loop, pitch, priority or start time.
            /// PlayGameSounds uses it on paused sources.
            /// </summary>
            public void Play()
            {
                m_Source.Play();
            }

            /// <summary>
            /// Always loops the track at the origin. It sets the start time but not m_Priority, so
            /// the priority from the last Play call stays.
            /// </summary>
            public void PlayMusic(MySound getSound)
            {
                m_Source.loop = true;
                m_GameObject.transform.position = new Vector3(0, 0, 0);
                m_Source.clip = getSound.AudioClip;
                m_TimeStarted = Time.time;
                m_Source.Play();
            }
        }

        /// <summary>
        /// Immutable pairing of a loaded clip with the priority PlaySound uses to decide whether it
        /// may play and which source it can take over.
        /// </summary>
        public class MySound
        {
            private readonly AudioClip m_AudioClip;
            private readonly int m_Priority;

            public MySound(AudioClip audioClip, int priority)
            {
                m_AudioClip = audioClip;
                m_Priority = priority;
            }

            public AudioClip AudioClip
            {
                get { return m_AudioClip; }
            }

            public int Priority
            {
                get { return m_Priority; }
            }
        }

		/// <summary>
		/// Caps how many effects can sound at once, since the pool holds exactly this many sources.
		/// </summary>
		private const int MAX_AUDIO_SOURCES = 4;		
		/// <summary>
		/// A higher value wins a source from a lower one. UI sounds at 200 can replace any effect,
		/// but never another UI sound of equal priority.
		/// </summary>
		private const int UI_SOUND = 200;
		private const int SECONDARY_UI_SOUND = 100;
		private const int GAME_ACTION = 99;
		private const int MUSIC_SOUND = 200;
		/// <summary>
		/// The only priority IsGameSound treats as pausable gameplay audio. GAME_ACTION sounds at
		/// 99 keep playing through PauseGameSounds.
		/// </summary>
		private const int SFX_ACTION = 50;
		/// <summary>
		/// Clips with this priority load but are dropped by PlaySound before any source is chosen.
		/// </summary>
		private const int DO_NOT_PLAY = 0;
		
        private static readonly Dictionary<SoundEffectEnum, MySound> m_Clips =
            new Dictionary<SoundEffectEnum, MySound>();
		
        /// <summary>
        /// The effect pool, filled by SetupAudioSources. While it is empty, PlaySound finds no
        /// source and returns null.
        /// </summary>
        private static readonly List<MyAudioSource> m_AudioSources = 
			new List<MyAudioSource> ();
		
        /// <summary>
        /// Sources paused by PauseGameSounds, waiting for PlaySound's counterpart PlayGameSounds to
        /// restart them.
        /// </summary>
        private static readonly List<MyAudioSource> m_PausedGameSounds = 
			new List<MyAudioSource> ();
		
        /// <summary>
        /// Kept outside the pool so that effects can never steal the music's source.
        /// </summary>
        private static AudioSource m_MusicSource;

        private static bool m_MusicEnabled;
        private static bool m_SfxEnabled;

        /// <summary>
        /// Runs once, the first time SoundManager is touched. Dictionary.Add throws on a repeated
        /// key, so each enum value may appear only once. A value with no entry makes GetSound and
        /// GetClip throw KeyNotFoundException. A missing resource or non-audio asset yields a null
        /// clip through the as cast, and no error is raised here.
        /// </summary>
        static SoundManager()
        {
            m_Clips.Clear();

            m_Clips.Add(SoundEffectEnum.MusicGame,
                        new MySound(Resources.Load("MusicGame") as AudioClip, UI_SOUND));
            m_Clips.Add(SoundEffectEnum.MusicMainMenu,
                        new MySound(Resources.Load("MusicMainMenu") as AudioClip, UI_SOUND));
            m_Clips.Add(SoundEffectEnum.SfxButtonClickUp,
                        new MySound(Resources.Load("SfxButtonClickUp") as AudioClip, UI_SOUND));
            m_Clips.Add(SoundEffectEnum.SfxButtonClickDown,
                        new MySound(Resources.Load("SfxButtonClickDown") as AudioClip, UI_SOUND));
            m_Clips.Add(SoundEffectEnum.SfxChickenBounceAnimal,
                        new MySound(Resources.Load("SfxChickenBounceAnimal") as AudioClip, SFX_ACTION));
            m_Clips.Add(SoundEffectEnum.SfxChickenBounceFence,
                        new MySound(Resources.Load("SfxChickenBounceFence") as AudioClip, SFX_ACTION));
            m_Clips.Add(SoundEffectEnum.SfxChickenHitFence,
                        new MySound(Resources.Load("SfxChickenHitFence") as AudioClip, SFX_ACTION));
            m_Clips.Add(SoundEffectEnum.SfxCowBounceAnimal,
                        new MySound(Resources.Load("SfxCowBounceAnimal") as AudioClip, SFX_ACTION));
            m_Clips.Add(SoundEffectEnum.SfxCowBounceFence,
                        new MySound(Resources.Load("SfxCowBounceFence") as AudioClip, SFX_ACTION));
            m_Clips.Add(SoundEffectEnum.SfxCowHitFence,
                        new MySound(Resources.Load("SfxCowHitFence") as AudioClip, SFX_ACTION));
            m_Clips.Add(SoundEffectEnum.SfxFenceComplete,
                        new MySound(Resources.Load("SfxFenceComplete") as AudioClip, GAME_ACTION));
            m_Clips.Add(SoundEffectEnum.SfxFencePostPlant,
                        new MySound(Resources.Load("SfxFencePostPlant") as AudioClip, SFX_ACTION));
            m_Clips.Add(SoundEffectEnum.SfxGoalComplete,
                        new MySound(Resources.Load("SfxGoalComplete") as AudioClip, GAME_ACTION));
            m_Clips.Add(SoundEffectEnum.SfxLevelComplete,
                        new MySound(Resources.Load("SfxLevelComplete") as AudioClip, GAME_ACTION));
            m_Clips.Add(SoundEffectEnum.SfxLevelFailed,
                        new MySound(Resources.Load("SfxLevelFailed") as AudioClip, GAME_ACTION));
            m_Clips.Add(SoundEffectEnum.SfxLevelSelected,
                        new MySound(Resources.Load("SfxLevelSelected") as AudioClip, UI_SOUND));
            m_Clips.Add(SoundEffectEnum.SfxNewHighScore,
                        new MySound(Resources.Load("SfxNewHighScore") as AudioClip, UI_SOUND));
            m_Clips.Add(SoundEffectEnum.SfxPageLoad,
                        new MySound(Resources.Load("SfxPageLoad") as AudioClip, UI_SOUND));
            m_Clips.Add(SoundEffectEnum.SfxPigBounceAnimal,
                        new MySound(Resources.Load("SfxPigBounceAnimal") as AudioClip, SFX_ACTION));
            m_Clips.Add(SoundEffectEnum.SfxPigBounceFence,
                        new MySound(Resources.Load("SfxPigBounceFence") as AudioClip, SFX_ACTION));
            m_Clips.Add(SoundEffectEnum.SfxPigHitFence,
                        new MySound(Resources.Load("SfxPigHitFence") as AudioClip, SFX_ACTION));
            m_Clips.Add(SoundEffectEnum.SfxSheepBounceAnimal,
                        new MySound(Resources.Load("SfxSheepBounceAnimal") as AudioClip, SFX_ACTION));
            m_Clips.Add(SoundEffectEnum.SfxSheepBounceFence,
                        new MySound(Resources.Load("SfxSheepBounceFence") as AudioClip, SFX_ACTION));
            m_Clips.Add(SoundEffectEnum.SfxSheepHitFence,
                        new MySound(Resources.Load("SfxSheepHitFence") as AudioClip, SFX_ACTION));
            m_Clips.Add(SoundEffectEnum.SfxStarAllLost,
                        new MySound(Resources.Load("SfxStarAllLost") as AudioClip, UI_SOUND));
            m_Clips.Add(SoundEffectEnum.SfxStarAlmostGone,
                        new MySound(Resources.Load("SfxStarAlmostGone") as AudioClip, UI_SOUND));
            m_Clips.Add(SoundEffectEnum.SfxStarLost,
                        new MySound(Resources.Load("SfxStarLost") as AudioClip, UI_SOUND));
            m_Clips.Add(SoundEffectEnum.SfxStarWon,
                        new MySound(Resources.Load("SfxStarWon") as AudioClip, UI_SOUND));
            m_Clips.Add(SoundEffectEnum.SfxFencePostRemove,
                        new MySound(Resources.Load("SfxFencePostRemove") as AudioClip, SFX_ACTION));
            // This entry loads a resource whose name differs from the enum value.
            m_Clips.Add(SoundEffectEnum.SfxBounceHaystack,
                        new MySound(Resources.Load("SfxTyreHit") as AudioClip, SFX_ACTION));
            m_Clips.Add(SoundEffectEnum.SfxTick,
                        new MySound(Resources.Load("SfxTick") as AudioClip, UI_SOUND));
            // Shares the SfxGoalComplete clip but at SFX_ACTION priority, so it is paused with the
            // other gameplay sounds while the goal sound is not.
            m_Clips.Add(SoundEffectEnum.SfxGameEngineShake,
                        new MySound(Resources.Load("SfxGoalComplete") as AudioClip, SFX_ACTION));	
            m_Clips.Add(SoundEffectEnum.SfxJump,
                        new MySound(Resources.Load("SfxJump") as AudioClip, SFX_ACTION));	
            // All movement and idle state clips from here down to the Lamb Dazed entry use
            // DO_NOT_PLAY, so requesting them plays nothing.
            m_Clips.Add(SoundEffectEnum.SfxChickenDazed,
                        new MySound(Resources.Load("SfxChickenDazed") as AudioClip, DO_NOT_PLAY));	
            m_Clips.Add(SoundEffectEnum.SfxChickenRun,
                        new MySound(Resources.Load("SfxChickenRun") as AudioClip, DO_NOT_PLAY));	
            m_Clips.Add(SoundEffectEnum.SfxChickenSit,
                        new MySound(Resources.Load("SfxChickenSit") as AudioClip, DO_NOT_PLAY));	
            m_Clips.Add(SoundEffectEnum.SfxChickenStationary,
                        new MySound(Resources.Load("SfxChickenStationary") as AudioClip, DO_NOT_PLAY));	
            m_Clips.Add(SoundEffectEnum.SfxChickenWalk,
                        new MySound(Resources.Load("SfxChickenWalk") as AudioClip, DO_NOT_PLAY));	
            m_Clips.Add(SoundEffectEnum.SfxCowWalk,
                        new MySound(Resources.Load("SfxCowWalk") as AudioClip, DO_NOT_PLAY));	
            m_Clips.Add(SoundEffectEnum.SfxCowRun,
                        new MySound(Resources.Load("SfxCowRun") as AudioClip, DO_NOT_PLAY));	
            m_Clips.Add(SoundEffectEnum.SfxCowSit,
                        new MySound(Resources.Load("SfxCowSit") as AudioClip, DO_NOT_PLAY));	
            m_Clips.Add(SoundEffectEnum.SfxCowDazed,
                        new MySound(Resources.Load("SfxCowDazed") as AudioClip, DO_NOT_PLAY));	
            m_Clips.Add(SoundEffectEnum.SfxCowStationary,
                        new MySound(Resources.Load("SfxCowStationary") as AudioClip, DO_NOT_PLAY));	
            m_Clips.Add(SoundEffectEnum.SfxPigStationary,
                        new MySound(Resources.Load("SfxPigStationary") as AudioClip, DO_NOT_PLAY));	
            m_Clips.Add(SoundEffectEnum.SfxPigWalk,
                        new MySound(Resources.Load("SfxPigWalk") as AudioClip, DO_NOT_PLAY));	
            m_Clips.Add(SoundEffectEnum.SfxPigRun,
                        new MySound(Resources.Load("SfxPigRun") as AudioClip, DO_NOT_PLAY));	
            m_Clips.Add(SoundEffectEnum.SfxPigSit,
                        new MySound(Resources.Load("SfxPigSit") as AudioClip, DO_NOT_PLAY));	
            m_Clips.Add(SoundEffectEnum.SfxPigDazed,
                        new MySound(Resources.Load("SfxPigDazed") as AudioClip, DO_NOT_PLAY));	
            m_Clips.Add(SoundEffectEnum.SfxSheepStationary,
                        new MySound(Resources.Load("SfxSheepStationary") as AudioClip, DO_NOT_PLAY));	
            m_Clips.Add(SoundEffectEnum.SfxSheepWalk,
                        new MySound(Resources.Load("SfxSheepWalk") as AudioClip, DO_NOT_PLAY));	
            m_Clips.Add(SoundEffectEnum.SfxSheepRun,
                        new MySound(Resources.Load("SfxSheepRun") as AudioClip, DO_NOT_PLAY));	
            m_Clips.Add(SoundEffectEnum.SfxSheepSit,
                        new MySound(Resources.Load("SfxSheepSit") as AudioClip, DO_NOT_PLAY));	
            m_Clips.Add(SoundEffectEnum.SfxSheepDazed,
                        new MySound(Resources.Load("SfxSheepDazed") as AudioClip, DO_NOT_PLAY));	
            m_Clips.Add(SoundEffectEnum.SfxLambStationary,
                        new MySound(Resources.Load("SfxSheepStationary") as AudioClip, DO_NOT_PLAY));	
            m_Clips.Add(SoundEffectEnum.SfxLambWalk,
                        new MySound(Resources.Load("SfxSheepWalk") as AudioClip, DO_NOT_PLAY));	
            m_Clips.Add(SoundEffectEnum.SfxLambRun,
                        new MySound(Resources.Load("SfxSheepRun") as AudioClip, DO_NOT_PLAY));	
            m_Clips.Add(SoundEffectEnum.SfxLambSit,
                        new MySound(Resources.Load("SfxSheepSit") as AudioClip, DO_NOT_PLAY));	
            m_Clips.Add(SoundEffectEnum.SfxLambDazed,
                        new MySound(Resources.Load("SfxSheepDazed") as AudioClip, DO_NOT_PLAY));	
            m_Clips.Add(SoundEffectEnum.SfxLambBounceAnimal,
                        new MySound(Resources.Load("SfxSheepBounceAnimal") as AudioClip, SFX_ACTION));	
            m_Clips.Add(SoundEffectEnum.SfxLambBounceFence,
                        new MySound(Resources.Load("SfxSheepBounceFence") as AudioClip, SFX_ACTION));	
            m_Clips.Add(SoundEffectEnum.SfxLambHitFence,
                        new MySound(Resources.Load("SfxSheepHitFence") as AudioClip, SFX_ACTION));
            m_Clips.Add(SoundEffectEnum.SfxLambTouch,
                        new MySound(Resources.Load("SfxSheepHitFence") as AudioClip, SFX_ACTION));
            m_Clips.Add(SoundEffectEnum.SfxCowTouch,
                        new MySound(Resources.Load("SfxSheepHitFence") as AudioClip, SFX_ACTION));
            m_Clips.Add(SoundEffectEnum.SfxChickenTouch,
                        new MySound(Resources.Load("SfxSheepHitFence") as AudioClip, SFX_ACTION));
            m_Clips.Add(SoundEffectEnum.SfxPigTouch,
                        new MySound(Resources.Load("SfxSheepHitFence") as AudioClip, SFX_ACTION));
            m_Clips.Add(SoundEffectEnum.SfxSheepTouch,
                        new MySound(Resources.Load("SfxSheepHitFence") as AudioClip, SFX_ACTION));
        }

        /// <summary>
        /// Reads both enabled flags, defaulting to 1 (on) when no pref is stored, then rebuilds the
        /// pool with four fresh sources and clears any pending paused sounds.
        /// </summary>
        public static void SetupAudioSources()
        {
            m_MusicEnabled = PlayerPrefConstants.GetIntOrDefault(PlayerPrefConstants.MUSIC_ENABLED, 1) == 1;
            m_SfxEnabled = PlayerPrefConstants.GetIntOrDefault(PlayerPrefConstants.SFX_ENABLED, 1) == 1;

            m_AudioSources.Clear();
            m_PausedGameSounds.Clear();

            for (var i = 0; i < MAX_AUDIO_SOURCES; i++)
            {
                m_AudioSources.Add(new MyAudioSource("MyAudioSource"));
            }

			// Looks the music object up by name first. Because the created one survives scene
			// loads, later calls reuse it and keep the track playing across scenes.
			var go = GameObject.Find("MusicObject");
			if(go == null)
			{
				go = new GameObject ("MusicObject");
				GameObject.DontDestroyOnLoad(go);
				go.transform.position = new Vector3(0, 0, 0);
				
				var src = go.AddComponent<AudioSource>();
				src.loop = true;
			}
			
			// When an existing MusicObject is found, its AudioSource is used as configured; loop
			// is set only on a freshly created one.
			m_MusicSource = go.audio;
		}

		/// <summary>
		/// Throws KeyNotFoundException for a value missing from m_Clips.
		/// </summary>
		private static MySound GetSound(SoundEffectEnum sound)
		{
			return m_Clips[sound];
		}

		/// <summary>
		/// Returns null when every source is busy and none has a priority strictly below the
		/// request. Example: playing sources at 50, 50, 99 and 200 with a 99 request give the first
		/// 50. A 50 request against the same set gets null because no priority is below 50.
		/// </summary>
		private static MyAudioSource GetNextAvailableAudioSource(int priority)
		{
			// look for an unused audio source
			foreach(var a in m_AudioSources)
			{
				if(!a.IsPlaying) 
					return a;
			}

			// find audio source with lowest priority that's still less than required priority
			MyAudioSource best = null;
			var minPriority = int.MaxValue;
			foreach(var a in m_AudioSources) 
			{
				// The strict comparisons keep equal priorities from replacing each other, and on a
				// tie the earliest source in the list wins.
				if(a.Priority < priority && a.Priority < minPriority)
				{
					minPriority = a.Priority;
					best = a;
				}
			}
			
			return best;
		}

		/// <summary>
		/// Returns null when effects are disabled, when the clip's priority is DO_NOT_PLAY, or when
		/// no source can be taken. Otherwise it returns the source used, through which a looping
		/// sound started with a negative duration can later be stopped.
		/// </summary>
		public static MyAudioSource PlaySound(SoundEffectEnum sound, 
			Vector3? position = null, float? duration = null, float pitch = 1.0f)
		{
			// Checked before GetSound, so disabled effects skip the dictionary lookup entirely.
			if(!m_SfxEnabled)
				return null;

			var newSound = GetSound(sound);
			if(newSound.Priority == DO_NOT_PLAY)
				return null; // we don't want to play this

			var source = GetNextAvailableAudioSource(newSound.Priority);
			if(source == null)
				return null;

			source.Play(newSound.AudioClip, newSound.Priority, position, duration, pitch);
			return source;
        }

        /// <summary>
        /// Runs the fade as a coroutine on the given controller, so it needs an active
        /// MonoBehaviour and ends up pausing the shared music source.
        /// </summary>
        public static void FadeOutMusic(MasterController controller)
        {
            FadeOutMusic(m_MusicSource, controller);
        }

        static void FadeOutMusic(AudioSource source, MasterController controller)
        {
				controller.StartCoroutine(FadeAudio(source, 0.2f)); 
        }
		
		/// <summary>
		/// Each pass advances i by (1/timer)·deltaTime and then waits that same number of seconds.
		/// With timer 0.2 the step is 5, so at a 1/60 s frame i grows by about 0.083 each pass.
		/// Mathf.Lerp clamps i, and the closing lines force silence and pause. The volume stays at
		/// zero afterwards until PlayMusic sets it again.
		/// </summary>
		static IEnumerator FadeAudio(AudioSource source, float timer)
		{
			var originalVolume = source.volume;
			var i = 0.0f;
			var step = 1.0f / timer;
			while(i<=1.0f)
			{
				i += step * Time.deltaTime;
				source.volume = Mathf.Lerp(originalVolume, 0.0f, i);
				yield return new WaitForSeconds(step * Time.deltaTime);
			}
			source.volume = 0.0f;
			source.Pause();
		}

        /// <summary>
        /// Exposes a raw clip for callers that play it themselves; it throws for a value missing
        /// from m_Clips.
        /// </summary>
        public static AudioClip GetClip(SoundEffectEnum soundEffectEnum)
        {
            return m_Clips[soundEffectEnum].AudioClip;
        }

		/// <summary>
		/// Calls Play on each source listed by PauseGameSounds and then empties the list, so a
		/// second call does nothing.
		/// </summary>
		public static void PlayGameSounds()
		{
			foreach(var s in m_PausedGameSounds)
			{
				s.Play();
			}
			
			m_PausedGameSounds.Clear();
		}

		/// <summary>
		/// Matches only SFX_ACTION. Identification is by the priority stored on the source, not by
		/// which clip it holds.
		/// </summary>
		private static bool IsGameSound(int priority)
		{
			return priority == SFX_ACTION;
		}

		/// <summary>
		/// Only sources that are playing at SFX_ACTION priority are paused. Once paused they report
		/// not playing, so calling this twice does not list the same source twice.
		/// </summary>
		public static void PauseGameSounds()
		{
			foreach(var s in m_AudioSources)
			{
				if(s.IsPlaying && IsGameSound(s.Priority))
				{
					s.Pause();
					m_PausedGameSounds.Add(s);
				}
			}
		}
		
		/// <summary>
		/// Applies the new state at once, then persists it under the same pref key
		/// SetupAudioSources reads.
		/// </summary>
		public static void ToggleMusic()
		{
			m_MusicEnabled = !m_MusicEnabled;
			SetMusicState();
			PlayerPrefConstants.SetInt(PlayerPrefConstants.MUSIC_ENABLED, m_MusicEnabled?1:0);
		}

		/// <summary>
		/// Pauses rather than stops when disabled, so the clip and position stay on the source for
		/// the next Play.
		/// </summary>
		public static void SetMusicState()
		{
			if(m_MusicEnabled)
			{
				m_MusicSource.Play();
			}
			else
			{
				m_MusicSource.Pause();
			}
		}
		
		/// <summary>
		/// Persists the flag after applying it. Turning effects back on does not resume anything,
		/// because SetSfxState acts only on disable.
		/// </summary>
		public static void ToggleSfx()
		{
			m_SfxEnabled = !m_SfxEnabled;
			SetSfxState();
			PlayerPrefConstants.SetInt(PlayerPrefConstants.SFX_ENABLED, m_SfxEnabled?1:0);
		}
		
		/// <summary>
		/// When disabled, pauses every pooled source, UI sounds included, and does not add them to
		/// m_PausedGameSounds, so PlayGameSounds will not restart them.
		/// </summary>
		public static void SetSfxState()
		{
			if(!m_SfxEnabled)
			{
				foreach(var a in m_AudioSources)
				{
					a.Pause();
				}
			}
		}
		
		public static bool MusicEnabled
		{
			get { return m_MusicEnabled; }
		}
		
		public static bool SfxEnabled 
		{
			get { return m_SfxEnabled; }
		}

		/// <summary>
		/// Example: MusicGame gives 1.0, and any other value, including non-music effects, gives
		/// 0.7.
		/// </summary>
		public static float GetMusicVolume(SoundEffectEnum musicTrack)
		{
			return musicTrack == SoundEffectEnum.MusicGame ? MyAudioSource.MUSIC_VOLUME_GAME : MyAudioSource.MUSIC_VOLUME;
		}

		/// <summary>
		/// Re-requesting the track that is already playing only updates its volume and does not
		/// restart it. A different track, or a stopped or paused source, is swapped in and started.
		/// When music is disabled the clip is still loaded and then paused, so a later
		/// SetMusicState plays the right track.
		/// </summary>
		public static void PlayMusic(SoundEffectEnum musicTrack, MasterController controller)
		{
			var clip = GetSound(musicTrack).AudioClip;
			// Set before the check so that an unchanged, still-playing track also gets the volume
			// for its enum value, which undoes a fade's zero.
			m_MusicSource.volume = GetMusicVolume(musicTrack);
			if(m_MusicSource.clip != clip || !m_MusicSource.isPlaying)
			{
				m_MusicSource.clip = clip;
				m_MusicSource.volume = GetMusicVolume(musicTrack);
				m_MusicSource.Play();
			}
			
			if(!m_MusicEnabled)
			{
				m_MusicSource.Pause();
			}
		}
		
		public static void StopMusic()
		{
			m_MusicSource.Stop();
		}

        /// <summary>
        /// Hands back the previous flag so it can be restored later. Stop, unlike Pause, resets the
        /// playback position.
        /// </summary>
        public static void StopAndDisableMusic(out bool oldMusicState)
        {
            oldMusicState = m_MusicEnabled;
			m_MusicEnabled = false;
			m_MusicSource.Stop();
        }

        /// <summary>
        /// Restores only the flag; nothing plays again until SetMusicState or PlayMusic is called.
        /// </summary>
        public static void ResetMusicState(bool oldMusicState)
        {
            m_MusicEnabled = oldMusicState;
        }
    }
}
