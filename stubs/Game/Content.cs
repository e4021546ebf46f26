/*
 * Stand-in for the game's (RoR2) content: a blank placeholder at every address the plug-in loads,
 * with the components the plug-in reads from it, and the configuration of the game's own states.
 * Bodies have a capsule, a hurtbox, a model with an animator, a child locator and renderers, and
 * their state machines; projectiles, masters, effects, skill defs and materials are plain. Also a
 * few items, the buffs the plug-in uses and the Engineer skins whose parameters replace the spider
 * mine's look. Build starts the content afresh.
 */
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using RoR2.Projectile;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using Paths = RoR2BepInExPack.GameAssetPathsBetter;

namespace RoR2
{
    /// <summary>A replacement of a projectile's look, as a skin gives it.</summary>
    public struct ProjectileGhostReplacement
    {
        public GameObject projectilePrefab;
        public GameObject projectileGhostReplacementPrefab;
        public AssetReference ghostReplacementAddress;
    }

    public class SkinDefParams : ScriptableObject
    {
        public ProjectileGhostReplacement[] projectileGhostReplacements = new ProjectileGhostReplacement[0];
    }

    public class SkinDef : ScriptableObject
    {
        public SkinDefParams skinDefParams;
    }

    public static class GameContent
    {
        /// <summary>The Scavenger monster's model states, with their lengths in seconds and their rate parameters.</summary>
        private static readonly (string name, float length, bool loop, string rate)[] ScavAnimations =
        {
            ("Idle", 2f, true, null), ("Run", 1f, true, null), ("Sprint", 0.8f, true, null), ("Jump", 0.6f, false, null),
            ("AscendDescend", 1f, true, null), ("Spawn", 2f, false, null), ("Death", 2f, false, null),
            ("PrepEnergyCannon", 2.3f, false, "PrepEnergyCannon.playbackRate"), ("FireEnergyCannon", 1.2f, false, "FireEnergyCannon.playbackRate"),
            ("PrepSack", 0.8f, false, "PrepSack.playbackRate"), ("ThrowSack", 1.5f, false, "ThrowSack.playbackRate"),
            ("EnterSit", 1f, false, "Sit.playbackRate"), ("SitRummage", 2f, false, "Sit.playbackRate"), ("ExitSit", 1f, false, "Sit.playbackRate")
        };

        /// <summary>The monster standing in for enemies, and the masters of the broken drones.</summary>
        public static GameObject EnemyMaster;
        public static GameObject Drone1Master;
        public static GameObject Turret1Master;

        /// <summary>Clears every catalog, hook and registry, then builds the content anew.</summary>
        public static void Build()
        {
            World.Reset();
            BodyCatalog.bodyPrefabs.Clear();
            MasterCatalog.masterPrefabs.Clear();
            SurvivorCatalog.allSurvivorDefs.Clear();
            BuffCatalog.buffDefs.Clear();
            ProjectileCatalog.projectilePrefabs.Clear();
            SkillCatalog.allSkillDefs.Clear();
            SkillCatalog.allSkillFamilies.Clear();
            EntityStateCatalog.stateTypes.Clear();
            ItemCatalog.Clear();
            Language.Clear();
            Addressables.Clear();
            ClientScene.prefabs.Clear();
            On.RoR2.PurchaseInteraction.ClearHooks();
            GlobalEventManager.ClearHandlers();
            EffectManager.Shown.Clear();
            Util.Played.Clear();
            EventLog.Clear();

            BuildCharacters();
            BuildProjectiles();
            BuildEffectsAndSkills();
            BuildItems();
        }

        private static string NameOf(string address)
        {
            string last = address.Substring(address.LastIndexOf('/') + 1);
            return last.Substring(0, last.LastIndexOf('.'));
        }

        private static GameObject Prefab(string address, string name = null)
        {
            GameObject made = World.MakePrefab(new GameObject(name ?? NameOf(address)));
            if (address != null)
            {
                Addressables.Register(address, made);
            }
            return made;
        }

        private static GameObject Child(GameObject parent, string name, Vector3 localPosition)
        {
            GameObject child = new GameObject(name);
            child.transform.SetParent(parent.transform, false);
            child.transform.localPosition = localPosition;
            return child;
        }

