/*
 * Drives the player HUD: the health and shield bars, a low-health alarm, short messages, tips and
 * interaction hints. Callers use the Hurt and Update methods after player values change in the
 * PlayerSystem reached through GlobalVariables. Each of these starts a coroutine that steps a
 * slider toward the current value, then calls UpdateLife. UpdateLife shows or hides the shield
 * bar, starts the alarm at 20 health or less, or ends the game at zero. _isLowLifeRunning keeps
 * LowLife to one run at a time, and _messageCooldown lets through one message every two seconds.
 */
using System.Collections;
using Rewired;
using Sprites._Main_character.Scripts;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

namespace UI_Elements.HUD
{
    public class HudScript : MonoBehaviour
    {
        /// <summary>
        /// Animator parameter hashes are computed once, so triggers are set without hashing the
        /// name on every call.
        /// </summary>
        private static readonly int Hurt = Animator.StringToHash("Hurt");
        private static readonly int Stop = Animator.StringToHash("Stop");
        private static readonly int Thrown = Animator.StringToHash("Thrown");
        private static readonly int New = Animator.StringToHash("New");
        private GlobalVariables _globalVariables;
        /// <summary>
        /// Set when the shield reaches zero and its Stop trigger fires. A later UpdateLife call,
        /// made once that animation has finished, hides the bar and clears the flag.
        /// </summary>
        private bool _isAlreadyAnimShield;

        [Header("Health")]
        public GameObject healthbar;
        public Slider healthbarSlider;
        public TextMeshProUGUI healthbarText;
        public Animator fillHealthSlider;

        [Header("Shield")]
        public GameObject shieldbar;
        public Slider shieldbarSlider;
        public TextMeshProUGUI shieldbarText;

        [Header("Time")]
        public TextMeshProUGUI timeText;

        [Header("Arrows")]
        public GameObject arrowsPanel;
        public TextMeshProUGUI currentArrowsText;
        public TextMeshProUGUI maxArrowsText;

        [Header("Level")]
        public TextMeshProUGUI levelText;
        public Animator savingText;

        [Header("Quests")]
        public Transform questStartPosition;

        [Header("XP")]
        public Transform xpMessageLocation;
        public TextMeshProUGUI xpLevelText;
        public TextMeshProUGUI xpCurrentText;
        public Slider xpSlider;
        public GameObject newLevelText;

        [Header("Stones")]
        public GameObject stonePanel;
        public TextMeshProUGUI stoneText;
        public TextMeshProUGUI stoneTimeText;
        public Image stoneImage;

        [Header("Tips")]
        public GameObject tipPanel;
        public TextMeshProUGUI tipTitle;
        public TextMeshProUGUI tipText;
        public Image tipImage;

        [Header("Message Box")]
        public GameObject messageBox;

        [Header("Help")]
        public GameObject helpObject;

        public TextMeshProUGUI overviewObject;
        private SpriteRenderer _spriteRenderer;
        private AudioSource _audioSource;
        /// <summary>
        /// Seconds left before ShowNewMessage accepts another message.
        /// </summary>
        private float _messageCooldown;
        private bool _isLowLifeRunning;

        private void Awake()
        {
            // The sprite under the health slider that LowLife tints. It may be null, which LowLife
            // checks before each use.
            _spriteRenderer = healthbarSlider.GetComponentInChildren<SpriteRenderer>();
            _audioSource = GetComponent<AudioSource>();
            _globalVariables = FindObjectOfType<GlobalVariables>();
            // The alarm sound stays silent until LowLife plays it.
            _audioSource.Stop();
        }

        private void OnEnable()
        {
            // Deactivating the HUD stopped its coroutines, so a low life alarm starts again on the
            // next update.
            _isLowLifeRunning = false;
            // The glyph text is fetched again on every enable.
            overviewObject.text = _globalVariables.GetGlyphText("View") + "  toggle view ";
        }

        public void ShowNewMessage(string text, Color32 color)
        {
            // A message that arrives during the two-second cooldown is dropped, not queued for
            // later.
            if (_messageCooldown > 0) return;
            messageBox.GetComponent<TextMeshProUGUI>().text = text;
            messageBox.GetComponent<TextMeshProUGUI>().color = color;
            messageBox.GetComponent<Animator>().SetTrigger(New);
            // MessageCooldown counts down with scaled Time.deltaTime, so the cooldown does not run
            // down while the time scale is 0.
            StartCoroutine(MessageCooldown());
        }

        private IEnumerator MessageCooldown()
        {
            _messageCooldown = 2;
            while (_messageCooldown > 0)
            {
                _messageCooldown -= Time.deltaTime;
                yield return null;
            }
        }

