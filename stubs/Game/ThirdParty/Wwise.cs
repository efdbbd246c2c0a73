// Stand-in for the Wwise Unity integration (AkSoundEngine, AkBank, AkEvent, AK.Wwise, the Wwise
// reference assets): the sound engine keeps the events playing, by playing ID, with their RTPC
// values. No sound is made. Not the library (see README).
using System;
using System.Collections.Generic;
using UnityEngine;

public enum AKRESULT { AK_NotImplemented = 0, AK_Success = 1, AK_Fail = 2 }

public static class AkSoundEngine
{
    public const uint AK_INVALID_PLAYING_ID = 0;

    /// <summary>A posted event that has not been stopped.</summary>
    public sealed class PlayingEvent
    {
        public uint playingId;
        public string eventName;
        public GameObject gameObject;
        public readonly Dictionary<string, float> rtpcValues = new Dictionary<string, float>();
    }

    static uint nextPlayingId = 1;
    static readonly Dictionary<uint, PlayingEvent> playing = new Dictionary<uint, PlayingEvent>();
    static readonly List<string> posted = new List<string>();

    /// <summary>Stand-in only: every event name posted, in order.</summary>
    public static IReadOnlyList<string> PostedEvents => posted;
    /// <summary>Stand-in only: the events posted and not stopped.</summary>
    public static IReadOnlyCollection<PlayingEvent> PlayingEvents => playing.Values;

    public static uint PostEvent(string in_pszEventName, GameObject in_gameObjectID)
    {
        if (string.IsNullOrEmpty(in_pszEventName)) return AK_INVALID_PLAYING_ID;
        uint id = nextPlayingId++;
        playing[id] = new PlayingEvent { playingId = id, eventName = in_pszEventName, gameObject = in_gameObjectID };
        posted.Add(in_pszEventName);
        return id;
    }

    public static void StopPlayingID(uint in_playingID) => playing.Remove(in_playingID);

    public static AKRESULT SetRTPCValueByPlayingID(string in_pszRtpcName, float in_value, uint in_playingID)
    {
        if (!playing.TryGetValue(in_playingID, out PlayingEvent e)) return AKRESULT.AK_Fail;
        e.rtpcValues[in_pszRtpcName] = in_value;
        return AKRESULT.AK_Success;
    }
}

/// <summary>A Wwise object (bank, event) named by an asset.</summary>
public class WwiseObjectReference : ScriptableObject
{
    public string objectName = "";
}
public class WwiseBankReference : WwiseObjectReference { }
public class WwiseEventReference : WwiseObjectReference { }

namespace AK.Wwise
{
    [Serializable]
    public abstract class BaseType
    {
        [SerializeField] WwiseObjectReference reference;
        public WwiseObjectReference WwiseObjectReference { get => reference; set => reference = value; }
    }

    [Serializable] public class Bank : BaseType { }
    [Serializable] public class Event : BaseType { }
}

/// <summary>Loads a sound bank (the bank named by data).</summary>
public class AkBank : MonoBehaviour
{
    public AK.Wwise.Bank data = new AK.Wwise.Bank();
}

/// <summary>Posts a sound event (the event named by data).</summary>
public class AkEvent : MonoBehaviour
{
    public AK.Wwise.Event data = new AK.Wwise.Event();
}
