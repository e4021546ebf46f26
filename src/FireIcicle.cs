/*
 * The firing state reached from ChargeIcicle. It plays the fire animation, the muzzle flash and a
 * fire sound. On the authority it launches the configured number of blasts, fanned sideways around
 * one arc computed by IcicleCannon.ArcVelocity. It ends once the free-to-move share of the
 * animation has passed, handing the body back to the main state while the animation finishes.
 */
using EntityStates;
using R2API;
using RoR2;
using RoR2.Projectile;
using RoR2.Skills;
using UnityEngine;

namespace MegaScavenger
{
    public class FireIcicle : BaseSkillState
    {
        private float duration;

        public override void OnEnter()
        {
            base.OnEnter();
            ScavMoves.LookUp();
            WorshipMoves.LookUp();
            Planted.Begin(this);

            float recovery = ScavPlugin.IcicleRecovery.Value > 0f ? ScavPlugin.IcicleRecovery.Value : ScavMoves.CannonDuration;
            // Example: a 3 s recovery at rate 1 and a 0.5 free-to-move share end the state after
            // 1.5 s; the result never drops below 0.3 s.
            float animation = recovery / ScavAssets.Rate(attackSpeedStat);

            // The animation plays in full; the state itself ends after the configured
            // share of it, when the body is free to move again.
            duration = Mathf.Max(0.3f, animation * Mathf.Clamp01(ScavPlugin.IcicleFreeToMove.Value));

            StartAimMode(animation + 1f);

            ScavAssets.Play(this, "Body", "FireEnergyCannon", "FireEnergyCannon.playbackRate", animation, 0.1f);

            if (WorshipMoves.Flash)
            {
                EffectManager.SimpleMuzzleFlash(WorshipMoves.Flash, gameObject, ScavMoves.CannonMuzzle, false);
            }

            // The candidates run from the boss's own fire sound to the Scavenger's cannon sound as
            // the last choice.
            ScavAssets.PlayFirstSound(gameObject, new[]
            {
                WorshipMoves.FireSound,
                "Play_roboBall_attack1_shoot",
                "Play_roboBall_attack1_fire",
                "Play_roboBall_attack1_explode",
                ScavMoves.CannonSound
            });

            AddRecoil(-3f, -4f, -1f, 1f);
            characterBody.AddSpreadBloom(1f);

            // Only the authority spawns shots; with no projectile, the animation and sound still
            // play but nothing is fired.
            if (isAuthority && WorshipMoves.Projectile)
            {
                ScavAssets.FromMuzzle(this, ScavMoves.CannonMuzzle, out Vector3 start, out _);
                Vector3 target = ScavAssets.GetAimPoint(GetAimRay(), gameObject);
                // One velocity for the centre shot; the others are rotations of it about the
                // vertical, so they keep its speed and pitch but land to either side of the aim
                // point.
                Vector3 velocity = IcicleCannon.ArcVelocity(start, target);

                DamageTypeCombo typeCombo = default;
                typeCombo.damageSource = DamageSource.Primary;

                int count = Mathf.Max(1, ScavPlugin.IcicleCount.Value);
                float spread = ScavPlugin.IcicleSpread.Value;

                for (int i = 0; i < count; i++)
                {
                    // Example: three shots with a spread of 20 give −10°, 0° and 10°; a single
                    // shot skips the division by count − 1.
                    float angle = count == 1 ? 0f : Mathf.Lerp(-spread * 0.5f, spread * 0.5f, i / (float)(count - 1));
                    Vector3 direction = Quaternion.AngleAxis(angle, Vector3.up) * velocity;

                    // speedOverride uses the arc's full magnitude, so each shot leaves at the
                    // speed ArcVelocity chose, not the prefab's default. IcicleDamage is a
                    // percentage, so 300 deals three times damageStat.
                    FireProjectileInfo info = new FireProjectileInfo
                    {
                        projectilePrefab = WorshipMoves.Projectile,
                        position = start,
                        rotation = Util.QuaternionSafeLookRotation(direction),
                        speedOverride = direction.magnitude,
                        owner = gameObject,
                        damage = damageStat * ScavPlugin.IcicleDamage.Value / 100f,
                        force = 600f,
                        crit = RollCrit(),
                        damageTypeOverride = typeCombo
                    };
                    // RollCrit runs inside the loop, so each shot rolls its crit separately.
                    ProjectileManager.instance.FireProjectile(info);
                }
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // The state ends at duration while the fire animation keeps playing;
            // LocomotionWatchdog takes care of the animator afterwards.
            if (isAuthority && fixedAge >= duration)
            {
                ScavPlugin.Log.LogDebug($"[anim] Alloy Cannon: free to move after {fixedAge:0.00}s.");
                outer.SetNextStateToMain();
            }
        }

        public override void OnExit()
        {
            Planted.End(this);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // For the first 0.4 s only PrioritySkill or higher can interrupt, so the shot isn't
            // cut off right after firing.
            return fixedAge < 0.4f ? InterruptPriority.PrioritySkill : InterruptPriority.Skill;
        }
    }
}
