/*
 * Runs an opening sequence. Awake freezes the animators of the horCordes and vertCordes pieces and
 * of poulie, and OpenDoor unfreezes them, sets opener's Opening bool and fires guard's Detect
 * trigger. For 2 seconds, opener and every horizontal piece except the first slide right at 1 unit
 * per second while door rises at the same rate. For the next 2 seconds, the first two horizontal
 * pieces stay still and the rest continue. Finally, the animators are frozen again and Opening is
 * cleared.
 */
using System.Collections;
using UnityEngine;

namespace Sprites._Arena.Door_Opener
{
    public class DoorOpenerScript : MonoBehaviour
    {
        private static readonly int Opening = Animator.StringToHash("Opening");
        private static readonly int Detect = Animator.StringToHash("Detect");
        
        public GameObject opener;
        public GameObject guard;
        public GameObject door;
        public GameObject poulie;
        public GameObject[] horCordes;
        public GameObject[] vertCordes;
        
    
        private void Awake()
        {
            foreach (var hor in horCordes) hor.GetComponent<Animator>().speed = 0;
            foreach (var vert in vertCordes) vert.GetComponent<Animator>().speed = 0;
            poulie.GetComponent<Animator>().speed = 0;
        }

        public void OpenDoor()
        {
            StartCoroutine(OpenDoor_Coroutine());
        }
        
        private IEnumerator OpenDoor_Coroutine()
        {
            foreach (var hor in horCordes) hor.GetComponent<Animator>().speed = 1;
            foreach (var vert in vertCordes) vert.GetComponent<Animator>().speed = 1;
            poulie.GetComponent<Animator>().speed = 1;
            opener.GetComponent<Animator>().SetBool(Opening, true);
            guard.GetComponent<Animator>().SetTrigger(Detect);

            var timer = 2f;

            while (timer > 0)
            {
                // a counts pieces in array order, so this phase skips index 0; over both phases,
                // door and opener move about 4 units.
                var a = 0;
                foreach (var hor in horCordes)
                {
                    a++;
                    if (a <= 1) continue;
                    var pos = hor.transform.position;
                    pos = new Vector3(pos.x + 1f  * Time.deltaTime, pos.y, pos.z);
                    hor.transform.position = pos;
                }
                var openerPos = opener.transform.position;
                openerPos = new Vector3(openerPos.x + Time.deltaTime, openerPos.y, openerPos.z);
                opener.transform.position = openerPos;
            
                var doorPos = door.transform.position;
                doorPos = new Vector3(doorPos.x, doorPos.y + Time.deltaTime, doorPos.z);
                door.transform.position = doorPos;
            
                timer -= Time.deltaTime;
                yield return null;
            }

            timer = 2f;
        
            while (timer > 0)
            {
                var a = 0;
                foreach (var hor in horCordes)
                {
                    a++;
                    // This phase skips the first two pieces, so the piece at index 1 moves about 2
                    // units in total and later pieces about 4.
                    if (a <= 2) continue;
                    var pos = hor.transform.position;
                    pos = new Vector3(pos.x + 1f  * Time.deltaTime, pos.y, pos.z);
                    hor.transform.position = pos;
                }
                var openerPos = opener.transform.position;
                openerPos = new Vector3(openerPos.x + Time.deltaTime, openerPos.y, openerPos.z);
                opener.transform.position = openerPos;
            
                var doorPos = door.transform.position;
                doorPos = new Vector3(doorPos.x, doorPos.y + Time.deltaTime, doorPos.z);
                door.transform.position = doorPos;
            
                timer -= Time.deltaTime;
                yield return null;
            }
            
            // Clearing Opening and zeroing animator speeds leaves the pieces frozen at their final
            // positions.
            opener.GetComponent<Animator>().SetBool(Opening, false);
            foreach (var hor in horCordes) hor.GetComponent<Animator>().speed = 0;
            foreach (var vert in vertCordes) vert.GetComponent<Animator>().speed = 0;
            poulie.GetComponent<Animator>().speed = 0;
        }
    }
}
