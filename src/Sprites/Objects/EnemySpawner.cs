/*
 * Spawns the enemy prefab for a given wave at this object's position and returns how many enemies
 * it created; a spawned enemy with a RunningBladeIa is renamed and started as a boss.
 */
using Sprites.Ennemies.Running_Blade;
using UnityEngine;

namespace Sprites.Objects
{
    public class EnemySpawner : MonoBehaviour
    {
        public GameObject[] enemiesToSpawn;

        internal int InstantiateEnemy(int wave)
        {
            // wave indexes enemiesToSpawn directly; an empty slot, or a prefab whose name contains
            // "Default Object", spawns nothing and returns 0.
            if (enemiesToSpawn[wave] == null || enemiesToSpawn[wave].name.Contains("Default Object")) return 0;

            var enemy = Instantiate(enemiesToSpawn[wave], transform.position, Quaternion.identity);
            if (!enemy.GetComponent<RunningBladeIa>()) return 1;
            enemy.name = "[BOSS] " + enemy.name;
            enemy.GetComponent<RunningBladeIa>().StartBoss();
            return 1;
        }
    }
}
