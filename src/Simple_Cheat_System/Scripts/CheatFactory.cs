/*
 * Registers 32 checkpoint cheats. Start fills a static array with 40 UnityEvents and binds the
 * first 32 to calls that pass fixed coordinates and a level name to GameManager.SaveInfo. It then
 * wraps each bound event in a Cheat and hands the list to CheatEngine before adding that component
 * to this object. The order in Start matters, because each Cheat keeps a reference to the event
 * object in its slot when AddAllCheckpoints runs. Combos follow the form 'checkpoint L K', where L
 * is the level digit and K is the checkpoint within that level. The flat event index is the
 * level's first index plus K.
 */
using System.Collections.Generic;
using Simple_Cheat_System.Scripts;
using SimpleCheatSystem;
using UnityEngine;
using UnityEngine.Events;
using Cheat = SimpleCheatSystem.Cheat;

namespace Simple_Cheat_System.Scripts
{
    public class CheatFactory : MonoBehaviour
    {
        /// <summary>
        /// Static, so it is shared by every instance and kept across scene loads; AddAllCheckpoints
        /// clears it before adding the cheats bound to this instance's events.
        /// </summary>
        public static List<Cheat> CheatCodes = new List<Cheat>();
        /// <summary>
        /// The array reference never changes, but Start replaces every element, so a later
        /// instance's Start drops the listeners bound by an earlier one instead of stacking them.
        /// Slots 32 to 39 receive events but no listener or cheat here.
        /// </summary>
        private static readonly UnityEvent[] CheckpointsEvents = new UnityEvent[40];
        /// <summary>
        /// Captured by every listener lambda and read when the event fires, so a GameManager must
        /// exist when Start runs, or each checkpoint cheat hits a null reference when activated.
        /// </summary>
        private GameManager _gameManager;

        private void Start()
        {
            // New events on each run, so the lambdas below bind to this instance's _gameManager
            // and not to one left from an earlier instance.
            for (var i = 0; i < 40; i++)
                CheckpointsEvents[i] = new UnityEvent();
            _gameManager = FindObjectOfType<GameManager>();
            // Level 0 uses indices 0 to 8 (nine checkpoints), level 1 uses 9 to 14, level 2 uses
            // 15 to 20, level 3 uses 21 to 27 and level 4 uses 28 to 31. Every listener passes two
            // fixed floats and the level name, in the same string form the menu uses as its
            // CurrentFloor default.
            CheckpointsEvents[0].AddListener(() => _gameManager.SaveInfo(-34f, -108f, "0 - Beginning"));
            CheckpointsEvents[1].AddListener(() => _gameManager.SaveInfo(57f, -108f, "0 - Beginning"));
            CheckpointsEvents[2].AddListener(() => _gameManager.SaveInfo(170f, -68f, "0 - Beginning"));
            CheckpointsEvents[3].AddListener(() => _gameManager.SaveInfo(272f, -68f, "0 - Beginning"));
            CheckpointsEvents[4].AddListener(() => _gameManager.SaveInfo(369f, -72f, "0 - Beginning"));
            CheckpointsEvents[5].AddListener(() => _gameManager.SaveInfo(515f, -62f, "0 - Beginning"));
            CheckpointsEvents[6].AddListener(() => _gameManager.SaveInfo(653f, -86f, "0 - Beginning"));
            CheckpointsEvents[7].AddListener(() => _gameManager.SaveInfo(733f, -138f, "0 - Beginning"));
            CheckpointsEvents[8].AddListener(() => _gameManager.SaveInfo(931f, -144f, "0 - Beginning"));
          
            // Level 1 starts at index 9, so its checkpoint K is index 9 + K; for example, its
            // checkpoint 3 is index 12, which passes (481, 543).
            CheckpointsEvents[9].AddListener(() => _gameManager.SaveInfo(-104f, 535f, "1 - Dusty Desert"));
            CheckpointsEvents[10].AddListener(() => _gameManager.SaveInfo(31f, 579f, "1 - Dusty Desert"));
            CheckpointsEvents[11].AddListener(() => _gameManager.SaveInfo(271f, 525f, "1 - Dusty Desert"));
            CheckpointsEvents[12].AddListener(() => _gameManager.SaveInfo(481f, 543f, "1 - Dusty Desert"));
            CheckpointsEvents[13].AddListener(() => _gameManager.SaveInfo(712f, 483f, "1 - Dusty Desert"));
            CheckpointsEvents[14].AddListener(() => _gameManager.SaveInfo(883f, 507f, "1 - Dusty Desert"));
            
            CheckpointsEvents[15].AddListener(() => _gameManager.SaveInfo(-152f, 1415f, "2 - New Jungle"));
            CheckpointsEvents[16].AddListener(() => _gameManager.SaveInfo(108f, 1427f, "2 - New Jungle"));
            CheckpointsEvents[17].AddListener(() => _gameManager.SaveInfo(207f, 1325f, "2 - New Jungle"));
            CheckpointsEvents[18].AddListener(() => _gameManager.SaveInfo(617f, 1385f, "2 - New Jungle"));
            CheckpointsEvents[19].AddListener(() => _gameManager.SaveInfo(822f, 1375f, "2 - New Jungle"));
            CheckpointsEvents[20].AddListener(() => _gameManager.SaveInfo(1094f, 1339f, "2 - New Jungle"));
            
            CheckpointsEvents[21].AddListener(() => _gameManager.SaveInfo(-149f, 1999f, "3 - Windy Water"));
            CheckpointsEvents[22].AddListener(() => _gameManager.SaveInfo(63f, 1999f, "3 - Windy Water"));
            CheckpointsEvents[23].AddListener(() => _gameManager.SaveInfo(202f, 2049f, "3 - Windy Water"));
            CheckpointsEvents[24].AddListener(() => _gameManager.SaveInfo(432f, 2041f, "3 - Windy Water"));
            CheckpointsEvents[25].AddListener(() => _gameManager.SaveInfo(679f, 2007f, "3 - Windy Water"));
            CheckpointsEvents[26].AddListener(() => _gameManager.SaveInfo(910f, 2015f, "3 - Windy Water"));
            CheckpointsEvents[27].AddListener(() => _gameManager.SaveInfo(1324f, 2011f, "3 - Windy Water"));
            
            // Level 4 has four checkpoints, at indices 28 to 31, the last slots that get a
            // listener.
            CheckpointsEvents[28].AddListener(() => _gameManager.SaveInfo(68f, 2491f, "4 - Frosty Falls"));
            CheckpointsEvents[29].AddListener(() => _gameManager.SaveInfo(325f, 2495f, "4 - Frosty Falls"));
            CheckpointsEvents[30].AddListener(() => _gameManager.SaveInfo(541f, 2543f, "4 - Frosty Falls"));
            CheckpointsEvents[31].AddListener(() => _gameManager.SaveInfo(889f, 2461f, "4 - Frosty Falls"));

            // Must run after the listeners above, because each Cheat stores the event object in
            // its slot; called earlier, the cheats would hold the previous run's events or null.
            AddAllCheckpoints();

            // The static list is handed to CheatEngine before the CheatEngine component is added
            // to this GameObject.
            CheatEngine.SetCheatLibrary(CheatCodes);
            gameObject.AddComponent<CheatEngine>();
        }

