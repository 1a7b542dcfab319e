/*
 * Runs the scripted sequences of a jungle level: an entry rise through trapdoors, a boss
 * introduction, a boss ending, and a closing teleport that saves the player's stats and loads the
 * next scene. Each sequence is a coroutine that takes control from the player, drives the player's
 * Rigidbody2D and Animator directly, and then gives control back. Start must run first because it
 * caches the GlobalVariables every coroutine reads. The boss intro stores the quest object that
 * the boss ending later closes, so StartBoss has to run before EndBossCinematic. The AudioSource
 * on this object is shared: it plays the ambience, then the boss music, then the teleport sound.
 */
using System.Collections;
using Cinemachine;
using Musics;
using Sprites._Jungle._Boss;
using Sprites._Main_character.Scripts;
using UI_Elements.Loading;
using UI_Elements.Quests;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;

namespace Scenes.History._2___New_Jungle
{
    public class Level2Cinematics : MonoBehaviour {
        /// <summary>
        /// Animator parameter ids are hashed once and reused. The trapdoors use Open and Closing as
        /// triggers, and the player uses the other ids as bools or floats.
        /// </summary>
        private static readonly int Sleep = Animator.StringToHash("Sleep");
        private static readonly int Open = Animator.StringToHash("Open");
        private static readonly int IsJumping = Animator.StringToHash("IsJumping");
        private static readonly int Closing = Animator.StringToHash("Closing");
        private static readonly int Speed = Animator.StringToHash("Speed");
        private static readonly int IsDashing = Animator.StringToHash("IsDashing");
        /// <summary>
        /// Assigned in Start and dereferenced by every coroutine, so none of them can run before
        /// Start.
        /// </summary>
        private GlobalVariables _globalVariables;


        //camera related
        public CinemachineVirtualCamera virtualCamera;
        public Light2D globalLight;
        
        //sounds
        [Space(10), Header("Sounds")]
        public AudioClip ambianceSound1;
        public AudioClip teleportSound;


        //start cinematic
        [Space(10), Header("Start Cinematic")]
        public Transform playerStartPosition;
        public GameObject trapdoor1;
        public GameObject trapdoor2;
        public GameObject trapdoor3;
        public GameObject trapdoor4;

        
        //floor boss cinematic
        [Space(10), Header("Floor boss")]
        public GameObject warmupScaleBird;
        public GameObject floorBoss;
        /// <summary>
        /// The quest object returned by NewQuest in StartBossCinematic. EndBossCinematicCoroutine
        /// calls EndQuest on it, which requires it to have been assigned first.
        /// </summary>
        private GameObject _bossQuest;
        /// <summary>
        /// Both are hidden in Start and shown only after the boss intro's camera widening ends. The
        /// boss ending hides only sbire2 again.
        /// </summary>
        public GameObject sbire1;
        public GameObject sbire2;
        public AudioClip backgroundBossMusic;

        
        //second boss cinematic
        [Header("Second Boss")] public ParticleSystem teleportEffect2;

        
        // Start is called before the first frame update
        void Start() {
            // FindObjectOfType returns the first active instance found, so the scene is expected
            // to hold one GlobalVariables object.
            _globalVariables = FindObjectOfType<GlobalVariables>();
 
            _globalVariables.GetPlayerAnimator().SetBool(Sleep, false);

            // The entry cinematic plays only when the saved position is within 2 units of (883,
            // 507) on both axes. For example, a save at (884.5, 506) gives differences of 1.5 and
            // 1, so the cinematic runs, while (886, 507) gives 3 and the player is restored to the
            // saved position instead. PlayerPrefs.GetFloat returns 0 for a missing key, so with no
            // save the player is placed at the origin.
            if (Mathf.Abs(PlayerPrefs.GetFloat("PlayerX") - 883) < 2 &&
                Mathf.Abs(PlayerPrefs.GetFloat("PlayerY") - 507) < 2)
                StartCoroutine(StartCinematic());
            else {
                _globalVariables.GetPlayerGameObject().transform.position = new Vector3(PlayerPrefs.GetFloat("PlayerX"),
                    PlayerPrefs.GetFloat("PlayerY"), PlayerPrefs.GetFloat("PlayerZ"));

                // The time scale is reset only on this branch. The cinematic branch leaves it as
                // it was.
                Time.timeScale = 1;
            }
            
            // Starts the ambience clip assigned to this object's AudioSource.
            GetComponent<AudioSource>().Play();

            sbire1.SetActive(false);
            sbire2.SetActive(false);
        }

