/*
 * Runs the second level's scripted sequences as coroutines: arrival through the trapdoors, the
 * approach to the giant worm boss, and two post-boss sequences. The second post-boss sequence
 * teleports the player out, saves stats to PlayerPrefs and loads "2 - New Jungle". Start plays the
 * arrival only when the saved position is within 2 units of (931, -144) on each axis; otherwise it
 * puts the player at the saved position and starts this object's music. Quest objects from the
 * boss and miniboss starts are kept in fields, so each Kill method needs its matching start to
 * have run. Every sequence turns control off through isPlayerAlive, the player system and view
 * capacity, then turns it back on with gravity 4.
 */
using System.Collections;
using Cinemachine;
using Sprites._Main_character.Scripts;
using Sprites.Ennemies.Giant_Worm;
using UI_Elements;
using UI_Elements.Loading;
using UI_Elements.Quests;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;
using Random = UnityEngine.Random;

namespace Scenes.History._1___Dusty_Desert
{

    public class Level1Cinematics : MonoBehaviour
    {
        /// <summary>
        /// These are Animator parameter hashes; Close holds the hash of the "Closing" trigger.
        /// </summary>
        private static readonly int Sleep = Animator.StringToHash("Sleep");
        private static readonly int Close = Animator.StringToHash("Closing");
        private static readonly int IsJumping = Animator.StringToHash("IsJumping");
        private static readonly int Open = Animator.StringToHash("Open");
        private static readonly int Speed = Animator.StringToHash("Speed");
        private static readonly int IsDashing = Animator.StringToHash("IsDashing");
        
        private GlobalVariables _globalVariables;
        public CinemachineVirtualCamera virtualCamera;
        public Light2D globalLight;

        [Header("Sounds")]
        public AudioClip teleportSound;
        
        
        
        
        /// <summary>
        /// The four trapdoors open, lose their colliders while the player is lifted through them,
        /// then close with colliders back on.
        /// </summary>
        [Header("Start Cinematic")] [Space(10)]
        public GameObject trapdoor1;
        public GameObject trapdoor2;
        public GameObject trapdoor3;
        public GameObject trapdoor4;
        /// <summary>
        /// The arrival cinematic teleports the player here before the lift begins.
        /// </summary>
        public Transform secondFloorStart;
        private GameObject _bossQuest;
        private GameObject _minibossQuest;
        
        
        [Header("Second Floor Boss")] [Space(10)] public GameObject firstBoss;
        public AudioClip backgroundBossMusic;
        
        
        /// <summary>
        /// This effect plays when SecondBossEndCinematic2 teleports the player out.
        /// </summary>
        [Header("Second Boss")] public ParticleSystem teleportEffect2; 
       


        private void Start()
        {
            _globalVariables = GameObject.FindObjectOfType<GlobalVariables>();
            _globalVariables.GetPlayerAnimator().SetBool(Sleep, false);
            
            // Worked example: a saved position of (931.5, -143) differs by 0.5 and 1, both under
            // 2, so the arrival plays. If PlayerX is missing it reads 0, which is 931 away, so the
            // else branch runs and the player is placed at the origin.
            if (Mathf.Abs(PlayerPrefs.GetFloat("PlayerX") - 931) < 2 && Mathf.Abs(PlayerPrefs.GetFloat("PlayerY") - -144) < 2)
            {
                StartCoroutine(StartCinematic());
            }
            else
            {
                _globalVariables.GetPlayerGameObject().transform.position = new Vector3(
                    PlayerPrefs.GetFloat("PlayerX"), 
                    PlayerPrefs.GetFloat("PlayerY"), 
                    PlayerPrefs.GetFloat("PlayerZ")
                );
                // Resets the time scale, so a value left over from an earlier scene does not carry
                // into this one.
                Time.timeScale = 1f;

                GetComponent<AudioSource>().Play();
            }
        }

