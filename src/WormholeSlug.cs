/*
 * Builds the Wormhole Slug utility skill and runs its landing on the server. Create clones a
 * thrown bomb, makes it fall under gravity and end on any hit, gives it a scaled electric-orb
 * look, and registers the projectile, a hidden buff and the skill. When the orb first hits
 * something, WormholeImpact on the server passes the hit point, surface normal and flight
 * direction to Teleport. Teleport picks a spot to stand on, drops him onto the ground below it,
 * stops his motion, adds the buff and spawns a strike effect. Create must run once before any of
 * the static fields are read.
 */
using EntityStates;
using EntityStates.Engi.EngiMine;
using R2API;
using RoR2;
using RoR2.Projectile;
using RoR2.Skills;
using RoR2BepInExPack;
using UnityEngine;
using UnityEngine.Networking;
using Object = UnityEngine.Object;

namespace MegaScavenger
{
    // Utility: lobs a lightning orb at where you aim (a dotted arc and a target
    // marker on the ground). It falls with gravity, and where it lands he
    // teleports to it, with a lightning strike, and he crackles with lightning
    // for a few seconds after.
    internal static class WormholeSlug
    {
        /// <summary>
        /// Holds the registered clone. Every edit in Create is made before
        /// ContentAddition.AddProjectile registers it.
        /// </summary>
        public static GameObject Projectile;
        public static GameObject ArcVisualizer;      // the thrown arc, as a preview
        public static GameObject EndpointVisualizer; // the indicator at where he'd land
        public static GameObject StrikeEffect;
        public static GameObject ShockedEffect;      // the body crackle
        public static GameObject OrbGhost;           // the orb that flies (the Overloading Worm's, scaled)
        public static GameObject HeldOrb;            // the same orb, held in the hand and still
        public static GameObject ImpactBurst;        // the worm's electric-orb impact burst, as ours lands
        public static Material ShockedOverlay;       // the crackling body
        public static SkillDef Def;
        public static SkillFamily Family;
        public static BuffDef Electrified;

