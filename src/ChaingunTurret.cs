/*
 * Builds the alternate special's assets once, and places the turret on demand. Create clones the
 * game's turret body and master, scaling their health, attack speed and size from the settings. It
 * then strips a projectile down into a crate that flies under gravity, gives it a ghost assembled
 * from another prefab's meshes, and registers everything. CrateVelocity computes a lob that lands
 * on a target point. SpawnTurret, which runs only on the server, grounds the point and summons the
 * cloned master on the owner's team. It then mirrors the owner's items through InheritItems and
 * records the turret in a TurretSquad on the owner's master.
 */
using System.Text;
using EntityStates;
using R2API;
using RoR2;
using RoR2.Projectile;
using RoR2.Skills;
using RoR2BepInExPack;
using UnityEngine;
using UnityEngine.Networking;

namespace MegaScavenger
{
    // ============================================================
    // CHAINGUN TURRET -- the special family's second skill.
    //
    // Throws a weighted crate whose impact calls down one Gunner
    // Turret, cloned from the game's own and resized by the
    // TurretSize setting, optionally painted green. Its health and
    // fire rate are the game's values times our multipliers.
    // ============================================================

    internal static class ChaingunTurret
    {
        /// <summary>
        /// Stays null when the game's turret prefabs fail to load, and SpawnTurret then does
        /// nothing.
        /// </summary>
        public static GameObject TurretBody;
        public static GameObject TurretMaster;
        public static GameObject Crate;
        public static GameObject AreaIndicator;
        public static SkillDef Def;

        public static void Create()
        {
            MakeTurret();
            MakeCrate();
            AreaIndicator = ScavAssets.Load<GameObject>(GameAssetPathsBetter.RoR2_Base_Huntress.HuntressArrowRainIndicator_prefab);
            // Runs CallChaingunTurret on the "Weapon" state machine. The cooldown is read from
            // TurretCooldown once, at creation.
            Def = ScavAssets.MakeSkill("MegaScavChaingunTurret", "SPECIAL_ALT",
                typeof(CallChaingunTurret), "Weapon",
                ScavPlugin.TurretCooldown.Value,
                ScavAssets.IconOf(GameAssetPathsBetter.RoR2_Base_Engi.EngiBodyPlaceTurret_asset),
                true, true, InterruptPriority.PrioritySkill);

            // CallChaingunTurretFire is registered here as its own entity state, since the
            // SkillDef only names CallChaingunTurret.
            R2API.ContentAddition.AddEntityState<CallChaingunTurretFire>(out _);
        }

