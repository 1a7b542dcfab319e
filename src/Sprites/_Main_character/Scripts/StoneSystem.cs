/*
 * Runs timed power-up stones: PickupStone resets the current effect and dispatches a lowercase key
 * to one of six start methods. Each start method can bump persistent usage counters in
 * PlayerPrefs, tint the HUD stone panel and the 2D global light, and launch the StoneEffect
 * coroutine. StoneEffect counts the duration down on the HUD, then holds an "ended !" state for
 * about three more seconds before playing the panel's End animation and restoring light and
 * reverb. CurrentStone holds the active key while the countdown runs and "none" otherwise, and it
 * is exposed through GetCurrentStone. CheckForStoneReward turns the total usage count into
 * one-time milestone quests.
 */
using System.Collections;
using Cinemachine.PostFX;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using Light2D = UnityEngine.Experimental.Rendering.Universal.Light2D;

namespace Sprites._Main_character.Scripts
{
    public class StoneSystem : MonoBehaviour
    {
        private GlobalVariables _globalVariables;

        public Light2D globalLight;

        /// <summary>
        /// Captured in Awake so StoneEffect can put the light back to its scene colour after any
        /// stone's tint.
        /// </summary>
        private Color32 _globalLightColorBase;

        private AudioReverbFilter _audioReverbFilter;

        [Space(10)] public CinemachineVolumeSettings cvs;

        private ChromaticAberration _aberration;


        /// <summary>
        /// Trigger hashes are computed once and reused by every StoneEffect run instead of hashing
        /// the strings each time.
        /// </summary>
        private static readonly int End = Animator.StringToHash("End");

        private static readonly int New = Animator.StringToHash("New");

        /// <summary>
        /// Starts at the stone's duration, runs down past zero, then on to -3 during the
        /// post-effect hold, so negative values mean the "ended !" phase.
        /// </summary>
        private float _timeLeft;

        /// <summary>
        /// Holds a stone key such as "icestone" from its start method until the countdown reaches
        /// zero, then "none" again.
        /// </summary>
        internal string CurrentStone = "none";

        void Awake()
        {
            _globalVariables = FindObjectOfType<GlobalVariables>();
            _globalLightColorBase = globalLight.color;
            _audioReverbFilter = FindObjectOfType<AudioReverbFilter>();
            
            // Awake needs the volume profile to contain a ChromaticAberration override, because
            // the next line uses the result without checking it.
            cvs.m_Profile.TryGet(out _aberration);
            _aberration.active = false;
        }

        /// <summary>
        /// Keys must match the case labels exactly. An unrecognised key still clears the timer and
        /// stone and sets the reverb, but it starts no effect.
        /// </summary>
        public void PickupStone(string stone, float time, Sprite image)
        {
            _timeLeft = 0;
            CurrentStone = "none";
            _audioReverbFilter.reverbPreset = AudioReverbPreset.Auditorium;
            // Cancels any running StoneEffect so two countdowns never write the same HUD texts and
            // _timeLeft. This stops every coroutine started on this component.
            StopAllCoroutines();

            switch (stone)
            {
                case "firestone":
                    FireStone_start(time, image);
                    break;
                case "icestone":
                    IceStone_start(time, image);
                    break;
                case "tankstone":
                    TankStone_start(time, image);
                    break;
                case "aquastone":
                    AquaStone_start(time, image);
                    break;
                case "speedstone":
                    SpeedStone_start(time, image);
                    break;
                case "updownstone":
                    UpdownStone_start(time, image);
                    break;
            }
        }

        /// <summary>
        /// Runs in two phases on shared state. The active phase shows the remaining time and keeps
        /// the aberration on. The hold phase keeps the panel up showing "ended !" until _timeLeft
        /// reaches -3, then triggers End.
        /// </summary>
        private IEnumerator StoneEffect(float time)
        {
            // The New trigger fires on every start, including a reward start that replaces an
            // effect still showing.
            _globalVariables.GetHud().stonePanel.GetComponent<Animator>().SetTrigger(New);

            _timeLeft = time;
            _aberration.active = true;

            _globalVariables.GetHud().stoneText.text = CurrentStone;

            while (_timeLeft > 0)
            {
                // The cast truncates toward zero, so 4.7 shows "4 seconds left" and the last
                // fraction of a second shows "0 seconds left".
                _globalVariables.GetHud().stoneTimeText.text = ((int) _timeLeft).ToString() + " seconds left";
                _timeLeft -= Time.deltaTime;
                yield return null;
            }

            // The stone stops counting as active here, about three seconds before the panel
            // animates away.
            CurrentStone = "none";

            _aberration.active = false;

            _globalVariables.GetHud().stoneTimeText.text = "ended !";
            globalLight.color = _globalLightColorBase;

            // Continues from the slightly negative value left by the first loop, for example
            // -0.01, so the hold lasts roughly three seconds of frame time.
            while (_timeLeft > -3)
            {
                _timeLeft -= Time.deltaTime;
                yield return null;
            }

            _globalVariables.GetHud().stonePanel.GetComponent<Animator>().SetTrigger(End);

            // Repeats the restore from the end of the active phase, in case another script changed
            // the light or aberration during the hold.
            _aberration.active = false;
            globalLight.color = _globalLightColorBase;
            // While the player is in water the reverb preset is left unchanged rather than
            // switched off.
            if (!_globalVariables.GetPlayerSystem().IsPlayerInWater)
            {
                _audioReverbFilter.reverbPreset = AudioReverbPreset.Off;
            }

            yield return null;
        }