        public void ShowTipMessage(string title, string message, Sprite image)
        {
            tipImage.sprite = image;
            tipText.richText = true;
            tipText.text = message;
            tipTitle.text = title;
            // The tip panel uses trigger "New_2" while the stone system reports a current stone
            // other than "none", and "New_1" otherwise.
            tipPanel.GetComponent<Animator>()
                .SetTrigger(_globalVariables.GetStoneSystem().GetCurrentStone() != "none" ? "New_2" : "New_1");
        }

        public void ToggleInteractHelp(bool toggle, string theObject = "button")
        {
            // Only "button" and "lever" change the label. Any other value keeps the previous text,
            // but the hint still opens or closes.
            helpObject.GetComponent<TextMeshProUGUI>().text = theObject switch
            {
                "button" => _globalVariables.GetGlyphText("Jump") + "  press",
                "lever" => _globalVariables.GetGlyphText("Attack") + "  use",
                _ => helpObject.GetComponent<TextMeshProUGUI>().text
            };
            // Resetting the opposite trigger stops a pending one from firing after this one, for
            // example a Close queued just before an Open.
            helpObject.GetComponent<Animator>().SetTrigger(toggle ? "Open" : "Close");
            helpObject.GetComponent<Animator>().ResetTrigger(toggle ? "Close" : "Open");
        }

        public void HealthHurt()
        {
            healthbar.GetComponent<Animator>().SetTrigger(Hurt);
            StartCoroutine(UpdateHealth());
            // UpdateLife runs at once and reads the player's values, not the slider, which is
            // still being stepped.
            UpdateLife();
        }

        public void HealthUpdate()
        {
            healthbarText.text = _globalVariables.GetPlayerSystem().WhatIsCurrentHealth() + "/" +
                                 _globalVariables.GetPlayerSystem().maxHealth;

            shieldbarText.text = _globalVariables.GetPlayerSystem().WhatIsCurrentShield() + "/" +
                                 _globalVariables.GetPlayerSystem().maxShield;
            StartCoroutine(UpdateHealth());
            UpdateLife();
        }

        public void ShieldHurt()
        {
            shieldbar.GetComponent<Animator>().SetTrigger(Hurt);
            shieldbarText.text = _globalVariables.GetPlayerSystem().WhatIsCurrentShield() + "/" +
                                 _globalVariables.GetPlayerSystem().maxShield;
            StartCoroutine(UpdateShield());
            UpdateLife();
        }

        public void ShieldUpdate()
        {
            healthbarText.text = _globalVariables.GetPlayerSystem().WhatIsCurrentHealth() + "/" +
                                 _globalVariables.GetPlayerSystem().maxHealth;

            shieldbarText.text = _globalVariables.GetPlayerSystem().WhatIsCurrentShield() + "/" +
                                 _globalVariables.GetPlayerSystem().maxShield;
            StartCoroutine(UpdateShield());
            UpdateLife();
        }

        /// <summary>
        /// Called after every health or shield change. At zero shield, the first call fires Stop
        /// and sets _isAlreadyAnimShield. A later call, once the Stop animation has played through,
        /// hides the bar. Above zero shield, the bar is shown again and its slider stepped toward
        /// the value.
        /// </summary>
        public void UpdateLife()
        {
            // Both maxValues are read from the player on each call, so a change of maxHealth or
            // maxShield shows on the next call.
            healthbarSlider.maxValue = _globalVariables.GetPlayerSystem().maxHealth;
            shieldbarSlider.maxValue = _globalVariables.GetPlayerSystem().maxShield;
            if (_globalVariables.GetPlayerSystem().WhatIsCurrentShield() <= 0)
            {
                // normalizedTime >= 1 means the current state on layer 0 has played through at
                // least once.
                if (shieldbar.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).normalizedTime >= 1 &&
                    _isAlreadyAnimShield)
                {
                    shieldbar.SetActive(false);
                    _isAlreadyAnimShield = false;
                }
                else
                {
                    _isAlreadyAnimShield = true;
                    shieldbar.GetComponent<Animator>().SetTrigger(Stop);
                }
            }
            else
            {
                StartCoroutine(UpdateShield());
                shieldbar.SetActive(true);
            }

