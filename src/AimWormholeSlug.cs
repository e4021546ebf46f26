/*
 * Runs the Wormhole Slug as two entity states. AimWormholeSlug is entered when the key goes down:
 * he plays the sack prep, holds a still lightning orb at the sack muzzle with the Nano-Bomb's
 * charge glow and sound, and the authority sees the arc the throw would take and a marker at the
 * aim point, which is kept within the aim range. When the key is released, after at least 0.2 s,
 * the authority throws the slug from the hand at the Speed setting, on the arc ThrowVelocity
 * computes to fall onto the aim point, and moves on to WormholeRecover. WormholeRecover plays the
 * sack throw with the lightning flash and fire sound, then returns to the main state. Both states
 * plant the body. The landing is handled by WormholeImpact and WormholeSlug.Teleport.
 */
using EntityStates;
using RoR2;
using RoR2.Projectile;
using UnityEngine;


namespace MegaScavenger
{
    //Holds the orb and shows the throw while the key is held; throws the slug when it is released.
    public class AimWormholeSlug : BaseSkillState
    {
        GameObject heldOrb;
        GameObject chargeEffect;
        uint chargeSound;
        /// <summary>
        /// The arc preview and the landing marker. Only the authority makes them, so on other
        /// machines both stay null.
        /// </summary>
        GameObject arc;
        GameObject marker;


        public override void OnEnter ()
        {
            base.OnEnter();
            ScavMoves.LookUp();
            MageEffects.LookUp();
            Planted.Begin(this);

            // The wind-up is the monster's sack prep, shortened by attack speed. The prep animation
            // and the glow's particles take that long; the state itself lasts as long as the key
            // is held.
            float windup = ScavMoves.PrepSackDuration / ScavAssets.Rate(attackSpeedStat);
            StartAimMode(windup + 1f);
            ScavAssets.Play(this, "Body", "PrepSack", "PrepSack.playbackRate", windup, 0.1f);

            // The orb, the glow and the charge sound show on every machine. The still orb sits at
            // the sack muzzle until the throw, the size of the one that flies: the Orb Size
            // setting, floored at 0.1 as Create floors it.
            heldOrb = ScavAssets.Hold(this, WormholeSlug.HeldOrb, ScavMoves.SackMuzzle, Mathf.Max(0.1f, ScavPlugin.WormholeSize.Value));
            chargeEffect = MageEffects.AttachCharge(this, MageEffects.LightningCharge, ScavMoves.SackMuzzle, windup, 1f);
            if (!string.IsNullOrEmpty(MageEffects.LightningChargeSound))
            {
                chargeSound = Util.PlaySound(MageEffects.LightningChargeSound, gameObject);
            }

            // Only the authority sees the arc and the marker; Update places them every frame.
            if (isAuthority)
            {
                if (WormholeSlug.ArcVisualizer)
                {
                    arc = Object.Instantiate(WormholeSlug.ArcVisualizer);
                }
                if (WormholeSlug.EndpointVisualizer)
                {
                    marker = Object.Instantiate(WormholeSlug.EndpointVisualizer);
                }
            }
        }

        public override void Update ()
        {
            base.Update();
            if (!isAuthority)
            {
                return;
            }

            // The preview shows the throw that releasing now would make: the arc starts at the
            // hand and faces along the launch velocity, and the marker sits on the aim point.
            Vector3 target = FindTarget();
            ScavAssets.FromMuzzle(this, ScavMoves.SackMuzzle, out Vector3 hand, out _);
            Vector3 velocity = ThrowVelocity(hand, Touchdown(target));
            if (arc)
            {
                arc.transform.position = hand;
                arc.transform.rotation = Util.QuaternionSafeLookRotation(velocity);
            }
            if (marker)
            {
                marker.transform.position = target;
            }
        }

        public override void FixedUpdate ()
        {
            base.FixedUpdate();
            StartAimMode(1f);

            // Throws only on the authority, after at least 0.2 s in the state and once the key is
            // released.
            if (!isAuthority || fixedAge < 0.2f || IsKeyDownAuthority())
            {
                return;
            }

            Throw();
            outer.SetNextState(new WormholeRecover());
        }

        //Where the slug is aimed: the aim point, pulled in along the line from his feet to no farther
        //than the aim range.
        Vector3 FindTarget ()
        {
            // Example: with a range of 70 and an aim point 100 m from the feet, the point is moved
            // to 70 m along the same line; the distance is measured in three dimensions, height
            // included.
            Vector3 aimPoint = ScavAssets.GetAimPoint(GetAimRay(), gameObject);
            Vector3 reach = aimPoint - characterBody.footPosition;
            float range = ScavPlugin.WormholeRange.Value;
            if (reach.magnitude > range)
            {
                aimPoint = characterBody.footPosition + reach.normalized * range;
            }
            return aimPoint;
        }