        //starting cinematic to be played each time the player enter the level
        private IEnumerator StartCinematic() {
            // The player is moved to the start point and all four control switches are turned off.
            // Gravity 0 keeps the body in place during the two-second dark wait.
            _globalVariables.GetPlayerGameObject().transform.position = playerStartPosition.position;
            _globalVariables.GetPlayerSystem().enabled = false;
            _globalVariables.GetPlayerGameObject().GetComponent<PlayerScript>().CanPlay = false;
            _globalVariables.GetPlayerMovement().isPlayerAlive = false;
            _globalVariables.GetPlayerSystem().ChangeViewCapacity(false);
            _globalVariables.GetPlayerRigidbody().gravityScale = 0;


            // The light level is saved and set to 0 for the wait. It comes back as the saved value
            // minus 0.4, so an intensity of 1.0 returns as 0.6, not the full value.
            float globalLightIntensity = globalLight.intensity;
            globalLight.intensity = 0;
            
            yield return new WaitForSeconds(2);
            
            // Each trapdoor's collider is disabled together with its Open trigger so the rising
            // player passes through instead of hitting it.
            trapdoor1.GetComponent<Animator>().SetTrigger(Open);
            trapdoor1.GetComponent<BoxCollider2D>().enabled = false;

            trapdoor2.GetComponent<Animator>().SetTrigger(Open);
            trapdoor2.GetComponent<BoxCollider2D>().enabled = false;

            trapdoor3.GetComponent<Animator>().SetTrigger(Open);
            trapdoor3.GetComponent<BoxCollider2D>().enabled = false;

            trapdoor4.GetComponent<Animator>().SetTrigger(Open);
            trapdoor4.GetComponent<BoxCollider2D>().enabled = false;

            _globalVariables.GetPlayerGameObject().GetComponent<SpriteRenderer>().enabled = true;

            globalLight.intensity = globalLightIntensity - 0.4f;
            
            // For about one second of scaled time, the velocity (0, 50) and zero gravity are
            // reapplied every frame so physics cannot slow the rise, which covers roughly 50
            // units.
            float timer = 1;
            while (timer > 0) {
                _globalVariables.GetPlayerRigidbody().velocity = new Vector2(0, 50);
                _globalVariables.GetPlayerRigidbody().gravityScale = 0;
                _globalVariables.GetPlayerAnimator().SetBool(IsJumping, true);
                timer -= Time.deltaTime;

                yield return null;
            }

            // The colliders are re-enabled once the rise ends, so the closed trapdoors become
            // solid floor under the player.
            trapdoor1.GetComponent<Animator>().SetTrigger(Closing);
            trapdoor1.GetComponent<BoxCollider2D>().enabled = true;

            trapdoor2.GetComponent<Animator>().SetTrigger(Closing);
            trapdoor2.GetComponent<BoxCollider2D>().enabled = true;

            trapdoor3.GetComponent<Animator>().SetTrigger(Closing);
            trapdoor3.GetComponent<BoxCollider2D>().enabled = true;

            trapdoor4.GetComponent<Animator>().SetTrigger(Closing);
            trapdoor4.GetComponent<BoxCollider2D>().enabled = true;
            
            _globalVariables.GetPlayerSystem().enabled = true;
            _globalVariables.GetPlayerGameObject().GetComponent<PlayerScript>().CanPlay = true;
            _globalVariables.GetPlayerMovement().isPlayerAlive = true;
            _globalVariables.GetPlayerSystem().ChangeViewCapacity(true);
            // Gravity goes back to 4, the value used once the player has control again.
            _globalVariables.GetPlayerRigidbody().gravityScale = 4;
        }


