/*
 * Moves achievements in the game's achievement tree so that each one sits under the achievement
 * that unlocks a chosen survivor. Init fills Bodies from three Plugin dictionaries and then from
 * literal entries, and queues Apply on RoR2Application.onLoad. Apply resolves each body name to
 * its survivor's unlockable and then to the achievement behind it. It rewires the prerequisite and
 * the child arrays on both the old parent and the new one, then rebuilds the achievement list
 * order by reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using RoR2;
using RoR2.UI;

namespace ChallengingUnlocks
{
    internal static class ParentOrder
    {
        // Achievement ids, each with the body whose survivor unlock becomes its parent.
        internal static readonly Dictionary<string, string> Bodies = new Dictionary<string, string>();

        internal static void Init()
        {
            // A later assignment overwrites an earlier one with the same key, so the literal
            // entries below win over the dictionaries, and a later dictionary wins over an earlier
            // one.
            foreach (var entry in Plugin.NoirBodies)
                Bodies[entry.Key] = entry.Value;
            foreach (var entry in Plugin.JudgementBodies)
                Bodies[entry.Key] = entry.Value;
            foreach (var entry in Plugin.VoidRunBodies)
                Bodies[entry.Key] = entry.Value;

            Bodies["EvrotorMechaFiendDecompile"] = "VoidSurvivorBody";
            Bodies["EvrotorBiomassFalseSon"] = "FalseSonBody";
            Bodies["EvrotorFenrisCaptainAtlas"] = "CaptainBody";
            Bodies["EvrotorSteelConvictionCaptain"] = "CaptainBody";
            Bodies["EvrotorFenrisRailPyro"] = "RailgunnerBody";
            Bodies["EvrotorFenrisRailKinetic"] = "RailgunnerBody";
            Bodies["EvrotorSummerRailgunner"] = "RailgunnerBody";
            Bodies["EvrotorSolusRailgunnerPurge"] = "RailgunnerBody";
            Bodies["EvrotorSummerVoidFiend"] = "VoidSurvivorBody";
            Bodies["EvrotorFreereinSeeker"] = "SeekerBody";
            Bodies["EvrotorAdornedFalseSon"] = "FalseSonBody";
            Bodies["EvrotorMimikyuDrifter"] = "DrifterBody";

            // Apply is queued for load instead of running here because it queries the achievement,
            // body and survivor catalogs; each call to Init adds another subscription.
            RoR2Application.onLoad += Apply;
        }

        static void Apply()
        {
            try
            {
                int moved = 0;
                foreach (var entry in Bodies)
                {
                    var def = AchievementManager.GetAchievementDef(entry.Key);
                    if (def == null)
                    {
                        continue;
                    }

                    var prefab = BodyCatalog.FindBodyPrefab(entry.Value);
                    // The Unity truthiness test treats a missing or destroyed prefab as absent. A
                    // survivor with no unlockable has no parent achievement and is skipped.
                    var sdef = prefab ? SurvivorCatalog.FindSurvivorDefFromBody(prefab) : null;
                    if (sdef == null || sdef.unlockableDef == null)
                    {
                        continue;
                    }

                    var parent = AchievementManager.GetAchievementDefFromUnlockable(sdef.unlockableDef.cachedName);
                    // Skips the case where the survivor's unlock is this achievement itself, which
                    // would make it its own prerequisite.
                    if (parent == null || parent.identifier == def.identifier)
                    {
                        continue;
                    }

                    // Already in place.
                    if (def.prerequisiteAchievementIdentifier == parent.identifier)
                    {
                        continue;
                    }

                    // An empty prerequisite means there is no previous parent to detach from.
                    var old = string.IsNullOrEmpty(def.prerequisiteAchievementIdentifier)
                        ? null
                        : AchievementManager.GetAchievementDef(def.prerequisiteAchievementIdentifier);
                    if (old != null && old.childAchievementIdentifiers != null)
                    {
                        // Drops this id from the old parent's children so it is not listed under
                        // two parents.
                        old.childAchievementIdentifiers = old.childAchievementIdentifiers
                            .Where(c => c != def.identifier).ToArray();
                    }

                    def.prerequisiteAchievementIdentifier = parent.identifier;
                    // A null child array is treated as empty, and the Contains check keeps the id
                    // from being appended twice.
                    var children = parent.childAchievementIdentifiers ?? new string[0];
                    if (!children.Contains(def.identifier))
                    {
                        parent.childAchievementIdentifiers = children.Concat(new[] { def.identifier }).ToArray();
                    }
                    // Counts only rewired achievements, not those skipped or already in place.
                    moved++;
                }

                // Rebuild the list order from the new links.
                var rebuild = AccessTools.Method(typeof(AchievementListPanelController), "BuildAchievementListOrder");
                // The method is found by name and invoked as static with no arguments. If it is
                // not found, the links still change but the list order is not rebuilt.
                if (rebuild != null)
                {
                    rebuild.Invoke(null, null);
                }

                Plugin.Log.LogInfo($"Placed {moved} skin achievement(s) under their character's unlock.");
            }
            catch (Exception e)
            {
                // Entries moved before an exception keep their new links, and the rest are left
                // unchanged.
                Plugin.Log.LogError(e);
            }
        }
    }
}
