/*
 * Builds a playable survivor from a clone of the stock Scavenger monster prefab. Build runs the
 * setup steps on the clone in a fixed order. Resize goes first and stores the scaled capsule
 * height in a shared static field, which the camera setup reads later. Stats, player components,
 * state machines and skills follow. The lobby display model and survivor definition come last,
 * because they copy the finished model. The results are exposed through the static fields and
 * registered with R2API's content addition.
 */
using EntityStates;
using HG.BlendableTypes;
using R2API;
using RoR2;
using RoR2.CharacterAI;
using RoR2.Skills;
using System;
using System.Linq;
using UnityEngine;
using static RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_ElectricWorm;
using static RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Mage;
using static RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_RoboBallBoss;
using static RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Scav;
using static RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_UI;
using static RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Engi;

namespace MegaScavenger
{
    /// <summary>
    /// The body prefab, its survivor definition, and their plumbing: state machines for the
    /// custom skills, the shocked visuals, and the death behavior.
    /// </summary>
    internal static class ScavBody
    {
        /// <summary>
        /// The networked clone that every later setup step edits in place; null until Build runs.
        /// </summary>
        public static GameObject Body;
        public static GameObject Display;
        public static SurvivorDef Survivor;

        public static void Build()
        {
            // All changes below are made on the clone, not on this loaded prefab.
            GameObject original = ScavAssets.Load<GameObject>(ScavBody_prefab);
            ScavAssets.Describe(original, "Scavenger body (original)");
            CharacterBody originalBody = original.GetComponent<CharacterBody>();
            if (originalBody)
            {
                ScavPlugin.Log.LogDebug($"Scavenger monster: move speed {originalBody.baseMoveSpeed}, acceleration {originalBody.baseAcceleration}, health {originalBody.baseMaxHealth}.");
            }

            // The true flag asks R2API to register the clone as a networked prefab.
            Body = PrefabAPI.InstantiateClone(original, "MegaScavengerBody", true);
            // Resize has to run before SetupPlayerComponents, because the camera distance is
            // derived from the height it leaves in the height field.
            Resize();
            SetupCharacterBody();
            SetupPlayerComponents();
            SetupStateMachines();
            SetupSkills();
            // Runs last, because the display copies the model after Resize and the other steps
            // have changed the body.
            SetupDisplayAndSurvivor();

            ContentAddition.AddBody(Body);
            ContentAddition.AddSurvivorDef(Survivor);
            ScavPlugin.Log.LogDebug("Scavenger body and survivor created.");
        }

        /// <summary>
        /// Capsule height in metres after scaling. If the body has no capsule collider it stays at
        /// 10 and still gets multiplied by the scale.
        /// </summary>
        private static float height = 10f;

        /// <summary>
        /// Scales the body, collider and model together.
        /// </summary>
        private static void Resize()
        {
            // The configured size is floored at 0.05, so a zero or negative value cannot collapse
            // or invert the body.
            float scale = Mathf.Max(0.05f, ScavPlugin.Size.Value);
            CapsuleCollider collider = Body.GetComponent<CapsuleCollider>();
            var motor = Body.GetComponent<KinematicCharacterController.KinematicCharacterMotor>();
            ModelLocator modelLocator = Body.GetComponent<ModelLocator>();
            if (collider)
            {
                height = collider.height;
            }
            ScavPlugin.Log.LogDebug($"Scavenger monster capsule: height {(collider ? collider.height : 0f)}m, radius {(collider ? collider.radius : 0f)}m. Scaling by {scale}.");
            // At a scale of about 1 nothing is changed, and height keeps the collider's own height
            // read just above.
            if (Mathf.Approximately(scale, 1f))
            {
                return;
            }

            if (collider)
            {
                collider.radius *= scale;
                collider.height *= scale;
                collider.center *= scale;
            }
            // The kinematic motor keeps its own capsule dimensions, so they are scaled by the same
            // factor as the collider to stay in step with it.
            if (motor)
            {
                motor.CapsuleRadius *= scale;
                motor.CapsuleHeight *= scale;
                motor.CapsuleYOffset *= scale;
            }
            if (modelLocator)
            {
                // Picks the transform that carries the model: the model base if set, otherwise the
                // model's parent.
                Transform modelSpinner = modelLocator.modelBaseTransform ? modelLocator.modelBaseTransform
                    : modelLocator.modelTransform ? modelLocator.modelTransform.parent : null;
                // The body root is excluded because scaling it would scale the already scaled
                // collider a second time.
                if (modelSpinner && modelSpinner != Body.transform)
                {
                    // Position is scaled along with size so the model keeps its offset relative to
                    // the larger capsule.
                    modelSpinner.localPosition *= scale;
                    modelSpinner.localScale *= scale;
                }
                else if (modelLocator.modelTransform)
                {
                    // Fallback when no carrier is found or the carrier is the root: only the
                    // model's own scale changes.
                    modelLocator.modelTransform.localScale *= scale;
                }
            }
            // Example: a 10 m capsule at a Size of 1.5 ends up 15 m tall, and with no camera
            // overrides the camera then sits max(10, 15 × 2.2) = 33 m back, with its pivot at
            // max(1.5, 15 × 0.35) = 5.25 m.
            height *= scale;
        }

