/*
 * Stand-in for the game's (RoR2) own entity states that the plug-in reads its configuration from:
 * muzzle names, durations, sounds and effects are plain values here, filled by the content. Also
 * the spider mine's states, which stick it where it lands and set it off when a body of another
 * team comes within its blast radius.
 */
using System.Linq;
using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace EntityStates.Mage.Weapon
{
    /// <summary>
    /// The game's charge state plays its sound, shows the charge effect and builds up the bomb
    /// while the key is held. This stub class holds only the fields and does nothing, as do
    /// ThrowIcebomb, ChargeNovabomb and ThrowNovabomb here, whose game versions fire the bomb.
    /// </summary>
    public class ChargeIcebomb : BaseState
    {
        public GameObject chargeEffectPrefab;
        public string chargeSoundString;
    }

    public class ThrowIcebomb : BaseState
    {
        public GameObject muzzleflashEffectPrefab;
    }

    public class ChargeNovabomb : BaseState
    {
        public GameObject chargeEffectPrefab;
        public string chargeSoundString;
    }

    public class ThrowNovabomb : BaseState
    {
        public GameObject muzzleflashEffectPrefab;
    }

    public class PrepWall : BaseState
    {
        public static string fireSoundString = "Play_mage_shift_wall_build";
        public static GameObject muzzleflashEffect;
    }

    public class FireLightningBolt : BaseState
    {
        public string attackSoundString;
    }
}

namespace EntityStates.Engi.EngiWeapon
{
    public class FireMines : BaseState
    {
        public static string throwMineSoundString = "Play_engi_M2_throw";
    }
}

namespace EntityStates.Engi.EngiMine
{
    /// <summary>The mine flies until it sticks to something.</summary>
    public class WaitForStick : EntityState
    {
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            Rigidbody body = outer.GetComponent<Rigidbody>();
            if (!body || body.isKinematic)
            {
                outer.SetNextState(new Arm());
            }
        }
    }

    /// <summary>A moment after sticking, the mine is armed.</summary>
    public class Arm : EntityState
    {
        public static float duration = 0.3f;

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (fixedAge >= duration)
            {
                EventLog.Add($"{gameObject.name} armed at {transform.position}");
                outer.SetNextState(new WaitForTarget());
            }
        }
    }

    /// <summary>Sets the mine off when a living body of another team comes within its blast radius.</summary>
    public class WaitForTarget : EntityState
    {
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            ProjectileController controller = outer.GetComponent<ProjectileController>();
            ProjectileImpactExplosion explosion = outer.GetComponent<ProjectileImpactExplosion>();
            if (!controller || !explosion)
            {
                return;
            }
            bool near = World.Objects.Select(o => o.GetComponent<CharacterBody>()).Any(b => b && b.healthComponent && b.healthComponent.alive
                && TeamComponent.GetObjectTeam(b.gameObject) != controller.teamIndex
                && (b.GetComponent<CapsuleCollider>() ? (b.GetComponent<CapsuleCollider>().ClosestPoint(transform.position) - transform.position).magnitude : (b.corePosition - transform.position).magnitude) <= explosion.blastRadius);
            if (near)
            {
                explosion.Detonate();
            }
        }
    }
}

namespace EntityStates.ScavMonster
{
    public class EnergyCannonState : BaseState
    {
        public static string muzzleName = "MuzzleEnergyCannon";
    }

    public class FireEnergyCannon : EnergyCannonState
    {
        public static string sound = "Play_scav_attack1_shoot";
        public static GameObject effectPrefab;
        public static float baseDuration = 1.2f;
        public static float baseRefireDuration = 0.3f;
    }

    public class PrepEnergyCannon : EnergyCannonState
    {
        public static string sound = "Play_scav_attack1_chargeup";
        public static float baseDuration = 2.3f;
        public static GameObject chargeEffectPrefab;
    }

    public class SackBaseState : BaseState
    {
        public static string muzzleName = "MuzzleSack";
    }

    public class PrepSack : SackBaseState
    {
        public static float baseDuration = 0.8f;
        public static string sound = "Play_scav_attack2_chargeup";
    }

    public class ThrowSack : SackBaseState
    {
        public static string sound = "Play_scav_attack2_shoot";
        public static float baseDuration = 1.5f;
        public static GameObject effectPrefab;
    }

    public class EnterSit : BaseState
    {
        public static string soundString = "Play_scav_sit";
        public static float baseDuration = 1f;
    }

    public class FindItem : BaseState
    {
        public static string sound = "Play_scav_rummage";
        public static float baseDuration = 2f;
    }

    public class ExitSit : BaseState
    {
        public static string soundString = "Play_scav_stand";
        public static float baseDuration = 1f;
    }
}

namespace EntityStates.RoboBallBoss.Weapon
{
    public class FireSuperEyeblast : BaseState
    {
        public GameObject projectilePrefab;
        public float projectileSpeed;
    }

    public class ChargeSuperEyeblast : BaseState
    {
    }

    public class FireEyeBlast : BaseState
    {
        public static string attackString = "Play_roboBall_attack1_shoot";
        public static GameObject muzzleflashEffectPrefab;
    }

    public class ChargeEyeblast : BaseState
    {
        public static string attackString = "Play_roboBall_attack1_charge";
        public static GameObject chargeEffectPrefab;
    }
}

namespace EntityStates.SolusAmalgamator
{
    public class DetatchStateThruster : BaseState
    {
        public static EffectComponent thrusterDetachVFX;
    }
}
