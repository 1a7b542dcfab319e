using System.Collections;
using System.Linq;
using Sprites.Objects;
using UI_Elements.Quests;
using UnityEngine;
using UnityEngine.Events;

namespace Scenes.History
{
    /// <summary>
    /// Arena of three enemy waves. Progress is measured against the global "EnnemiesKilled" counter
    /// rather than by tracking the spawned enemies.
    /// </summary>
    public class Level2Arena1Script : MonoBehaviour
    {
        
        private GlobalVariables _globalVariables;

        public UnityEvent onWin;
        public GameObject localTaskPanel;
        public GameObject[] spawns;
        private int _currentWave;
        private GameObject _arenaQuest;

        public void StartArena()
        {
            _globalVariables = FindObjectOfType<GlobalVariables>();
            // The quest total of 3 matches the three waves; it advances once before each wave
            // after the first, and once more on the win.
            _arenaQuest = _globalVariables.GetGameManager().NewQuest("arena", "survive enemy waves", 3);
            NewWave();
        }
        private void NewWave()
        {
            if(_currentWave>0)_arenaQuest.GetComponent<QuestScript>().UpdateQuest();
            _currentWave++;
            // Target = kills so far + enemies spawned now. For example, 12 earlier kills and 5
            // spawned gives 12 + 5 = 17. The spawners receive a zero-based wave index.
            var killsToDo = PlayerPrefs.GetInt("EnnemiesKilled", 0) + spawns.Sum(spawner => spawner.GetComponent<EnemySpawner>().InstantiateEnemy(_currentWave-1));
            StartCoroutine(CheckForDeath(killsToDo));
        }

        private IEnumerator CheckForDeath(int killsToDo)
        {

            // Waits until the counter reaches or passes the target, so a kill outside this arena
            // during the wave cannot leave the loop running forever. Polling once per second keeps
            // the check cheap.
            while (killsToDo > PlayerPrefs.GetInt("EnnemiesKilled",0))
            {
                yield return new WaitForSeconds(1);
            }

            // _currentWave is 1-based here, so waves 1 and 2 lead to another wave and wave 3 leads
            // to the win.
            if (_currentWave <= 2)
            {
                NewWave();
            }
            else
            {
                WinArena();
            }
        }

        private void WinArena()
        {
            _arenaQuest.GetComponent<QuestScript>().UpdateQuest();
            onWin.Invoke();
            _globalVariables.GetXpSystem().NewXpMessage(500, "arena completed");
            // Destroying the arena object stops any coroutines still running on it.
            Destroy(gameObject);
        }
    }
}