        //boss cinematic
        public void StartBoss() => StartCoroutine(StartBossCinematic());

        private IEnumerator StartBossCinematic() {
            // The warm-up object is destroyed after 0.8 seconds. The null check skips this when it
            // is unassigned or already destroyed.
            if (warmupScaleBird != null) Destroy(warmupScaleBird, 0.8f);
            
            _globalVariables.GetPlayerSystem().enabled = false;
            _globalVariables.GetPlayerGameObject().GetComponent<PlayerScript>().CanPlay = false;
            _globalVariables.GetPlayerMovement().isPlayerAlive = false;
            _globalVariables.GetPlayerSystem().ChangeViewCapacity(false);
            // The background music fades out through its own coroutine, while this object's
            // ambience stops at once.
            StartCoroutine(FindObjectOfType<BackgroundMusicScript>().FadeOutAndStop());
            GetComponent<AudioSource>().Stop();

            // The camera narrows by 0.8 per step, and each step waits at least one frame, so the
            // pace depends on frame rate. Starting from 100 it takes 13 steps and ends at 89.6.
            // The player is pushed right and down, and isPlayerAlive is set again on each step so
            // nothing else can re-enable movement.
            while (virtualCamera.m_Lens.FieldOfView > 90) {
                virtualCamera.m_Lens.FieldOfView -= 0.8f;
                _globalVariables.GetPlayerMovement().isPlayerAlive = false;
                _globalVariables.GetPlayerRigidbody().velocity = new Vector2(8, -5);
                _globalVariables.GetPlayerRigidbody().gravityScale = 10;
                _globalVariables.GetPlayerAnimator().SetFloat(Speed, 0.1f);
                
                yield return new WaitForSeconds(0.001f);
            }

            // The same forced walk continues until the player passes x = 1239, measured on the
            // transform of the player's Animator.
            while (_globalVariables.GetPlayerAnimator().transform.position.x < 1239f) {
                _globalVariables.GetPlayerMovement().isPlayerAlive = false;
                _globalVariables.GetPlayerRigidbody().velocity = new Vector2(8, -5);
                _globalVariables.GetPlayerRigidbody().gravityScale = 10;
                _globalVariables.GetPlayerAnimator().SetFloat(Speed, 0.1f);
                
                yield return new WaitForSeconds(0.001f);
            }

            // The player's run animation stops. The boss is then driven left and down for two
            // seconds before its logic is switched on.
            _globalVariables.GetPlayerAnimator().SetFloat(Speed, 0);
            float timer = 2;
            while (timer > 0) {
                floorBoss.GetComponent<Rigidbody2D>().velocity = new Vector2(-6, -5);
                timer -= Time.deltaTime;

                yield return null;
            }
            
            floorBoss.GetComponent<JungleBossIa>().HasBossStarted = true;
            
            _globalVariables.GetPlayerSystem().enabled = true;
            _globalVariables.GetPlayerGameObject().GetComponent<PlayerScript>().CanPlay = true;
            _globalVariables.GetPlayerMovement().isPlayerAlive = true;
            _globalVariables.GetPlayerSystem().ChangeViewCapacity(true);

            GetComponent<AudioSource>().clip = backgroundBossMusic;
            GetComponent<AudioSource>().Play();

            // Keeps the quest object so the boss ending can complete it.
            _bossQuest = _globalVariables.GetGameManager().NewQuest("floor boss", "defeat jungle boss", 1);

            // Waits one frame after giving back control and starting the boss music, then widens
            // the camera back.
            yield return null;
            
            while (virtualCamera.m_Lens.FieldOfView < 100) {
                virtualCamera.m_Lens.FieldOfView += 0.8f;
                yield return new WaitForSeconds(0.001f);
            }

            // The minions appear only after the camera is wide again.
            sbire1.SetActive(true);
            sbire2.SetActive(true);
        }

