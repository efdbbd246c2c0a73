/*
 * Subclasses WormBodyPositionsDriver unchanged, giving a distinct type to attach.
 */
using UnityEngine;
using RoR2;
using RoR2.Networking;
using UnityEngine.Networking;


namespace PriraTix
{
    public class WormBodyPositionsDriver2 : WormBodyPositionsDriver
    {
    }
}
