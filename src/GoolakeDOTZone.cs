/*
 * Adds a one-second timed ClayGoo buff to a character body on each physics step it stays inside
 * this trigger.
 */
using RoR2;
using UnityEngine;

public class GoolakeDOTZone : MonoBehaviour
{
    private void OnTriggerStay(Collider other)
    {
        CharacterBody characterBody = other.GetComponent<CharacterBody>();
        if (characterBody)
        {
            characterBody.AddTimedBuff(RoR2Content.Buffs.ClayGoo, 1f);
        }
    }
}
