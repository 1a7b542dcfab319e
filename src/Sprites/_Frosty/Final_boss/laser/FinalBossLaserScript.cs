/*
 * Moves a boss laser that waits until its spawner sets PathList, flies at 50 units per second to
 * the nearest PathList point, then visits each MovementPath point in order. It lives at most 2
 * seconds, and touching the player deals 20 damage and destroys it at once.
 */
using System.Collections;
using Sprites._Main_character.Scripts;
using UnityEngine;

namespace Sprites._Frosty.Final_boss.laser
{
    public class FinalBossLaserScript : MonoBehaviour
    {
        internal Transform[] PathList;
        internal Transform[] MovementPath;

        private void Awake()
        {
            Destroy(gameObject, 2f);
            StartCoroutine(Move());
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            if (!other.CompareTag("Player")) return;
            
            other.GetComponent<PlayerSystem>().TakeDamage(20);
            Destroy(gameObject, 0f);
        }

        /// <summary>
        /// Started from Awake, before the spawner can set the fields, hence the wait; each point
        /// counts as reached within 0.01 units.
        /// </summary>
        private IEnumerator Move()
        {
            while (PathList == null) yield return null;

            var closestPath = GetClosestPath();
                
            while(Vector2.Distance(transform.position, closestPath.position) > 0.01)
            {
                transform.position = Vector2.MoveTowards(transform.position, closestPath.position, 50 * Time.deltaTime);
                yield return null;
            }
                
            foreach (var item in MovementPath)
            {
                var itemPos = item.transform.position;
                    
                while(Vector2.Distance(transform.position, itemPos) > 0.01)
                {
                    transform.position = Vector2.MoveTowards(transform.position, itemPos, 50 * Time.deltaTime);
                    yield return null;
                }
            }
        }

        /// <summary>
        /// Linear scan by 2D distance; the first of equally near points wins, and an empty PathList
        /// gives null.
        /// </summary>
        private Transform GetClosestPath()
        {
            Transform tMin = null;
            float minDist = Mathf.Infinity;
            Vector3 currentPos = transform.position;
            foreach (var t in PathList)
            {
                float dist = Vector2.Distance(t.position, currentPos);
                
                if (dist < minDist)
                {
                    tMin = t;
                    minDist = dist;
                }
            }
            return tMin;
        }
    }
}