        /// <summary>
        /// Overrides the monster body's stats with ours.
        /// </summary>
        private static void SetupCharacterBody()
        {
            // Every stat below overwrites the monster's value. Only fields not assigned here keep
            // the monster's setting.
            CharacterBody body = Body.GetComponent<CharacterBody>();
            body.baseNameToken = ScavLanguage.Prefix + "NAME";
            body.subtitleNameToken = ScavLanguage.Prefix + "SUBTITLE";
            body.bodyColor = new Color(0.55f, 0.75f, 0.90f);

            body.baseMaxHealth = ScavPlugin.MaxHealth.Value;
            // Per-level growth: health gains 30% of its base each level, and regen and damage gain
            // 20%. For example, 1000 base health grows by 300 per level. Armor, speed, jump, crit
            // and attack speed stay flat.
            body.levelMaxHealth = body.baseMaxHealth * 0.3f;
            body.baseRegen = ScavPlugin.Regen.Value;
            body.levelRegen = body.baseRegen * 0.2f;
            body.baseArmor = ScavPlugin.Armor.Value;
            body.levelArmor = 0f;
            body.baseDamage = ScavPlugin.Damage.Value;
            body.levelDamage = body.baseDamage * 0.2f;
            body.baseMoveSpeed = ScavPlugin.MoveSpeed.Value;
            body.levelMoveSpeed = 0f;
            body.baseAcceleration = ScavPlugin.Acceleration.Value;
            body.baseJumpPower = ScavPlugin.JumpPower.Value;
            body.levelJumpPower = 0f;
            body.baseJumpCount = 1;
            body.sprintingSpeedMultiplier = ScavPlugin.SprintMultiplier.Value;
            body.baseCrit = 1f;
            body.levelCrit = 0f;
            body.baseAttackSpeed = 1f;
            body.levelAttackSpeed = 0f;
            body.baseMaxShield = 0f;
            body.levelMaxShield = 0f;

            // hideCrosshair is false and a standard crosshair is supplied, so he gets a normal
            // aiming reticle.
            body.isChampion = false;
            body.rootMotionInMainState = false;
            body.hideCrosshair = false;
            body._defaultCrosshairPrefab = ScavAssets.Load<GameObject>(StandardCrosshair_prefab);
            // With no pod prefab he enters through the teleporter spawn state, the same state the
            // Body machine starts in.
            body.preferredPodPrefab = null;
            body.preferredInitialStateType = new SerializableEntityStateType(typeof(SpawnTeleporterState));

            Body.AddComponent<ElectrifiedVisuals>();
            Body.AddComponent<LocomotionWatchdog>();
            // Hands out the starting Gunner and Healing drones.
            Body.AddComponent<ScavDroneCrew>();
            ScavAssets.CopySoundBanks(Body,
                EngiBody_prefab, MageBody_prefab, SuperRoboBallBossBody_prefab, ElectricWormBody_prefab);
        }