        private IEnumerator StartCinematic()
        {
            // The player system, input, movement and view capacity are all turned off before the
            // player is moved to secondFloorStart. The lines at the end turn these same four back
            // on.
            _globalVariables.GetPlayerSystem().enabled = false;
            _globalVariables.GetPlayerGameObject().GetComponent<PlayerScript>().CanPlay = false;
            _globalVariables.GetPlayerMovement().isPlayerAlive = false;
            _globalVariables.GetPlayerSystem().ChangeViewCapacity(false);
            _globalVariables.GetPlayerGameObject().transform.position = secondFloorStart.position;
            
            yield return new WaitForSeconds(1.5f);
            
            trapdoor1.GetComponent<Animator>().SetTrigger(Open);
            trapdoor1.GetComponent<BoxCollider2D>().enabled = false;
            trapdoor2.GetComponent<Animator>().SetTrigger(Open);
            trapdoor2.GetComponent<BoxCollider2D>().enabled = false;
            trapdoor3.GetComponent<Animator>().SetTrigger(Open);
            trapdoor3.GetComponent<BoxCollider2D>().enabled = false;
            trapdoor4.GetComponent<Animator>().SetTrigger(Open);
            trapdoor4.GetComponent<BoxCollider2D>().enabled = false;

            yield return new WaitForSeconds(0.2f);
            
            // For 1.2 seconds, the player is pushed up at 50 units per second with gravity 0. That
            // is about 60 units of rise at normal time scale if nothing blocks it.
            var timer = 1.2f;
            while (timer > 0)
            {
                _globalVariables.GetPlayerRigidbody().velocity = new Vector2(0f, 50f);
                _globalVariables.GetPlayerRigidbody().gravityScale = 0f;
                _globalVariables.GetPlayerAnimator().SetBool(IsJumping, true);
                timer -= Time.deltaTime;
                yield return null;
            }

            trapdoor1.GetComponent<Animator>().SetTrigger(Close);
            trapdoor1.GetComponent<BoxCollider2D>().enabled = true;
            trapdoor2.GetComponent<Animator>().SetTrigger(Close);
            trapdoor2.GetComponent<BoxCollider2D>().enabled = true;
            trapdoor3.GetComponent<Animator>().SetTrigger(Close);
            trapdoor3.GetComponent<BoxCollider2D>().enabled = true;
            trapdoor4.GetComponent<Animator>().SetTrigger(Close);
            trapdoor4.GetComponent<BoxCollider2D>().enabled = true;
            
            
            _globalVariables.GetPlayerSystem().enabled = true;
            _globalVariables.GetPlayerGameObject().GetComponent<PlayerScript>().CanPlay = true;
            _globalVariables.GetPlayerMovement().isPlayerAlive = true;
            _globalVariables.GetPlayerSystem().ChangeViewCapacity(true);
            // The lift loop set gravity to 0, so normal gravity is restored along with control.
            _globalVariables.GetPlayerRigidbody().gravityScale = 4f;
        }

        
        // first boss activation
        public void StartSecondBossCinematic()
        {
            StartCoroutine(SecondBossCinematic());
        }

        /// <summary>
        /// The player is frozen and the music stopped, then walked right to x = 1008. The camera
        /// widens to a 120 field of view, the worm boss starts, and 1.5 seconds later control and
        /// boss music return.
        /// </summary>
        private IEnumerator SecondBossCinematic()
        {
            
            _globalVariables.GetPlayerSystem().ChangeViewCapacity(false);
            _globalVariables.GetPlayerMovement().isPlayerAlive = false;
            _globalVariables.GetPlayerRigidbody().velocity = Vector2.zero;
            _globalVariables.GetPlayerAnimator().SetFloat(Speed, 0);
            _globalVariables.GetPlayerAnimator().SetBool(IsJumping, false);
            _globalVariables.GetPlayerAnimator().SetBool(IsDashing, false);
            
            // The background music fades gradually, while this object's own source stops at once.
            StartCoroutine(FindObjectOfType<Musics.BackgroundMusicScript>().FadeOutAndStop());
            GetComponent<AudioSource>().Stop();

            // Velocity, gravity and walk animation are set again on every frame until x reaches
            // 1008.
            while (_globalVariables.GetPlayerGameObject().transform.position.x < 1008)
            {
                _globalVariables.GetPlayerMovement().isPlayerAlive = false;
                _globalVariables.GetPlayerRigidbody().velocity = new Vector2(9f, -5f);
                _globalVariables.GetPlayerRigidbody().gravityScale = 10f;
                _globalVariables.GetPlayerAnimator().SetFloat(Speed, 0.1f);
                yield return null;
            }
            
            _globalVariables.GetPlayerAnimator().SetFloat(Speed, 0);

            
            // The field of view grows by 0.8 per step. A 0.001-second wait resumes on the next
            // frame, so this is about one step per frame: from 60 it would take 75 steps to reach
            // 120.
            while (virtualCamera.m_Lens.FieldOfView < 120)
            {
                virtualCamera.m_Lens.FieldOfView = virtualCamera.m_Lens.FieldOfView + 0.8f;
                yield return new WaitForSeconds(0.001f);
            }
            
            // The boss is started before control returns, and there is a 1.5-second wait in
            // between.
            firstBoss.GetComponent<GiantWormIa>().StartBoss();
            yield return new WaitForSeconds(1.5f);
            
            _globalVariables.GetPlayerSystem().enabled = true;
            _globalVariables.GetPlayerScript().CanPlay = true;
            _globalVariables.GetPlayerMovement().isPlayerAlive = true;
            _globalVariables.GetPlayerSystem().ChangeViewCapacity(true);
            _globalVariables.GetPlayerRigidbody().gravityScale = 4f;

            // The boss clip replaces this source's level music, at volume 0.3.
            GetComponent<AudioSource>().clip = backgroundBossMusic;
            GetComponent<AudioSource>().volume = 0.3f;
            GetComponent<AudioSource>().Play();
            // The quest GameObject is kept so KillBoss can end it.
            _bossQuest = _globalVariables.GetGameManager().NewQuest("floor boss", "kill giant worm", 1);
        }


