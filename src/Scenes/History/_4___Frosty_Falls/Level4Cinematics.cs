/*
 * Runs the scripted sequences of a final level: an intro that lifts the player through trapdoors
 * on a fresh arrival, a boss intro that walks the player in and starts the boss, and an ending.
 * The ending drives the boss into a screen, pulls the player into it, rolls the credits and
 * returns to the start menu. Start chooses between the intro and restoring a saved position, while
 * StartBossCinematic_EditorOnly and LaunchCredits_EditorOnly start the later two. The ending ends
 * the quest that the boss intro creates, so it needs that intro to have run first. One AudioSource
 * here carries several clips in turn, and FadeOutAndStop gives way when another clip takes the
 * source over.
 */
using System.Collections;
using Cinemachine;
using Musics;
using Pathfinding;
using Sprites.Ennemies;
using Sprites._Frosty.Final_boss;
using UI_Elements.Loading;
using UI_Elements.Quests;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;

namespace Scenes.History._4___Frosty_Falls
{
    public class Level4Cinematics : MonoBehaviour
    {
        /// <summary>
        /// Parameter IDs are hashed once and reused below; Close refers to the parameter named
        /// Closing.
        /// </summary>
        private static readonly int Sleep = Animator.StringToHash("Sleep");
        private static readonly int Open = Animator.StringToHash("Open");
        private static readonly int IsJumping = Animator.StringToHash("IsJumping");
        private static readonly int Close = Animator.StringToHash("Closing");
        private static readonly int Speed = Animator.StringToHash("Speed");
        private static readonly int Dead = Animator.StringToHash("Dead");
        private static readonly int Break = Animator.StringToHash("Break");

        // Start cinematic vars
        [Header("Start cinematic")]
        public GameObject[] startTrapdoors;
        public Transform playerStartPosition;
        public Light2D globalLight;
        
        //Start boss cinematic vars
        [Header("Start boss cinematic")]
        public AudioClip bossMusicTheme;
        public GameObject finalBoss;
        private GameObject _bossQuest;
        
        //Start credits vars
        [Header("Credits cinematic")]
        public AudioClip tvBreakSound;
        public GameObject bossTv;
        public GameObject tfpCanvas;
        public CinemachineVirtualCamera virtualCamera;
        public AudioClip creditsMusic;
        public GameObject creditsHud;
        /// <summary>
        /// Assigned in Start and read by every sequence, so each sequence needs Start to have run
        /// first.
        /// </summary>
        private GlobalVariables _globalVariables;

        private void Start()
        {
            _globalVariables = FindObjectOfType<GlobalVariables>();
            _globalVariables.GetPlayerAnimator().SetBool(Sleep, false);
            // A missing PlayerY reads as 0 and plays the intro. A saved Y of 2300 or more instead
            // restores the saved X, Y and Z, and the time scale is reset to 1 only in that branch.
            if (PlayerPrefs.GetFloat("PlayerY") < 2300) StartCoroutine(StartCinematic());
            else
            {
                _globalVariables.GetPlayerGameObject().transform.position = new Vector3(PlayerPrefs.GetFloat("PlayerX"), PlayerPrefs.GetFloat("PlayerY"), PlayerPrefs.GetFloat("PlayerZ"));
                Time.timeScale = 1;
            }
            GetComponent<AudioSource>().Play();
        }

        private IEnumerator StartCinematic()
        {
            _globalVariables.GetPlayerGameObject().transform.position = playerStartPosition.position;
            _globalVariables.GetPlayerSystem().enabled = false;
            _globalVariables.GetPlayerScript().CanPlay = false;
            _globalVariables.GetPlayerMovement().isPlayerAlive = false;
            _globalVariables.GetPlayerSystem().ChangeViewCapacity(false);
            _globalVariables.GetPlayerRigidbody().gravityScale = 0;
            // The original intensity returns less 0.4 after the 2 s of darkness; for example, 1.0
            // becomes 0.6.
            var globalLightIntensity = globalLight.intensity;
            globalLight.intensity = 0;
            yield return new WaitForSeconds(2);
            foreach (var trapdoor in startTrapdoors)
            {
                trapdoor.GetComponent<BoxCollider2D>().enabled = false;
                trapdoor.GetComponent<Animator>().SetTrigger(Open);
            }
            _globalVariables.GetPlayerGameObject().GetComponent<SpriteRenderer>().enabled = true;
            globalLight.intensity = globalLightIntensity - 0.4f;
            // Velocity 50 and gravity 0 are reapplied every frame until Y reaches 2493. The
            // trapdoor colliders stay off meanwhile, so the player rises through them.
            while (_globalVariables.GetPlayerGameObject().transform.position.y < 2493)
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
            // Gravity 4 is the value handed back with control; the value it replaced is never
            // read.
            _globalVariables.GetPlayerRigidbody().gravityScale = 4;
        }

