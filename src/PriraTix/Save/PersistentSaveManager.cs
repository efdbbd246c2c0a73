/*
 * Keeps chosen unlockables across saves by storing them as marker entries in the profile's
 * achievement list. ModInit installs hooks on the profile XML save and load. Before saving, each
 * owned unlockable in toSaveUnlockables is written as a "token:" entry; after loading, any entry
 * starting with a registered token grants that unlockable again.
 */
using HG;
using UnityEngine;
using UnityEngine.Networking;
using RoR2;
using System.Text;
using System.Collections.Generic;
using System.Xml.Linq;

namespace PriraTix.Save
{
    public class PersistentSaveManager : MonoBehaviour
    {
        public static List<UnlockableDef> toSaveUnlockables = new List<UnlockableDef>();

        /// <summary>
        /// Must run before profiles are saved or loaded; calling it twice would attach each hook
        /// twice.
        /// </summary>
        public static void ModInit()
        {
            On.RoR2.XmlUtility.ToXml += XmlUtility_ToXml;
            On.RoR2.XmlUtility.FromXml += XmlUtility_FromXml;
        }

        private static XDocument XmlUtility_ToXml(On.RoR2.XmlUtility.orig_ToXml orig,RoR2.UserProfile userProfile)
        {
            // One pooled builder serves the whole loop and is returned before the original
            // serializer writes out the updated list.
            StringBuilder stringBuilder = StringBuilderPool.RentStringBuilder();
            foreach (UnlockableDef toSaveUnlockable in toSaveUnlockables)
            {
                AddOrUpdateUnlockableAchievement(userProfile,toSaveUnlockable,stringBuilder);
            }
            StringBuilderPool.ReturnStringBuilder(stringBuilder);
            return orig(userProfile);
        }

        /// <summary>
        /// Unowned unlockables are skipped, leaving any old marker in place. For an owned one, a
        /// nameToken T yields "T:", which replaces the last entry starting with T, or is appended
        /// if none matches.
        /// </summary>
        public static void AddOrUpdateUnlockableAchievement(UserProfile userProfile, UnlockableDef unlockable, StringBuilder stringBuilder)
        {
            if (!userProfile.HasUnlockable(unlockable))
            {
                return;
            }

            stringBuilder.Clear();
            stringBuilder.Append(unlockable.nameToken);
            stringBuilder.Append(':');
            for (int i = userProfile.achievementsList.Count - 1; i >= 0; i--)
            {
                if (userProfile.achievementsList[i].StartsWith(unlockable.nameToken))
                {
                    userProfile.achievementsList[i] = stringBuilder.ToString();
                    return;
                }
            }

            userProfile.achievementsList.Add(stringBuilder.ToString());
        }

        private static RoR2.UserProfile XmlUtility_FromXml(On.RoR2.XmlUtility.orig_FromXml orig, XDocument doc)
        {
            RoR2.UserProfile userProfile = orig(doc);
            foreach (UnlockableDef toSaveUnlockable in toSaveUnlockables)
            {
                for (int i = userProfile.achievementsList.Count - 1; i >= 0; i--)
                {
                    // Every entry starting with the token triggers a grant, including one that
                    // only shares the token as a prefix.
                    if (userProfile.achievementsList[i].StartsWith(toSaveUnlockable.nameToken))
                    {
                        userProfile.GrantUnlockable(toSaveUnlockable);
                    }
                }
            }
            return userProfile;
        }
    }
}