        /// <summary>An effect: an empty named object, which says when it shows and when it ends.</summary>
        private static GameObject Effect(string address, string name = null)
        {
            GameObject effect = Prefab(address, name);
            effect.AddComponent<EffectComponent>();
            return effect;
        }

        private static Texture2D Texture(Color colour)
        {
            Texture2D texture = new Texture2D(8, 8);
            texture.SetPixels(Enumerable.Range(0, 64).Select(i => colour * (0.9f + 0.2f * (i % 2))).ToArray());
            return texture;
        }

        private static Material Material(string name, Color colour)
        {
            Material material = new Material(name, "_Color", "_MainTex");
            material.SetColor("_Color", Color.white);
            material.SetTexture("_MainTex", Texture(colour));
            return material;
        }

        private static void Skill(string address)
        {
            SkillDef def = ScriptableObject.CreateInstance<SkillDef>();
            def.name = NameOf(address);
            def.icon = new Sprite { name = "tex" + def.name + "Icon" };
            Addressables.Register(address, def);
        }

        /// <summary>A body: capsule, hurtbox, model with animator, muzzles and a renderer, and its Body machine.</summary>
        private static GameObject Body(string address, string name, float health, float radius, float height, Color colour)
        {
            GameObject body = Prefab(address, name);
            body.layer = LayerIndex.body.intVal;
            CharacterBody stats = body.AddComponent<CharacterBody>();
            stats.baseNameToken = body.name.ToUpperInvariant() + "_NAME";
            stats.baseMaxHealth = health;
            body.AddComponent<TeamComponent>();
            HealthComponent healthComponent = body.AddComponent<HealthComponent>();
            body.AddComponent<CharacterMotor>();
            body.AddComponent<CharacterDirection>();
            body.AddComponent<InputBankTest>();
            CapsuleCollider capsule = body.AddComponent<CapsuleCollider>();
            capsule.radius = radius;
            capsule.height = height;
            KinematicCharacterController.KinematicCharacterMotor motor = body.AddComponent<KinematicCharacterController.KinematicCharacterMotor>();
            motor.CapsuleRadius = radius;
            motor.CapsuleHeight = height;
            motor.CapsuleYOffset = 0f;

            GameObject hurtBox = Child(body, "HurtBox", Vector3.zero);
            hurtBox.layer = LayerIndex.entityPrecise.intVal;
            CapsuleCollider hurtShape = hurtBox.AddComponent<CapsuleCollider>();
            hurtShape.radius = radius;
            hurtShape.height = height;
            hurtBox.AddComponent<HurtBox>().healthComponent = healthComponent;

            GameObject modelBase = Child(body, "ModelBase", Vector3.down * (height * 0.5f));
            GameObject model = Child(modelBase, "mdl" + body.name.Replace("Body", ""), Vector3.zero);
            GameObject mesh = Child(model, body.name + "Mesh", Vector3.up * (height * 0.5f));
            SkinnedMeshRenderer renderer = mesh.AddComponent<SkinnedMeshRenderer>();
            renderer.sharedMesh = new Mesh { name = body.name + "Mesh" };
            renderer.sharedMaterial = Material("mat" + body.name, colour);
            model.AddComponent<CharacterModel>().baseRendererInfos = new[] { new CharacterModel.RendererInfo { renderer = renderer, defaultMaterial = renderer.sharedMaterial } };
            model.AddComponent<AimAnimator>().inputBank = body.GetComponent<InputBankTest>();
            ModelLocator locator = body.AddComponent<ModelLocator>();
            locator.modelTransform = model.transform;
            locator.modelBaseTransform = modelBase.transform;

            EntityStateMachine machine = body.AddComponent<EntityStateMachine>();
            machine.customName = "Body";
            machine.initialStateType = new SerializableEntityStateType(typeof(GenericCharacterMain));
            machine.mainStateType = new SerializableEntityStateType(typeof(GenericCharacterMain));
            body.AddComponent<NetworkStateMachine>().stateMachines = new[] { machine };
            body.AddComponent<SkillLocator>();
            body.AddComponent<SetStateOnHurt>();
            body.AddComponent<CharacterDeathBehavior>();
            return body;
        }

        private static GameObject Master(string address, string name, GameObject body)
        {
            GameObject master = Prefab(address, name);
            master.AddComponent<CharacterMaster>().bodyPrefab = body;
            master.AddComponent<Inventory>();
            return master;
        }

