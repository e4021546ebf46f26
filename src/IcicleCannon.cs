/*
 * Turns the boss's eye-blast prefab into this skill's projectile and registers the skill that
 * fires it. Create runs MakeProjectile first, so Projectile is built, or left null if the base
 * prefab fails to load, before the skill, its separately registered fire state and its one-skill
 * family are set up. The clone loses its homing and single-target parts and gains a flat-damage
 * impact explosion. It also gets AlloyBlastGravity when gravity is configured. Each shot gets its
 * launch velocity from ArcVelocity, and AlloyBlastGravity applies the matching pull every physics
 * step, so both read the same IcicleGravity share.
 */
using System;
using System.Reflection;
using EntityStates;
using R2API;
using RoR2;
using RoR2.Projectile;
using RoR2.Skills;
using UnityEngine;
using Object = UnityEngine.Object;

namespace MegaScavenger
{
    // The Alloy Worship Unit's eye blast as a primary skill: a windup, then exploding
    // shots sent on an arc toward the aimed point.
    internal static class IcicleCannon
    {
        public static SkillDef Def;
        public static SkillFamily Family;
        public static GameObject Projectile;

        public static void Create()
        {
            // Runs before the skill is made, so Projectile is final before any state reads it;
            // WorshipMoves.LookUp uses the game's own prefab when it is still null.
            MakeProjectile();

            Def = ScavAssets.MakeSkill("MegaScavIcicleCannon", "PRIMARY",
                typeof(ChargeIcicle),
                "Weapon",
                0f,
                ScavAssets.IconOf(RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_RoboBallBoss.EyeBlast_asset),
                true,
                false,
                InterruptPriority.Skill);

            // FireIcicle is never the skill's entry state and is reached only from ChargeIcicle,
            // so it has to be registered on its own.
            ContentAddition.AddEntityState<FireIcicle>(out _);

            // These settings override what MakeSkill was given: zero stock required and consumed,
            // so the skill is never blocked by stock, and a fresh press is needed for each use.
            Def.requiredStock = 0;
            Def.stockToConsume = 0;
            Def.interruptPriority = InterruptPriority.Any;
            Def.mustKeyPress = true;

            Family = ScavAssets.MakeFamily("MegaScavPrimaryFamily", new[] { Def });
        }

