/*
 * Drives three scripted sequences of a level around one shared player: an intro that lifts the
 * player through trapdoors on a fresh arrival, a boss intro that walks the player in and wakes the
 * boss, and a boss outro that saves the player's stats and loads the next level. Start chooses
 * between the intro and restoring a saved position, while StartBoss and EndBoss are the public
 * entry points for the boss sequences. Each sequence takes control away through the same four
 * player flags and later hands it back in the same order. One AudioSource on this object carries
 * both the level music and the boss music.
 */
using System.Collections;
using Cinemachine;
using Musics;
using Sprites._Water.Boss;
using UI_Elements.Loading;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;

namespace Scenes.History._3___Windy_Water
{
    public class Level3Cinematics : MonoBehaviour
    {
        /// <summary>
        /// Animator parameter IDs are hashed once and reused by every SetBool, SetTrigger and
        /// SetFloat call below; Close refers to the parameter named Closing.
        /// </summary>
        private static readonly int Sleep = Animator.StringToHash("Sleep");
        private static readonly int Open = Animator.StringToHash("Open");
        private static readonly int Close = Animator.StringToHash("Closing");
        private static readonly int IsJumping = Animator.StringToHash("IsJumping");
        private static readonly int Speed = Animator.StringToHash("Speed");
        private static readonly int Angry = Animator.StringToHash("Angry");
        private static readonly int Thrown = Animator.StringToHash("Thrown");

        [Header("General")]
        public CinemachineVirtualCamera virtualCamera;
        public Light2D globalLight;
        
        [Header("Start cinematic")]
        public GameObject[] startTrapdoors;
        public Transform playerStartPosition;
        
        [Header("Boss")]
        public GameObject waterBoss;
        public AudioClip bossAmbianceMusic;
        
        /// <summary>
        /// Assigned in Start and read by every sequence, so each sequence needs Start to have run
        /// first.
        /// </summary>
        private GlobalVariables _globalVariables;
        /// <summary>
        /// Set only in StartBossCinematic and ended in EndBossCinematic, so EndBoss requires the
        /// boss intro to have reached quest creation first.
        /// </summary>
        private GameObject _bossQuest;

        private void Start()
        {
            _globalVariables = FindObjectOfType<GlobalVariables>();
            _globalVariables.GetPlayerAnimator().SetBool(Sleep, false);
            // PlayerPrefs.GetFloat returns 0 for a missing key, so a first arrival with no saved
            // position plays the intro. A saved Y of 1600 or more, for example 1850, skips the
            // intro and puts the player back at the saved X, Y and Z. The time scale is reset to 1
            // only in that branch.
            if (PlayerPrefs.GetFloat("PlayerY") < 1600) StartCoroutine(StartCinematic());
            else
            {
                _globalVariables.GetPlayerGameObject().transform.position = new Vector3(PlayerPrefs.GetFloat("PlayerX"), PlayerPrefs.GetFloat("PlayerY"), PlayerPrefs.GetFloat("PlayerZ"));
                Time.timeScale = 1;
            }
            GetComponent<AudioSource>().Play();
        }

