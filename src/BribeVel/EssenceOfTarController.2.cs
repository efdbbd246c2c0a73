/*
 * Defines a Unity component whose engine-called Start and Update hooks have empty bodies, so
 * attaching it adds no behaviour.
 */
using UnityEngine;
using RoR2;
using EntityStates;
using R2API.Networking.Interfaces;
using R2API.Networking;
using R2API;
using On.RoR2;

namespace BribeVel
{
    public class EssenceOfTarController : MonoBehaviour
    {
        void Start()
        {

        }

        void Update()
        {

        }
    }
}
