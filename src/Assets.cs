/*
 * Supporting code for the playable Scavenger. It pulls effect prefabs, sound names and timings
 * from other characters' skill states and from the game's own Scavenger into static fields, once
 * per run of each LookUp. It also builds skill definitions and skill families and registers them
 * with the game. At fire time, the helpers here turn the camera's aim into a shot origin and
 * direction, spawn flashes and charge glows, play sounds and animations, and scale animation
 * speed. The attack states read these fields and must call the matching LookUp before they rely on
 * anything other than the defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using R2API;
using RoR2;
using EntityStates;
using UnityEngine;
using BepInEx.Configuration;

namespace MegaScavenger
{
    internal static class MageEffects
    {
        /// <summary>
        /// Set before the reading starts, so LookUp makes only one attempt even if the reading
        /// throws partway through.
        /// </summary>
        private static bool lookedUp;

        /// <summary>
        /// These stay null until LookUp fills them. BigFlash does nothing for a null prefab, and
        /// AttachCharge returns null for one, so callers can pass them without checking.
        /// </summary>
        public static GameObject IceCharge;
        public static GameObject IceFlash;
        public static GameObject LightningCharge;
        public static GameObject LightningFlash;
        public static GameObject IceBurst;
        public static string IceFireSound;
        public static string LightningFireSound;
        public static string MineTossSound;
        public static GameObject IceWallFlash;

        public static string IceChargeSound;
        public static string LightningChargeSound;
        public static void LookUp()
        {
            if (lookedUp)
            {
                return;
            }
            lookedUp = true;
            try
            {
                // InitializeStateFields fills a freshly made state's instance fields with the
                // values the game has configured for that state type. A bare new instance would
                // carry only its default field values, so each state is built and initialized
                // before its prefab or sound is read.
                EntityStates.Mage.Weapon.ChargeIcebomb chargeIce = new EntityStates.Mage.Weapon.ChargeIcebomb();
                EntityStateCatalog.InitializeStateFields(chargeIce);
                IceCharge = chargeIce.chargeEffectPrefab;
                IceChargeSound = chargeIce.chargeSoundString;
                EntityStates.Mage.Weapon.ThrowIcebomb throwIce = new EntityStates.Mage.Weapon.ThrowIcebomb();
                EntityStateCatalog.InitializeStateFields(throwIce);
                IceFlash = throwIce.muzzleflashEffectPrefab;

                EntityStates.Mage.Weapon.ChargeNovabomb chargeNova = new EntityStates.Mage.Weapon.ChargeNovabomb();
                EntityStateCatalog.InitializeStateFields(chargeNova);
                LightningCharge = chargeNova.chargeEffectPrefab;
                LightningChargeSound = chargeNova.chargeSoundString;
                EntityStates.Mage.Weapon.ThrowNovabomb throwNova = new EntityStates.Mage.Weapon.ThrowNovabomb();
                EntityStateCatalog.InitializeStateFields(throwNova);
                LightningFlash = throwNova.muzzleflashEffectPrefab;

                // PrepWall and FireMines expose these as static fields, so they need no state
                // instance.
                IceFireSound = EntityStates.Mage.Weapon.PrepWall.fireSoundString;
                IceWallFlash = EntityStates.Mage.Weapon.PrepWall.muzzleflashEffect;

                MineTossSound = EntityStates.Engi.EngiWeapon.FireMines.throwMineSoundString;
     
                EntityStates.Mage.Weapon.FireLightningBolt fireLightning = new EntityStates.Mage.Weapon.FireLightningBolt();
                EntityStateCatalog.InitializeStateFields(fireLightning);
                LightningFireSound = fireLightning.attackSoundString;
            }
            catch (Exception ex)
            {
                // Any fields assigned before the exception keep their values, and the fallbacks
                // below still run for the three prefabs they cover.
                ScavPlugin.Log.LogWarning("Couldn't read Artificer's effects: " + ex.Message);
            }

            // Where the Artificer's states gave no effect, load it directly.
            if (!IceFlash)
            {
                // Each fallback loads the prefab straight from the game's addressable assets, and
                // only when the state-based read left the field empty.
                IceFlash = ScavAssets.Load<GameObject>(RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Mage.MuzzleflashMageIceLarge_prefab);
            }
            if (!IceCharge)
            {
                IceCharge = ScavAssets.Load<GameObject>(RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Mage.ChargeMageIceBomb_prefab);
            }
            // IceBurst has no state-based source and is always loaded here.
            IceBurst = ScavAssets.Load<GameObject>(RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Mage.MageIceExplosion_prefab);
 
            if (!LightningCharge)
            {
                LightningCharge = ScavAssets.Load<GameObject>(RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Mage.ChargeMageLightningBomb_prefab);
            }
            // A null sound appears as empty quotes in this line, because string concatenation
            // turns null into an empty string.
            ScavPlugin.Log.LogDebug("Artificer effects: ice charge sound '" + IceChargeSound + "', lightning charge sound '" + LightningChargeSound
                + "', ice fire sound '" + IceFireSound + "', lightning fire sound '" + LightningFireSound + "', mine toss '" + MineTossSound + "', ice flash " + (IceFlash ? IceFlash.name : "none") + ", lightning flash " + (LightningFlash ? LightningFlash.name : "none") + ".");
        }

        /// <summary>
        /// Shows a one-time flash at a named muzzle on the body, or at the aim's origin if there is none.
        /// </summary>
        public static void BigFlash(EntityStates.BaseState state, GameObject prefab, string muzzle, float scale)
        {
            if (!prefab)
            {
                return;
            }
            // An empty or unfound muzzle leaves mark null, so the flash appears at the aim ray's
            // origin instead. The flash always points along the aim direction, not along the
            // muzzle's own rotation.
            Transform mark = string.IsNullOrEmpty(muzzle) ? null : state.FindModelChild(muzzle);
            Vector3 spot = mark ? mark.position : state.GetAimRay().origin;
            Quaternion aim = Util.QuaternionSafeLookRotation(state.GetAimRay().direction);
            // The third argument, false, is the game's transmit flag, so this call spawns the
            // effect without asking it to be sent over the network.
            EffectManager.SpawnEffect(prefab, new EffectData { origin = spot, rotation = aim, scale = scale }, false);
        }

        /// <summary>
        /// Starts a wind-up glow centered on the hand or gun holding the charge, and returns it so the
        /// state can stop it once the shot fires.
        /// </summary>
        public static GameObject AttachCharge(EntityStates.BaseState state, GameObject prefab, string muzzle, float duration, float scale)
        {
            // Unlike BigFlash, there is no fallback position here. A glow without a muzzle to hang
            // on is not made at all, and the caller gets null.
            Transform marker = string.IsNullOrEmpty(muzzle) ? null : state.FindModelChild(muzzle);
            if (!prefab || !marker)
            {
                return null;
            }
            // Parenting the glow to the marker makes it follow the hand or gun as the model
            // animates. The caller owns the returned object and must destroy it.
            GameObject glow = UnityEngine.Object.Instantiate(prefab, marker.position, marker.rotation, marker);
            // This multiplies the prefab's own scale rather than replacing it. A prefab at scale 2
            // with scale 3 passed in ends up at 6.
            glow.transform.localScale *= scale;
            ScaleParticleSystemDuration lasting = glow.GetComponent<ScaleParticleSystemDuration>();
            if (lasting)
            {
                // This stretches or shrinks the glow's particle systems so they last the charge
                // time. Without the component, the prefab's own timing is kept.
                lasting.newDuration = duration;
            }
            return glow;
        }
    }

    internal static class ScavAssets
    {
        internal static T Load<T>(string path)
        {
            // WaitForCompletion blocks until the asset is loaded, so callers get the asset itself
            // rather than a handle.
            return UnityEngine.AddressableAssets.Addressables.LoadAssetAsync<T>(path).WaitForCompletion();
        }
        /// <summary>
        /// Reads the other characters' effects, sounds and timings once, at load. The eye blast's
        /// lookup waits for the primary's own projectile, so it runs when the cannon first fires.
        /// </summary>
        public static void Load()
        {
            MageEffects.LookUp();
            ScavMoves.LookUp();
            RummageMoves.LookUp();
        }

        /// <summary>The icon of a game skill, taken from its definition, if we can reach it.</summary>
        internal static Sprite IconOf(string skillPath)
        {
            try
            {
                // Any failure, such as a bad path, makes IconOf return null, so the skill is
                // simply left without an icon.
                RoR2.Skills.SkillDef def = Load<RoR2.Skills.SkillDef>(skillPath);
                return def ? def.icon : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Creates a skill the Scavenger can use, and makes its state class known to the game.
        /// </summary>
        internal static RoR2.Skills.SkillDef MakeSkill(string name, string token, Type state, string machine,
            float cooldown, Sprite icon, bool combat = true, bool mustKeyPress = false, InterruptPriority priority = InterruptPriority.Skill)
        {
            // The state type is registered before the definition that points at it, so the game
            // can find the activation state by type.
            ContentAddition.AddEntityState(state, out _);
            RoR2.Skills.SkillDef made = ScriptableObject.CreateInstance<RoR2.Skills.SkillDef>();
            made.skillName = name;
            made.name = name;
            // Tokens are built from the given key. For example, "CANNON" gives
            // "MEGA_SCAVENGER_CANNON_NAME" and "MEGA_SCAVENGER_CANNON_DESCRIPTION", so the
            // language strings must use exactly these names.
            made.skillNameToken = ScavLanguage.Prefix + token + "_NAME";
            made.skillDescriptionToken = ScavLanguage.Prefix + token + "_DESCRIPTION";
            made.icon = icon;
            made.activationState = new EntityStates.SerializableEntityStateType(state);
            made.activationStateMachineName = machine;
            made.interruptPriority = priority;
            made.baseRechargeInterval = cooldown;
            // Each skill holds a single charge, uses it on each activation and regains it whole
            // after the cooldown.
            made.baseMaxStock = 1;
            made.rechargeStock = 1;
            made.requiredStock = 1;
            made.stockToConsume = 1;
            made.isCombatSkill = combat;
            made.mustKeyPress = mustKeyPress;
            // Sprinting never cancels these skills. A combat skill stops sprinting when it starts,
            // and a non-combat one leaves sprinting on.
            made.canceledFromSprinting = false;
            made.cancelSprintingOnActivation = combat;
            made.fullRestockOnAssign = true;
            // The cooldown starts when the skill is activated, not when its state ends, so a long
            // animation does not delay the recharge.
            made.beginSkillCooldownOnSkillEnd = false;
            ContentAddition.AddSkillDef(made);
            return made;
        }

        /// <summary>Groups skills that can fill one skill slot of the Scavenger.</summary>
        internal static RoR2.Skills.SkillFamily MakeFamily(string name, params RoR2.Skills.SkillDef[] skills)
        {
            RoR2.Skills.SkillFamily family = ScriptableObject.CreateInstance<RoR2.Skills.SkillFamily>();
            family.name = name;
            // Variants keep the order of the arguments, so the first skill given becomes variant
            // 0. No variant has an unlockable, and each one's viewable node is keyed by its name
            // token.
            family.variants = skills.Select(skill => new RoR2.Skills.SkillFamily.Variant
            {
                skillDef = skill,
                unlockableDef = null,
                viewableNode = new RoR2.ViewablesCatalog.Node(skill.skillNameToken, false)
            }).ToArray();
            ContentAddition.AddSkillFamily(family);
            return family;
        }

        /// <summary>
        /// Logs the type name of each component on an object, marking colliders as trigger or
        /// solid, or warns when the object itself is missing.
        /// </summary>
        internal static void Describe(GameObject thing, string label)
        {
            if (!thing)
            {
                ScavPlugin.Log.LogWarning(label + ": missing!");
                return;
            }
            StringBuilder sb = new StringBuilder(label + " parts: ");
            foreach (Component part in thing.GetComponents<Component>())
            {
                // Null entries, for example components whose scripts could not be loaded, are
                // skipped rather than logged.
                if (!part)
                {
                    continue;
                }
                sb.Append(part.GetType().Name);
                if (part is Collider solid)
                {
                    sb.Append(solid.isTrigger ? "(trigger)" : "(solid)");
                }
                sb.Append(", ");
            }
            ScavPlugin.Log.LogDebug(sb.ToString());
        }

        /// <summary>
        /// Finds the spot the camera's aim hits, skipping our Scavenger, so our shots go where the
        /// camera is pointing instead of whatever is in front of the character's middle.
        /// </summary>
        public static Vector3 GetAimPoint(Ray aimRay, GameObject self)
        {
            // The ray is moved to start at the camera, and aim receives how far that start lies
            // behind the original origin. The search reaches 1000 units past the character.
            Ray cameraRay = RoR2.CameraRigController.ModifyAimRayIfApplicable(aimRay, self, out float aim);
            float far = 1000f + aim;
            Vector3 where = cameraRay.GetPoint(far);
            float nearest = far;
            // Only world geometry and precise hurtboxes count as targets, and trigger colliders
            // are ignored.
            int layers = LayerIndex.world.mask | LayerIndex.entityPrecise.mask;
            foreach (RaycastHit hit in Physics.RaycastAll(cameraRay, far, layers, QueryTriggerInteraction.Ignore))
            {
                // RaycastAll returns hits in no set order, so each hit is kept only if it is
                // nearer than the best found so far.
                if (hit.distance >= nearest)
                {
                    continue;
                }
                HurtBox target = hit.collider.GetComponent<HurtBox>();
                // Hits closer than aim lie between the camera and the character and are passed
                // over. For example, with aim 12, a hit at 5 is skipped, a wall hit at 40 is kept,
                // and a later hit at 60 is ignored.
                if (hit.distance < aim)
                {
                    continue;
                }
                // The character's own hurtboxes and its teammates' hurtboxes never stop the
                // search, so the point lands on what lies beyond them.
                if (target && target.healthComponent && target.healthComponent.gameObject == self)
                {
                    continue;
                }
                if (target && target.teamIndex == RoR2.TeamComponent.GetObjectTeam(self))
                {
                    continue;
                }
                nearest = hit.distance;
                where = hit.point;
            }
            // When nothing qualifies, the result is the far end of the shifted ray.
            return where;
        }
        /// <summary>
        /// A spot on the Scavenger's body (one of its named hand or gun marks) as where a shot starts,
        /// but with the line of fire taken from the camera, so it matches where it is pointed. If the
        /// spot is behind a wall, it starts at the middle of the character instead.
        /// </summary>
        public static void FromMuzzle(EntityStates.BaseState state, string muzzle, out Vector3 origin, out Vector3 direction)
        {
            Ray aim = state.GetAimRay();
            Transform marker = string.IsNullOrEmpty(muzzle) ? null : state.FindModelChild(muzzle);
            origin = marker ? marker.position : aim.origin;
            // If world geometry lies between the aim origin and the muzzle, the shot starts at the
            // aim origin, so it cannot begin on the far side of a wall.
            if (marker && Physics.Linecast(aim.origin, marker.position, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
            {
                origin = aim.origin;
            }
            direction = aim.direction;
            // With no muzzle, the plain aim direction is kept and no camera correction is made.
            if (!marker)
            {
                return;
            }
            Vector3 toTarget = GetAimPoint(aim, state.gameObject) - origin;   // where the camera is pointed
            // The camera correction is applied only when the aim point is more than 4 units away
            // (16 is 4 squared). Closer than that, normalizing a tiny vector could swing the
            // direction wildly, so the aim direction is kept.
            if (toTarget.sqrMagnitude > 16f)
            {
                direction = toTarget.normalized;
            }
        }
        /// <summary>
        /// A copy of a prefab held at a named muzzle, parented to it so it follows the hand, at the
        /// prefab's own scale times size whatever the muzzle's scale; null without either.
        /// </summary>
        public static GameObject Hold(EntityStates.BaseState state, GameObject prefab, string muzzle, float size)
        {
            Transform holder = string.IsNullOrEmpty(muzzle) ? null : state.FindModelChild(muzzle);
            if (!holder || !prefab)
            {
                return null;
            }
            GameObject held = UnityEngine.Object.Instantiate(prefab, holder.position, holder.rotation, holder);
            // A parent's own scale carries into the clone, so it is divided out. Example: with a
            // muzzle lossy scale of 2, a prefab scale of 1 and a size of 1, the local scale is 0.5,
            // giving 1 in the world. Each divisor is floored at 0.0001 so a zero scale can't
            // divide by zero.
            Vector3 carried = holder.lossyScale;
            Vector3 desired = prefab.transform.localScale * size;
            held.transform.localScale = new Vector3(desired.x / Mathf.Max(0.0001f, carried.x),
                                                    desired.y / Mathf.Max(0.0001f, carried.y),
                                                    desired.z / Mathf.Max(0.0001f, carried.z));
            return held;
        }

        public static float Rate(float attackSpeed)
        {
            // Both the configured animation speed and the result are floored at 0.05. For example,
            // attack speed 1.5 with setting 0.5 gives 0.75, setting 0 gives 1.5 × 0.05 = 0.075,
            // and attack speed 0 gives 0.05.
            return Mathf.Max(0.05f, attackSpeed * Mathf.Max(0.05f, ScavPlugin.AnimationSpeed.Value));
        }

        /// <summary>The ghost prefab of a projectile, loaded from its reference if it isn't set directly.</summary>
        public static GameObject GhostOf(GameObject projectile)
        {
            // A null projectile, or one without a ProjectileController, has no ghost, and the
            // method returns null.
            var controller = projectile ? projectile.GetComponent<RoR2.Projectile.ProjectileController>() : null;
            if (!controller)
            {
                return null;
            }
            if (controller.ghostPrefab)
            {
                return controller.ghostPrefab;
            }

            // The reference field is looked up by name. If the field is absent, the
            // null-conditional yields null and the method falls through to return null.
            var reference = typeof(RoR2.Projectile.ProjectileController).GetField("ghostPrefabReference")?.GetValue(controller) as UnityEngine.AddressableAssets.AssetReference;
            if (reference != null && reference.RuntimeKeyIsValid())
            {
                try
                {
                    // Load failures are swallowed, so a bad reference gives null rather than an
                    // exception.
                    return UnityEngine.AddressableAssets.Addressables.LoadAssetAsync<GameObject>(reference.RuntimeKey).WaitForCompletion();
                }
                catch (Exception)
                {
                }
            }
            return null;
        }

        /// <summary>Copies the sound banks that prefabs would bring, so sharing one of their sounds loads its sounds.</summary>
        public static void CopySoundBanks(GameObject target, params string[] prefabPaths)
        {
            foreach (string path in prefabPaths)
            {
                GameObject source = null;
                try
                {
                    // A path that fails to load or yields nothing is skipped, and the remaining
                    // paths are still processed.
                    source = Load<GameObject>(path);
                }
                catch (Exception)
                {
                }
                if (!source)
                {
                    continue;
                }
                foreach (Component part in source.GetComponents<Component>())
                {
                    // Wwise bank components are matched by type name, so no Wwise type is
                    // referenced directly here.
                    if (!part || part.GetType().Name != "AkBank")
                    {
                        continue;
                    }
                    // Each matching component gets a new instance of the same type on the target,
                    // and then every public instance field is copied across one by one.
                    Component copy = target.AddComponent(part.GetType());
                    foreach (System.Reflection.FieldInfo field in part.GetType().GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance))
                    {
                        field.SetValue(copy, field.GetValue(part));
                    }
                    // The bank's name is read through reflection only for the log line, falling
                    // back to the data's text or "?".
                    object data = part.GetType().GetField("data")?.GetValue(part);
                    string name = data?.GetType().GetProperty("Name")?.GetValue(data) as string;
                    ScavPlugin.Log.LogDebug("Loading sound bank '" + (name ?? data?.ToString() ?? "?") + "' from " + source.name + ".");
                }
            }
        }

        /// <summary>
        /// Remembers, by the first name in each list, which sound lists have already been logged,
        /// so each list is logged once per session whether it succeeds or fails.
        /// </summary>
        private static readonly HashSet<string> reportedSounds = new HashSet<string>();

        /// <summary>Tries the named sounds until one of them plays, and reports which one was used.</summary>
        public static uint PlayFirstSound(GameObject source, params string[] sounds)
        {
            foreach (string name in sounds)
            {
                if (string.IsNullOrEmpty(name))
                {
                    continue;
                }
                // A playing id of 0 means nothing started, so the next name in the list is tried.
                // Null or empty names are skipped without trying them.
                uint played = RoR2.Util.PlaySound(name, source);
                if (played != 0)
                {
                    // The key is sounds[0] even when a later name played, so the log shows the
                    // first working choice only the first time the list is used.
                    if (reportedSounds.Add(sounds[0]))
                    {
                        ScavPlugin.Log.LogDebug("Sound used: '" + name + "'.");
                    }
                    return played;
                }
            }
            if (reportedSounds.Add(sounds[0]))
            {
                ScavPlugin.Log.LogWarning("None of these sounds played: " + string.Join(", ", sounds) + ".");
            }
            return 0;
        }

        /// <summary>Starts an animation the same way the game's moves do, so it plays and knows when it finishes.</summary>
        public static void Play(EntityStates.BaseState state, string layer, string animation, string rate, float duration, float crossfade = 0.1f)
        {
            // An empty animation name does nothing.
            if (string.IsNullOrEmpty(animation))
            {
                return;
            }
            if (string.IsNullOrEmpty(rate))
            {
                // Without a rate parameter, the clip plays at its own speed and duration is
                // ignored.
                state.PlayCrossfade(layer, animation, crossfade);
            }
            else
            {
                // The duration is floored at 0.05 before it is passed with the rate parameter, so
                // a zero or negative duration never reaches the game's crossfade.
                state.PlayCrossfade(layer, animation, rate, Mathf.Max(0.05f, duration), crossfade);
            }
        }
    }

    /// <summary>
    /// How the Scavenger's attacks are played, read from the game's own Scavenger so they look and
    /// sound the same and take as long.
    /// </summary>
    internal static class ScavMoves
    {
        /// <summary>
        /// As in MageEffects, this is set before reading, so LookUp runs once even if the reading
        /// fails.
        /// </summary>
        private static bool lookedUp;

        /// <summary>
        /// The empty default makes BigFlash, AttachCharge and FromMuzzle treat the muzzle as absent
        /// and fall back to the aim origin until LookUp fills it.
        /// </summary>
        public static string CannonMuzzle = "";       // where the energy cannon fires from
        public static string SackMuzzle = "";         // where the sack's throw comes from
        public static string CannonSound;             // what goes off when a shot from the energy cannon is fired
        public static string PrepCannonSound;         // the sound before the energy cannon charges up
        public static string ThrowSound;              // the sound when the sack is thrown
        public static string SitSound;                // the sound of sitting down
        public static string RummageSound;            // and searching for an item
        public static string StandSound;              // and standing back up
        public static string PrepSackSound;           // the sound before the sack is thrown
        public static GameObject CannonFlash;         // the flash where a shot from the energy cannon is fired
        public static GameObject SackFlash;           // and where the sack is thrown from
        public static GameObject CannonChargeEffect;  // the glow while the energy cannon charges up
        /// <summary>
        /// These numbers are used only when LookUp cannot read the game's values.
        /// </summary>
        public static float ThrowDuration = 1.5f;   // how long throwing the sack takes
        public static float SitDuration = 1.0f;     // sitting down
        public static float RummageDuration = 2.0f;  // searching for an item
        public static float StandDuration = 1.0f;   // standing back up
        public static float PrepCannonDuration = 1.0f; // the wind-up before a shot from the energy cannon
        public static float CannonDuration = 1.0f;  // how long one shot from the energy cannon lasts
        public static float CannonRefire = 0.3f;  // how long it waits between shots
        public static float PrepSackDuration = 1.0f; // the wind-up before the sack is thrown

        public static void LookUp()
        {
            if (lookedUp)
            {
                return;
            }
            lookedUp = true;
            // The assignments run in order. If one throws, every field before it holds the game's
            // value and every field after it keeps its default.
            try
            {
                // All of these are static fields on the game's Scavenger states, so no state
                // instance is created.
                CannonMuzzle = EntityStates.ScavMonster.EnergyCannonState.muzzleName;
                SackMuzzle = EntityStates.ScavMonster.SackBaseState.muzzleName;

                CannonSound = EntityStates.ScavMonster.FireEnergyCannon.sound;
                CannonFlash = EntityStates.ScavMonster.FireEnergyCannon.effectPrefab;
                PrepCannonSound = EntityStates.ScavMonster.PrepEnergyCannon.sound;
                PrepCannonDuration = EntityStates.ScavMonster.PrepEnergyCannon.baseDuration;
                CannonChargeEffect = EntityStates.ScavMonster.PrepEnergyCannon.chargeEffectPrefab;
                CannonDuration = EntityStates.ScavMonster.FireEnergyCannon.baseDuration;
                CannonRefire = EntityStates.ScavMonster.FireEnergyCannon.baseRefireDuration;

                PrepSackDuration = EntityStates.ScavMonster.PrepSack.baseDuration;
                PrepSackSound = EntityStates.ScavMonster.PrepSack.sound;
                ThrowSound = EntityStates.ScavMonster.ThrowSack.sound;
                ThrowDuration = EntityStates.ScavMonster.ThrowSack.baseDuration;
                SackFlash = EntityStates.ScavMonster.ThrowSack.effectPrefab;

                SitSound = EntityStates.ScavMonster.EnterSit.soundString;
                SitDuration = EntityStates.ScavMonster.EnterSit.baseDuration;
                RummageSound = EntityStates.ScavMonster.FindItem.sound;
                RummageDuration = EntityStates.ScavMonster.FindItem.baseDuration;
                StandSound = EntityStates.ScavMonster.ExitSit.soundString;
                StandDuration = EntityStates.ScavMonster.ExitSit.baseDuration;
            }
            catch (Exception ex)
            {
                ScavPlugin.Log.LogWarning("Couldn't read the Scavenger's attack details: " + ex.Message);
            }
            // The log shows whichever values ended up in effect, whether read from the game or
            // left at their defaults.
            ScavPlugin.Log.LogDebug(string.Format("Scavenger moves: cannon muzzle '{0}', sack muzzle '{1}', throw {2}s, ", CannonMuzzle, SackMuzzle, ThrowDuration)
                + string.Format("sit {0}s, rummage {1}s, stand {2}s, cannon prep {3}s, ", SitDuration, RummageDuration, StandDuration, PrepCannonDuration)
                + string.Format("cannon fire {0}s (refire {1}s), sack prep {2}s, prep sound '{3}', fire sound '{4}'.",
                    CannonDuration, CannonRefire, PrepSackDuration, PrepCannonSound, CannonSound));
        }
    }
}