        /// <summary>
        /// Creates the miniboss quest. KillMiniboss reads _minibossQuest, so it needs this call
        /// first.
        /// </summary>
        public void StartMiniboss()
        {
            _minibossQuest = _globalVariables.GetGameManager().NewQuest("local quest", "eliminate running blade", 1);
        }
        
        public void KillMiniboss()
        {
            _minibossQuest.GetComponent<QuestScript>().EndQuest();
        }


        /// <summary>
        /// Stops the boss music at once, with no fade, and ends the quest. _bossQuest is only set
        /// once SecondBossCinematic has reached its last line.
        /// </summary>
        public void KillBoss()
        {
            GetComponent<AudioSource>().Stop();
            _bossQuest.GetComponent<QuestScript>().EndQuest();
        }


        
        //first boss defeat
        public void StartSecondBossEndCinematic1()
        {
            StartCoroutine(SecondBossEndCinematic1());
        }

        /// <summary>
        /// The player is frozen, the camera widened to 120, and the player walked to x = 1103.
        /// After a 2-second pause, control and normal gravity return.
        /// </summary>
        private IEnumerator SecondBossEndCinematic1()
        {
            _globalVariables.GetPlayerSystem().ChangeViewCapacity(false);
            _globalVariables.GetPlayerMovement().isPlayerAlive = false;
            _globalVariables.GetPlayerRigidbody().velocity = Vector2.zero;
            _globalVariables.GetPlayerAnimator().SetFloat(Speed, 0);
            _globalVariables.GetPlayerAnimator().SetBool(IsJumping, false);
            _globalVariables.GetPlayerAnimator().SetBool(IsDashing, false);

            
            
            // If SecondBossCinematic already left the field of view at 120 or more, this loop does
            // not run.
            while (virtualCamera.m_Lens.FieldOfView < 120)
            {
                virtualCamera.m_Lens.FieldOfView = virtualCamera.m_Lens.FieldOfView + 0.8f;
                yield return new WaitForSeconds(0.001f);
            }
            

            while (_globalVariables.GetPlayerGameObject().transform.position.x < 1103)
            {
                _globalVariables.GetPlayerMovement().isPlayerAlive = false;
                _globalVariables.GetPlayerRigidbody().velocity = new Vector2(8f, -5f);
                _globalVariables.GetPlayerRigidbody().gravityScale = 10f;
                _globalVariables.GetPlayerAnimator().SetFloat(Speed, 0.1f);
                yield return null;
            }
            
            // Zeroing velocity here stops the forced walk, which had pushed the player down and to
            // the right.
            _globalVariables.GetPlayerRigidbody().velocity = Vector2.zero;
            _globalVariables.GetPlayerAnimator().SetFloat(Speed, 0);
            yield return new WaitForSeconds(2f);
            
           
            
            
            _globalVariables.GetPlayerSystem().enabled = true;
            _globalVariables.GetPlayerGameObject().GetComponent<PlayerScript>().CanPlay = true;
            _globalVariables.GetPlayerMovement().isPlayerAlive = true;
            _globalVariables.GetPlayerSystem().ChangeViewCapacity(true);
            _globalVariables.GetPlayerRigidbody().gravityScale = 4f;
      
        }
        
        // first boss defeat
        public void StartSecondBossEndCinematic2()
        {
            StartCoroutine(SecondBossEndCinematic2());
        }