        private static void MakeTurret()
        {
            GameObject turretBodyPrefab = ScavAssets.Load<GameObject>(GameAssetPathsBetter.RoR2_Base_Drones.Turret1Body_prefab);
            GameObject turretMasterPrefab = ScavAssets.Load<GameObject>(GameAssetPathsBetter.RoR2_Base_Drones.Turret1Master_prefab);
            if (!turretBodyPrefab || !turretMasterPrefab)
            {
                ScavPlugin.Log.LogError("Couldn't find the Gunner Turret.");
                return;
            }
            // Cloned under a new name and registered below, so the game's own turret prefab is
            // left unchanged.
            TurretBody = PrefabAPI.InstantiateClone(turretBodyPrefab, "MegaScavChaingunTurretBody", true);
            CharacterBody turretBody = TurretBody.GetComponent<CharacterBody>();
            turretBody.baseNameToken = ScavLanguage.Prefix + "TURRET_NAME";
            // The game's own health and fire rate times our multipliers.
            float healthMul = Mathf.Max(0.1f, ScavPlugin.TurretHealth.Value);
            // Health is multiplied by the setting, floored at 0.1. Scaling both the base and the
            // per-level value keeps the ratio at every level; for example, a multiplier of 2 on
            // 100 base and 30 per level gives 200 and 60.
            turretBody.baseMaxHealth *= healthMul;
            turretBody.levelMaxHealth *= healthMul;
            // Fire rate is applied as attack speed, floored at 0.05 so a zero setting still leaves
            // the turret firing.
            float fireMul = Mathf.Max(0.05f, ScavPlugin.TurretFireRate.Value);
            turretBody.baseAttackSpeed *= fireMul;
            turretBody.levelAttackSpeed *= fireMul;

            // The root's colliders and the model are scaled alike.
            float size = Mathf.Max(0.1f, ScavPlugin.TurretSize.Value);
            // Only colliders on the root are scaled; the size is floored at 0.1, and other
            // collider types are left as they are. For example, a capsule with radius 1 and height
            // 2 at size 1.5 becomes radius 1.5 and height 3, with its center pushed out by the
            // same factor.
            foreach (Collider collider in TurretBody.GetComponents<Collider>())
            {
                if (collider is CapsuleCollider capsule)
                {
                    capsule.radius *= size;
                    capsule.height *= size;
                    capsule.center *= size;
                }
                else if (collider is SphereCollider sphere)
                {
                    sphere.radius *= size;
                    sphere.center *= size;
                }
                else if (collider is BoxCollider box)
                {
                    box.size *= size;
                    box.center *= size;
                }
            }
            ModelLocator turretModel = TurretBody.GetComponent<ModelLocator>();
            Transform turretModelTransform = turretModel ? turretModel.modelTransform : null;
            if (turretModelTransform)
            {
                // Multiplies the existing model scale by the same factor as the colliders, so the
                // model and the hitbox match.
                turretModelTransform.localScale *= size;
                if (ScavPlugin.TurretGreen.Value)
                {
                    turretModelTransform.gameObject.AddComponent<GreenPaint>();
                }
                // Builds a debug log line listing the model's renderers and their materials; it
                // has no effect on the prefab.
                StringBuilder report = new StringBuilder("Chaingun Turret model " + turretModelTransform.name + " (base " + (turretModel.modelBaseTransform ? turretModel.modelBaseTransform.name : "none") + "): ");
                foreach (Renderer renderer in turretModelTransform.GetComponentsInChildren<Renderer>(true))
                {
                    report.Append(renderer.name + " [" + (renderer.sharedMaterial ? renderer.sharedMaterial.name : "no material") + "], ");
                }
                ScavPlugin.Log.LogDebug(report.ToString());
            }
            else
            {
                ScavPlugin.Log.LogWarning("The Gunner Turret has no model to resize.");
            }

            TurretMaster = PrefabAPI.InstantiateClone(turretMasterPrefab, "MegaScavChaingunTurretMaster", true);
            // Points the cloned master at the resized body, not the stock one.
            TurretMaster.GetComponent<CharacterMaster>().bodyPrefab = TurretBody;

            R2API.ContentAddition.AddBody(TurretBody);
            R2API.ContentAddition.AddMaster(TurretMaster);
        }