        //Throws the slug from the hand onto the aim point, as it is at the moment of release.
        void Throw ()
        {
            Vector3 target = FindTarget();
            ScavAssets.FromMuzzle(this, ScavMoves.SackMuzzle, out Vector3 hand, out _);
            Vector3 velocity = ThrowVelocity(hand, Touchdown(target));

            // The slug is rotated to face its velocity and given that velocity's length, the Speed
            // setting, as its speed. WormholeDamage is a percentage, so 200 deals twice damageStat.
            ProjectileManager.instance.FireProjectile(new FireProjectileInfo
            {
                projectilePrefab = WormholeSlug.Projectile,
                position = hand,
                rotation = Util.QuaternionSafeLookRotation(velocity),
                speedOverride = velocity.magnitude,
                owner = gameObject,
                damage = damageStat * ScavPlugin.WormholeDamage.Value / 100f,
                force = 0f,
                crit = RollCrit(),
                damageTypeOverride = new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic, DamageSource.Utility)
            });
        }

        //Where the slug's centre is when its hitbox touches down on the point: the point raised by
        //the hitbox's radius, so the throw lands on the point rather than short of it.
        static Vector3 Touchdown (Vector3 point)
        {
            SphereCollider hitbox = WormholeSlug.Projectile ? WormholeSlug.Projectile.GetComponent<SphereCollider>() : null;
            return hitbox ? point + Vector3.up * (hitbox.radius * WormholeSlug.Projectile.transform.localScale.x) : point;
        }

        /// <summary>
        /// The launch velocity, at the Speed setting, whose fall under gravity passes through
        /// <paramref name="to"/>: the lower of the two arcs that reach it, or, when it is out of
        /// reach at that speed, a 45° throw toward it, the farthest throw there is.
        /// </summary>
        public static Vector3 ThrowVelocity (Vector3 from, Vector3 to)
        {
            float speed = ScavPlugin.WormholeSpeed.Value;
            // The slug's rigidbody falls with full gravity, which Create turns on.
            float gravity = Physics.gravity.magnitude;
            Vector3 delta = to - from;
            Vector3 flat = new Vector3(delta.x, 0f, delta.z);
            float x2 = flat.sqrMagnitude;
            float v2 = speed * speed;

            // The launch angle θ solves tan θ = (v² ± √D) / (g·x), with D = v⁴ − g·(g·x² + 2·y·v²)
            // for a point x away across and y up. D below zero means no angle reaches the point.
            float d = v2 * v2 - gravity * (gravity * x2 + 2f * delta.y * v2);
            if (d < 0f)
            {
                // Halfway between across and up is 45°.
                return (flat.normalized + Vector3.up).normalized * speed;
            }

            // The lower root, (v² − √D) / (g·x), equals (g·x² + 2·y·v²) / (x·(v² + √D)). The
            // direction is built from that form's two parts, x·(v² + √D) across and g·x² + 2·y·v²
            // up, so a point straight above or below needs no division by x. Example: 40 m away on
            // level ground, at speed 70 and gravity 30, gives about 7° up and lands after about
            // 0.58 s.
            Vector3 direction = flat * (v2 + Mathf.Sqrt(d)) + Vector3.up * (gravity * x2 + 2f * delta.y * v2);
            return direction.normalized * speed;
        }

        public override void OnExit ()
        {
            // Runs on every path out, thrown or interrupted, so nothing shown while aiming stays
            // behind.
            if (arc)
            {
                Destroy(arc);
            }
            if (marker)
            {
                Destroy(marker);
            }
            if (heldOrb)
            {
                Destroy(heldOrb);
            }
            if (chargeEffect)
            {
                Destroy(chargeEffect);
            }
            if (chargeSound != 0)
            {
                AkSoundEngine.StopPlayingID(chargeSound);
            }
            Planted.End(this);
            base.OnExit();
        }

        /// <summary>
        /// PrioritySkill while aiming, higher than the recovery's Skill.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority () => InterruptPriority.PrioritySkill;
    }


    //Plays the sack throw out after the slug has left his hand, then returns to the main state.
    public class WormholeRecover : BaseSkillState
    {
        float duration;


        public override void OnEnter ()
        {
            base.OnEnter();
            ScavMoves.LookUp();
            MageEffects.LookUp();
            Planted.Begin(this);

            // The state lasts the monster's sack throw, shortened by attack speed, and the throw
            // animation is told to take the same time.
            duration = ScavMoves.ThrowDuration / ScavAssets.Rate(attackSpeedStat);
            StartAimMode(duration + 1f);
            ScavAssets.Play(this, "Body", "ThrowSack", "ThrowSack.playbackRate", duration, 0.1f);

            // Flash, sound and recoil play on every machine; the slug itself was thrown by the
            // authority as AimWormholeSlug ended.
            MageEffects.BigFlash(this, MageEffects.LightningFlash, ScavMoves.SackMuzzle, 1f);
            ScavAssets.PlayFirstSound(gameObject, MageEffects.LightningFireSound);
            AddRecoil(-2f, -3f, -1f, 1f);
        }

        public override void FixedUpdate ()
        {
            base.FixedUpdate();
            // Only the authority ends the state.
            if (isAuthority && fixedAge >= duration)
            {
                outer.SetNextStateToMain();
            }
        }

        public override void OnExit ()
        {
            Planted.End(this);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority () => InterruptPriority.Skill;
    }
}