        /// <summary>
        /// A reward start skips the XP message, counters and milestone check, and stops coroutines
        /// itself because it does not pass through PickupStone's reset.
        /// </summary>
        public void FireStone_start(float time, Sprite stoneImg, bool isReward = false)
        {
            if (!isReward)
            {
                _globalVariables.GetXpSystem().NewXpMessage(15, "Firestone used");
                // The total and per-type counters both persist across sessions, and the total is
                // written before CheckForStoneReward reads it.
                PlayerPrefs.SetInt("StonesTaken", PlayerPrefs.GetInt("StonesTaken", 0) + 1);
                PlayerPrefs.SetInt("FirestoneTaken", PlayerPrefs.GetInt("FirestoneTaken", 0) + 1);
                CheckForStoneReward();
            }
            else
            {
                StopAllCoroutines();
            }

            _globalVariables.GetHud().stoneImage.sprite = stoneImg;
            CurrentStone = "firestone";
            _globalVariables.GetHud().stonePanel.GetComponent<Image>().color = new Color32(255, 19, 45, 255);
            _globalVariables.GetHud().stoneText.color = new Color32(255, 19, 45, 255);
            _globalVariables.GetHud().stoneTimeText.color = new Color32(255, 19, 45, 255);
            _globalVariables.GetHud().stoneImage.color = new Color32(255, 19, 45, 255);
            // The light uses alpha 180, while the HUD elements use the opaque panel colour.
            globalLight.color = new Color32(252, 5, 5, 180);

            StartCoroutine(StoneEffect(time));
        }

        /// <summary>
        /// Follows the same pattern as FireStone_start, with the tank key and colours.
        /// </summary>
        public void TankStone_start(float time, Sprite stoneImg, bool isReward = false)
        {
            if (!isReward)
            {
                _globalVariables.GetXpSystem().NewXpMessage(15, "Tankstone used");
                PlayerPrefs.SetInt("StonesTaken", PlayerPrefs.GetInt("StonesTaken", 0) + 1);
                PlayerPrefs.SetInt("TankstoneTaken", PlayerPrefs.GetInt("TankstoneTaken", 0) + 1);
                CheckForStoneReward();
            }
            else
            {
                StopAllCoroutines();
            }

            _globalVariables.GetHud().stoneImage.sprite = stoneImg;
            CurrentStone = "tankstone";
            _globalVariables.GetHud().stonePanel.GetComponent<Image>().color = new Color32(196, 208, 255, 255);
            _globalVariables.GetHud().stoneText.color = new Color32(196, 208, 255, 255);
            _globalVariables.GetHud().stoneTimeText.color = new Color32(196, 208, 255, 255);
            _globalVariables.GetHud().stoneImage.color = new Color32(196, 208, 255, 255);
            globalLight.color = new Color32(220, 244, 252, 180);

            StartCoroutine(StoneEffect(time));
        }

        /// <summary>
        /// Has no reward flag and never stops coroutines itself, so a caller that bypasses
        /// PickupStone must stop a running effect first.
        /// </summary>
        public void AquaStone_start(float time, Sprite stoneImg)
        {
            _globalVariables.GetXpSystem().NewXpMessage(15, "Aquastone used");

            PlayerPrefs.SetInt("StonesTaken", PlayerPrefs.GetInt("StonesTaken", 0) + 1);
            PlayerPrefs.SetInt("AquastoneTaken", PlayerPrefs.GetInt("AquastoneTaken", 0) + 1);
            CheckForStoneReward();

            _globalVariables.GetHud().stoneImage.sprite = stoneImg;
            CurrentStone = "aquastone";
            _globalVariables.GetHud().stonePanel.GetComponent<Image>().color = new Color32(149, 190, 255, 255);
            _globalVariables.GetHud().stoneText.color = new Color32(149, 190, 255, 255);
            _globalVariables.GetHud().stoneTimeText.color = new Color32(149, 190, 255, 255);
            _globalVariables.GetHud().stoneImage.color = new Color32(149, 190, 255, 255);
            // Unlike the other stones, the light tint here is fully opaque and matches the HUD
            // colour.
            globalLight.color = new Color32(149, 190, 255, 255);
            StartCoroutine(StoneEffect(time));
        }

