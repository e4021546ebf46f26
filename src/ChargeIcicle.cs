/*
 * The windup state the skill enters first. It scales its length by attack speed and plays the prep
 * animation, the charge sounds and a muzzle charge effect. When the time is up, the authority
 * moves on to FireIcicle. Planted slows the body from entry to exit.
 */
using EntityStates;
using RoR2;
using UnityEngine;

namespace MegaScavenger
{
    public class ChargeIcicle : BaseSkillState
    {
        private float duration;
        /// <summary>
        /// Set only when the windup completed; it decides in OnExit whether the charge sounds may
        /// run on into the shot or are cut off.
        /// </summary>
        private bool charged;
        private GameObject chargeEffect;
        private uint chargeSound;
        private uint scavSound;

        public override void OnEnter()
        {
            base.OnEnter();
            ScavMoves.LookUp();
            WorshipMoves.LookUp();
            Planted.Begin(this);

            // Example: a 2 s setting with a rate of 1.25 from ScavAssets.Rate gives a 1.6 s
            // windup; zero or less uses the Scavenger's own prep time.
            float requested = ScavPlugin.IcicleWindup.Value > 0f ? ScavPlugin.IcicleWindup.Value : ScavMoves.PrepCannonDuration;
            duration = requested / ScavAssets.Rate(attackSpeedStat);
            StartAimMode(duration + 2f);

            ScavAssets.Play(this, "Body", "PrepEnergyCannon", "PrepEnergyCannon.playbackRate", duration, 0.1f);

            // The boss's own charge sound, and optionally the Scavenger's cannon charge
            // under it.
            if (!string.IsNullOrEmpty(WorshipMoves.ChargeSound))
            {
                chargeSound = Util.PlaySound(WorshipMoves.ChargeSound, gameObject);
            }
            if (ScavPlugin.IcicleScavChargeSound.Value && !string.IsNullOrEmpty(ScavMoves.PrepCannonSound))
            {
                scavSound = Util.PlaySound(ScavMoves.PrepCannonSound, gameObject);
            }

            // The charge effect sits on the cannon's muzzle.
            chargeEffect = MageEffects.AttachCharge(this, WorshipMoves.ChargeEffect, ScavMoves.CannonMuzzle, duration, 1f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Renewed every tick so aiming never lapses during the windup.
            StartAimMode(1f);

            if (fixedAge < duration) { return; }

            charged = true;
            if (isAuthority)
            {
                // Only the authority changes state; other clients follow through the state
                // machine's network sync.
                outer.SetNextState(new FireIcicle());
            }
        }

        public override void OnExit()
        {
            // The charge effect goes either way, but the sounds are stopped only when the windup
            // was interrupted.
            if (chargeEffect) { Destroy(chargeEffect); }
            if (!charged)
            {
                if (chargeSound != 0) { AkSoundEngine.StopPlayingID(chargeSound); }
                if (scavSound != 0) { AkSoundEngine.StopPlayingID(scavSound); }
            }
            Planted.End(this);

            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Needs at least Skill priority to interrupt the windup.
            return InterruptPriority.Skill;
        }
    }
}