        public void StartBossCinematic_EditorOnly()
        {
            StartCoroutine(StartBossCinematic());
        }

        private IEnumerator StartBossCinematic()
        {
            _globalVariables.GetPlayerSystem().enabled = false;
            _globalVariables.GetPlayerScript().CanPlay = false;
            _globalVariables.GetPlayerMovement().isPlayerAlive = false;
            _globalVariables.GetPlayerSystem().ChangeViewCapacity(false);
            StartCoroutine(FindObjectOfType<BackgroundMusicScript>().FadeOutAndStop());
            // This fade and the boss theme assigned after the walk share one AudioSource. At 0.4
            // per second, a volume of 1.0 needs 2.5 s to empty. If the walk plus the 1.5 s wait
            // finish sooner, the new clip ends the fade without a Stop, and the volume is restored
            // for the theme.
            StartCoroutine(FadeOutAndStop());
            // Velocity (9, -9), gravity 15 and an animator Speed of 0.1 are reapplied each frame
            // until X reaches 1656.
            while (_globalVariables.GetPlayerGameObject().transform.position.x < 1656)
            {
                _globalVariables.GetPlayerRigidbody().velocity = new Vector2(9, -9);
                _globalVariables.GetPlayerRigidbody().gravityScale = 15;
                _globalVariables.GetPlayerAnimator().SetFloat(Speed, 0.1f);
                yield return null;
            }
            _globalVariables.GetPlayerAnimator().SetFloat(Speed, 0);
            // A quest total of 1, which LaunchCredits ends.
            _bossQuest = _globalVariables.GetGameManager().NewQuest("the end ?", "defeat final boss",1);
            yield return new WaitForSeconds(1.5f);
            _globalVariables.GetPlayerSystem().enabled = true;
            _globalVariables.GetPlayerScript().CanPlay = true;
            _globalVariables.GetPlayerMovement().isPlayerAlive = true;
            _globalVariables.GetPlayerSystem().ChangeViewCapacity(true);
            GetComponent<AudioSource>().clip = bossMusicTheme;
            GetComponent<AudioSource>().Play();
            // The boss starts fighting at the same moment the player regains control and the theme
            // begins.
            finalBoss.GetComponent<FinalBossScript>().HasBossStarted = true;
            yield return null;
        }

        public void LaunchCredits_EditorOnly()
        {
            // The fade starts before the sequence, so the current music is fading while the boss
            // moves. The break sound assigned later cuts the fade short and restores the volume.
            StartCoroutine(FadeOutAndStop());
            StartCoroutine(LaunchCredits());

        }

