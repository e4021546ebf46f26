/*
 * Runs turret calling as two entity states. The aiming state marks the chosen ground point with an
 * indicator while the key is held, and on release hands that point to the fire state through its
 * target field. The fire state launches a crate there using ChaingunTurret.CrateVelocity. Both
 * states plant the body, play cannon animations and use SkywardAim to tilt the aim animator
 * upward, ending it in OnExit so the animator gets its input bank back.
 */
using EntityStates;
using RoR2;
using RoR2.Projectile;
using UnityEngine;


namespace MegaScavenger
{
    //Pitches the aiming of one entity state's aim animator by a fixed amount: the animator is given a
    //stand-in input bank whose aim points that far above the direction it is handed.
    internal class SkywardAim
    {
        AimAnimator aimAnimator;
        InputBankTest original;
        InputBankTest fake;
        GameObject holder;
        readonly float pitch;


        /// <summary>
        /// With no model or no aim animator every field stays null, and Update and End then do
        /// nothing.
        /// </summary>
        public SkywardAim (BaseState state, float pitchDegrees)
        {
            pitch = pitchDegrees;

            Transform model = state.GetModelTransform();
            aimAnimator = model ? model.GetComponent<AimAnimator>() : null;
            if (!aimAnimator)
            {
                return;
            }

            // Kept so End can give the animator back its own input bank.
            original = aimAnimator.inputBank;
            holder = new GameObject("MegaScavSkywardAim");
            holder.SetActive(false);
            fake = holder.AddComponent<InputBankTest>();
            aimAnimator.inputBank = fake;
        }

        //The skill calls this each frame with the direction it wants to be aiming along.
        public void Update (Vector3 forward)
        {
            if (!fake)
            {
                return;
            }
            // Only the horizontal heading is kept; an aim straight up or down flattens to nearly
            // zero and falls back to world forward.
            forward.y = 0f;
            if (forward.sqrMagnitude < 0.001f)
            {
                forward = Vector3.forward;
            }
            forward.Normalize();

            // Rotating by minus the pitch about up × forward lifts the direction: with forward (0,
            // 0, 1) and a pitch of 30 the result is about (0, 0.5, 0.87).
            Vector3 left = Vector3.Cross(Vector3.up, forward);
            fake.aimDirection = Quaternion.AngleAxis(-pitch, left) * forward;
        }

        /// <summary>
        /// Must run on every exit path; both skill states call it from OnExit.
        /// </summary>
        public void End ()
        {
            if (aimAnimator)
            {
                aimAnimator.inputBank = original;
            }
            if (holder)
            {
                Object.Destroy(holder);
            }
        }
    }


    //Shows where the turret would land while the key is held, then, on release, calls it down.
    public class CallChaingunTurret : BaseSkillState
    {
        GameObject indicator;
        Vector3 target;
        bool hasTarget;
        SkywardAim skyward;

        public override void OnEnter ()
        {
            base.OnEnter();

            ScavMoves.LookUp();
            Planted.Begin(this);
            ScavAssets.Play(this, "Body", "PrepEnergyCannon", "PrepEnergyCannon.playbackRate", ScavMoves.PrepCannonDuration / ScavAssets.Rate(attackSpeedStat), 0.1f);
            // Each state makes its own SkywardAim, so the fire state tilts again after this one
            // has restored the animator.
            skyward = new SkywardAim(this, ScavPlugin.TurretAimPitch.Value);

            // Only the authority sees the indicator; it is scaled by the crate radius setting.
            if (isAuthority && ChaingunTurret.AreaIndicator)
            {
                indicator = Object.Instantiate(ChaingunTurret.AreaIndicator);
                indicator.transform.localScale = Vector3.one * ScavPlugin.TurretCrateRadius.Value;
            }
        }

        public override void Update ()
        {
            base.Update();

            // Runs on every machine, so the tilted pose shows to everyone; the target itself is
            // computed only on the authority.
            skyward?.Update(GetAimRay().direction);

            if (!isAuthority)
            {
                return;
            }

            FindTarget();
            if (indicator)
            {
                indicator.SetActive(hasTarget);
                indicator.transform.position = target;
            }
        }

