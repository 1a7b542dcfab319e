/*
 * Keeps a TextMeshPro label showing an enemy's current and maximum health readable while its
 * parent flips, and plays a hit animation whenever that health changes.
 */
using UnityEngine;
using TMPro;

namespace Sprites.Ennemies.Enemy_life_indicator
{
    public class EnemyLifeIndicatorScript : MonoBehaviour
    {
        public EnnemySystem ennemySystem;
        private TextMeshPro _text;
        private Animator _animator;
        private int _lastLifeValue;
        private Vector3 _startScale;
        
        private static readonly int Hit = Animator.StringToHash("Hit");

        // Start is called before the first frame update
        void Awake()
        {
            // ennemySystem must be assigned before Awake, since its health is read here as the
            // first baseline.
            _text = GetComponent<TextMeshPro>();
            _animator = GetComponent<Animator>();
            // Shown only until the first Update, which rewrites the text every frame.
            _text.text = "/ LIFE FULL";
            
            _startScale = transform.localScale;
            _lastLifeValue = ennemySystem.WhatIsCurrentHealth();
        }

        // Update is called once per frame
        void Update()
        {
            // Parent turned about 180° on y: the text is laid out mirrored (e.g. "35/50 \") and
            // the world rotation is reset to zero so it reads left to right.
            if (Mathf.Abs(transform.parent.eulerAngles.y - 180f) < .5f)
            {
                _text.text = ennemySystem.WhatIsCurrentHealth() + "/" +  ennemySystem.maxHealth + " \\";
                transform.eulerAngles= new Vector3(0, 0, 0);
                transform.localScale = new Vector3(_startScale.x, _startScale.y, _startScale.z);

            } 
            else if (ennemySystem.ennemyName == "Jungle Boss" && transform.parent.localScale.x < 0)
            {
                _text.text = ennemySystem.WhatIsCurrentHealth() + "/" +  ennemySystem.maxHealth + " \\";
                transform.eulerAngles= new Vector3(0, 0, 0);
                transform.localScale = new Vector3(-_startScale.x, _startScale.y, _startScale.z);
            }
            else {
                _text.text = "/ " + ennemySystem.WhatIsCurrentHealth() + "/" +  ennemySystem.maxHealth;
                transform.eulerAngles= new Vector3(0, 0, 0);
                transform.localScale = new Vector3(_startScale.x, _startScale.y, _startScale.z);
            }
            
            // Any change, up or down, fires Hit once; e.g. 40 to 35 triggers it, then 35 becomes
            // the new baseline.
            if(ennemySystem.WhatIsCurrentHealth() == _lastLifeValue) return;
            _animator.SetTrigger(Hit);
            _lastLifeValue = ennemySystem.WhatIsCurrentHealth();
        }
    }
}