        private static void MakeCrate()
        {
            // The lightning bomb projectile stripped down to a thrown,
            // weighted crate that explodes on touch.
            Crate = PrefabAPI.InstantiateClone(ScavAssets.Load<GameObject>(GameAssetPathsBetter.RoR2_Base_Mage.MageLightningBombProjectile_prefab), "MegaScavTurretCrate", true);
            // DestroyImmediate takes effect at once on the prefab clone, so the lookups and the
            // registration below already see the stripped components.
            foreach (ProjectileProximityBeamController beam in Crate.GetComponents<ProjectileProximityBeamController>())
            {
                UnityEngine.Object.DestroyImmediate(beam);
            }
            foreach (AntiGravityForce anti in Crate.GetComponents<AntiGravityForce>())
            {
                UnityEngine.Object.DestroyImmediate(anti);
            }
            foreach (AkEvent ak in Crate.GetComponents<AkEvent>())
            {
                UnityEngine.Object.DestroyImmediate(ak);
            }
            // With the mesh renderer and filter gone, the root is invisible, and the crate's look
            // comes only from the ghost assigned below.
            foreach (MeshRenderer mesh in Crate.GetComponents<MeshRenderer>())
            {
                UnityEngine.Object.DestroyImmediate(mesh);
            }
            foreach (MeshFilter mesh in Crate.GetComponents<MeshFilter>())
            {
                UnityEngine.Object.DestroyImmediate(mesh);
            }
            Rigidbody body = Crate.GetComponent<Rigidbody>();
            if (body)
            {
                // Gravity must be on for the arc that CrateVelocity computes. Continuous detection
                // helps a fast crate not to pass through thin ground.
                body.useGravity = true;
                body.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
            }
            SphereCollider sphere = Crate.GetComponent<SphereCollider>();
            if (sphere)
            {
                // The collider radius is in local space, so dividing by the root's x scale gives a
                // world radius of 1.5. For example, a scale of 0.5 gives a local radius of 3; the
                // divisor is floored at 0.01.
                sphere.radius = 1.5f / Mathf.Max(0.01f, Crate.transform.localScale.x);
            }
            ProjectileSimple simple = Crate.GetComponent<ProjectileSimple>();
            if (simple)
            {
                // Fifteen seconds, the same as the explosion lifetime set below.
                simple.lifetime = 15f;
                simple.updateAfterFiring = false;
                simple.enableVelocityOverLifetime = false;
            }
            GameObject impactBlast = ScavAssets.Load<GameObject>(GameAssetPathsBetter.RoR2_Base_Toolbot.RoboCratePodGroundImpact_prefab);

            ProjectileImpactExplosion impact = Crate.GetComponent<ProjectileImpactExplosion>();
            if (impact)
            {
                // With falloff None, everything inside the radius takes full damage. The crate
                // explodes and is destroyed on touching either an enemy or the world.
                impact.blastRadius = ScavPlugin.TurretCrateRadius.Value;
                impact.blastDamageCoefficient = 1f;
                impact.blastProcCoefficient = 1f;
                impact.falloffModel = RoR2.BlastAttack.FalloffModel.None;
                impact.destroyOnEnemy = true;
                impact.destroyOnWorld = true;
                impact.impactOnWorld = true;
                impact.timerAfterImpact = false;
                impact.lifetime = 15f;
                // No child projectiles and no impact effect, so the only visual on landing is the
                // ground-impact blast.
                impact.fireChildren = false;
                impact.impactEffect = null;
                impact.explosionEffect = impactBlast;
            }

            // Added alongside ProjectileImpactExplosion, so both components are on the registered
            // crate.
            Crate.AddComponent<TurretCrateImpact>();

            // MUL-T's crate as the ghost.
            ProjectileController controller = Crate.GetComponent<ProjectileController>();
            GameObject ghost = MakeCrateGhost();
            // The ghost is swapped only when both exist; otherwise the crate keeps the ghost it
            // was cloned with.
            if (controller && ghost)
            {
                controller.ghostPrefab = ghost;
                WormholeSlug.ClearGhostReference(controller);
            }

            R2API.ContentAddition.AddProjectile(Crate);
        }

        // A ghost built from copies of MUL-T's crate meshes, each part
        // placed, turned and scaled as in the original, keeping its
        // own materials.
        private static GameObject MakeCrateGhost()
        {
            GameObject crateModel = ScavAssets.Load<GameObject>(GameAssetPathsBetter.RoR2_Base_Toolbot.RoboCratePod_prefab);
            if (!crateModel) return null;
            GameObject template = new GameObject("MegaScavCrateGhostTemp");
            // Destroyed after the clone; only the clone is kept.
            GameObject ghost = PrefabAPI.InstantiateClone(template, "MegaScavCrateGhost", false);
            UnityEngine.Object.Destroy(template);
            // Lets the projectile drive this ghost's position and rotation.
            ghost.AddComponent<ProjectileGhostController>();
            ghost.AddComponent<KeepUpright>();
            // Floored at 0.1 and applied to each part's position and scale.
            float crateScale = Mathf.Max(0.1f, ScavPlugin.TurretCrateSize.Value);
            Transform crate = crateModel.transform;
            StringBuilder report = new StringBuilder("Turret crate parts: ");
            int parts = 0;
            // Includes inactive children, so parts that are hidden in the source are copied too.
            foreach (Renderer renderer in crateModel.GetComponentsInChildren<Renderer>(true))
            {
                // Takes the mesh from a skinned renderer or from a sibling MeshFilter. Skinned
                // parts become plain static meshes.
                Mesh mesh = renderer is SkinnedMeshRenderer skinned ? skinned.sharedMesh : (renderer.GetComponent<MeshFilter>() ? renderer.GetComponent<MeshFilter>().sharedMesh : null);
                // Particle renderers, and renderers without a mesh, are skipped.
                if (!mesh || renderer is ParticleSystemRenderer) continue;
                GameObject part = new GameObject(renderer.name);
                part.transform.SetParent(ghost.transform, false);
                // Positions and rotations are taken relative to the crate's root, so the root's
                // own placement drops out. Position and scale are multiplied by crateScale; for
                // example, a part 1 unit above the root at TurretCrateSize 2 ends up 2 above the
                // ghost's origin.
                part.transform.localPosition = crate.InverseTransformPoint(renderer.transform.position) * crateScale;
                part.transform.localRotation = Quaternion.Inverse(crate.rotation) * renderer.transform.rotation;
                part.transform.localScale = renderer.transform.lossyScale * crateScale;
                part.AddComponent<MeshFilter>().sharedMesh = mesh;
                part.AddComponent<MeshRenderer>().sharedMaterials = renderer.sharedMaterials;
                report.Append(renderer.name + " [" + (renderer.sharedMaterial ? renderer.sharedMaterial.name : "no material") + "], ");
                parts++;
            }
            ScavPlugin.Log.LogDebug(report.ToString());
            // An empty ghost is still returned and used.
            if (parts == 0) ScavPlugin.Log.LogWarning("MUL-T's crate has no meshes to copy; the crate will be invisible.");
            return ghost;
        }