        /// <summary>
        /// Makes him controllable: no death rewards or hit stun, an interactor, an equipment slot and a camera.
        /// </summary>
        private static void SetupPlayerComponents()
        {
            // Every DeathRewards component is removed, not just the first, so his death grants no
            // rewards.
            foreach (DeathRewards rewards in Body.GetComponents<DeathRewards>())
            {
                // DestroyImmediate removes the component at once, so it is gone from the prefab
                // before anything is instantiated.
                UnityEngine.Object.DestroyImmediate(rewards);
            }
            CharacterDeathBehavior deathBehavior = Body.GetComponent<CharacterDeathBehavior>();
            if (deathBehavior)
            {
                deathBehavior.deathState = new SerializableEntityStateType(typeof(GenericCharacterDeath));
            }
            SetStateOnHurt stateOnHurt = Body.GetComponent<SetStateOnHurt>();
            if (stateOnHurt)
            {
                // He still takes damage but is never put into hit stun.
                stateOnHurt.canBeHitStunned = false;
            }

            // Interactor, InteractionDriver and EquipmentSlot are added only when missing, so a
            // component the monster already has is reused, not duplicated.
            Interactor interactor = Body.GetComponent<Interactor>();
            if (!interactor)
            {
                interactor = Body.AddComponent<Interactor>();
            }
            interactor.maxInteractionDistance = ScavPlugin.InteractionRange.Value;
            if (!Body.GetComponent<InteractionDriver>())
            {
                Body.AddComponent<InteractionDriver>();
            }
            if (!Body.GetComponent<EquipmentSlot>())
            {
                Body.AddComponent<EquipmentSlot>();
            }

            // So far back that he is clearly visible.
            float distance = ScavPlugin.CameraDistance.Value > 0f ? ScavPlugin.CameraDistance.Value : Mathf.Max(10f, height * 2.2f);
            // A positive config value wins. Zero or below falls back to the size-based default.
            float pivotHeight = ScavPlugin.CameraHeight.Value > 0f ? ScavPlugin.CameraHeight.Value : Mathf.Max(1.5f, height * 0.35f);
            ScavPlugin.Log.LogDebug($"Scavenger height {height:0.0}m; camera distance {distance:0.0}, height {pivotHeight:0.0}.");
            CameraTargetParams cameraTarget = Body.GetComponent<CameraTargetParams>();
            if (!cameraTarget)
            {
                cameraTarget = Body.AddComponent<CameraTargetParams>();
            }
            // A fresh camera params asset starts from the game's basic preset. Only the offset and
            // pivot are replaced, placing the camera distance metres straight behind the pivot
            // along local z.
            var cameraParams = ScriptableObject.CreateInstance<CharacterCameraParams>();
            cameraParams.name = "ccpMegaScavenger";
            cameraParams.data = CharacterCameraParamsData.basic;
            cameraParams.data.idealLocalCameraPos = new BlendableVector3 { value = new Vector3(0f, 0f, -distance), alpha = 1f };
            cameraParams.data.pivotVerticalOffset = new BlendableFloat { value = pivotHeight, alpha = 1f };
            cameraTarget.cameraParams = cameraParams;
        }

        /// <summary>
        /// The "Body" machine runs movement from the spawn on. "Weapon" runs
        /// the custom skills.
        /// </summary>
        private static void SetupStateMachines()
        {
            EntityStateMachine[] machines = Body.GetComponents<EntityStateMachine>();
            ScavPlugin.Log.LogDebug("Scavenger state machines: " + string.Join(", ", machines.Select(m => m.customName)));
            // Matched by customName, so machines with any other name are left untouched.
            EntityStateMachine body = machines.FirstOrDefault(m => m.customName == "Body");
            if (body)
            {
                // Player movement runs through GenericCharacterMain instead of the monster's main
                // state, beginning with the teleporter spawn.
                body.mainStateType = new SerializableEntityStateType(typeof(GenericCharacterMain));
                body.initialStateType = new SerializableEntityStateType(typeof(SpawnTeleporterState));
            }
            else
            {
                ScavPlugin.Log.LogError("The Scavenger has no 'Body' state machine!");
            }

            // If the monster already has a Weapon machine, it is reused as it is and no networking
            // change is made.
            if (machines.Any(m => m.customName == "Weapon"))
            {
                return;
            }
            EntityStateMachine weapon = Body.AddComponent<EntityStateMachine>();
            weapon.customName = "Weapon";
            weapon.initialStateType = new SerializableEntityStateType(typeof(Idle));
            weapon.mainStateType = new SerializableEntityStateType(typeof(Idle));
            // Append yields a new sequence, so the array is rebuilt with the new machine at its
            // end rather than grown in place.
            var network = Body.GetComponent<NetworkStateMachine>();
            if (network)
            {
                // Lets the new machine sync over the network.
                network.stateMachines = network.stateMachines.Append(weapon).ToArray();
            }
            ScavPlugin.Log.LogDebug("Added a 'Weapon' state machine.");
        }

