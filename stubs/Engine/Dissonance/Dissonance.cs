// Stand-in for Dissonance voice chat (a device-bound host): rooms to broadcast to and listen in, and each player's
// speaking state, which the host or a test sets. No audio is captured or played.
using System.Collections.Generic;
using Mirror;
using UnityEngine;

namespace Dissonance
{
    public enum ChannelPriority { Default }

    public interface IDissonancePlayer
    {
        string PlayerId { get; }
    }

    public class VoicePlayerState
    {
        public bool IsSpeaking { get; set; }
    }

    public struct RoomChannel
    {
        public string Name;
    }

    public class RoomChannels
    {
        public readonly List<RoomChannel> open = new List<RoomChannel>();

        public RoomChannel Open(string roomName, bool amPriority = false, ChannelPriority priority = ChannelPriority.Default)
        {
            var channel = new RoomChannel { Name = roomName };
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
                state = new VoicePlayerState();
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
    }
}