        private static void BuildCharacters()
        {
            GameObject scav = Body(Paths.RoR2_Base_Scav.ScavBody_prefab, null, 3800f, 3f, 10f, new Color(0.6f, 0.5f, 0.4f));
            scav.AddComponent<DeathRewards>();
            foreach (string skill in new[] { "ScavBodyEnergyCannon", "ScavBodyThrowSack", "ScavBodySit", "ScavBodyFindItem" })
            {
                scav.AddComponent<GenericSkill>().skillName = skill;
            }
            Transform model = scav.GetComponent<ModelLocator>().modelTransform;
            Animator animator = model.gameObject.AddComponent<Animator>();
            animator.layerNames = new[] { "Body" };
            animator.defaultStates = new[] { "Idle" };
            animator.states = ScavAnimations.Select(a => new AnimatorState { name = a.name, length = a.length, loop = a.loop, speedParameter = a.rate }).ToArray();
            animator.parameters = ScavAnimations.Where(a => a.rate != null).Select(a => a.rate).Distinct()
                .Select(p => new AnimatorControllerParameter { name = p, type = AnimatorControllerParameterType.Float })
                .Append(new AnimatorControllerParameter { name = "isGrounded", type = AnimatorControllerParameterType.Bool }).ToArray();
            model.gameObject.AddComponent<ChildLocator>().transformPairs = new[]
            {
                new ChildLocator.NameTransformPair { name = EntityStates.ScavMonster.EnergyCannonState.muzzleName, transform = Child(model.gameObject, "CannonEnd", new Vector3(2f, 8f, 3f)).transform },
                new ChildLocator.NameTransformPair { name = EntityStates.ScavMonster.SackBaseState.muzzleName, transform = Child(model.gameObject, "SackHand", new Vector3(-2.5f, 7f, 1.5f)).transform }
            };

            EnemyMaster = Master(null, "LemurianMaster", Body(null, "LemurianBody", 500f, 1f, 3f, Color.white));

            foreach (string bodyAddress in new[] { Paths.RoR2_Base_Engi.EngiBody_prefab, Paths.RoR2_Base_Mage.MageBody_prefab, Paths.RoR2_Base_RoboBallBoss.SuperRoboBallBossBody_prefab, Paths.RoR2_Base_ElectricWorm.ElectricWormBody_prefab })
            {
                // These bodies are bare named objects with no CharacterBody, model or other
                // components, unlike the game's prefabs at the same addresses. Code that loads
                // them can only use the object itself.
                Prefab(bodyAddress);
            }

            GameObject turret = Body(Paths.RoR2_Base_Drones.Turret1Body_prefab, null, 400f, 1f, 3f, new Color(0.8f, 0.8f, 0.8f));
            Turret1Master = Master(Paths.RoR2_Base_Drones.Turret1Master_prefab, null, turret);
            Drone1Master = Master(Paths.RoR2_Base_Drones.Drone1Master_prefab, null, Body(null, "Drone1Body", 150f, 0.8f, 1.6f, Color.white));
            Master(Paths.RoR2_Base_Drones.Drone2Master_prefab, null, Body(null, "Drone2Body", 150f, 0.8f, 1.6f, Color.white));

            string[] units =
            {
                Paths.RoR2_DLC3_SolusAmalgamator.SolusAmalgamatorFlamethrowerCannonMaster_prefab, Paths.RoR2_DLC3_SolusAmalgamator.SolusAmalgamatorThrusterMaster_prefab,
                Paths.RoR2_DLC3_SolusAmalgamator.SolusAmalgamatorMissilePodMaster_prefab, Paths.RoR2_DLC3_MinePod.MinePodMaster_prefab,
                Paths.RoR2_DLC3_DefectiveUnit.DefectiveUnitMaster_prefab, Paths.RoR2_DLC3_WorkerUnit.WorkerUnitMaster_prefab,
                Paths.RoR2_DLC3_Tanker.TankerMaster_prefab, Paths.RoR2_Base_RoboBallBoss.RoboBallMiniMaster_prefab, Paths.RoR2_DLC3_IronHauler.IronHaulerMaster_prefab
            };
            foreach (string unit in units)
            {
                Master(unit, null, Body(null, NameOf(unit).Replace("Master", "Body"), 300f, 1f, 2f, Color.white));
            }
        }