        // The boss's eye blast without its homing (no steering or target finding), and
        // exploding on impact instead of striking a single target.
        private static void MakeProjectile()
        {
            GameObject baseProjectile = ScavAssets.Load<GameObject>(RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_RoboBallBoss.SuperRoboBallProjectile_prefab);
            ScavAssets.Describe(baseProjectile, "Alloy Worship Unit eye blast (original)");
            // Without the base prefab, Projectile stays null and no projectile is registered.
            if (!baseProjectile) { return; }

            // The true argument registers the clone for networking, since the server spawns it;
            // the ghost below is cloned with false because it is only a visual.
            Projectile = PrefabAPI.InstantiateClone(baseProjectile, "MegaScavAlloyBlast", true);

            // The hitbox and the visible effect each have their own size setting.
            float effectSize = Mathf.Max(0.1f, ScavPlugin.IcicleSize.Value);
            // The 0.1 floor keeps a zero or negative setting from collapsing or flipping the
            // collider; a value of 2 doubles the prefab's scale.
            float colliderSize = Mathf.Max(0.1f, ScavPlugin.IcicleHitboxSize.Value);
            Projectile.transform.localScale *= colliderSize;

            // DestroyImmediate removes the components at once, so later GetComponent calls on the
            // prefab no longer see them.
            foreach (ProjectileSteerTowardTarget steer in Projectile.GetComponents<ProjectileSteerTowardTarget>()) { Object.DestroyImmediate(steer); }
            foreach (ProjectileDirectionalTargetFinder finder in Projectile.GetComponents<ProjectileDirectionalTargetFinder>()) { Object.DestroyImmediate(finder); }
            foreach (ProjectileTargetComponent target in Projectile.GetComponents<ProjectileTargetComponent>()) { Object.DestroyImmediate(target); }

            ProjectileController controller = Projectile.GetComponent<ProjectileController>();
            GameObject baseGhost = ScavAssets.GhostOf(baseProjectile);
            if (controller && baseGhost)
            {
                // Cloned so the ghost can be scaled on its own; it no longer takes its
                // scale from the projectile.
                GameObject ghost = PrefabAPI.InstantiateClone(baseGhost, "MegaScavAlloyBlastGhost", false);
                ProjectileGhostController ghostController = ghost.GetComponent<ProjectileGhostController>();
                FieldInfo inheritField = typeof(ProjectileGhostController).GetField("inheritScaleFromProjectile");
                // If the field isn't found, the ghost keeps its original setting and is only
                // scaled by effectSize.
                if (ghostController && inheritField != null) { inheritField.SetValue(ghostController, false); }
                ghost.transform.localScale *= effectSize;
                controller.ghostPrefab = ghost;
                WormholeSlug.ClearGhostReference(controller);
            }

            // The rigidbody's own gravity stays off; when gravity is configured, our own
            // component pulls the blast down instead.
            Rigidbody rigidbody = Projectile.GetComponent<Rigidbody>();
            if (rigidbody) { rigidbody.useGravity = false; }
            if (ScavPlugin.IcicleGravity.Value > 0f)
            {
                // Added only for a positive share; with zero the shot flies straight, matching
                // ArcVelocity's no-gravity branch.
                Projectile.AddComponent<AlloyBlastGravity>();
            }

            ProjectileSimple simple = Projectile.GetComponent<ProjectileSimple>();
            if (simple)
            {
                // This is only the prefab's default; FireIcicle passes each shot's own speed
                // through speedOverride.
                simple.desiredForwardSpeed = ScavPlugin.IcicleSpeed.Value;
                // A lifetime of at least 15 s gives slow or high arcs time to land;
                // explosion.lifetime below uses the same 15 s.
                simple.lifetime = Mathf.Max(simple.lifetime, 15f);
                // With both off, the launch velocity is set once and is then left to the rigidbody
                // and AlloyBlastGravity.
                simple.updateAfterFiring = false;
                simple.enableVelocityOverLifetime = false;
            }

            GameObject landingFx = null;
            // The first impact effect found is kept as a fallback explosion visual before its
            // component is removed.
            foreach (ProjectileSingleTargetImpact single in Projectile.GetComponents<ProjectileSingleTargetImpact>())
            {
                if (!landingFx) { landingFx = single.impactEffect; }
                Object.DestroyImmediate(single);
            }

            ProjectileImpactExplosion explosion = Projectile.GetComponent<ProjectileImpactExplosion>();
            // Added when the base prefab has none, so the settings below always have a component
            // to go on.
            if (!explosion) { explosion = Projectile.AddComponent<ProjectileImpactExplosion>(); }

            ScavPlugin.Log.LogDebug($"Eye blast leaves behind: children {explosion.fireChildren} ({(explosion.childrenProjectilePrefab ? explosion.childrenProjectilePrefab.name : "none")}), " +
                $"impact effect {(explosion.impactEffect ? explosion.impactEffect.name : "none")}, explosion effect {(explosion.explosionEffect ? explosion.explosionEffect.name : "none")}.");

            // No child projectiles, so each impact produces exactly one blast.
            explosion.fireChildren = false;
            explosion.childrenCount = 0;
            explosion.childrenProjectilePrefab = null;

            GameObject boom = ScavAssets.Load<GameObject>(RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_RoboBallBoss.OmniExplosionVFXRoboBallDeath_prefab);
            if (!boom) { boom = landingFx; }

            // A coefficient of 1 with no falloff means every target inside blastRadius takes the
            // shot's full damage, whether at the centre or the edge.
            explosion.blastRadius = ScavPlugin.IcicleBlastRadius.Value;
            explosion.blastDamageCoefficient = 1f;
            explosion.blastProcCoefficient = 1f;
            explosion.falloffModel = RoR2.BlastAttack.FalloffModel.None;
            // Destroyed on contact with enemies or world, and with no timer after impact, so it
            // explodes on the first thing it touches.
            explosion.destroyOnEnemy = true;
            explosion.destroyOnWorld = true;
            explosion.impactOnWorld = true;
            explosion.timerAfterImpact = false;
            explosion.lifetime = 15f;
            // Only explosionEffect plays; it is the boss's death explosion or, failing that, the
            // impact effect saved above.
            explosion.impactEffect = null;
            explosion.explosionEffect = boom;

            ScavAssets.Describe(Projectile, "Alloy Cannon blast (ours)");
            ContentAddition.AddProjectile(Projectile);
        }