        /// <summary>
        /// Holds the player at the start point in darkness for 2 s, then opens the trapdoors and
        /// pushes the player upward until Y reaches 2000, and finally closes the trapdoors and
        /// restores control.
        /// </summary>
        private IEnumerator StartCinematic()
        {
            _globalVariables.GetPlayerGameObject().transform.position = playerStartPosition.position;
            _globalVariables.GetPlayerSystem().enabled = false;
            _globalVariables.GetPlayerScript().CanPlay = false;
            _globalVariables.GetPlayerMovement().isPlayerAlive = false;
            _globalVariables.GetPlayerSystem().ChangeViewCapacity(false);
            _globalVariables.GetPlayerRigidbody().gravityScale = 0;
            // The scene's intensity is kept so it can be brought back less 0.4; for example, 1.0
            // becomes 0.6 once the trapdoors open.
            var globalLightIntensity = globalLight.intensity;
            globalLight.intensity = 0;
            yield return new WaitForSeconds(2);
            foreach (var trapdoor in startTrapdoors)
            {
                // The colliders are switched off so the rising player passes through the
                // trapdoors. They are switched back on at the same moment the Closing trigger is
                // set.
                trapdoor.GetComponent<BoxCollider2D>().enabled = false;
                trapdoor.GetComponent<Animator>().SetTrigger(Open);
            }
            _globalVariables.GetPlayerGameObject().GetComponent<SpriteRenderer>().enabled = true;
            globalLight.intensity = globalLightIntensity - 0.4f;
            // Velocity and gravity are reapplied every frame, so anything that changes them
            // between frames is overridden. At 50 units per second, a climb from a Y of 1900 would
            // take about 2 s.
            while (_globalVariables.GetPlayerGameObject().transform.position.y < 2000)
            {
                _globalVariables.GetPlayerRigidbody().velocity = new Vector2(0f, 50f);
                _globalVariables.GetPlayerRigidbody().gravityScale = 0;
                _globalVariables.GetPlayerAnimator().SetBool(IsJumping, true);
                yield return null;
            }
            foreach (var trapdoor in startTrapdoors)
            {
                trapdoor.GetComponent<BoxCollider2D>().enabled = true;
                trapdoor.GetComponent<Animator>().SetTrigger(Close);
            }
            _globalVariables.GetPlayerSystem().enabled = true;
            _globalVariables.GetPlayerScript().CanPlay = true;
            _globalVariables.GetPlayerMovement().isPlayerAlive = true;
            _globalVariables.GetPlayerSystem().ChangeViewCapacity(true);
            _globalVariables.GetPlayerRigidbody().gravityScale = 4;
        }

        public void StartBoss()
        {
            StartCoroutine(StartBossCinematic());
        }
        
        /// <summary>
        /// Takes control away, fades the background music and walks the player right until X
        /// reaches 1379. It then angers the boss, opens the boss quest and switches this object's
        /// AudioSource to the boss clip.
        /// </summary>
        private IEnumerator StartBossCinematic()
        {
            _globalVariables.GetPlayerSystem().enabled = false;
            _globalVariables.GetPlayerScript().CanPlay = false;
            _globalVariables.GetPlayerMovement().isPlayerAlive = false;
            _globalVariables.GetPlayerSystem().ChangeViewCapacity(false);
            StartCoroutine(FindObjectOfType<BackgroundMusicScript>().FadeOutAndStop());
            GetComponent<AudioSource>().Stop();
            while (_globalVariables.GetPlayerGameObject().transform.position.x < 1379)
            {
                // A rightward velocity of 8, gravity 10 and an animator Speed of 0.1 are forced
                // each frame, so other scripts cannot cut the walk short.
                _globalVariables.GetPlayerRigidbody().velocity = new Vector2(8, -10);
                _globalVariables.GetPlayerRigidbody().gravityScale = 10;
                _globalVariables.GetPlayerAnimator().SetFloat(Speed, 0.1f);
                yield return null;
            }
            _globalVariables.GetPlayerAnimator().SetFloat(Speed, 0);
            waterBoss.GetComponent<Animator>().SetBool(Angry, true);
            _bossQuest = _globalVariables.GetGameManager().NewQuest("floor boss", "defeat water boss",1);
            GetComponent<AudioSource>().clip = bossAmbianceMusic;
            GetComponent<AudioSource>().Play();
            yield return new WaitForSeconds(1.5f);
            // Control returns 1.5 s after the boss turns angry. The boss only starts fighting 1.2
            // s later, once Angry is cleared.
            _globalVariables.GetPlayerSystem().enabled = true;
            _globalVariables.GetPlayerScript().CanPlay = true;
            _globalVariables.GetPlayerMovement().isPlayerAlive = true;
            _globalVariables.GetPlayerSystem().ChangeViewCapacity(true);
            yield return new WaitForSeconds(1.2f);
            waterBoss.GetComponent<Animator>().SetBool(Angry, false);
            waterBoss.GetComponent<WaterBossScript>().HasBossStarted = true;
            yield return null;
        }