        private static void AddAllCheckpoints()
        {
            // Clearing first keeps repeated Start calls from adding each checkpoint twice.
            CheatCodes.Clear();
            // name drops the space between the two digits while combo keeps it; isPersistent is
            // true for all 32 entries.
            CheatCodes.Add(new Cheat { name = "checkpoint 00", combo = "checkpoint 0 0", isPersistent = true , onCheatActivated = CheckpointsEvents[0]});
            CheatCodes.Add(new Cheat { name = "checkpoint 01", combo = "checkpoint 0 1", isPersistent = true ,onCheatActivated = CheckpointsEvents[1]});
            CheatCodes.Add(new Cheat { name = "checkpoint 02", combo = "checkpoint 0 2", isPersistent = true ,onCheatActivated = CheckpointsEvents[2]});
            CheatCodes.Add(new Cheat { name = "checkpoint 03", combo = "checkpoint 0 3", isPersistent = true ,onCheatActivated = CheckpointsEvents[3]});
            CheatCodes.Add(new Cheat { name = "checkpoint 04", combo = "checkpoint 0 4", isPersistent = true ,onCheatActivated = CheckpointsEvents[4]});
            CheatCodes.Add(new Cheat { name = "checkpoint 05", combo = "checkpoint 0 5", isPersistent = true ,onCheatActivated = CheckpointsEvents[5]});
            CheatCodes.Add(new Cheat { name = "checkpoint 06", combo = "checkpoint 0 6", isPersistent = true ,onCheatActivated = CheckpointsEvents[6]});
            CheatCodes.Add(new Cheat { name = "checkpoint 07", combo = "checkpoint 0 7", isPersistent = true ,onCheatActivated = CheckpointsEvents[7]});
            CheatCodes.Add(new Cheat { name = "checkpoint 08", combo = "checkpoint 0 8", isPersistent = true ,onCheatActivated = CheckpointsEvents[8]});
            
            // The event index runs on from level 0, so 'checkpoint 1 0' maps to
            // CheckpointsEvents[9], which calls SaveInfo(-104, 535, '1 - Dusty Desert').
            CheatCodes.Add(new Cheat { name = "checkpoint 10", combo = "checkpoint 1 0", isPersistent = true , onCheatActivated = CheckpointsEvents[9]});
            CheatCodes.Add(new Cheat { name = "checkpoint 11", combo = "checkpoint 1 1", isPersistent = true , onCheatActivated = CheckpointsEvents[10]});
            CheatCodes.Add(new Cheat { name = "checkpoint 12", combo = "checkpoint 1 2", isPersistent = true , onCheatActivated = CheckpointsEvents[11]});
            CheatCodes.Add(new Cheat { name = "checkpoint 13", combo = "checkpoint 1 3", isPersistent = true , onCheatActivated = CheckpointsEvents[12]});
            CheatCodes.Add(new Cheat { name = "checkpoint 14", combo = "checkpoint 1 4", isPersistent = true , onCheatActivated = CheckpointsEvents[13]});
            CheatCodes.Add(new Cheat { name = "checkpoint 15", combo = "checkpoint 1 5", isPersistent = true , onCheatActivated = CheckpointsEvents[14]});
            
            CheatCodes.Add(new Cheat { name = "checkpoint 20", combo = "checkpoint 2 0", isPersistent = true , onCheatActivated = CheckpointsEvents[15]});
            CheatCodes.Add(new Cheat { name = "checkpoint 21", combo = "checkpoint 2 1", isPersistent = true , onCheatActivated = CheckpointsEvents[16]});
            CheatCodes.Add(new Cheat { name = "checkpoint 22", combo = "checkpoint 2 2", isPersistent = true , onCheatActivated = CheckpointsEvents[17]});
            // Example: combo 'checkpoint 2 3' is bound to index 15 + 3 = 18, which calls
            // SaveInfo(617, 1385, '2 - New Jungle').
            CheatCodes.Add(new Cheat { name = "checkpoint 23", combo = "checkpoint 2 3", isPersistent = true , onCheatActivated = CheckpointsEvents[18]});
            CheatCodes.Add(new Cheat { name = "checkpoint 24", combo = "checkpoint 2 4", isPersistent = true , onCheatActivated = CheckpointsEvents[19]});
            CheatCodes.Add(new Cheat { name = "checkpoint 25", combo = "checkpoint 2 5", isPersistent = true , onCheatActivated = CheckpointsEvents[20]});
            
            CheatCodes.Add(new Cheat { name = "checkpoint 30", combo = "checkpoint 3 0", isPersistent = true , onCheatActivated = CheckpointsEvents[21]});
            CheatCodes.Add(new Cheat { name = "checkpoint 31", combo = "checkpoint 3 1", isPersistent = true , onCheatActivated = CheckpointsEvents[22]});
            CheatCodes.Add(new Cheat { name = "checkpoint 32", combo = "checkpoint 3 2", isPersistent = true , onCheatActivated = CheckpointsEvents[23]});
            CheatCodes.Add(new Cheat { name = "checkpoint 33", combo = "checkpoint 3 3", isPersistent = true , onCheatActivated = CheckpointsEvents[24]});
            CheatCodes.Add(new Cheat { name = "checkpoint 34", combo = "checkpoint 3 4", isPersistent = true , onCheatActivated = CheckpointsEvents[25]});
            CheatCodes.Add(new Cheat { name = "checkpoint 35", combo = "checkpoint 3 5", isPersistent = true , onCheatActivated = CheckpointsEvents[26]});
            CheatCodes.Add(new Cheat { name = "checkpoint 36", combo = "checkpoint 3 6", isPersistent = true , onCheatActivated = CheckpointsEvents[27]});
            
            // Level 4 stops at 'checkpoint 4 3' (index 31), matching the four listeners set in
            // Start.
            CheatCodes.Add(new Cheat { name = "checkpoint 40", combo = "checkpoint 4 0", isPersistent = true , onCheatActivated = CheckpointsEvents[28]});
            CheatCodes.Add(new Cheat { name = "checkpoint 41", combo = "checkpoint 4 1", isPersistent = true , onCheatActivated = CheckpointsEvents[29]});
            CheatCodes.Add(new Cheat { name = "checkpoint 42", combo = "checkpoint 4 2", isPersistent = true , onCheatActivated = CheckpointsEvents[30]});
            CheatCodes.Add(new Cheat { name = "checkpoint 43", combo = "checkpoint 4 3", isPersistent = true , onCheatActivated = CheckpointsEvents[31]});
        }
    }
}
