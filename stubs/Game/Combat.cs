/*
 * Stand-in for the game's (RoR2) effects, sounds, damage types, blasts and small utilities.
 * EffectManager and Util.PlaySound record what was shown or played, and where, in the event log;
 * a blast damages the bodies of other teams within its radius.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RoR2
{
    public enum DamageType
    {
        Generic = 0
    }

    public enum DamageTypeExtended
    {
        Generic = 0
    }

    public enum DamageSource
    {
        NoneSpecified = 0,
        Primary = 1,
        Secondary = 2,
        Utility = 4,
        Special = 8
    }

    public struct DamageTypeCombo
    {
        public DamageType damageType;
        public DamageTypeExtended damageTypeExtended;
        public DamageSource damageSource;

        public DamageTypeCombo(DamageType damageType, DamageTypeExtended damageTypeExtended, DamageSource damageSource)
        {
            this.damageType = damageType;
            this.damageTypeExtended = damageTypeExtended;
            this.damageSource = damageSource;
        }
    }

    public class EffectData
    {
        public Vector3 origin;
        public Quaternion rotation = Quaternion.identity;
        public float scale = 1f;
    }

    /// <summary>Marks a prefab as an effect; a shown copy says when it shows and when it ends.</summary>
    public class EffectComponent : MonoBehaviour
    {
        private void Start()
        {
            EventLog.Add($"effect {name} shows at {transform.position}");
        }

        private void OnDestroy()
        {
            EventLog.Add($"effect {name} ends");
        }
    }

    public class ScaleParticleSystemDuration : MonoBehaviour
    {
        public float newDuration = 1f;
    }

    public static class EffectManager
    {
        /// <summary>Every effect shown: its name and where.</summary>
        public static readonly List<(string name, Vector3 position)> Shown = new List<(string, Vector3)>();

        /// <summary>
        /// The transmit argument is ignored in this stub, unlike the game, where true also sends
        /// the effect to the other clients over the network. The effect is only recorded in Shown
        /// and the event log.
        /// </summary>
        public static void SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit)
        {
            if (!effectPrefab)
            {
                return;
            }
            Shown.Add((effectPrefab.name, effectData.origin));
            EventLog.Add($"effect {effectPrefab.name} at {effectData.origin} (scale {effectData.scale:0.0})");
        }

        /// <summary>Shows an effect at a named muzzle of the object's model.</summary>
        public static void SimpleMuzzleFlash(GameObject effectPrefab, GameObject obj, string muzzleName, bool transmit)
        {
            if (!effectPrefab || !obj)
            {
                return;
            }
            ModelLocator locator = obj.GetComponent<ModelLocator>();
            ChildLocator children = locator && locator.modelTransform ? locator.modelTransform.GetComponent<ChildLocator>() : null;
            Transform muzzle = children ? children.FindChild(muzzleName) : null;
            Vector3 at = muzzle ? muzzle.position : obj.transform.position;
            Shown.Add((effectPrefab.name, at));
            EventLog.Add($"effect {effectPrefab.name} at {obj.name}'s {(muzzle ? muzzleName : "centre")} {at}");
        }
    }

    public static class Util
    {
        private static uint lastPlayingId;

        /// <summary>Every sound played: its name and where.</summary>
        public static readonly List<(string name, Vector3 position)> Played = new List<(string, Vector3)>();

        /// <summary>Plays a sound on an object; a non-zero id for a non-empty name.</summary>
        public static uint PlaySound(string soundString, GameObject gameObject)
        {
            if (string.IsNullOrEmpty(soundString))
            {
                return 0;
            }
            Vector3 at = gameObject ? gameObject.transform.position : Vector3.zero;
            Played.Add((soundString, at));
            EventLog.Add($"sound {soundString} on {(gameObject ? gameObject.name : "nothing")}");
            // The id here is a running counter that starts at 1, unlike the game, where the id
            // comes from the Wwise sound engine posting the event.
            return ++lastPlayingId;
        }

        public static Quaternion QuaternionSafeLookRotation(Vector3 forward)
        {
            return forward.sqrMagnitude > 1e-8f ? Quaternion.LookRotation(forward) : Quaternion.identity;
        }

        /// <summary>True with the given chance in percent.</summary>
        public static bool CheckRoll(float percentChance)
        {
            return percentChance > 0f && UnityEngine.Random.Range(0f, 100f) < percentChance;
        }

        /// <summary>The aim turned by a random angle up to the spread, scaled per axis, around itself.</summary>
        public static Vector3 ApplySpread(Vector3 aimDirection, float minSpread, float maxSpread, float spreadYawScale, float spreadPitchScale)
        {
            Vector3 up = Vector3.up;
            Vector3 side = Vector3.Cross(up, aimDirection);
            if (side.sqrMagnitude < 1e-6f)
            {
                side = Vector3.right;
            }
            Vector3 lift = Vector3.Cross(aimDirection, side);
            float spread = UnityEngine.Random.Range(minSpread, maxSpread);
            float around = UnityEngine.Random.Range(0f, 360f);
            float yaw = spread * (float)Math.Cos(around * Math.PI / 180.0) * spreadYawScale;
            float pitch = spread * (float)Math.Sin(around * Math.PI / 180.0) * spreadPitchScale;
            return Quaternion.AngleAxis(yaw, lift) * (Quaternion.AngleAxis(pitch, side) * aimDirection);
        }
    }

    /// <summary>Damages every body of another team whose capsule comes within the radius.</summary>
    public class BlastAttack
    {
        public enum FalloffModel
        {
            None,
            Linear,
            SweetSpot
        }

        public GameObject attacker;
        public GameObject inflictor;
        public TeamIndex teamIndex;
        public Vector3 position;
        public float radius;
        public float baseDamage;
        public float baseForce;
        public bool crit;
        public float procCoefficient = 1f;
        public FalloffModel falloffModel;
        public DamageTypeCombo damageType;

        /// <summary>Deals the blast; returns the bodies it hit.</summary>
        public List<CharacterBody> Fire()
        {
            List<(CharacterBody body, float falloff)> targets = new List<(CharacterBody, float)>();
            foreach (CharacterBody body in World.Objects.Select(o => o.GetComponent<CharacterBody>()).Where(b => b && b.healthComponent && b.healthComponent.alive))
            {
                if (TeamComponent.GetObjectTeam(body.gameObject) == teamIndex)
                {
                    continue;
                }
                CapsuleCollider capsule = body.GetComponent<CapsuleCollider>();
                Vector3 nearest = capsule ? capsule.ClosestPoint(position) : body.corePosition;
                float distance = (nearest - position).magnitude;
                if (distance <= radius)
                {
                    // Only Linear lowers the damage here. SweetSpot deals full damage at any
                    // distance in range, unlike the game, which cuts it by three quarters beyond
                    // half the radius.
                    targets.Add((body, falloffModel == FalloffModel.Linear ? 1f - Mathf.Clamp01(distance / Mathf.Max(radius, 1e-4f)) : 1f));
                }
            }
            List<CharacterBody> hit = targets.Select(t => t.body).ToList();
            EventLog.Add($"blast at {position} radius {radius:0.0} for {baseDamage:0.0}: {(hit.Count == 0 ? "no one" : string.Join(", ", hit.Select(b => b.name)))}");
            foreach ((CharacterBody body, float falloff) in targets)
            {
                body.healthComponent.TakeDamage(new DamageInfo
                {
                    attacker = attacker,
                    inflictor = inflictor,
                    damage = baseDamage * falloff,
                    crit = crit,
                    position = position,
                    force = baseForce,
                    procCoefficient = procCoefficient,
                    damageType = damageType
                });
            }
            return hit;
        }
    }
}