        /// <summary>
        /// Each component lookup is guarded, so a missing component skips only its own change and
        /// the rest of the setup still runs.
        /// </summary>
        public static void Create()
        {
            // Built on a clone of the Nano-Bomb projectile.
            GameObject nano = ScavAssets.Load<GameObject>(GameAssetPathsBetter.RoR2_Base_Mage.MageLightningBombProjectile_prefab);
            ScavAssets.Describe(nano, "Nano-Bomb (original)");
            // InstantiateClone makes a separate prefab, so the changes below go on the copy and
            // not on the game's own Nano-Bomb.
            Projectile = PrefabAPI.InstantiateClone(nano, "MegaScavWormholeSlug");

            // Zaps are optional: the Nano-Bomb zaps nearby enemies while flying.
            if (!ScavPlugin.WormholeZaps.Value)
            {
                // GetComponents returns every beam controller, so all of them are removed.
                // DestroyImmediate takes them off the prefab at once, before anything spawns from
                // it.
                foreach (ProjectileProximityBeamController zap in Projectile.GetComponents<ProjectileProximityBeamController>())
                    Object.DestroyImmediate(zap);
            }

            // It falls with gravity instead of floating.
            Rigidbody rb = Projectile.GetComponent<Rigidbody>();
            if (rb)
            {
                rb.useGravity = true;
                // Speculative continuous detection lowers the chance that the orb, launched at
                // around 70 by default, passes through thin geometry between physics steps.
                rb.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;
            }
            // Any anti-gravity force would cancel the gravity turned on above, so all of them are
            // removed.
            foreach (AntiGravityForce anti in Projectile.GetComponents<AntiGravityForce>())
                Object.DestroyImmediate(anti);

            ProjectileSimple flight = Projectile.GetComponent<ProjectileSimple>();
            if (flight)
            {
                // With updateAfterFiring off, the launch speed is set once and gravity is then
                // free to bend the path into an arc. The velocity curve is turned off for the same
                // reason.
                flight.desiredForwardSpeed = ScavPlugin.WormholeSpeed.Value;
                flight.updateAfterFiring = false;
                flight.enableVelocityOverLifetime = false;
                // The orb and its explosion both get a 10 second lifetime, so an orb that never
                // lands times out.
                flight.lifetime = 10f;
            }
            // It ends on enemies and on the world, and teleports him where it lands.
            ProjectileImpactExplosion impacts = Projectile.GetComponent<ProjectileImpactExplosion>();
            if (impacts)
            {
                impacts.lifetime = 10f;
                impacts.destroyOnEnemy = true;
                impacts.destroyOnWorld = true;
                // Hitting terrain now ends the orb and fires its impact behaviours, including the
                // teleport below.
                impacts.impactOnWorld = true;
            }
            Projectile.AddComponent<WormholeImpact>();

            // Floors the size at 0.1, so a config value of 0 or below gives a tiny orb rather than
            // a vanished or inverted one.
            float scale = Mathf.Max(0.1f, ScavPlugin.WormholeSize.Value);
            // The orb that flies is the Overloading Worm's electric orb, scaled.
            GameObject orb = ScavAssets.Load<GameObject>(GameAssetPathsBetter.RoR2_Base_ElectricWorm.ElectricOrbGhost_prefab);
            ProjectileController controller = Projectile.GetComponent<ProjectileController>();
            if (controller && orb)
            {
                OrbGhost = PrefabAPI.InstantiateClone(orb, "MegaScavWormholeGhost", false);
                // The default size of 2 doubles the orb's look compared to the worm's.
                OrbGhost.transform.localScale *= scale;
                controller.ghostPrefab = OrbGhost;
                // This runs after ghostPrefab is assigned, so the stored reference can't override
                // the new look.
                ClearGhostReference(controller);

                // The same orb, held: without its ghost controller.
                HeldOrb = PrefabAPI.InstantiateClone(orb, "MegaScavWormholeHeld", false);
                // Removing the ghost controllers lets the held copy stay where it is placed
                // instead of behaving like a flying ghost.
                foreach (ProjectileGhostController ghost in HeldOrb.GetComponents<ProjectileGhostController>())
                    Object.DestroyImmediate(ghost);
            }
            SphereCollider hitbox = Projectile.GetComponent<SphereCollider>();
            // The hitbox grows by the square root of the size, so it grows more slowly than the
            // look. Size 2 gives about 1.41 times the radius, and size 4 gives 2 times.
            if (hitbox)
                hitbox.radius *= Mathf.Sqrt(scale);

            // The worm's own electric-orb impact effect, borrowed off its projectile.
            GameObject electricOrb = ScavAssets.Load<GameObject>(GameAssetPathsBetter.RoR2_Base_ElectricWorm.ElectricOrbProjectile_prefab);
            // If the worm's projectile or its explosion component is missing, ImpactBurst stays
            // null and the Nano-Bomb's own impact effect is kept.
            ProjectileImpactExplosion orbImpact = electricOrb
                ? electricOrb.GetComponent<ProjectileImpactExplosion>() : null;
            ImpactBurst = orbImpact ? orbImpact.impactEffect : null;
            if (impacts && ImpactBurst)
                impacts.impactEffect = ImpactBurst;
            ScavAssets.Describe(Projectile, "Wormhole Slug (ours)");
            ContentAddition.AddProjectile(Projectile);

            // These assets are loaded as they are and are not changed here.
            ArcVisualizer = ScavAssets.Load<GameObject>(GameAssetPathsBetter.RoR2_Base_Common_VFX.BasicThrowableVisualizer_prefab);
            EndpointVisualizer = ScavAssets.Load<GameObject>(GameAssetPathsBetter.RoR2_Base_Huntress.HuntressArrowRainIndicator_prefab);
            StrikeEffect = ScavAssets.Load<GameObject>(GameAssetPathsBetter.RoR2_Base_Lightning.LightningStrikeImpact_prefab);
            ShockedEffect = ScavAssets.Load<GameObject>(GameAssetPathsBetter.RoR2_Base_Common_VFX.ShockedEffect_prefab);
            ShockedOverlay = ScavAssets.Load<Material>(GameAssetPathsBetter.RoR2_Base_Common.matIsShocked_mat);

            // The electrified state, for a few seconds after teleporting.
            // Hidden, so no buff icon.
            Electrified = ScriptableObject.CreateInstance<BuffDef>();
            Electrified.name = "MegaScavElectrified";
            Electrified.isHidden = true;
            // Non-stacking, so he carries at most one count of the buff.
            Electrified.canStack = false;
            Electrified.isDebuff = false;
            ContentAddition.AddBuffDef(Electrified);

            // The cooldown is read once, here, so changing the config value later doesn't change
            // Def.
            Def = ScavAssets.MakeSkill("MegaScavWormholeSlug", "UTILITY",
                typeof(AimWormholeSlug), "Weapon", ScavPlugin.WormholeCooldown.Value,
                ScavAssets.IconOf(GameAssetPathsBetter.RoR2_Base_Captain.CaptainTazer_asset),
                false, false, InterruptPriority.PrioritySkill);
            // Using it doesn't stop him sprinting.
            Def.cancelSprintingOnActivation = false;
            // Registers WormholeRecover so the game accepts it as an entity state.
            ContentAddition.AddEntityState<WormholeRecover>(out _);
            Family = ScavAssets.MakeFamily("MegaScavUtilityFamily",
                new[] { Def });
        }

