/*
 * Updates an indicator each frame to match where it sits relative to the player. It counters its
 * parent's rotation, then picks one of five sprites from its offset to the player, with a 2-unit
 * band on each axis. flipX is set when the indicator is more than 2 units to the player's right.
 */
using Sprites._Main_character.Scripts;
using UnityEngine;

namespace UI_Elements.Indicators
{
    public class IndicatorScript : MonoBehaviour
    {
        /// <summary>
        /// Indices 0 to 4 are used: 0 when the indicator is above the player within the band, 1 and
        /// 3 for the diagonals up and down, 2 level within the band, and 4 below.
        /// </summary>
        public Sprite[] indicatorSprites;
        private SpriteRenderer _spriteRenderer;
        private PlayerSystem _playerSystem;

        private void Awake()
        {
            _playerSystem = FindObjectOfType<PlayerSystem>();
            _spriteRenderer = GetComponent<SpriteRenderer>();
        }

        // Update is called once per frame
        private void Update()
        {
            var transform1 = transform;
            var parentRotation = transform1.parent.rotation;
            transform1.rotation = Quaternion.Euler(0, 0, -parentRotation.z);
            // The offset is indicator minus player, so positive x means the indicator is to the
            // player's right. For example, an offset of (3, -5) gives sprite 3 with flipX set.
            var distance = (Vector2)transform1.position - (Vector2)_playerSystem.transform.position;
            if (distance.x > 2)
            {
                if (distance.y > 2)
                {
                    _spriteRenderer.flipX = true;
                    _spriteRenderer.sprite = indicatorSprites[1];
                    return;
                }

                if (distance.y < -2)
                {
                    _spriteRenderer.flipX = true;
                    _spriteRenderer.sprite = indicatorSprites[3];
                    return;
                }

                if (distance.y is >= -2 and <= 2)
                {
                    _spriteRenderer.flipX = true;
                    _spriteRenderer.sprite = indicatorSprites[2];
                    return;
                }
            }

            if (distance.x < -2)
            {
                if (distance.y > 2)
                {
                    _spriteRenderer.flipX = false;
                    _spriteRenderer.sprite = indicatorSprites[1];
                    return;
                }

                if (distance.y < -2)
                {
                    _spriteRenderer.flipX = false;
                    _spriteRenderer.sprite = indicatorSprites[3];
                    return;
                }

                if (distance.y is >= -2 and <= 2)
                {
                    _spriteRenderer.flipX = false;
                    _spriteRenderer.sprite = indicatorSprites[2];
                    return;
                }
            }

            // Within the x band, the sprite is chosen only when y is past 2 units either way.
            if (distance.x is >= -2 and <= 2)
            {
                if (distance.y > 2)
                {
                    _spriteRenderer.flipX = false;
                    _spriteRenderer.sprite = indicatorSprites[0];
                    return;
                }

                // Within 2 units on both axes, the sprite and flip are left as they were.
                if (distance.y >= -2) return;
                _spriteRenderer.flipX = false;
                _spriteRenderer.sprite = indicatorSprites[4];
            }
        }
    }
}
