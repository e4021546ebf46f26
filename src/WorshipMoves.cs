/*
 * Gathers the eye blast's projectile, speeds, sounds and effects from the game's own entity
 * states, once per run, for both attack states. ChargeIcicle and FireIcicle each call LookUp on
 * entry, and only the first call does any work. Anything that can't be read is left null or zero.
 * Missing objects are then loaded straight from the game's assets, while missing sound names stay
 * null for the states to check.
 */
using System;
using EntityStates;
using EntityStates.RoboBallBoss.Weapon;
using R2API;
using RoR2;
using RoR2.Projectile;
using RoR2.Skills;
using UnityEngine;

namespace MegaScavenger
{
    // The Alloy Worship Unit's eye blast, read from the game's own entity states the
    // way the boss initialises them, so the sounds and effects are the game's.
    internal static class WorshipMoves
    {
        /// <summary>
        /// Set before the lookup runs, so a failed read isn't retried on every attack.
        /// </summary>
        private static bool lookedUp;

        public static GameObject Projectile;
        public static GameObject ChargeEffect;
        public static GameObject Flash;
        public static string ChargeSound;
        public static string FireSound;
        public static float Speed;

        public static void LookUp()
        {
            if (lookedUp) { return; }
            lookedUp = true;

            // An exception keeps whatever fields were already read; the fallbacks after the catch
            // fill in missing objects.
            try
            {
                FireSuperEyeblast fire = new FireSuperEyeblast();
                EntityStateCatalog.InitializeStateFields(fire);
                Projectile = fire.projectilePrefab;
                Speed = fire.projectileSpeed;

                ChargeSuperEyeblast charge = new ChargeSuperEyeblast();
                EntityStateCatalog.InitializeStateFields(charge);
                FireSound = FireEyeBlast.attackString;
                Flash = FireEyeBlast.muzzleflashEffectPrefab;
                ChargeSound = ChargeEyeblast.attackString;
                ChargeEffect = ChargeEyeblast.chargeEffectPrefab;
            }
            catch (Exception e)
            {
                ScavPlugin.Log.LogWarning("Couldn't read the Alloy Worship Unit's attack: " + e.Message);
            }

            // Our own version of the projectile, where it was made; otherwise the
            // game's assets fill in whatever is missing.
            if (IcicleCannon.Projectile) { Projectile = IcicleCannon.Projectile; }
            // This fallback is the unmodified boss projectile, used when IcicleCannon couldn't
            // build its own.
            if (!Projectile) { Projectile = ScavAssets.Load<GameObject>(RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_RoboBallBoss.SuperRoboBallProjectile_prefab); }
            if (!Flash) { Flash = ScavAssets.Load<GameObject>(RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_RoboBallBoss.MuzzleflashRoboBall_prefab); }
            if (!ChargeEffect) { ChargeEffect = ScavAssets.Load<GameObject>(RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_RoboBallBoss.ChargeEyeBlast_prefab); }

            // Sound names can still be empty here; ChargeIcicle skips empty names and FireIcicle
            // falls back to a list of other sounds.
            ScavPlugin.Log.LogDebug($"Alloy Worship Unit attack: projectile {(Projectile ? Projectile.name : "none")} at speed {Speed}, " +
                $"charge sound '{ChargeSound}', fire sound '{FireSound}', flash {(Flash ? Flash.name : "none")}, charge effect {(ChargeEffect ? ChargeEffect.name : "none")}.");
        }
    }
}