        private static GameObject Projectile(string address, float radius, float speed, bool gravity, GameObject ghost)
        {
            GameObject projectile = Prefab(address);
            projectile.AddComponent<ProjectileController>().ghostPrefab = ghost;
            projectile.AddComponent<Rigidbody>().useGravity = gravity;
            projectile.AddComponent<SphereCollider>().radius = radius;
            projectile.AddComponent<ProjectileSimple>().desiredForwardSpeed = speed;
            return projectile;
        }

        private static GameObject Ghost(string address, string name, Color colour)
        {
            GameObject ghost = Prefab(address, name);
            ghost.AddComponent<ProjectileGhostController>();
            GameObject look = Child(ghost, "Mesh", Vector3.zero);
            look.AddComponent<MeshRenderer>().sharedMaterial = Material("mat" + ghost.name, colour);
            look.AddComponent<SphereCollider>().isTrigger = true;
            return ghost;
        }

        private static void BuildProjectiles()
        {
            GameObject eyeBlast = Projectile(Paths.RoR2_Base_RoboBallBoss.SuperRoboBallProjectile_prefab, 1f, 90f, false, Ghost(null, "SuperRoboBallGhost", new Color(1f, 0.6f, 0.2f)));
            eyeBlast.AddComponent<ProjectileSteerTowardTarget>();
            eyeBlast.AddComponent<ProjectileDirectionalTargetFinder>();
            eyeBlast.AddComponent<ProjectileTargetComponent>();
            eyeBlast.AddComponent<ProjectileSingleTargetImpact>().impactEffect = Effect(null, "SuperRoboBallImpact");

            GameObject nanoBomb = Projectile(Paths.RoR2_Base_Mage.MageLightningBombProjectile_prefab, 1f, 40f, false, Ghost(null, "MageLightningBombGhost", new Color(0.4f, 0.6f, 1f)));
            ProjectileImpactExplosion nanoBlast = nanoBomb.AddComponent<ProjectileImpactExplosion>();
            nanoBlast.blastRadius = 14f;
            nanoBlast.impactEffect = Effect(null, "MageLightningBombExplosion");
            nanoBomb.AddComponent<ProjectileProximityBeamController>();
            nanoBomb.AddComponent<AntiGravityForce>();
            nanoBomb.AddComponent<AkEvent>();
            nanoBomb.AddComponent<MeshRenderer>();
            nanoBomb.AddComponent<MeshFilter>();

            Ghost(Paths.RoR2_Base_ElectricWorm.ElectricOrbGhost_prefab, null, new Color(0.3f, 0.7f, 1f));
            GameObject electricOrb = Projectile(Paths.RoR2_Base_ElectricWorm.ElectricOrbProjectile_prefab, 1f, 30f, true, null);
            electricOrb.AddComponent<ProjectileImpactExplosion>().impactEffect = Effect(null, "ElectricOrbImpact");

            Color[] mineColours = { new Color(0.55f, 0.55f, 0.55f), new Color(0.35f, 0.6f, 0.3f), new Color(0.6f, 0.35f, 0.25f), new Color(0.35f, 0.45f, 0.65f), new Color(0.8f, 0.75f, 0.5f) };
            string[] mineGhosts = { Paths.RoR2_Base_Engi.SpiderMineGhost_prefab, Paths.RoR2_Base_Engi.SpiderMineGhost2_prefab, Paths.RoR2_Base_Engi.SpiderMineGhost3_prefab, Paths.RoR2_Base_Engi.SpiderMineGhost4_prefab, Paths.RoR2_Base_Engi.SpiderMineGhost5_prefab };
            GameObject[] ghosts = mineGhosts.Select((address, i) => Ghost(address, null, mineColours[i])).ToArray();
            GameObject mine = Projectile(Paths.RoR2_Base_Engi.SpiderMine_prefab, 0.5f, 20f, true, ghosts[0]);
            ProjectileImpactExplosion mineBlast = mine.AddComponent<ProjectileImpactExplosion>();
            mineBlast.blastRadius = 8f;
            mineBlast.falloffModel = BlastAttack.FalloffModel.None;
            mineBlast.destroyOnWorld = false;
            mineBlast.lifetime = 600f;
            mineBlast.explosionEffect = Effect(null, "EngiMineExplosion");
            mine.GetComponent<ProjectileSimple>().lifetime = 600f;
            EntityStateMachine arming = mine.AddComponent<EntityStateMachine>();
            arming.customName = "Arming";
            arming.initialStateType = new SerializableEntityStateType(typeof(EntityStates.Engi.EngiMine.WaitForStick));
            mine.AddComponent<ProjectileDeployToOwner>();
            mine.AddComponent<Deployable>();

            // "Alt": the skin's parameters hold the replacement; "AltColossus": the skin def holds
            // parameters whose replacement is an address; "AltHallow" gives mines no look.
            SkinDefParams alt = ScriptableObject.CreateInstance<SkinDefParams>();
            alt.projectileGhostReplacements = new[] { new ProjectileGhostReplacement { projectilePrefab = mine, projectileGhostReplacementPrefab = ghosts[1] } };
            Addressables.Register("RoR2/Base/Engi/skinEngiAlt_params.asset", alt);
            SkinDef colossus = ScriptableObject.CreateInstance<SkinDef>();
            colossus.skinDefParams = ScriptableObject.CreateInstance<SkinDefParams>();
            colossus.skinDefParams.projectileGhostReplacements = new[] { new ProjectileGhostReplacement { projectilePrefab = mine, ghostReplacementAddress = new AssetReference(mineGhosts[3]) } };
            Addressables.Register("RoR2/Base/Engi/skinEngiAltColossus.asset", colossus);
            Addressables.Register("RoR2/Base/Engi/skinEngiAltHallow_params.asset", ScriptableObject.CreateInstance<SkinDefParams>());

            GameObject crate = Prefab(Paths.RoR2_Base_Toolbot.RoboCratePod_prefab);
            foreach ((string part, Vector3 at) in new[] { ("CrateBody", Vector3.zero), ("CrateLid", Vector3.up) })
            {
                GameObject piece = Child(crate, part, at);
                piece.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = "mdl" + part };
                piece.AddComponent<MeshRenderer>().sharedMaterial = Material("matRoboCrate", new Color(0.7f, 0.6f, 0.3f));
            }
            Child(crate, "Thrusters", Vector3.down).AddComponent<ParticleSystemRenderer>();
        }

