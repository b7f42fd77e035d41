/*
 * Declares a Mirror NetworkBehaviour component that defines no members of its own.
 */
using Mirror;
using UnityEngine;
using UnityEngine.UI;

public class PlayerGameObjectInteractive : NetworkBehaviour
{
}
