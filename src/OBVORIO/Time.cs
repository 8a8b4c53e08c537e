using UnityEngine;

namespace OBVORIO
{
    /// <summary>
    /// Inside OBVORIO, this name hides UnityEngine.Time; write UnityEngine.Time for engine timing.
    /// </summary>
    public class Time : MonoBehaviour
    {
        public static bool isDay { get => GameClock.IsDay; }
    }
}