        private IEnumerator LaunchCredits()
        {
            // Movement and view are cut and the HUD is hidden here. PlayerSystem and CanPlay stay
            // on until after the screen breaks.
            _globalVariables.GetPlayerMovement().isPlayerAlive = false;
            _globalVariables.GetPlayerSystem().ChangeViewCapacity(false);
            _globalVariables.GetHud().gameObject.SetActive(false);
            _bossQuest.GetComponent<QuestScript>().EndQuest();
            // The boss's own script and pathfinding are switched off so only this coroutine moves
            // it from here on.
            finalBoss.GetComponent<FinalBossScript>().HasBossStarted = false;
            finalBoss.GetComponent<AIPath>().enabled = false;
            finalBoss.GetComponent<FinalBossScript>().enabled = false;
            _globalVariables.GetPlayerAnimator().SetFloat(Speed, 0);
            yield return new WaitForSeconds(1);
            // Brings the boss between x 1660 and 1671: left from beyond 1671, or right from short of
            // 1660. Velocity is scaled by deltaTime, so the speed depends on frame time.
            while (finalBoss.transform.position.x > 1671)
            {
                finalBoss.GetComponent<Rigidbody2D>().velocity = new Vector2(-140 * Time.deltaTime, 0);
                finalBoss.transform.eulerAngles = new Vector3(0, 0, 0);
                yield return null;
            }
            // This fades the BackgroundMusicScript on the GlobalVariables object, reached with
            // GetComponent rather than the scene-wide search used by the boss intro.
            StartCoroutine(_globalVariables.GetComponent<BackgroundMusicScript>().FadeOutAndStop());
            while (finalBoss.transform.position.x < 1660)
            {
                finalBoss.GetComponent<Rigidbody2D>().velocity = new Vector2(100 * Time.deltaTime, 0);
                finalBoss.transform.eulerAngles = new Vector3(0, -180, 0);
                yield return null;
            }
            yield return new WaitForSeconds(.2f);
            // The boss's Dead trigger, the screen's Break trigger, the non-looping break sound and
            // a blood effect at the screen's position all fire together.
            finalBoss.GetComponent<Animator>().SetTrigger(Dead);
            finalBoss.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
            bossTv.GetComponent<Animator>().SetTrigger(Break);
            GetComponent<AudioSource>().clip = tvBreakSound;
            GetComponent<AudioSource>().Play();
            GetComponent<AudioSource>().loop = false;
            Instantiate(finalBoss.GetComponent<EnnemySystem>().bloodEffect, bossTv.transform.position, Quaternion.identity);
            yield return new WaitForSeconds(.4f);
            _globalVariables.GetPlayerSystem().enabled = false;
            _globalVariables.GetPlayerScript().CanPlay = false;
            // For 3 s of frame time, the player moves toward the screen at 25 units per second and
            // spins 20 degrees each frame. The player also shrinks while the camera field of view
            // drops 0.1 each frame.
            var timer = 3f;
            while (timer > 0)
            {
                _globalVariables.GetPlayerGameObject().transform.position = Vector2.MoveTowards(_globalVariables.GetPlayerGameObject().transform.position, bossTv.transform.position, 25 * Time.deltaTime);
                _globalVariables.GetPlayerGameObject().transform.Rotate(0,0,20);
                // Both branches shrink the size of X whichever way the sprite faces, and both
                // lower Y by the same step. From 1.0, the X scale gets down to about 0.1 after
                // roughly 18 frames and then stops shrinking; -1.0 ends near -0.1 the same way.
                if (_globalVariables.GetPlayerGameObject().transform.localScale.x > 0.1f)
                {
                    _globalVariables.GetPlayerGameObject().transform.localScale = new Vector3(_globalVariables.GetPlayerGameObject().transform.localScale.x - 0.05f, _globalVariables.GetPlayerGameObject().transform.localScale.y - 0.05f, _globalVariables.GetPlayerGameObject().transform.localScale.z);
                }
                else if (_globalVariables.GetPlayerGameObject().transform.localScale.x < -0.1f)
                {
                    _globalVariables.GetPlayerGameObject().transform.localScale = new Vector3(_globalVariables.GetPlayerGameObject().transform.localScale.x + 0.05f, _globalVariables.GetPlayerGameObject().transform.localScale.y - 0.05f, _globalVariables.GetPlayerGameObject().transform.localScale.z);
                }
                timer -= Time.deltaTime;
                virtualCamera.m_Lens.FieldOfView -= .1f;
                yield return null;
            }
            // The player object is disabled just before the end canvas is shown.
            _globalVariables.GetPlayerGameObject().SetActive(false);
            tfpCanvas.SetActive(true);
            yield return new WaitForSeconds(3);
            GetComponent<AudioSource>().clip = creditsMusic;
            GetComponent<AudioSource>().Play();
            GetComponent<AudioSource>().loop = false;
            creditsHud.SetActive(true);
            // The launch screen reads this flag, together with hasGame, to choose between the
            // first level and the start menu.
            PlayerPrefs.SetInt("hasFinishedGame",1);
            // 97 s of credits play before the start menu loads.
            yield return new WaitForSeconds(97);
            _globalVariables.GetGameManager().GetComponent<LevelLoader>().LoadLevel("Start Menu");
        }

        /// <summary>
        /// Callers must run it with StartCoroutine. From a volume of 1.0, an uninterrupted fade
        /// lasts about 2.5 s.
        /// </summary>
        public IEnumerator FadeOutAndStop()
        {
            var audioSource = GetComponent<AudioSource>();
            // The volume is restored after stopping, so the same source can play the next clip at
            // full level. A clip put on the source during the fade ends it and is not stopped.
            var volume = audioSource.volume;
            var clip = audioSource.clip;
            while (audioSource.volume > 0 && audioSource.clip == clip)
            {
                audioSource.volume -= 0.4f * Time.deltaTime;
                yield return null;
            }
            if (audioSource.clip == clip) audioSource.Stop();
            audioSource.volume = volume;
        }
    }
}