        /// <summary>
        /// Same structure as the fire and tank starts, including the reward path that skips
        /// counting.
        /// </summary>
        public void IceStone_start(float time, Sprite stoneImg, bool isReward = false)
        {
            if (!isReward)
            {
                _globalVariables.GetXpSystem().NewXpMessage(15, "Icestone used");
                PlayerPrefs.SetInt("StonesTaken", PlayerPrefs.GetInt("StonesTaken", 0) + 1);
                PlayerPrefs.SetInt("IcestoneTaken", PlayerPrefs.GetInt("IcestoneTaken", 0) + 1);
                CheckForStoneReward();
            }
            else
            {
                StopAllCoroutines();
            }

            _globalVariables.GetHud().stoneImage.sprite = stoneImg;
            CurrentStone = "icestone";
            _globalVariables.GetHud().stonePanel.GetComponent<Image>().color = new Color32(8, 211, 253, 255);
            _globalVariables.GetHud().stoneText.color = new Color32(8, 211, 253, 255);
            _globalVariables.GetHud().stoneTimeText.color = new Color32(8, 211, 253, 255);
            _globalVariables.GetHud().stoneImage.color = new Color32(8, 211, 253, 255);
            globalLight.color = new Color32(0, 180, 255, 180);
            
            StartCoroutine(StoneEffect(time));
        }

        /// <summary>
        /// Always counts toward usage. The milestone check runs after the coroutine starts, so any
        /// quest XP message follows the stone's own message.
        /// </summary>
        public void SpeedStone_start(float time, Sprite stoneImg)
        {
            _globalVariables.GetXpSystem().NewXpMessage(15, "Speedstone used");
            _globalVariables.GetHud().stoneImage.sprite = stoneImg;
            PlayerPrefs.SetInt("StonesTaken", PlayerPrefs.GetInt("StonesTaken", 0) + 1);
            PlayerPrefs.SetInt("SpeedstoneTaken", PlayerPrefs.GetInt("SpeedstoneTaken", 0) + 1);
            CurrentStone = "speedstone";
            _globalVariables.GetHud().stonePanel.GetComponent<Image>().color = new Color32(126, 136, 229, 255);
            _globalVariables.GetHud().stoneText.color = new Color32(126, 136, 229, 255);
            _globalVariables.GetHud().stoneTimeText.color = new Color32(126, 136, 229, 255);
            _globalVariables.GetHud().stoneImage.color = new Color32(126, 136, 229, 255);
            globalLight.color = new Color32(98, 105, 224, 180);
            
            StartCoroutine(StoneEffect(time));
            CheckForStoneReward();
        }

        /// <summary>
        /// Same ordering as SpeedStone_start: counters first, effect started, then the milestone
        /// check.
        /// </summary>
        public void UpdownStone_start(float time, Sprite stoneImg)
        {
            _globalVariables.GetXpSystem().NewXpMessage(15, "Updownstone used");
            _globalVariables.GetHud().stoneImage.sprite = stoneImg;
            PlayerPrefs.SetInt("StonesTaken", PlayerPrefs.GetInt("StonesTaken", 0) + 1);
            PlayerPrefs.SetInt("UpdownstoneTaken", PlayerPrefs.GetInt("UpdownstoneTaken", 0) + 1);
            CurrentStone = "updownstone";
            _globalVariables.GetHud().stonePanel.GetComponent<Image>().color = new Color32(207, 92, 150, 255);
            _globalVariables.GetHud().stoneText.color = new Color32(207, 92, 150, 255);
            _globalVariables.GetHud().stoneTimeText.color = new Color32(207, 92, 150, 255);
            _globalVariables.GetHud().stoneImage.color = new Color32(207, 92, 150, 255);
            globalLight.color = new Color32(255, 29, 184, 180);
            
            StartCoroutine(StoneEffect(time));
            CheckForStoneReward();
        }

        /// <summary>
        /// Returns "none" while no stone is active or during the post-effect hold.
        /// </summary>
        public string GetCurrentStone()
        {
            return CurrentStone;
        }