        //Where the crate is aimed: the aim point, pulled in to the range, and dropped onto the ground
        //below it when there is ground there.
        void FindTarget ()
        {
            // Example: with a range of 50 and an aim point 80 m from the feet, the point is moved
            // to 50 m along the same line; the distance is measured in three dimensions, height
            // included.
            Vector3 aimPoint = ScavAssets.GetAimPoint(GetAimRay(), gameObject);

            float range = ScavPlugin.TurretRange.Value;
            Vector3 offset = aimPoint - characterBody.footPosition;
            if (offset.magnitude > range)
            {
                aimPoint = characterBody.footPosition + offset.normalized * range;
            }

            // Casts down from 30 m above the point for up to 200 m against world geometry,
            // ignoring triggers. On a miss, the target is the clamped aim point and the indicator
            // is hidden.
            hasTarget = Physics.Raycast(aimPoint + Vector3.up * 30f, Vector3.down, out RaycastHit hitInfo, 200f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore);
            target = hasTarget ? hitInfo.point : aimPoint;
        }

        public override void FixedUpdate ()
        {
            base.FixedUpdate();
            StartAimMode(1f);

            // Fires only on the authority, after at least 0.2 s in the state and once the key is
            // released.
            if (!isAuthority || fixedAge < 0.2f || IsKeyDownAuthority())
            {
                return;
            }

            // The target is recomputed at release, so the crate goes to where the aim is at that
            // moment.
            FindTarget();
            outer.SetNextState(new CallChaingunTurretFire { target = target });
        }

        public override void OnExit ()
        {
            if (indicator)
            {
                Destroy(indicator);
            }
            skyward?.End();
            Planted.End(this);
            base.OnExit();
        }

        /// <summary>
        /// PrioritySkill during aiming, higher than the fire state's Skill.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority () => InterruptPriority.PrioritySkill;
    }


    //Fires the crate toward the chosen target.
    public class CallChaingunTurretFire : BaseSkillState
    {
        public Vector3 target;

        float duration;
        SkywardAim skyward;


        public override void OnEnter ()
        {
            base.OnEnter();

            ScavMoves.LookUp();
            Planted.Begin(this);

            // Example: a cannon duration of 2 at a rate of 1 gives a 1 s state, while the
            // animation is told to last 2 s, so the state ends halfway through it.
            duration = ScavMoves.CannonDuration * 0.5f / ScavAssets.Rate(attackSpeedStat);
            ScavAssets.Play(this, "Body", "FireEnergyCannon", "FireEnergyCannon.playbackRate", duration * 2f, 0.1f);
            skyward = new SkywardAim(this, ScavPlugin.TurretAimPitch.Value);

            // Applied at once, so the pose is tilted from the first frame.
            skyward.Update(GetAimRay().direction);

            // Flash, sound and recoil play on every machine; only the crate launch is limited to
            // the authority.
            if (ScavMoves.CannonFlash)
            {
                EffectManager.SimpleMuzzleFlash(ScavMoves.CannonFlash, gameObject, ScavMoves.CannonMuzzle, false);
            }
            if (!string.IsNullOrEmpty(ScavMoves.CannonSound))
            {
                Util.PlaySound(ScavMoves.CannonSound, gameObject);
            }
            AddRecoil(-3f, -4f, -1f, 1f);

            if (isAuthority)
            {
                LaunchCrate();
            }
        }

        void LaunchCrate ()
        {
            // Without a crate prefab nothing is fired, but the animation and effects still play.
            if (!ChaingunTurret.Crate)
            {
                return;
            }

            Transform muzzle = FindModelChild(ScavMoves.CannonMuzzle);
            Vector3 origin = muzzle ? muzzle.position : GetAimRay().origin;

            //If world geometry lies between the body and the muzzle, fire from just above the body instead.
            if (Physics.Linecast(characterBody.corePosition, origin, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
            {
                origin = characterBody.corePosition + Vector3.up * characterBody.radius;
            }

            // The crate is rotated to face its velocity and given that velocity's length as its
            // speed.
            Vector3 velocity = ChaingunTurret.CrateVelocity(origin, target);

            ProjectileManager.instance.FireProjectile(new FireProjectileInfo
            {
                projectilePrefab = ChaingunTurret.Crate,
                position = origin,
                rotation = Util.QuaternionSafeLookRotation(velocity),
                speedOverride = velocity.magnitude,
                owner = gameObject,
                damage = damageStat * ScavPlugin.TurretCrateDamage.Value / 100f,
                force = 3000f,
                crit = RollCrit(),
                damageTypeOverride = new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic, DamageSource.Special)
            });
        }

        public override void Update ()
        {
            base.Update();
            skyward?.Update(GetAimRay().direction);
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
            skyward?.End();
            Planted.End(this);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority () => InterruptPriority.Skill;
    }
}
