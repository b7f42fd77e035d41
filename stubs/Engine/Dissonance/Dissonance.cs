// Stand-in for Dissonance voice chat (a device-bound host): rooms to broadcast to and listen in, and each player's
// speaking state, which the host or a test sets. No audio is captured or played.
using System.Collections.Generic;
using Mirror;
using UnityEngine;

namespace Dissonance
{
    public enum ChannelPriority { Default }

    public enum NetworkPlayerType { Local, Remote }

    public interface IDissonancePlayer
    {
        string PlayerId { get; }
        Vector3 Position { get; }
        Quaternion Rotation { get; }
        NetworkPlayerType Type { get; }
        bool IsTracking { get; }
    }

    public class VoicePlayerState
    {
        public string Name { get; internal set; }
        public bool IsSpeaking { get; set; }
    }

    public struct RoomChannel
    {
        public string Name;
        public ChannelPriority Priority;
    }

    public class RoomChannels
    {
        public readonly List<RoomChannel> open = new List<RoomChannel>();

        public RoomChannel Open(string roomName, bool amPriority = false, ChannelPriority priority = ChannelPriority.Default)
        {
            var channel = new RoomChannel { Name = roomName, Priority = priority };
            open.Add(channel);
            return channel;
        }
    }

    public class DissonanceComms : MonoBehaviour
    {
        static readonly Dictionary<string, VoicePlayerState> players = new Dictionary<string, VoicePlayerState>();

        public RoomChannels RoomChannels { get; } = new RoomChannels();

        internal static void Reset() { players.Clear(); }

        public VoicePlayerState FindPlayer(string playerId)
        {
            if (!players.TryGetValue(playerId, out VoicePlayerState state))
            {
                state = new VoicePlayerState { Name = playerId };
                players[playerId] = state;
            }
            return state;
        }
    }

    public class VoiceBroadcastTrigger : MonoBehaviour
    {
        public string RoomName;
    }

    public class VoiceReceiptTrigger : MonoBehaviour
    {
        public string RoomName;
    }
}

namespace Dissonance.Integrations.MirrorIgnorance
{
    /// <summary>The player component that tells Dissonance who this player is (its network id).</summary>
    public class MirrorIgnorancePlayer : NetworkBehaviour, IDissonancePlayer
    {
        public string PlayerId { get { return "player" + netId; } }
        public Vector3 Position { get { return transform.position; } }
        public Quaternion Rotation { get { return transform.rotation; } }
        public NetworkPlayerType Type { get { return isLocalPlayer ? NetworkPlayerType.Local : NetworkPlayerType.Remote; } }
        public bool IsTracking { get { return true; } }
    }
}