        /// <summary>
        /// The player is walked to x = 1118.07 and held for one second while the camera narrows.
        /// The player then rises through the teleport, the camera settles near 100, stats are
        /// saved, and the next level loads.
        /// </summary>
        private IEnumerator SecondBossEndCinematic2()
        {

            _globalVariables.GetPlayerMovement().isPlayerAlive = false;
            _globalVariables.GetPlayerRigidbody().velocity = Vector2.zero;
            _globalVariables.GetPlayerAnimator().SetFloat(Speed, 0);
            _globalVariables.GetPlayerAnimator().SetBool(IsJumping, false);
            _globalVariables.GetPlayerAnimator().SetBool(IsDashing, false);
            
            while (_globalVariables.GetPlayerGameObject().transform.position.x < 1118.07f)
            {
                _globalVariables.GetPlayerMovement().isPlayerAlive = false;
                _globalVariables.GetPlayerRigidbody().velocity = new Vector2(5f, -5f);
                _globalVariables.GetPlayerRigidbody().gravityScale = 10f;
                _globalVariables.GetPlayerAnimator().SetFloat(Speed, 0.1f);
                yield return null;
            }
            
            var timer = 1.0f;
            while (timer > 0)
            {
                _globalVariables.GetPlayerRigidbody().velocity = Vector2.zero;
                _globalVariables.GetPlayerAnimator().SetFloat(Speed, 0);
                // The 0.9 step is per frame, not per second, so the total zoom depends on frame
                // rate: about 54 degrees at 60 fps over this one second.
                virtualCamera.m_Lens.FieldOfView -= 0.9f;
                timer -= Time.deltaTime;
                yield return null;
            }
            _globalVariables.GetPlayerRigidbody().velocity = Vector2.zero;
            _globalVariables.GetPlayerAnimator().SetFloat(Speed, 0);
            _globalVariables.GetPlayerAnimator().SetBool(IsJumping, true);
            teleportEffect2.Play();
            // The teleport clip replaces whatever this source was playing; loop is cleared so it
            // plays once.
            GetComponent<AudioSource>().clip = teleportSound;
            GetComponent<AudioSource>().loop = false;
            GetComponent<AudioSource>().Play();
            // For 2 seconds, the player rises at 70 units per second. In the last 1.5 seconds each
            // Light2D under the player dims by 0.05 per frame, the player system is disabled, and
            // the global light drops straight to 0.
            timer = 2f;
            while(timer > 0) 
            {
                _globalVariables.GetPlayerRigidbody().velocity = new Vector2(0f, 70f);
                _globalVariables.GetPlayerRigidbody().gravityScale = 0f;
                _globalVariables.GetPlayerAnimator().SetBool(IsJumping, true);
                timer -= Time.deltaTime;
                if (timer < 1.5f)
                {
                    foreach (var light2D in _globalVariables.GetPlayerGameObject().GetComponentsInChildren<Light2D>())
                    {
                        if(light2D.intensity > 0)
                        {
                            light2D.intensity -= 0.05f;
                        }
                    }
                    _globalVariables.GetPlayerSystem().enabled = false;
                    if (globalLight.intensity > 0)
                    {
                        globalLight.intensity = 0;
                    }
                }
                yield return null;

            }
            // These two loops bring the field of view to just at or above 100. For example, from
            // 110.3 the first loop steps down to 99.9, then the second steps up once to 100.7.
            while (virtualCamera.m_Lens.FieldOfView > 100)
            {
                virtualCamera.m_Lens.FieldOfView = virtualCamera.m_Lens.FieldOfView - 0.8f;
                yield return new WaitForSeconds(0.001f);
            }
            while (virtualCamera.m_Lens.FieldOfView < 100)
            {
                virtualCamera.m_Lens.FieldOfView = virtualCamera.m_Lens.FieldOfView + 0.8f;
                yield return new WaitForSeconds(0.001f);
            }
            

            // Same stat save as the first level. Health is stored with a floor of 50, so 30 is
            // saved as 50.
            PlayerPrefs.SetInt("arrows", _globalVariables.GetPlayerSystem().ArrowsLeft);
            PlayerPrefs.SetInt("PlayerHealth", _globalVariables.GetPlayerSystem().WhatIsCurrentHealth() < 50 ? 50 : _globalVariables.GetPlayerSystem().WhatIsCurrentHealth());
            PlayerPrefs.SetInt("PlayerShield", _globalVariables.GetPlayerSystem().WhatIsCurrentShield());
            PlayerPrefs.SetInt("XP", _globalVariables.GetPlayerSystem().CurrentXp);
            PlayerPrefs.SetInt("maxArrows", _globalVariables.GetPlayerSystem().MaxArrows);
            PlayerPrefs.SetInt("maxHealth", _globalVariables.GetPlayerSystem().maxHealth);
            PlayerPrefs.SetInt("maxShield", _globalVariables.GetPlayerSystem().maxShield);
            PlayerPrefs.SetInt("cacDamage", _globalVariables.GetPlayerSystem().currentWeaponDamage);
            PlayerPrefs.SetInt("bowDamage", _globalVariables.GetPlayerSystem().ArrowDamage);
            // The LevelLoader here comes from the GameManager's object, not from this GameObject.
            _globalVariables.GetGameManager().GetComponent<LevelLoader>().LoadLevel("2 - New Jungle");
        }
    }
}