        private static void BuildEffectsAndSkills()
        {
            foreach (string effect in new[]
            {
                Paths.RoR2_Base_UI.StandardCrosshair_prefab, Paths.RoR2_Base_Mage.MuzzleflashMageIceLarge_prefab, Paths.RoR2_Base_Mage.ChargeMageIceBomb_prefab,
                Paths.RoR2_Base_Mage.MageIceExplosion_prefab, Paths.RoR2_Base_Mage.ChargeMageLightningBomb_prefab, Paths.RoR2_Base_RoboBallBoss.OmniExplosionVFXRoboBallDeath_prefab,
                Paths.RoR2_Base_RoboBallBoss.MuzzleflashRoboBall_prefab, Paths.RoR2_Base_RoboBallBoss.ChargeEyeBlast_prefab, Paths.RoR2_Base_Toolbot.RoboCratePodGroundImpact_prefab,
                Paths.RoR2_Base_Common_VFX.BasicThrowableVisualizer_prefab, Paths.RoR2_Base_Common_VFX.ShockedEffect_prefab,
                Paths.RoR2_Base_Huntress.HuntressArrowRainIndicator_prefab, Paths.RoR2_Base_Lightning.LightningStrikeImpact_prefab
            })
            {
                Effect(effect);
            }
            Addressables.Register(Paths.RoR2_Base_Common.matIsShocked_mat, new Material("matIsShocked", "_Color", "_RemapTex"));
            foreach (string skill in new[]
            {
                Paths.RoR2_Base_Engi.EngiBodyPlaceTurret_asset, Paths.RoR2_Base_Engi.EngiBodyPlaceWalkerTurret_asset, Paths.RoR2_Base_Engi.EngiBodyPlaceMine_asset,
                Paths.RoR2_Base_RoboBallBoss.EyeBlast_asset, Paths.RoR2_Base_Captain.CaptainTazer_asset
            })
            {
                Skill(skill);
            }

            EntityStateCatalog.Configure(typeof(EntityStates.Mage.Weapon.ChargeIcebomb), "chargeEffectPrefab", Addressables.LoadAssetAsync<GameObject>(Paths.RoR2_Base_Mage.ChargeMageIceBomb_prefab).WaitForCompletion());
            EntityStateCatalog.Configure(typeof(EntityStates.Mage.Weapon.ChargeIcebomb), "chargeSoundString", "Play_mage_m2_iceSpear_charge");
            EntityStateCatalog.Configure(typeof(EntityStates.Mage.Weapon.ThrowIcebomb), "muzzleflashEffectPrefab", Addressables.LoadAssetAsync<GameObject>(Paths.RoR2_Base_Mage.MuzzleflashMageIceLarge_prefab).WaitForCompletion());
            EntityStateCatalog.Configure(typeof(EntityStates.Mage.Weapon.ChargeNovabomb), "chargeEffectPrefab", Addressables.LoadAssetAsync<GameObject>(Paths.RoR2_Base_Mage.ChargeMageLightningBomb_prefab).WaitForCompletion());
            EntityStateCatalog.Configure(typeof(EntityStates.Mage.Weapon.ChargeNovabomb), "chargeSoundString", "Play_mage_m2_charge");
            EntityStateCatalog.Configure(typeof(EntityStates.Mage.Weapon.ThrowNovabomb), "muzzleflashEffectPrefab", Effect(null, "MuzzleflashMageLightningLarge"));
            EntityStateCatalog.Configure(typeof(EntityStates.Mage.Weapon.FireLightningBolt), "attackSoundString", "Play_mage_m1_shoot");
            EntityStates.Mage.Weapon.PrepWall.muzzleflashEffect = Effect(null, "MuzzleflashMageIce");
            EntityStateCatalog.Configure(typeof(EntityStates.RoboBallBoss.Weapon.FireSuperEyeblast), "projectilePrefab", Addressables.LoadAssetAsync<GameObject>(Paths.RoR2_Base_RoboBallBoss.SuperRoboBallProjectile_prefab).WaitForCompletion());
            EntityStateCatalog.Configure(typeof(EntityStates.RoboBallBoss.Weapon.FireSuperEyeblast), "projectileSpeed", 90f);
            EntityStates.RoboBallBoss.Weapon.FireEyeBlast.muzzleflashEffectPrefab = Addressables.LoadAssetAsync<GameObject>(Paths.RoR2_Base_RoboBallBoss.MuzzleflashRoboBall_prefab).WaitForCompletion();
            EntityStates.RoboBallBoss.Weapon.ChargeEyeblast.chargeEffectPrefab = Addressables.LoadAssetAsync<GameObject>(Paths.RoR2_Base_RoboBallBoss.ChargeEyeBlast_prefab).WaitForCompletion();
            EntityStates.ScavMonster.FireEnergyCannon.effectPrefab = Effect(null, "MuzzleflashScavCannon");
            EntityStates.ScavMonster.PrepEnergyCannon.chargeEffectPrefab = Effect(null, "ChargeScavCannon");
            EntityStates.ScavMonster.ThrowSack.effectPrefab = Effect(null, "MuzzleflashScavSack");
            EntityStates.SolusAmalgamator.DetatchStateThruster.thrusterDetachVFX = Effect(null, "ThrusterDetachVFX").GetComponent<EffectComponent>();

            // This buff def carries only its name, unlike the game's, which also has an icon and a
            // colour.
            RoR2Content.Buffs.ArmorBoost = ScriptableObject.CreateInstance<BuffDef>();
            RoR2Content.Buffs.ArmorBoost.name = "bdArmorBoost";
        }

        private static void BuildItems()
        {
            foreach ((string name, bool hidden, ItemTag[] tags) in new[]
            {
                ("Syringe", false, new[] { ItemTag.Damage }), ("Hoof", false, new[] { ItemTag.Utility }), ("Medkit", false, new[] { ItemTag.Healing }),
                ("DrizzlePlayerHelper", true, new ItemTag[0]), ("TonicAffliction", false, new[] { ItemTag.Cleansable })
            })
            {
                ItemDef item = ScriptableObject.CreateInstance<ItemDef>();
                item.name = name;
                item.hidden = hidden;
                item.tags = tags;
                ItemCatalog.Register(item);
            }
        }
    }
}
