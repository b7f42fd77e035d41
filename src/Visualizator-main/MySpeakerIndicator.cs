/*
 * Shows the indicator object on a remote player's copy while Dissonance reports that player as
 * speaking, and hides it otherwise. Start looks up the player's voice state, and Update retries
 * that lookup until it succeeds, then sets the indicator's visibility every frame.
 */
using Dissonance;
using Mirror;
using TMPro;
using UnityEngine;

public class MySpeakerIndicator : NetworkBehaviour
{
    public GameObject _indicator;
    private IDissonancePlayer _player;
    private VoicePlayerState _state;
    private DissonanceComms _dissonanceComms;
    private VoicePlayerState _voicePlayerState;
    

    void Start()
    {
        // Lookups run only on remote copies seen by a client, so on the local player or a server
        // the fields stay null and Update does nothing.
        if (!isLocalPlayer && !isServer)
        {
            _player = this.GetComponent<IDissonancePlayer>();
            _dissonanceComms = FindObjectOfType<DissonanceComms>();

            if (_dissonanceComms != null && _player != null)
            {
                _voicePlayerState = _dissonanceComms.FindPlayer(_player.PlayerId);
            }
        }
    }

    private void Update()
    {
        // Retries each frame while the lookup has not yet returned a state.
        if (_voicePlayerState == null && _dissonanceComms != null && _player != null)
        {
            _voicePlayerState = _dissonanceComms.FindPlayer(_player.PlayerId);
        }
        if (!isLocalPlayer && !isServer && _voicePlayerState != null)
        {
            if (_voicePlayerState.IsSpeaking)
            {
                _indicator.SetActive(true);
            }
            else
            {
                Debug.Log("молчит");
                _indicator.SetActive(false);
            }
        }
    }
}
