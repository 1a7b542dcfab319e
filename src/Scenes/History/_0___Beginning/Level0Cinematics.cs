/*
 * Runs the first level's scripted sequences as coroutines: the opening cinematic, the approach
 * into the first boss arena, and the exit teleport that saves the player's stats to PlayerPrefs
 * and loads "1 - Dusty Desert". Start either restores a saved position, when "hasGame" is nonzero,
 * or begins the opening sequence at slowed time. Each sequence takes control by holding
 * isPlayerAlive false and driving the player's rigidbody and animator directly, then restores
 * control and gravity at the end. FirstBossCinematic creates the boss quest and stores it in
 * _bossQuest, so KillBoss must only be called after that sequence has started.
 */
using System.Collections;
using Cinemachine;
using Sprites._Main_character.Scripts;
using Sprites.Ennemies.Running_Blade;
using UI_Elements;
using UI_Elements.Loading;
using UI_Elements.Quests;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.Experimental.Rendering.Universal;

namespace Scenes.History._0___Beginning
{
    public class Level0Cinematics : MonoBehaviour
    {
        /// <summary>
        /// Animator parameter hashes are computed once, so the per-frame SetBool, SetFloat and
        /// SetTrigger calls below do not rehash strings.
        /// </summary>
        private static readonly int Speed = Animator.StringToHash("Speed");
        private static readonly int IsDashing = Animator.StringToHash("IsDashing");
        private static readonly int IsJumping = Animator.StringToHash("IsJumping");
        private static readonly int Open = Animator.StringToHash("Open");
        private static readonly int Sleep = Animator.StringToHash("Sleep");
        private static readonly int Show = Animator.StringToHash("Show");

        public CinemachineVirtualCamera virtualCamera;
        public Camera playerCamera;
        public Camera cmCamera1;

        public Animator cmCamera1Target;

        /// <summary>
        /// These objects are deactivated during the opening cinematic and are not reactivated
        /// anywhere in this class.
        /// </summary>
        public GameObject[] xpParticles;

        /// <summary>
        /// beginCinematicScreen is shown while the animator on imageCinematicScreen plays;
        /// FirstObjective waits for that animation's first pass before hiding the screen.
        /// </summary>
        public GameObject beginCinematicScreen;
        public GameObject imageCinematicScreen;

        [Space(10)]
        [Header("Sounds")]
        public AudioClip ambianceSound1;
        
        
        [FormerlySerializedAs("_teleportSound")] 
        public AudioClip teleportSound;
        [Header("First Boss")]
        public GameObject firstBoss;
        
        /// <summary>
        /// When the boss sequence reaches the arena, each plate gets the Open trigger and has its
        /// BoxCollider2D disabled.
        /// </summary>
        public GameObject pressurePlate1;
        public GameObject pressurePlate2;
        public GameObject pressurePlate3;

        /// <summary>
        /// Both minions are hidden in Start and activated only when the boss fight starts in
        /// FirstBossCinematic.
        /// </summary>
        public GameObject robitSbire1;
        public GameObject harpieSbire1;
        public AudioClip backgroundBossMusic;
        public Light2D globalLight;

        public ParticleSystem teleportEffect;
        /// <summary>
        /// Set by FirstBossCinematic and read by KillBoss; it stays null until the boss sequence
        /// has run.
        /// </summary>
        private GameObject _bossQuest;
        private        GlobalVariables   _globalVariables;
        private        LevelLoader       _levelLoader;
        
        
        private void Start()
        {
            // The LevelLoader must be on this same GameObject, because FirstBossEndCinematic uses
            // it to load the next scene.
            _levelLoader = GetComponent<LevelLoader>();
            _globalVariables = FindObjectOfType<GlobalVariables>();
            
            robitSbire1.SetActive(false);
            harpieSbire1.SetActive(false);
            
            // A nonzero "hasGame" restores the saved position. PlayerPrefs.GetFloat returns 0 for
            // a missing key, so missing coordinates put the player at the origin.
            if (PlayerPrefs.GetInt("hasGame", 0) != 0)
            {
                _globalVariables.GetPlayerGameObject().transform.position = new Vector3(
                    PlayerPrefs.GetFloat("PlayerX"), 
                    PlayerPrefs.GetFloat("PlayerY"), 
                    PlayerPrefs.GetFloat("PlayerZ")
                );
                playerCamera.enabled = true;
                cmCamera1.gameObject.SetActive(false);
                // The time scale is reset here because only the fresh-game branch slows time down.
                Time.timeScale = 1f;
                _globalVariables.GetPlayerAnimator().SetBool(Sleep, false);

                GetComponent<AudioSource>().Play();
            }
            else
            {
                
                // At 0.2, physics, scaled-time animators and WaitForSeconds run at one fifth speed
                // until FirstObjective raises the scale to 0.8.
                Time.timeScale = 0.2f;
                StartCoroutine(FirstObjective());
            }
        }

