/*
 * Runs the rummage as one timed skill state. OnEnter works out three phase lengths, freezes the
 * body and arms it. FixedUpdate steps through sit, rummage and stand by fixedAge, and OnExit
 * undoes everything. Seventy percent of the way into the rummage, it either finishes the repair
 * given in repairTarget and repairer or, when no repairer is set, calls SpawnUnits. SpawnUnits
 * spreads positions over a cone and passes each to AlloyRummage.SpawnUnit. Both fields must be set
 * before the state enters; leaving both null means a summon.
 */
using EntityStates;
using R2API;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace MegaScavenger
{
    // ------------------------------------------------------------
    // Sit, rummage, and partway through either finish a pending
    // repair or spawn units along a cone in front; then stand back
    // up. The body stays put and carries an armor buff meanwhile.
    // ------------------------------------------------------------
    public class RummageAlloys : BaseSkillState
    {
        public GameObject repairTarget;
        public Interactor repairer;
        /// <summary>
        /// Phase lengths in seconds, already divided by the attack speed rate; together they are
        /// the whole state's length.
        /// </summary>
        private float sitTime;
        private float rummageTime;
        private float standTime;
        private bool rummaging;
        private bool spawned;
        private bool standing;
        private AimAnimator aimAnimator;

        public override void OnEnter()
        {
            base.OnEnter();
            // Both lookups run before the ScavMoves durations and sounds are read below.
            ScavMoves.LookUp();
            RummageMoves.LookUp();

            // A positive setting overrides the ScavMoves default. For example, if Rate gives 1.5
            // for the current attack speed, a 1.5 s sit lasts 1 s.
            sitTime = (ScavPlugin.RummageSitTime.Value > 0f ? ScavPlugin.RummageSitTime.Value : ScavMoves.SitDuration) / ScavAssets.Rate(attackSpeedStat);
            rummageTime = (ScavPlugin.RummageTime.Value > 0f ? ScavPlugin.RummageTime.Value : ScavMoves.RummageDuration) / ScavAssets.Rate(attackSpeedStat);
            standTime = (ScavPlugin.RummageStandTime.Value > 0f ? ScavPlugin.RummageStandTime.Value : ScavMoves.StandDuration) / ScavAssets.Rate(attackSpeedStat);

            ScavAssets.Play(this, "Body", "EnterSit", "Sit.playbackRate", sitTime, 0.1f);
            if (!string.IsNullOrEmpty(ScavMoves.SitSound))
                Util.PlaySound(ScavMoves.SitSound, gameObject);
            // Switched off again in OnExit.
            if (modelLocator)
                modelLocator.normalizeToFloor = true;

            Transform model = GetModelTransform();
            aimAnimator = model ? model.GetComponent<AimAnimator>() : null;
            // Disabled so that aiming doesn't bend the sitting pose; OnExit turns it back on.
            if (aimAnimator) aimAnimator.enabled = false;

            StopMoving();
            // Added only on the server, matching the server-only removal in OnExit.
            if (NetworkServer.active && characterBody)
                characterBody.AddBuff(RoR2Content.Buffs.ArmorBoost);
        }

        private void StopMoving()
        {
            if (characterMotor)
            {
                characterMotor.moveDirection = Vector3.zero;
                // Only horizontal motion is zeroed, every fixed step. The vertical velocity is
                // kept so the body can still fall.
                characterMotor.velocity = new Vector3(0f, characterMotor.velocity.y, 0f);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            StopMoving();

            // Each phase is latched by its bool, so its animation and sound fire once even though
            // the fixedAge check stays true afterwards.
            if (!rummaging && fixedAge >= sitTime)
            {
                rummaging = true;
                ScavAssets.Play(this, "Body", "SitRummage", "Sit.playbackRate", rummageTime, 0.1f);
                if (!string.IsNullOrEmpty(ScavMoves.RummageSound))
                    Util.PlaySound(ScavMoves.RummageSound, gameObject);
            }
            // For example, with a 1 s sit and a 2 s rummage, the payoff comes at 2.4 s and
            // standing begins at 3 s.
            if (!spawned && fixedAge >= sitTime + rummageTime * 0.7f)
            {
                spawned = true;
                // When repairer is set but repairTarget has become null, neither branch runs and
                // nothing is spawned.
                if (repairTarget)
                    ScavPassive.FinishRepair(repairTarget, repairer);
                else if (repairer == null)
                    SpawnUnits();
            }
            if (!standing && fixedAge >= sitTime + rummageTime)
            {
                standing = true;
                ScavAssets.Play(this, "Body", "ExitSit", "Sit.playbackRate", standTime, 0.1f);
                if (!string.IsNullOrEmpty(ScavMoves.StandSound))
                    Util.PlaySound(ScavMoves.StandSound, gameObject);
            }

            // Only the authoritative instance ends itself.
            if (isAuthority && fixedAge >= sitTime + rummageTime + standTime)
                outer.SetNextStateToMain();
        }

        private void SpawnUnits()
        {
            // Spawning happens only on the server, and SpawnUnit checks this again.
            if (!NetworkServer.active) return;
            // RummageCount units spread evenly over a 100 degree cone in
            // front, RummageSpawnDistance beyond the body's radius.
            Vector3 forward = characterDirection ? characterDirection.forward : transform.forward;
            // The facing is flattened and renormalized. If it points almost straight up or down,
            // world forward is used instead.
            forward.y = 0f;
            forward = forward.sqrMagnitude > 0.01f ? forward.normalized : Vector3.forward;
            // At least one unit is spawned, even when RummageCount is zero or negative.
            int count = Mathf.Max(1, ScavPlugin.RummageCount.Value);
            float distance = characterBody.radius + ScavPlugin.RummageSpawnDistance.Value;
            for (int i = 0; i < count; i++)
            {
                // Angles run from -50 to 50 in equal steps. A count of 3 gives -50, 0 and 50, and
                // a count of 1 goes straight ahead.
                float angle = count == 1 ? 0f : Mathf.Lerp(-50f, 50f, (float)i / (count - 1));
                Vector3 direction = Quaternion.AngleAxis(angle, Vector3.up) * forward;
                // Distances are measured from the feet, and SpawnUnit then grounds each point by
                // raycast.
                AlloyRummage.SpawnUnit(characterBody, characterBody.footPosition + direction * distance);
            }
        }

        public override void OnExit()
        {
            if (modelLocator)
                modelLocator.normalizeToFloor = false;
            // If the repair never finished, cancel it.
            if (repairTarget && !spawned) ScavPassive.CancelRepair(repairTarget);
            // The HasBuff check means an exit that never added the buff removes nothing.
            if (NetworkServer.active && characterBody && characterBody.HasBuff(RoR2Content.Buffs.ArmorBoost))
                characterBody.RemoveBuff(RoR2Content.Buffs.ArmorBoost);
            if (aimAnimator)
                aimAnimator.enabled = true;
            if (!standing) // interrupted mid-sit: take the pose down quickly.
                ScavAssets.Play(this, "Body", "ExitSit", "Sit.playbackRate", 0.3f, 0.1f);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Only an interrupt of Death priority can end the state early.
            return InterruptPriority.Death;
        }
    }
}