        public void EndBossCinematic() {
            StartCoroutine(EndBossCinematicCoroutine());
        }

        /// <summary>
        /// The volume drops 0.4 per second of scaled time, so a volume of 1 takes about 2.5 seconds
        /// to fade out. A volume already at 0 skips the loop and stops immediately.
        /// </summary>
        public IEnumerator FadeOutAndStop()
        {
            AudioSource audioSource = GetComponent<AudioSource>();
            // The volume is restored after stopping, so a later Play on this source (the
            // teleport sound) is heard.
            float volume = audioSource.volume;
            while (audioSource.volume > 0f)
            {
                audioSource.volume -= 0.4f * Time.deltaTime;
                yield return null;
            }
            audioSource.Stop();
            audioSource.volume = volume;

        }
        
        private IEnumerator EndBossCinematicCoroutine() {
            _globalVariables.GetPlayerSystem().enabled = false;
            _globalVariables.GetPlayerScript().CanPlay = false;
            _globalVariables.GetPlayerMovement().isPlayerAlive = false;
            _globalVariables.GetPlayerSystem().ChangeViewCapacity(false);
            // The fade runs alongside the camera and walk steps below; it is not waited on.
            StartCoroutine(FadeOutAndStop()); 


            // This part runs only when the player is right of x = 1241. The camera narrows by 1
            // per step, and the player is then walked left at (-10, -5) until x is back at or
            // below 1241. Otherwise the sequence goes straight to closing the quest.
            if (_globalVariables.GetPlayerGameObject().transform.position.x > 1241f) {
                while (virtualCamera.m_Lens.FieldOfView > 90) {
                    virtualCamera.m_Lens.FieldOfView--;
                    _globalVariables.GetPlayerMovement().isPlayerAlive = false;
                    _globalVariables.GetPlayerRigidbody().velocity = new Vector2(8, -5);
                    _globalVariables.GetPlayerRigidbody().gravityScale = 10;
                    _globalVariables.GetPlayerAnimator().SetFloat(Speed, 0.1f);

                    yield return new WaitForSeconds(0.001f);
                }

                while (_globalVariables.GetPlayerGameObject().transform.position.x > 1241f) {
                    _globalVariables.GetPlayerMovement().isPlayerAlive = false;
                    _globalVariables.GetPlayerRigidbody().velocity = new Vector2(-10, -5);
                    _globalVariables.GetPlayerRigidbody().gravityScale = 10;
                    _globalVariables.GetPlayerAnimator().SetFloat(Speed, 0.1f);

                    yield return new WaitForSeconds(0.001f);
                }
            }

            
            // Needs _bossQuest from StartBossCinematic, so calling this first fails on a null
            // reference.
            _bossQuest.GetComponent<QuestScript>().EndQuest();
            sbire2.SetActive(false);
            
            
            
            // Widens the camera back to at least 100 before control returns to the player.
            while (virtualCamera.m_Lens.FieldOfView < 100) {
                virtualCamera.m_Lens.FieldOfView += 0.8f;
                yield return new WaitForSeconds(0.001f);
            }

            _globalVariables.GetPlayerSystem().enabled = true;
            _globalVariables.GetPlayerScript().CanPlay = true;
            _globalVariables.GetPlayerMovement().isPlayerAlive = true;
            _globalVariables.GetPlayerSystem().ChangeViewCapacity(true);
        }

        

        //floor last cutscene
        public void StartFloorEndCinematic() {
            StartCoroutine(FloorEndCinematic());
        }

