/*
 * Declares an empty MonoBehaviour in the SimpleCheatSystem namespace, with no fields or methods.
 */
using UnityEngine;

namespace SimpleCheatSystem
{
    public class CheatLibrary : MonoBehaviour
    {
    }
}