        public void EndBoss()
        {
            StartCoroutine(EndBossCinematic());
        }

        /// <summary>
        /// Lowers the volume by 0.4 per second of frame time, so a volume of 1.0 reaches zero after
        /// about 2.5 s, and then stops the source. Callers must run it with StartCoroutine.
        /// </summary>
        public IEnumerator FadeOutAndStop()
        {
            var audioSource = GetComponent<AudioSource>();
            while (audioSource.volume > 0)
            {
                audioSource.volume -= 0.4f * Time.deltaTime;
                yield return null;
            }
            audioSource.Stop();
        }

        private IEnumerator EndBossCinematic()
        {
            _bossQuest.GetComponent<UI_Elements.Quests.QuestScript>().EndQuest();
            waterBoss.GetComponent<Animator>().SetBool(Angry, true);
            _globalVariables.GetPlayerSystem().enabled = false;
            _globalVariables.GetPlayerScript().CanPlay = false;
            _globalVariables.GetPlayerMovement().isPlayerAlive = false;
            _globalVariables.GetPlayerSystem().ChangeViewCapacity(false);
            _globalVariables.GetPlayerAnimator().SetFloat(Speed, 0);
            // The fade runs alongside the camera zoom below, and both begin as soon as control is
            // taken.
            StartCoroutine(FadeOutAndStop());
            yield return new WaitForSeconds(.3f);
            // WaitForSeconds(.001f) resumes no sooner than the next frame, so the field of view
            // drops about 0.8 per frame. From a field of view of 110, it takes 13 steps to reach
            // 99.6 and leave the loop.
            while (virtualCamera.m_Lens.FieldOfView > 100)
            {
                virtualCamera.m_Lens.FieldOfView -= .8f;
                yield return new WaitForSeconds(.001f);
            }
            yield return new WaitForSeconds(.3f);
            StartCoroutine(waterBoss.GetComponent<WaterBossScript>().smallTentacle.GetComponent<SmallTentacleScript>().Attack(true));
            //Saving latest player datas
            PlayerPrefs.SetInt("arrows", _globalVariables.GetPlayerSystem().ArrowsLeft);
            // Health is saved with a floor of 50: a current health of 30 is stored as 50, while 80
            // stays 80.
            PlayerPrefs.SetInt("PlayerHealth",
                _globalVariables.GetPlayerSystem().WhatIsCurrentHealth() < 50
                    ? 50
                    : _globalVariables.GetPlayerSystem().WhatIsCurrentHealth());
            PlayerPrefs.SetInt("PlayerShield", _globalVariables.GetPlayerSystem().WhatIsCurrentShield());
            PlayerPrefs.SetInt("XP", _globalVariables.GetPlayerSystem().CurrentXp);
            PlayerPrefs.SetInt("maxArrows", _globalVariables.GetPlayerSystem().MaxArrows);
            PlayerPrefs.SetInt("maxHealth", _globalVariables.GetPlayerSystem().maxHealth);
            PlayerPrefs.SetInt("maxShield", _globalVariables.GetPlayerSystem().maxShield);
            PlayerPrefs.SetInt("cacDamage", _globalVariables.GetPlayerSystem().currentWeaponDamage);
            PlayerPrefs.SetInt("bowDamage", _globalVariables.GetPlayerSystem().ArrowDamage);
            yield return new WaitForSeconds(2.8f);
            _globalVariables.CameraShake(2);
            // For 2.5 s of frame time, the player is pushed upward at 70 with gravity off and the
            // Thrown animation set. The next level loads once the timer runs out.
            var timer = 2.5f;
            while (timer > 0)
            {
                _globalVariables.GetPlayerRigidbody().velocity = new Vector2(0, 70);
                _globalVariables.GetPlayerRigidbody().gravityScale = 0;
                _globalVariables.GetPlayerAnimator().SetBool(Thrown, true);
                timer -= Time.deltaTime;
                yield return null;
            }
            _globalVariables.GetGameManager().GetComponent<LevelLoader>().LoadLevel("4 - Frosty Falls");
        }
    }
}