        // Replaces the controller's stored ghost reference with an empty one, so
        // the plain ghostPrefab field is the look that is used.
        public static void ClearGhostReference(ProjectileController controller)
        {
            // Both field names are tried, because either one may be absent. The flag records
            // whether at least one of them took a new value.
            bool cleared = false;
            foreach (string name in new[] { "ghostPrefabAddress", "ghostPrefabReference" })
            {
                System.Reflection.FieldInfo field = typeof(ProjectileController).GetField(
                    name, System.Reflection.BindingFlags.Public
                        | System.Reflection.BindingFlags.NonPublic
                        | System.Reflection.BindingFlags.Instance);
                if (field == null)
                    continue;
                try
                {
                    // Builds a new value of the field's own type through a constructor that takes
                    // a string. If that type has no such constructor, the exception is caught and
                    // logged, and the loop moves on.
                    field.SetValue(controller, System.Activator.CreateInstance(field.FieldType, ""));
                    cleared = true;
                }
                catch (System.Exception e)
                {
                    ScavPlugin.Log.LogWarning("Couldn't clear " + controller.name + "'s original look: " + e.Message);
                }
            }
            // Warns only when neither field was found or neither could be set.
            if (!cleared)
                ScavPlugin.Log.LogWarning("Couldn't find where " + controller.name
                    + " keeps its original look; it may not change.");
        }

        // Server-side: put him at the spot and give him the jolt (WormholeImpact).
        public static void Teleport(GameObject owner, Vector3 point, Vector3 normal, Vector3 flightDirection, bool hitCharacter)
        {
            // Runs only on the server. It also returns when the owner is gone, for example when
            // WormholeImpact passes null because the controller is missing.
            if (!NetworkServer.active || !owner)
                return;
            CharacterBody body = owner.GetComponent<CharacterBody>();
            if (!body || !body.healthComponent || !body.healthComponent.alive)
                return;

            // Uses his radius, floored at 0.5, for every offset below.
            float r = Mathf.Max(0.5f, body.radius);
            Vector3 dest;
            // A squared length under 0.01 means the normal is shorter than 0.1, which is treated
            // as having no usable normal.
            if (hitCharacter || normal.sqrMagnitude < 0.01f)
            {
                // An enemy in the way (or a projectile that arrived without its
                // contact normal): stand back from it, against where the orb flew.
                Vector3 back = new Vector3(-flightDirection.x, 0f, -flightDirection.z);
                // A throw falling straight down leaves no horizontal part, so a fixed direction is
                // used instead.
                if (back.sqrMagnitude < 0.01f)
                    back = Vector3.back;
                dest = point + back.normalized * (r * 2f);
            }
            else
            {
                // A surface: stand just off it.
                dest = point + normal.normalized * r;
            }
            // Settle him onto whatever is below.
            if (Physics.Raycast(dest + Vector3.up * r, Vector3.down, out RaycastHit hit,
                r * 4f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
            {
                // The ray starts r above dest and reaches 4r down, so it finds ground from r above
                // to 3r below. It checks only the world layer and ignores triggers. On a miss,
                // dest is kept as it was.
                dest = hit.point;
            }

            TeleportHelper.TeleportBody(body, dest);
            // Clearing his velocity keeps the falling momentum from carrying over after the
            // teleport.
            if (body.characterMotor)
                body.characterMotor.velocity = Vector3.zero;

            float shocked = ScavPlugin.WormholeElectrifiedTime.Value;
            // A value of 0 or less skips the buff.
            if (shocked > 0f)
                body.AddTimedBuff(Electrified, shocked);
            // The effect is scaled to about his diameter. The final true sends it to clients as
            // well.
            if (StrikeEffect)
                EffectManager.SpawnEffect(StrikeEffect, new EffectData
                {
                    origin = dest,
                    scale = r * 2f,
                }, true);
        }
    }

    // On the server, the orb's first impact teleports its thrower.
    public class WormholeImpact : MonoBehaviour, IProjectileImpactBehavior
    {
        /// <summary>
        /// Ensures only the first impact teleports him. Any later call returns early.
        /// </summary>
        private bool done;

        public void OnProjectileImpact(ProjectileImpactInfo impactInfo)
        {
            if (done || !NetworkServer.active)
                return;
            done = true;

            ProjectileController controller = GetComponent<ProjectileController>();
            Rigidbody rb = GetComponent<Rigidbody>();
            // Uses the direction of travel while the orb moves faster than 0.1. Otherwise it falls
            // back to the object's forward direction.
            Vector3 flight = rb && rb.velocity.sqrMagnitude > 0.01f ? rb.velocity.normalized : transform.forward;
            // A HurtBox on the collider marks the hit as a character, which makes Teleport place
            // him back from the point instead of on the surface.
            bool hitCharacter = impactInfo.collider && impactInfo.collider.GetComponent<HurtBox>();
            WormholeSlug.Teleport(controller ? controller.owner : null, impactInfo.estimatedPointOfImpact,
                impactInfo.estimatedImpactNormal, flight, hitCharacter);
        }
    }
}