            if (_globalVariables.GetPlayerSystem().WhatIsCurrentHealth() > 0)
            {
                // At 20 health or less, a call starts the LowLife coroutine unless one is already
                // running while health stays low.
                if (_globalVariables.GetPlayerSystem().WhatIsCurrentHealth() <= 20)
                {
                    fillHealthSlider.enabled = true;
                    // StartCoroutine fails on an inactive or disabled behaviour, so this runs only
                    // when the HUD is active and enabled.
                    if (isActiveAndEnabled && !_isLowLifeRunning)
                    {
                        StartCoroutine(LowLife());
                    }
                }
                else
                {
                    // Above 20 health, the fill is reset to its normal color and its Animator
                    // disabled only after the current animation has finished. Until then this
                    // returns, and a later call tries again.
                    if (!(fillHealthSlider.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1)) return;
                    fillHealthSlider.gameObject.GetComponent<Image>().color = new Color32(66, 170, 148, 255);
                    fillHealthSlider.enabled = false;
                }
            }
            else
            {
                // At zero health or less, every UpdateLife call that sees it stops the Thrown
                // animation and calls EndGame.
                _globalVariables.GetPlayerAnimator().SetBool(Thrown, false);
                _globalVariables.GetGameManager().EndGame();
                if (!(fillHealthSlider.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1)) return;
                fillHealthSlider.gameObject.GetComponent<Image>().color = new Color32(66, 170, 148, 255);
                fillHealthSlider.enabled = false;
            }
        }

        private IEnumerator UpdateHealth()
        {
            // The slider moves 1 unit per step and waits between steps, so it moves about one unit
            // per frame. A drop from 100 to 40 takes about 60 frames. Overlapping coroutines each
            // step the same slider, and each checks before stepping, so the slider still stops at
            // the target.
            while ((int)System.Math.Round(healthbarSlider.value) !=
                   _globalVariables.GetPlayerSystem().WhatIsCurrentHealth())
            {
                if ((int)System.Math.Round(healthbarSlider.value) >
                    _globalVariables.GetPlayerSystem().WhatIsCurrentHealth())
                    healthbarSlider.value -= 1;
                else
                    healthbarSlider.value += 1;

                yield return new WaitForSeconds(0.001f);
            }
        }

        private IEnumerator UpdateShield()
        {
            while ((int)System.Math.Round(shieldbarSlider.value) !=
                   _globalVariables.GetPlayerSystem().WhatIsCurrentShield())
            {
                if ((int)System.Math.Round(shieldbarSlider.value) >
                    _globalVariables.GetPlayerSystem().WhatIsCurrentShield())
                    shieldbarSlider.value -= 1;
                else
                    shieldbarSlider.value += 1;

                yield return new WaitForSeconds(0.001f);
            }
        }

        private IEnumerator LowLife()
        {
            // The flag is set first, so UpdateLife does not start a second alarm while this one
            // runs.
            _isLowLifeRunning = true;
            _audioSource.Play();
            // Takes the ColorAdjustments override from the profile held by the stone system's cvs.
            // Raising its postExposure brightens the screen.
            _globalVariables.GetStoneSystem().cvs.m_Profile.TryGet(out ColorAdjustments ca);
            ca.postExposure.value = 0.2f;
            var timer = 10f;
            // One step a frame: 10 s of rise, 10 s of fall, then the timer is reset and the
            // alarm pulses again while health stays at 20 or less.
            while (_globalVariables.GetPlayerSystem().WhatIsCurrentHealth() <= 20)
                if (timer > 0)
                {
                    // Exposure rises 0.2 per second, capped at 3. Starting from 0.2, ten seconds
                    // of rise reach about 2.2. The fall phase lowers it by the same rate back to
                    // 0.2.
                    if (ca.postExposure.value < 3) ca.postExposure.value += Time.deltaTime / 5;
                    timer -= Time.deltaTime;
                    if (_spriteRenderer != null)
                    {
                        var currentColor = _spriteRenderer.color;
                        // The red channel goes up by 2 each frame in the rise phase and down by 2
                        // each frame in the fall phase.
                        _spriteRenderer.color = new Color(currentColor.r + 2, currentColor.g,
                            currentColor.b, currentColor.a);
                    }
                    yield return null;
                }
                else if (timer > -10)
                {
                    if (ca.postExposure.value > 0.2f) ca.postExposure.value -= Time.deltaTime / 5;
                    timer -= Time.deltaTime;
                    if (_spriteRenderer != null)
                    {
                        var currentColor = _spriteRenderer.color;
                        _spriteRenderer.color = new Color(currentColor.r - 2, currentColor.g, currentColor.b,
                            currentColor.a);
                    }
                    yield return null;
                }
                else
                {
                    // The reset branch does not yield, so the next rise step runs in the same
                    // frame.
                    timer = 10f;
                }

            // Once health is above 20, exposure and sound are restored and the flag is cleared, so
            // a later drop can start a new alarm.
            ca.postExposure.value = 0.2f;
            _audioSource.Stop();
            _isLowLifeRunning = false;
            yield return null;
        }
    }
}
