/*
 * Controls a Light2D used as an indicator. Awake sets its color from lightColor, OpenLight
 * brightens and widens it over 0.7 s, and CloseLight dims it back. Callers start both methods as
 * coroutines. _isLightOpen stays true until dimming finishes, so OpenLight called while the light
 * is open or still dimming does nothing.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;

namespace Sprites.Objects.Light_indicator
{
    public class LightIndicatorScript : MonoBehaviour
    {
        public enum Colors 
        {
            Red,
            Green,
            Blue,
            Yellow,
            Purple,
            Orange,
            Cyan
        }

        public Colors lightColor;
        private Light2D _light;
        private bool _isLightOpen;

        private void Awake()
        {
            _light = GetComponent<Light2D>();

            // Each enum value maps to a fixed Color32; any other value keeps the color already set
            // on the component.
            _light.color = lightColor switch
            {
                Colors.Red => new Color32(58, 14, 17, 255),
                Colors.Green => new Color32(14, 58, 28, 255),
                Colors.Blue => new Color32(14, 23, 58, 255),
                Colors.Yellow => new Color32(58, 55, 15, 255),
                Colors.Purple => new Color32(50, 15, 58, 255),
                Colors.Orange => new Color32(58, 42, 15, 255),
                Colors.Cyan => new Color32(15, 58, 54, 255),
                _ => _light.color
            };
        }

        public IEnumerator OpenLight()
        {
            // The flag is set before the 0.7 s ramp, so a call made while the light is open or
            // opening does nothing.
            if (_isLightOpen) yield break;
            _isLightOpen = true;
            var timer = .7f;
            
            while (timer > 0)
            {
                // Over about 0.7 s, intensity rises by roughly 4.2 (6 per second) and the outer
                // radius by about 0.7.
                _light.intensity += 6 * Time.deltaTime;
                _light.pointLightOuterRadius += Time.deltaTime;
                timer -= Time.deltaTime;
                yield return null;
            }
        }
        
        public IEnumerator CloseLight()
        {
            // Dims at 6 per second until intensity is 3.5 or less, shrinking the radius by one
            // unit per second of looping. A light already at or below 3.5 skips the loop and only
            // clears the flag.
            while (_light.intensity > 3.5f)
            {
                _light.intensity -= 6 * Time.deltaTime;
                _light.pointLightOuterRadius -= Time.deltaTime;
                yield return null;
            }

            _isLightOpen = false;
        }
    }
}