        // The launch velocity for a shot aimed at `to`: straight at it when there is no
        // gravity, and otherwise a ballistic trajectory that reaches it, with the time of
        // flight capped so a long shot comes in fast rather than looking like a lob.
        public static Vector3 ArcVelocity(Vector3 from, Vector3 to)
        {
            // The floor of 1 keeps the divisions by speed below from blowing up on a zero setting.
            float speed = Mathf.Max(1f, ScavPlugin.IcicleSpeed.Value);
            // The same product AlloyBlastGravity applies, so the arc computed here is the one the
            // blast actually flies.
            float gravity = Physics.gravity.magnitude * Mathf.Max(0f, ScavPlugin.IcicleGravity.Value);
            Vector3 delta = to - from;
            Vector3 flat = new Vector3(delta.x, 0f, delta.z);

            if (gravity <= 0.01f)
            {
                return delta.normalized * speed;
            }

            // The time the trajectory takes sets both the pitch (which has to land it at
            // `to`) and how fast it comes down; a high shot naturally flies longer.
            float maximumTime = Mathf.Max(0.3f, ScavPlugin.IcicleMaxFlightTime.Value);

            // A target beyond what can be covered in the capped time is pulled in until
            // it is within reach.
            float distance = flat.magnitude;
            // Example: speed 60 and a 1 s cap give a reach of 60; a flat distance of 90 scales
            // delta and flat by 60/90, moving the aim point two thirds of the way along the line,
            // height included.
            if (distance > speed * maximumTime)
            {
                float scale = (speed * maximumTime) / distance;
                delta *= scale;
                flat *= scale;
            }

            // Uses the unscaled distance: 30 at speed 60 gives 0.5 s, while 90 gives 1.5, clamped
            // to the 1 s cap.
            float time = Mathf.Clamp(distance / speed, 0.3f, maximumTime);
            Vector3 velocity = flat / time;
            // Solves dy = vy·t − ½·g·t² for vy. With t = 0.5 and dy = 0, vy = 0.25·g, so the shot
            // rises and falls back to the aim height.
            velocity.y = (delta.y / time) + (0.5f * gravity * time);
            return velocity;
        }
    }

    // Pulls the eye blast down while it flies, by the configured share of gravity, and
    // turns it to face the way it is moving.
    public class AlloyBlastGravity : MonoBehaviour
    {
        private Rigidbody body;

        private void Awake()
        {
            body = GetComponent<Rigidbody>();
        }

        private void FixedUpdate()
        {
            // Kinematic bodies are left alone, so the blast isn't pushed while physics isn't
            // moving it.
            if (!body || body.isKinematic) { return; }

            // Acceleration mode ignores mass, so the pull is exactly Physics.gravity times the
            // share, as ArcVelocity assumes.
            body.AddForce(Physics.gravity * ScavPlugin.IcicleGravity.Value, ForceMode.Acceleration);

            // The threshold avoids setting forward from a near-zero velocity, which has no usable
            // direction.
            if (body.velocity.sqrMagnitude > 0.01f)
            {
                transform.forward = body.velocity;
            }
        }
    }
}
