/*
 * Stand-in for the game's sound engine (Wwise): stopping a playing sound, which the game's event
 * log records, and the sound-event component that prefabs carry.
 */
using RoR2;

/// <summary>The sound engine.</summary>
public static class AkSoundEngine
{
    /// <summary>Stops a playing sound; records "sound ID stopped" in the game's event log.</summary>
    public static void StopPlayingID(uint playingID)
    {
        EventLog.Add($"sound {playingID} stopped");
    }
}

/// <summary>A component that plays a sound event; here it does nothing.</summary>
public class AkEvent : UnityEngine.MonoBehaviour
{
}