        private IEnumerator FloorEndCinematic() {
            // Only isPlayerAlive is cleared here. The velocity and animation flags are zeroed so
            // the scripted walk starts from rest.
            _globalVariables.GetPlayerMovement().isPlayerAlive = false;
            _globalVariables.GetPlayerRigidbody().velocity = Vector2.zero;
            _globalVariables.GetPlayerAnimator().SetFloat(Speed, 0);
            _globalVariables.GetPlayerAnimator().SetBool(IsJumping, false);
            _globalVariables.GetPlayerAnimator().SetBool(IsDashing, false);
            
            // Walks the player right, one frame at a time, until x reaches 1351.99.
            while (_globalVariables.GetPlayerGameObject().transform.position.x < 1351.99f) {
                _globalVariables.GetPlayerMovement().isPlayerAlive = false;
                _globalVariables.GetPlayerRigidbody().velocity = new Vector2(5, -5);
                _globalVariables.GetPlayerRigidbody().gravityScale = 10;
                _globalVariables.GetPlayerAnimator().SetFloat(Speed, 0.1f);

                yield return null;
            }
            
            // For two seconds the player is held still while the camera narrows by 0.9 every
            // frame, so the total zoom depends on frame rate.
            float timer = 2;
            while (timer > 0) {
                _globalVariables.GetPlayerRigidbody().velocity = Vector2.zero;
                _globalVariables.GetPlayerAnimator().SetFloat(Speed, 0);
                virtualCamera.m_Lens.FieldOfView -= 0.9f;
                timer -= Time.deltaTime;

                yield return null;
            }

            _globalVariables.GetPlayerRigidbody().velocity = Vector2.zero;
            _globalVariables.GetPlayerAnimator().SetFloat(Speed, 0);
            _globalVariables.GetPlayerAnimator().SetBool(IsJumping, true);
            
            // The teleport sound replaces the shared clip with looping off, so it plays once.
            teleportEffect2.Play();
            GetComponent<AudioSource>().clip = teleportSound;
            GetComponent<AudioSource>().loop = false;
            GetComponent<AudioSource>().Play();

            // A one-second rise at 70 units per second with zero gravity, reapplied every frame as
            // in the entry cinematic.
            timer = 1;
            while (timer > 0) {
                _globalVariables.GetPlayerRigidbody().velocity = new Vector2(0, 70);
                _globalVariables.GetPlayerRigidbody().gravityScale = 0;
                _globalVariables.GetPlayerAnimator().SetBool(IsJumping, true);
                timer -= Time.deltaTime;

                yield return null;
            }

            // The player's stats are written to PlayerPrefs for the next scene. Health is saved as
            // at least 50: a current health of 30 is stored as 50, and 80 stays 80.
            PlayerPrefs.SetInt("arrows", _globalVariables.GetPlayerSystem().ArrowsLeft);
            PlayerPrefs.SetInt("PlayerHealth", _globalVariables.GetPlayerSystem().WhatIsCurrentHealth() < 50 ? 50 : _globalVariables.GetPlayerSystem().WhatIsCurrentHealth());
            PlayerPrefs.SetInt("PlayerShield", _globalVariables.GetPlayerSystem().WhatIsCurrentShield());
            PlayerPrefs.SetInt("XP", _globalVariables.GetPlayerSystem().CurrentXp);
            PlayerPrefs.SetInt("maxArrows", _globalVariables.GetPlayerSystem().MaxArrows);
            PlayerPrefs.SetInt("maxHealth", _globalVariables.GetPlayerSystem().maxHealth);
            PlayerPrefs.SetInt("maxShield", _globalVariables.GetPlayerSystem().maxShield);
            PlayerPrefs.SetInt("cacDamage", _globalVariables.GetPlayerSystem().currentWeaponDamage);
            PlayerPrefs.SetInt("bowDamage", _globalVariables.GetPlayerSystem().ArrowDamage);

            // Loads the next scene by name through the LevelLoader attached to the game manager.
            _globalVariables.GetGameManager().GetComponent<LevelLoader>().LoadLevel("3 - Windy Water");
        }
    }
}