        private IEnumerator FirstObjective()
        {
            // The music fade coroutine is started and the same AudioSource is paused at once.
            // PlayMusic is called later, once the intro screen is done.
            StartCoroutine(_globalVariables.GetComponent<Musics.BackgroundMusicScript>().FadeOutAndStop());
            _globalVariables.GetComponent<AudioSource>().Pause();

            GetComponent<AudioSource>().Stop();


            // An animator speed of 0 freezes the camera target's animation while the intro screen
            // plays. Speed 1 resumes it afterwards.
            cmCamera1Target.speed = 0;
            beginCinematicScreen.SetActive(true);
            // normalizedTime reaches 1 when layer 0's current state completes its first loop. The
            // loop polls once per frame until then.
            while (imageCinematicScreen.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).normalizedTime < 1)
            {
                yield return null;
            }

            cmCamera1Target.speed = 1;
            beginCinematicScreen.SetActive(false);
            
            playerCamera.enabled = false;
            cmCamera1.enabled = true;
            
           _globalVariables.GetComponent<Musics.BackgroundMusicScript>().PlayMusic();
            GetComponent<AudioSource>().Play();

            // Début du tuto
            _globalVariables.GetHud().overviewObject.gameObject.SetActive(false);
            _globalVariables.GetHud().levelText.gameObject.SetActive(false);
            _globalVariables.GetHud().healthbar.GetComponent<Animator>().SetBool(Show, false);
            // Player control stays off from here until the last line of this coroutine.
            _globalVariables.GetPlayerMovement().isPlayerAlive = false;
            foreach (var xpParticle in xpParticles)
            {
                xpParticle.SetActive(false);
            }
            
            // At a time scale of 0.8, the next 5-second wait lasts 5 / 0.8 = 6.25 real seconds.
            Time.timeScale = 0.8f;
            
            yield return new WaitForSeconds(5f);

            // isPlayerAlive is set false again on every frame, so it is still false when the
            // camera target's animation ends, even if something sets it true meanwhile.
            while (cmCamera1Target.GetCurrentAnimatorStateInfo(0).normalizedTime < 1)
            {
                _globalVariables.GetPlayerMovement().isPlayerAlive = false;
                yield return null;
            }
            
            _globalVariables.GetPlayerAnimator().SetBool(Sleep, false);
            
            playerCamera.enabled = true;
            cmCamera1.enabled = false;

            _globalVariables.GetHud().xpSlider.gameObject.SetActive(false);
            _globalVariables.GetHud().healthbar.GetComponent<Animator>().SetBool(Show, false);
            // This waits for the player's current animator state to finish once Sleep has been
            // cleared, before the first dialog line appears.
            while (_globalVariables.GetPlayerAnimator().GetCurrentAnimatorStateInfo(0).normalizedTime < 1)
            {
                yield return null;
            }
            
            _globalVariables.GetGameManager().ShowNewDialog(_globalVariables.GetPlayerGameObject().transform, "What's that place ?", Color.white, 8);

            // This wait is still at the 0.8 scale, so it lasts 8.75 real seconds.
            yield return new WaitForSeconds(7f);
            
            // Earlier only the Camera component was switched; this also disables the
            // CinemachineVirtualCamera on the same object.
            cmCamera1.GetComponent<CinemachineVirtualCamera>().enabled = false;
            Time.timeScale = 1f;
            
            _globalVariables.ShowTip_EditorOnly("move");
            yield return new WaitForSeconds(3f);
            
            // Control returns 3 seconds after the tip, now at normal time scale.
            _globalVariables.GetPlayerMovement().isPlayerAlive = true;
        }
        
