/*
 * Droplet kinds: None is -1, and the rest count 0 through 3.
 */
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace PriraTix
{
    public enum DropletTypes
    {
        None = -1,
        FuelCell,
        Relic,
        RelicEmpty,
        SagesBook,
    }
}