        /// <summary>
        /// Replaces the monster's skills with the four custom skill families and the passive.
        /// </summary>
        private static void SetupSkills()
        {
            // Every existing skill is destroyed first. The monster's attacks are gone, and the
            // locator's slots point only at the four added below.
            foreach (GenericSkill existing in Body.GetComponents<GenericSkill>())
            {
                UnityEngine.Object.DestroyImmediate(existing);
            }
            SkillLocator skills = Body.GetComponent<SkillLocator>();
            skills.primary = AddSkill("MegaScavPrimary", IcicleCannon.Family);
            skills.secondary = AddSkill("MegaScavSecondary", HandfulOfMines.Family);
            skills.utility = AddSkill("MegaScavUtility", WormholeSlug.Family);
            skills.special = AddSkill("MegaScavSpecial", AlloyRummage.Family);
            // The passive here is only a name, description and icon. Its effect comes from the
            // hooks in ScavPassive.
            skills.passiveSkill = new SkillLocator.PassiveSkill
            {
                enabled = true,
                skillNameToken = ScavLanguage.Prefix + "PASSIVE_NAME",
                skillDescriptionToken = ScavLanguage.Prefix + "PASSIVE_DESCRIPTION",
                icon = ScavAssets.IconOf(EngiBodyPlaceTurret_asset)
            };
        }

        /// <summary>
        /// Each call adds another GenericSkill to the body and writes the family straight into its
        /// backing field.
        /// </summary>
        private static GenericSkill AddSkill(string name, SkillFamily family)
        {
            GenericSkill skill = Body.AddComponent<GenericSkill>();
            skill.skillName = name;
            skill._skillFamily = family;
            return skill;
        }

        /// <summary>
        /// The model he shows off on the survivor-select screen: the body's own model.
        /// </summary>
        private static void SetupDisplayAndSurvivor()
        {
            // Requires a ModelLocator with a model transform on the body.
            Transform model = Body.GetComponent<ModelLocator>().modelTransform;
            // An empty object is cloned as a non-networked prefab to become the display root, and
            // the temporary scene object is then destroyed.
            GameObject template = new GameObject("MegaScavengerDisplayTemp");
            Display = PrefabAPI.InstantiateClone(template, "MegaScavengerDisplay", false);
            UnityEngine.Object.Destroy(template);
            GameObject displayModel = PrefabAPI.InstantiateClone(model.gameObject, "MegaScavengerDisplayModel", false);
            displayModel.transform.SetParent(Display.transform, false);
            // The model is moved LobbyOffset metres back along the display root's z axis.
            displayModel.transform.localPosition = new Vector3(0f, 0f, -ScavPlugin.LobbyOffset.Value);
            displayModel.transform.localRotation = Quaternion.identity;
            // Scale is assigned, not multiplied: LobbyScale replaces the model transform's scale,
            // including any scale Resize applied to that transform directly.
            displayModel.transform.localScale = Vector3.one * ScavPlugin.LobbyScale.Value;
            // The display model does not aim.
            foreach (AimAnimator aim in displayModel.GetComponentsInChildren<AimAnimator>(true))
            {
                aim.enabled = false;
            }

            // The survivor reuses the body's name token and the same colour as the body.
            Survivor = ScriptableObject.CreateInstance<SurvivorDef>();
            Survivor.cachedName = "MegaScavenger";
            Survivor.bodyPrefab = Body;
            Survivor.displayPrefab = Display;
            Survivor.displayNameToken = ScavLanguage.Prefix + "NAME";
            Survivor.descriptionToken = ScavLanguage.Prefix + "DESCRIPTION";
            Survivor.outroFlavorToken = ScavLanguage.Prefix + "OUTRO";
            Survivor.mainEndingEscapeFailureFlavorToken = ScavLanguage.Prefix + "OUTRO_FAILURE";
            Survivor.primaryColor = new Color(0.55f, 0.75f, 0.90f);
            // Survivors are listed in ascending order of this value, so he sorts after any with
            // lower positions.
            Survivor.desiredSortPosition = 101f;
        }
    }
}
