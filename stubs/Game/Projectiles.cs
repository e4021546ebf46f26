/*
 * Stand-in for the game's (RoR2.Projectile) projectiles. ProjectileManager fires a projectile at
 * the position and rotation with owner, damage, crit, force, damage type and speed; its ghost
 * follows it. ProjectileImpactExplosion, on impact or at the end of its lifetime, deals its blast
 * to bodies of other teams, shows its effects and destroys the projectile as its flags say.
 */
using System.Linq;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace RoR2.Projectile
{
    public struct ProjectileImpactInfo
    {
        public Collider collider;
        public Vector3 estimatedPointOfImpact;
        public Vector3 estimatedImpactNormal;
    }

    public interface IProjectileImpactBehavior
    {
        void OnProjectileImpact(ProjectileImpactInfo impactInfo);
    }

    public struct FireProjectileInfo
    {
        public GameObject projectilePrefab;
        public Vector3 position;
        public Quaternion rotation;
        public GameObject owner;
        public float damage;
        public float force;
        public bool crit;
        /// <summary>The launch speed; 0 or less keeps the prefab's own.</summary>
        public float speedOverride;
        public DamageTypeCombo? damageTypeOverride;
    }

    public class ProjectileController : MonoBehaviour
    {
        public GameObject ghostPrefab;
        public AssetReference ghostPrefabReference;
        public GameObject owner;
        public float damage;
        public float force;
        public bool crit;
        public DamageTypeCombo damageType;
        private GameObject ghost;

        /// <summary>The projectile's team: its owner's.</summary>
        public TeamIndex teamIndex => TeamComponent.GetObjectTeam(owner);

        private void Start()
        {
            GameObject look = ghostPrefab;
            if (!look && ghostPrefabReference != null && ghostPrefabReference.RuntimeKeyIsValid())
            {
                look = Addressables.LoadAssetAsync<GameObject>(ghostPrefabReference.RuntimeKey).WaitForCompletion();
            }
            if (look)
            {
                ghost = Instantiate(look, transform.position, transform.rotation);
                ProjectileGhostController follower = ghost.GetComponent<ProjectileGhostController>() ?? ghost.AddComponent<ProjectileGhostController>();
                follower.authorityTransform = transform;
            }
        }

        private void OnDestroy()
        {
            EventLog.Add($"projectile {name} is gone from {transform.position}");
            if (ghost)
            {
                Destroy(ghost);
            }
        }
    }

    /// <summary>A projectile's look, which follows it.</summary>
    public class ProjectileGhostController : MonoBehaviour
    {
        /// <summary>
        /// Never read in this stub: Update copies only position and rotation. The game's ghost also
        /// takes the projectile's scale when this is set.
        /// </summary>
        public bool inheritScaleFromProjectile = true;
        public Transform authorityTransform;

        private void Update()
        {
            if (!authorityTransform)
            {
                return;
            }
            transform.position = authorityTransform.position;
            transform.rotation = authorityTransform.rotation;
        }
    }

    public class ProjectileManager
    {
        public static ProjectileManager instance { get; } = new ProjectileManager();

        /// <summary>Spawns the projectile and sends it off along its forward.</summary>
        public void FireProjectile(FireProjectileInfo info)
        {
            if (!info.projectilePrefab)
            {
                return;
            }
            GameObject projectile = Object.Instantiate(info.projectilePrefab, info.position, info.rotation);
            projectile.name = info.projectilePrefab.name;
            ProjectileController controller = projectile.GetComponent<ProjectileController>();
            if (controller)
            {
                controller.owner = info.owner;
                controller.damage = info.damage;
                controller.force = info.force;
                controller.crit = info.crit;
                controller.damageType = info.damageTypeOverride ?? default;
            }
            ProjectileSimple simple = projectile.GetComponent<ProjectileSimple>();
            float speed = info.speedOverride > 0f ? info.speedOverride : simple ? simple.desiredForwardSpeed : 0f;
            if (simple)
            {
                simple.desiredForwardSpeed = speed;
            }
            Rigidbody body = projectile.GetComponent<Rigidbody>();
            if (body)
            {
                body.velocity = projectile.transform.forward * speed;
            }
            EventLog.Add($"projectile {projectile.name} fired by {(info.owner ? info.owner.name : "nothing")} from {info.position} along {projectile.transform.forward} at {speed:0.0} m/s, damage {info.damage:0.0}{(info.crit ? " (crit)" : "")}");
        }
    }

    /// <summary>Sets the launch speed and removes the projectile at the end of its lifetime.</summary>
    public class ProjectileSimple : MonoBehaviour
    {
        public float desiredForwardSpeed = 20f;
        public float lifetime = 5f;
        public bool updateAfterFiring;
        /// <summary>
        /// Never read here, so the speed stays flat; in the game this makes the speed follow a
        /// curve over the lifetime.
        /// </summary>
        public bool enableVelocityOverLifetime;
        private float age;

        private void FixedUpdate()
        {
            Rigidbody body = GetComponent<Rigidbody>();
            if (updateAfterFiring && body && !body.isKinematic)
            {
                body.velocity = transform.forward * desiredForwardSpeed;
            }
            age += Time.fixedDeltaTime;
            if (age >= lifetime)
            {
                EventLog.Add($"projectile {name} expires at {transform.position}");
                Destroy(gameObject);
            }
        }
    }

    /// <summary>Explodes on impact or at the end of its lifetime.</summary>
    public class ProjectileImpactExplosion : MonoBehaviour, IProjectileImpactBehavior
    {
        public float blastRadius = 5f;
        public float blastDamageCoefficient = 1f;
        public float blastProcCoefficient = 1f;
        public BlastAttack.FalloffModel falloffModel = BlastAttack.FalloffModel.Linear;
        public bool destroyOnEnemy = true;
        public bool destroyOnWorld;
        public bool impactOnWorld = true;
        public bool timerAfterImpact;
        public float lifetime = 10f;
        public float lifetimeAfterImpact;
        /// <summary>
        /// These three are never read here, so a detonation spawns no children. The game's
        /// explosion fires childrenCount child projectiles when fireChildren is set.
        /// </summary>
        public bool fireChildren;
        public int childrenCount;
        public GameObject childrenProjectilePrefab;
        public GameObject impactEffect;
        public GameObject explosionEffect;
        private float age;
        private float explodeAt = -1f;
        private bool exploded;

        public void OnProjectileImpact(ProjectileImpactInfo impactInfo)
        {
            bool enemy = impactInfo.collider && impactInfo.collider.GetComponent<HurtBox>();
            EventLog.Add($"projectile {name} lands on {(impactInfo.collider ? impactInfo.collider.name : "nothing")} at {impactInfo.estimatedPointOfImpact}");
            if (!enemy && !impactOnWorld)
            {
                return;
            }
            if (impactEffect)
            {
                EffectManager.SpawnEffect(impactEffect, new EffectData { origin = impactInfo.estimatedPointOfImpact }, true);
            }
            if (enemy ? destroyOnEnemy : destroyOnWorld)
            {
                Detonate();
            }
            else if (timerAfterImpact && explodeAt < 0f)
            {
                explodeAt = age + lifetimeAfterImpact;
            }
        }

        private void FixedUpdate()
        {
            age += Time.fixedDeltaTime;
            if (age >= lifetime || (explodeAt >= 0f && age >= explodeAt))
            {
                Detonate();
            }
        }

        /// <summary>Deals the blast for the projectile's damage times the coefficient, shows the explosion and removes the projectile.</summary>
        public void Detonate()
        {
            if (exploded)
            {
                return;
            }
            exploded = true;
            ProjectileController controller = GetComponent<ProjectileController>();
            new BlastAttack
            {
                attacker = controller ? controller.owner : null,
                inflictor = gameObject,
                teamIndex = controller ? controller.teamIndex : TeamIndex.None,
                position = transform.position,
                radius = blastRadius,
                baseDamage = (controller ? controller.damage : 0f) * blastDamageCoefficient,
                baseForce = controller ? controller.force : 0f,
                crit = controller && controller.crit,
                procCoefficient = blastProcCoefficient,
                falloffModel = falloffModel,
                damageType = controller ? controller.damageType : default
            }.Fire();
            if (explosionEffect)
            {
                EffectManager.SpawnEffect(explosionEffect, new EffectData { origin = transform.position, scale = blastRadius }, true);
            }
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Only a field here. The game's component damages the body it hits, shows this effect and
    /// removes the projectile.
    /// </summary>
    public class ProjectileSingleTargetImpact : MonoBehaviour
    {
        public GameObject impactEffect;
    }

    /// <summary>
    /// Empty in this stub; the game's version strikes nearby enemies with a beam.
    /// </summary>
    public class ProjectileProximityBeamController : MonoBehaviour
    {
    }

    /// <summary>
    /// Empty here; in the game it turns the projectile toward its target.
    /// </summary>
    public class ProjectileSteerTowardTarget : MonoBehaviour
    {
    }

    /// <summary>
    /// Empty here; in the game it picks a target in a cone ahead.
    /// </summary>
    public class ProjectileDirectionalTargetFinder : MonoBehaviour
    {
    }

    public class ProjectileTargetComponent : MonoBehaviour
    {
    }

    public class ProjectileDeployToOwner : MonoBehaviour
    {
    }
}