        // A lob under gravity that lands on the target, its flight time
        // clamped between 1.5 seconds and TurretCrateMaxFlightTime.
        public static Vector3 CrateVelocity(Vector3 from, Vector3 to)
        {
            // Speed is floored at 1 so the division below can't be by zero.
            float speed = Mathf.Max(1f, ScavPlugin.TurretCrateSpeed.Value);
            float gravity = Physics.gravity.magnitude;
            Vector3 delta = to - from;
            Vector3 flat = new Vector3(delta.x, 0f, delta.z);
            // Flight time is horizontal distance over speed, clamped between 1.5 and the max
            // setting; the max itself is never below 1.5.
            float time = Mathf.Clamp(flat.magnitude / speed, 1.5f, Mathf.Max(1.5f, ScavPlugin.TurretCrateMaxFlightTime.Value));
            Vector3 velocity = flat / time;
            // Solving h = vy·t − g·t²/2 for vy puts the crate at the target's height at time t.
            // For example, 30 flat at speed 20 gives t = 1.5; with gravity 30 on level ground, vy
            // = 0.5·30·1.5 = 22.5.
            velocity.y = delta.y / time + 0.5f * gravity * time;
            return velocity;
        }

        // ------------------------------------------------------------
        // The turret itself (server only): set down on the ground
        // under the point, on the owner's team, given the owner's
        // items and counted in the owner's TurretSquad.
        // ------------------------------------------------------------
        public static void SpawnTurret(GameObject owner, Vector3 point)
        {
            // TurretMaster is null when MakeTurret couldn't load the game's prefabs.
            if (!NetworkServer.active || !owner || !TurretMaster) return;
            CharacterBody body = owner.GetComponent<CharacterBody>();
            if (!body || !body.master) return;

            // Casts from 3 above the point over 20 units down and places the turret right on the
            // hit, with no lift. With no hit, the point is kept as it is.
            if (Physics.Raycast(point + Vector3.up * 3f, Vector3.down, out RaycastHit hit, 20f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
            {
                point = hit.point;
            }
            // Flattened, so the turret faces away from the owner. The owner's forward is used when
            // the point lies almost straight below the core.
            Vector3 toward = point - body.corePosition;
            toward.y = 0f;
            CharacterMaster turret = new MasterSummon
            {
                masterPrefab = TurretMaster,
                position = point,
                rotation = Util.QuaternionSafeLookRotation(toward.sqrMagnitude > 0.01f ? toward : body.transform.forward),
                summonerBodyObject = owner,
                teamIndexOverride = body.teamComponent.teamIndex,
                ignoreTeamMemberLimit = true
            }.Perform();
            if (!turret) return;

            // Mirrors the owner's items as SpawnUnit does, but no AllyLifetime is attached here.
            InheritItems.Attach(turret, body.master);
            // The turret is recorded in a TurretSquad on the owner's master, created on the first
            // turret.
            TurretSquad squad = body.master.GetComponent<TurretSquad>();
            if (!squad) squad = body.master.gameObject.AddComponent<TurretSquad>();
            squad.Add(turret);
            ScavPlugin.Log.LogDebug("A Chaingun Turret landed.");
        }
    }
}