        /// <summary>
        /// The else-if chain grants at most one milestone per call, checking tiers from lowest to
        /// highest. Each StonesTaken_N flag set to 1 keeps its tier from paying out again. For
        /// example, a save with 30 uses and no flags earns only the first tier on the next use. The
        /// 25-use tier waits for the use after that.
        /// </summary>
        private void CheckForStoneReward()
        {
            // The first tier fires on any positive total, so the first counted stone completes it.
            if (PlayerPrefs.GetInt("StonesTaken_1", 0) == 0 && PlayerPrefs.GetInt("StonesTaken", 0) > 0)
            {
                _globalVariables.GetGameManager().CompletedLocalQuest("a new friend", "use a stone");
                _globalVariables.GetXpSystem().NewXpMessage(10, "local quest completed");
                PlayerPrefs.SetInt("StonesTaken_1", 1);
            }
            else if (PlayerPrefs.GetInt("StonesTaken_2", 0) == 0 && PlayerPrefs.GetInt("StonesTaken", 0) >= 25)
            {
                // The thresholds rise from 25 to 5000 uses, and the XP grows from 50 to 200.
                _globalVariables.GetGameManager().CompletedLocalQuest("stone user", "use 25 stones");
                _globalVariables.GetXpSystem().NewXpMessage(50, "local quest completed");
                PlayerPrefs.SetInt("StonesTaken_2", 1);
            }
            else if (PlayerPrefs.GetInt("StonesTaken_3", 0) == 0 && PlayerPrefs.GetInt("StonesTaken", 0) >= 75)
            {
                _globalVariables.GetGameManager().CompletedLocalQuest("my life is stone", "use 75 stones");
                _globalVariables.GetXpSystem().NewXpMessage(100, "local quest completed");
                PlayerPrefs.SetInt("StonesTaken_3", 1);
            }
            else if (PlayerPrefs.GetInt("StonesTaken_4", 0) == 0 && PlayerPrefs.GetInt("StonesTaken", 0) >= 150)
            {
                _globalVariables.GetGameManager().CompletedLocalQuest("life partner", "use 150 stones");
                _globalVariables.GetXpSystem().NewXpMessage(100, "local quest completed");
                PlayerPrefs.SetInt("StonesTaken_4", 1);
            }
            else if (PlayerPrefs.GetInt("StonesTaken_5", 0) == 0 && PlayerPrefs.GetInt("StonesTaken", 0) >= 300)
            {
                _globalVariables.GetGameManager().CompletedLocalQuest("like a rolling stone", "use 300 stones");
                _globalVariables.GetXpSystem().NewXpMessage(100, "local quest completed");
                PlayerPrefs.SetInt("StonesTaken_5", 1);
            }
            else if (PlayerPrefs.GetInt("StonesTaken_6", 0) == 0 && PlayerPrefs.GetInt("StonesTaken", 0) >= 600)
            {
                _globalVariables.GetGameManager().CompletedLocalQuest("best friend forever", "use 600 stones");
                _globalVariables.GetXpSystem().NewXpMessage(200, "local quest completed");
                PlayerPrefs.SetInt("StonesTaken_6", 1);
            }
            else if (PlayerPrefs.GetInt("StonesTaken_7", 0) == 0 && PlayerPrefs.GetInt("StonesTaken", 0) >= 1000)
            {
                _globalVariables.GetGameManager().CompletedLocalQuest("stone dealer", "use 1000 stones");
                _globalVariables.GetXpSystem().NewXpMessage(200, "local quest completed");
                PlayerPrefs.SetInt("StonesTaken_7", 1);
            }
            else if (PlayerPrefs.GetInt("StonesTaken_8", 0) == 0 && PlayerPrefs.GetInt("StonesTaken", 0) >= 2500)
            {
                _globalVariables.GetGameManager().CompletedLocalQuest("it's just a stone", "use 2500 stones");
                _globalVariables.GetXpSystem().NewXpMessage(200, "local quest completed");
                PlayerPrefs.SetInt("StonesTaken_8", 1);
            }
            else if (PlayerPrefs.GetInt("StonesTaken_9", 0) == 0 && PlayerPrefs.GetInt("StonesTaken", 0) >= 5000)
            {
                // This is the last tier. Once all nine flags are set, further uses only raise the
                // counters.
                _globalVariables.GetGameManager().CompletedLocalQuest("adverse effect", "use 5000 stones");
                _globalVariables.GetXpSystem().NewXpMessage(200, "local quest completed");
                PlayerPrefs.SetInt("StonesTaken_9", 1);
            }

        }
    }
}