        /// <summary>
        /// The volume drops by 0.4 per second of scaled time, so a volume of 1 reaches 0 after
        /// about 2.5 seconds. The source is left at volume 0, so any later Play needs its volume
        /// set again first, as FirstBossCinematic does.
        /// </summary>
        public IEnumerator FadeOutAndStop()
        {
            AudioSource audioSource = GetComponent<AudioSource>();
            while (audioSource.volume > 0)
            {
                audioSource.volume -= 0.4f * Time.deltaTime;
                yield return null;
            }

            audioSource.Stop();
        }
        
        public void StartFirstBossCinematic()
        {
            StartCoroutine(FirstBossCinematic());
        }

        /// <summary>
        /// The player is frozen, both music sources fade in parallel, and the player is walked
        /// right to x = 985. The plates then open, the minions and boss start, and boss music
        /// plays.
        /// </summary>
        private IEnumerator FirstBossCinematic()
        {
            _globalVariables.GetPlayerMovement().isPlayerAlive = false;
            _globalVariables.GetPlayerRigidbody().velocity = Vector2.zero;
            _globalVariables.GetPlayerAnimator().SetFloat(Speed, 0);
            
            StartCoroutine(FindObjectOfType<Musics.BackgroundMusicScript>().FadeOutAndStop());
            StartCoroutine(FadeOutAndStop());
            
            yield return new WaitForSeconds(0.3f);
            
            // Velocity, gravity and the walk animation are set again on every frame until x
            // reaches 985, so physics and the player scripts cannot take over mid-walk.
            while (_globalVariables.GetPlayerGameObject().transform.position.x < 985)
            {
                _globalVariables.GetPlayerMovement().isPlayerAlive = false;
                _globalVariables.GetPlayerRigidbody().velocity = new Vector2(15f, -1f);
                _globalVariables.GetPlayerRigidbody().gravityScale = 70f;
                _globalVariables.GetPlayerAnimator().SetFloat(Speed, 0.1f);
                yield return null;
            }
            
            _globalVariables.GetPlayerRigidbody().velocity = Vector2.zero;
            _globalVariables.GetPlayerAnimator().SetFloat(Speed, 0);

            
            pressurePlate1.GetComponent<Animator>().SetTrigger(Open);
            pressurePlate1.GetComponent<BoxCollider2D>().enabled = false;
            pressurePlate2.GetComponent<Animator>().SetTrigger(Open);
            pressurePlate2.GetComponent<BoxCollider2D>().enabled = false;
            pressurePlate3.GetComponent<Animator>().SetTrigger(Open);
            pressurePlate3.GetComponent<BoxCollider2D>().enabled = false;

            yield return new WaitForSeconds(0.5f);
            
            // Shows a purple "!" over the boss using the damage-text display.
            _globalVariables.GetGameManager().ShowNewTextDamage(firstBoss.transform, "!", new Color32(131, 0, 255, 255), 16, false);
            
            _globalVariables.GetPlayerMovement().isPlayerAlive = true;
            // A gravity scale of 4 is the value every sequence here restores after overriding
            // gravity.
            _globalVariables.GetPlayerRigidbody().gravityScale = 4f;
            
            robitSbire1.SetActive(true);
            harpieSbire1.SetActive(true);
            
            // The volume is set before Play because FadeOutAndStop lowers this source's volume
            // toward 0.
            GetComponent<AudioSource>().volume = 0.2f;
            GetComponent<AudioSource>().clip = backgroundBossMusic;
            GetComponent<AudioSource>().Play();
            firstBoss.GetComponent<RunningBladeIa>().StartBoss();
            // NewQuest returns the quest's GameObject; it is kept so KillBoss can call EndQuest on
            // its QuestScript.
            _bossQuest = _globalVariables.GetGameManager().NewQuest("floor boss", "kill running blade", 1);
        }

        
        /// <summary>
        /// Fades out the boss music and ends the boss quest. If StartFirstBossCinematic has not run
        /// yet, _bossQuest is null here.
        /// </summary>
        public void KillBoss()
        {
            StartCoroutine(FadeOutAndStop());
            _bossQuest.GetComponent<QuestScript>().EndQuest();
        }


        
        public void StartFirstBossEndCinematic()
        {
            StartCoroutine(FirstBossEndCinematic());
        }

        /// <summary>
        /// The player is walked to x = 1041.66 and held still for one second, then lifted upward
        /// while the teleport effect and sound play. Next the player's stats are written to
        /// PlayerPrefs and the next level loads.
        /// </summary>
        private IEnumerator FirstBossEndCinematic()
        {

            _globalVariables.GetPlayerMovement().isPlayerAlive = false;
            _globalVariables.GetPlayerRigidbody().velocity = Vector2.zero;
            _globalVariables.GetPlayerAnimator().SetFloat(Speed, 0);
            _globalVariables.GetPlayerAnimator().SetBool(IsJumping, false);
            _globalVariables.GetPlayerAnimator().SetBool(IsDashing, false);

            while (_globalVariables.GetPlayerGameObject().transform.position.x < 1041.66f)
            {
                _globalVariables.GetPlayerMovement().isPlayerAlive = false;
                _globalVariables.GetPlayerRigidbody().velocity = new Vector2(5f, -5f);
                _globalVariables.GetPlayerRigidbody().gravityScale = 10f;
                _globalVariables.GetPlayerAnimator().SetFloat(Speed, 0.1f);
                yield return null;
            }
            
            // For one second of scaled time, velocity and walk speed are zeroed on every frame, so
            // the player stands still at the teleport point.
            float timer = 1.0f;
            while (timer > 0)
            {
                _globalVariables.GetPlayerRigidbody().velocity = Vector2.zero;
                _globalVariables.GetPlayerAnimator().SetFloat(Speed, 0);
                timer -= Time.deltaTime;
                yield return null;
            }
            _globalVariables.GetPlayerRigidbody().velocity = Vector2.zero;
            _globalVariables.GetPlayerAnimator().SetFloat(Speed, 0);
            _globalVariables.GetPlayerAnimator().SetBool(IsJumping, true);
            teleportEffect.Play();
            _globalVariables.GetPlayerGameObject().GetComponent<AudioSource>().clip = teleportSound;
            _globalVariables.GetPlayerGameObject().GetComponent<AudioSource>().Play();
            // For 2.1 seconds, the player rises at 70 units per second with gravity 0. In the last
            // 1.5 seconds the player system is disabled and the global light dims by 0.05 per
            // frame; in the last 0.5 seconds the sprite is hidden. At 60 fps, a light intensity of
            // 1 reaches 0 after about 20 frames, or one third of a second.
            timer = 2.1f;
            
            while (timer > 0)
            {
                _globalVariables.GetPlayerRigidbody().velocity = new Vector2(0f, 70f);
                _globalVariables.GetPlayerRigidbody().gravityScale = 0f;
                _globalVariables.GetPlayerAnimator().SetBool(IsJumping, true);
                timer -= Time.deltaTime;
                
                if (timer < 0.5f)
                {
                    _globalVariables.GetPlayerGameObject().GetComponent<SpriteRenderer>().enabled = false;
                }

                if (timer < 1.5f)
                {
                    _globalVariables.GetPlayerSystem().enabled = false;
                    if (globalLight.intensity > 0)
                    {
                        globalLight.intensity -= 0.05f;
                    }
                }
                yield return null;
            }

            
            // These values carry the player's state into the next scene. Health is saved with a
            // floor of 50: a current health of 30 is stored as 50, while 80 stays 80.
            PlayerPrefs.SetInt("arrows", _globalVariables.GetPlayerSystem().ArrowsLeft);
            PlayerPrefs.SetInt("PlayerHealth", _globalVariables.GetPlayerSystem().WhatIsCurrentHealth() < 50 ? 50 : _globalVariables.GetPlayerSystem().WhatIsCurrentHealth());
            PlayerPrefs.SetInt("PlayerShield", _globalVariables.GetPlayerSystem().WhatIsCurrentShield());
            PlayerPrefs.SetInt("XP", _globalVariables.GetPlayerSystem().CurrentXp);
            PlayerPrefs.SetInt("maxArrows", _globalVariables.GetPlayerSystem().MaxArrows);
            PlayerPrefs.SetInt("maxHealth", _globalVariables.GetPlayerSystem().maxHealth);
            PlayerPrefs.SetInt("maxShield", _globalVariables.GetPlayerSystem().maxShield);
            PlayerPrefs.SetInt("cacDamage", _globalVariables.GetPlayerSystem().currentWeaponDamage);
            PlayerPrefs.SetInt("bowDamage", _globalVariables.GetPlayerSystem().ArrowDamage);
            _levelLoader.LoadLevel("1 - Dusty Desert");
        }
    }
}
