/*
 * Builds the mine skill and its assets once at load. The result is a network-registered clone of
 * Engineer's spider mine, with its owner-deployable parts swapped for MineCap. It may also get a
 * ghost from a named Engineer skin or the greenest stock look, and a collider-free held copy of
 * that ghost. A server damage hook shocks victims of Secondary damage from bodies carrying
 * ScavDroneCrew. ThrowMines shows the held copy during the windup, then fires the configured
 * number of mines, and MineCap trims each owner's mines when they start on the server.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.AddressableAssets;
using EntityStates;
using RoR2;
using RoR2.Projectile;
using R2API;


namespace MegaScavenger
{
    //"Handful of Mines": the secondary skill. Thrown mines are a clone of Engineer's spider mine,
    //capped per owner, optionally wearing one of his skins' looks.
    internal static class HandfulOfMines
    {
        public static GameObject Mine;
        public static GameObject MineGhost;
        public static GameObject HeldMine;

        public static RoR2.Skills.SkillDef Def;
        public static RoR2.Skills.SkillFamily Family;

        public static void Create ()
        {
            // When the mine is missing, an error is logged, but the shock hook and the skill are
            // still made; Mine stays null and ThrowMines then fires nothing.
            GameObject engiMine = ScavAssets.Load<GameObject>(RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Engi.SpiderMine_prefab);
            if (!engiMine)
            {
                ScavPlugin.Log.LogError("Couldn't find Engineer's spider mine.");
            }
            else
            {
                ScavAssets.Describe(engiMine, "Engineer spider mine (original)");

                //Our own clone, so Engineer's mines stay his.
                Mine = PrefabAPI.InstantiateClone(engiMine, "MegaScavSpiderMine", true);
                //The clone is no deployable of its owner; our own cap takes that part.
                foreach (ProjectileDeployToOwner deployToOwner in Mine.GetComponents<ProjectileDeployToOwner>())
                {
                    // DestroyImmediate removes these from the prefab right away; a deferred
                    // Destroy would leave them in place for the setup and registration below.
                    UnityEngine.Object.DestroyImmediate(deployToOwner);
                }
                foreach (Deployable deployable in Mine.GetComponents<Deployable>())
                {
                    UnityEngine.Object.DestroyImmediate(deployable);
                }
                Mine.AddComponent<MineCap>();

                // Engineer's own prefab is passed, because skin ghost replacements are matched
                // against it, not against the clone.
                MineGhost = SkinGhost(ScavPlugin.MinesSkin.Value, engiMine);
                ProjectileController controller = Mine.GetComponent<ProjectileController>();
                if (controller && MineGhost)
                {
                    controller.ghostPrefab = MineGhost;
                    WormholeSlug.ClearGhostReference(controller);
                }
                ScavAssets.Describe(Mine, "Scavenger mine (ours)");
                // Registered only after the ghost is set, so the registered projectile carries the
                // chosen look.
                ContentAddition.AddProjectile(Mine);

                //and a copy of that ghost, held before the throw (the skinned mine when that is what we throw)
                MakeHeldMine(MineGhost ? MineGhost : GhostOf(engiMine));
            }

            //Secondary hits from the crew shock whatever living victim can be stunned.
            GlobalEventManager.onServerDamageDealt += report =>
            {
                if (report == null || report.damageInfo == null || !report.attackerBody)
                {
                    return;
                }
                // ThrowMines tags its mines with DamageSource.Secondary, so they qualify, but so
                // would any other Secondary damage from a crew body.
                if (!report.attackerBody.GetComponent<ScavDroneCrew>() || report.damageInfo.damageType.damageSource != DamageSource.Secondary)
                {
                    return;
                }
                if (!report.victim || !report.victim.alive)
                {
                    return;
                }
                SetStateOnHurt shockable = report.victim.GetComponent<SetStateOnHurt>();
                if (shockable && shockable.canBeStunned)
                {
                    // Shock time is read on each hit, so changing the setting takes effect at
                    // once.
                    shockable.SetShock(ScavPlugin.MinesShockTime.Value);
                }
            };

            // Cooldown is read once here; later setting changes don't reach the skill.
            Def = ScavAssets.MakeSkill("MegaScavHandfulOfMines", "SECONDARY", typeof(ThrowMines), "Weapon",
                ScavPlugin.MinesCooldown.Value, ScavAssets.IconOf(RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Engi.EngiBodyPlaceMine_asset), true, false, InterruptPriority.Skill);
            Family = ScavAssets.MakeFamily("MegaScavSecondaryFamily", Def);
        }

        //The mine ghost of the Engineer skin with the name given, read by reflection from the skin's
        //ghost replacements; returns null (the stock ghost) for no name, "Default", a skin that gives
        //mines no look, or anything unrecognised. "Green" picks the greenest stock mine look instead.
        static GameObject SkinGhost (string skinName, GameObject engiMine)
        {
            // Matching is case-insensitive and ignores surrounding spaces.
            if (string.IsNullOrEmpty(skinName) || skinName.Trim().ToLowerInvariant() == "default")
            {
                return null;
            }
            if (skinName.Trim().ToLowerInvariant() == "green")
            {
                return GreenestGhost();
            }

            // Two addresses are tried in turn, the parameters asset first and then the skin def
            // itself, each built from the trimmed name.
            string skin = skinName.Trim();
            string[] locations =
            {
                $"RoR2/Base/Engi/skinEngi{skin}_params.asset",
                $"RoR2/Base/Engi/skinEngi{skin}.asset"
            };
            foreach (string location in locations)
            {
                ScriptableObject skinParams = null;
                try
                {
                    // A load that throws is treated like a missing asset, and the next address is
                    // tried.
                    skinParams = ScavAssets.Load<ScriptableObject>(location);
                }
                catch (Exception) { }
                if (!skinParams)
                {
                    continue;
                }

                GameObject ghost = FindGhostReplacement(skinParams, engiMine);
                if (!ghost)
                {
                    //the locations hold the parameters either within the def or as the def itself
                    FieldInfo def = skinParams.GetType().GetField("skinDefParams");
                    // The field is looked up by reflection and may be absent, in which case this
                    // address yields nothing.
                    if (def != null && def.GetValue(skinParams) is ScriptableObject defParams)
                    {
                        ghost = FindGhostReplacement(defParams, engiMine);
                    }
                }
                if (ghost)
                {
                    ScavPlugin.Log.LogDebug($"Mines use the look from Engineer's '{skin}' skin: {ghost.name}.");
                    return ghost;
                }
            }

            // Reached when no address gave a matching ghost, including a name that matches no skin
            // at all.
            ScavPlugin.Log.LogWarning($"Engineer's '{skin}' skin has no different spider mine look; using his normal one.");
            return null;
        }

        //Of the stock spider mine ghosts, the one whose average colour is greenest.
        static GameObject GreenestGhost ()
        {
            string[] ghostAssets =
            {
                RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Engi.SpiderMineGhost_prefab,
                RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Engi.SpiderMineGhost2_prefab,
                RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Engi.SpiderMineGhost3_prefab,
                RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Engi.SpiderMineGhost4_prefab,
                RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Engi.SpiderMineGhost5_prefab
            };

            GameObject best = null;
            // Starts below any possible score, so the first ghost that loads becomes the best even
            // when its score is negative.
            float bestScore = float.MinValue;
            StringBuilder considered = new StringBuilder("Spider mine looks: ");
            foreach (string asset in ghostAssets)
            {
                GameObject ghost = null;
                try
                {
                    ghost = ScavAssets.Load<GameObject>(asset);
                }
                catch (Exception) { }
                if (!ghost)
                {
                    continue;
                }

                Color colour = AverageColour(ghost);
                // Green minus the stronger of red and blue: (0.3, 0.6, 0.2) scores 0.3, while grey
                // (0.5, 0.5, 0.5) scores 0. Only a strictly higher score replaces the best, so on
                // a tie the earlier asset wins; null comes back if none load.
                float score = colour.g - Mathf.Max(colour.r, colour.b);
                considered.Append($"{ghost.name} (r {colour.r:0.00} g {colour.g:0.00} b {colour.b:0.00}), ");
                if (score > bestScore)
                {
                    bestScore = score;
                    best = ghost;
                }
            }

            // The log lists every look considered with its colour, then the one chosen.
            ScavPlugin.Log.LogDebug($"{considered}using {(best ? best.name : "none")}.");
            return best;
        }

        //The average over a ghost's materials of each main texture's average times its tint.
        //Particle systems, trails and lines are left out.
        static Color AverageColour (GameObject ghost)
        {
            Color sum = Color.black;
            int seen = 0;
            // Inactive children are included, so parts switched off in the prefab still count.
            foreach (Renderer renderer in ghost.GetComponentsInChildren<Renderer>(true))
            {
                if (renderer is ParticleSystemRenderer || renderer is TrailRenderer || renderer is LineRenderer)
                {
                    continue;
                }
                foreach (Material material in renderer.sharedMaterials)
                {
                    if (!material)
                    {
                        continue;
                    }
                    // A missing tint or texture counts as white, so an untextured white material
                    // adds (1, 1, 1).
                    Color tint = material.HasProperty("_Color") ? material.GetColor("_Color") : Color.white;
                    Texture mainTexture = material.HasProperty("_MainTex") ? material.GetTexture("_MainTex") : null;
                    Color surface = mainTexture ? TextureAverage(mainTexture) : Color.white;
                    // Example: a texture averaging (0.5, 0.5, 0.5) under a red tint (1, 0, 0) adds
                    // (0.5, 0, 0) to the sum.
                    sum += surface * tint;
                    seen++;
                }
            }
            // With no usable material the result is black, which GreenestGhost scores as 0.
            return seen > 0 ? sum / seen : Color.black;
        }

        //The average colour of a texture, read from a 4x4 copy drawn on the GPU, since the texture
        //itself may not be readable.
        static Color TextureAverage (Texture texture)
        {
            const int side = 4;
            // Blit scales the whole texture down into the 4×4 target, so the 16 texels stand in
            // for its full area.
            RenderTexture small = RenderTexture.GetTemporary(side, side, 0, RenderTextureFormat.ARGB32);
            RenderTexture old = RenderTexture.active;
            Graphics.Blit(texture, small);
            // ReadPixels copies from whichever render texture is active, so the small one is made
            // active just for the read, and the previous one is restored before it is released.
            RenderTexture.active = small;

            Texture2D copy = new Texture2D(side, side, TextureFormat.RGBA32, false);
            copy.ReadPixels(new Rect(0f, 0f, side, side), 0, 0);
            copy.Apply();

            RenderTexture.active = old;
            RenderTexture.ReleaseTemporary(small);

            Color sum = Color.black;
            foreach (Color texel in copy.GetPixels())
            {
                sum += texel;
            }
            // The temporary Texture2D is destroyed once summed, so each call leaves no object
            // behind.
            UnityEngine.Object.Destroy(copy);
            // The alpha channel is averaged too, along with red, green and blue.
            return sum / (side * side);
        }

        static GameObject FindGhostReplacement (ScriptableObject skin, GameObject projectile)
        {
            // Read by reflection; a skin object without the field, or with a non-array value,
            // yields null.
            FieldInfo listField = skin.GetType().GetField("projectileGhostReplacements");
            Array list = listField?.GetValue(skin) as Array;
            if (list == null)
            {
                return null;
            }

            foreach (object replacement in list)
            {
                Type type = replacement.GetType();
                GameObject prefab = type.GetField("projectilePrefab")?.GetValue(replacement) as GameObject;
                // Entries are matched by identity with the given projectile prefab; entries for
                // other projectiles are skipped.
                if (prefab == null || prefab != projectile)
                {
                    continue;
                }
                GameObject ghost = type.GetField("projectileGhostReplacementPrefab")?.GetValue(replacement) as GameObject;
                // Both checks are needed: the first catches a real null, the second a destroyed
                // Unity object.
                if (ghost != null && ghost)
                {
                    return ghost;
                }
                //otherwise the ghost may sit behind an Addressable address
                AssetReference address = type.GetField("ghostReplacementAddress")?.GetValue(replacement) as AssetReference;
                if (address != null && address.RuntimeKeyIsValid())
                {
                    try
                    {
                        // WaitForCompletion blocks until the asset has loaded; a failure falls
                        // through to the next entry rather than ending the search.
                        return Addressables.LoadAssetAsync<GameObject>(address.RuntimeKey).WaitForCompletion();
                    }
                    catch (Exception) { }
                }
            }
            // Null when no matching entry gave a usable ghost, which SkinGhost then tries on the
            // nested parameters.
            return null;
        }

        //A projectile's ghost: its ghost prefab, or else the one behind its ghost prefab reference.
        static GameObject GhostOf (GameObject projectile)
        {
            ProjectileController controller = projectile.GetComponent<ProjectileController>();
            if (!controller)
            {
                return null;
            }
            if (controller.ghostPrefab)
            {
                return controller.ghostPrefab;
            }
            // The reference field is read by reflection; if it is absent or its key is invalid,
            // null is returned.
            FieldInfo addressField = typeof(ProjectileController).GetField("ghostPrefabReference");
            if (addressField?.GetValue(controller) is AssetReference address && address.RuntimeKeyIsValid())
            {
                try
                {
                    return Addressables.LoadAssetAsync<GameObject>(address.RuntimeKey).WaitForCompletion();
                }
                catch (Exception) { }
            }
            return null;
        }

        //A copy of a mine ghost for holding: without its ghost behaviours and without colliders.
        static void MakeHeldMine (GameObject ghost)
        {
            if (!ghost)
            {
                return;
            }

            // Cloned without network registration, since this copy is shown only locally and is
            // never fired.
            HeldMine = PrefabAPI.InstantiateClone(ghost, "MegaScavHeldMine", false);
            // Removes every behaviour whose type name contains "Ghost" except the ghost
            // controller, which the next loop removes in a second pass.
            foreach (MonoBehaviour component in HeldMine.GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (component && component.GetType().Name.Contains("Ghost") && !(component is ProjectileGhostController))
                {
                    UnityEngine.Object.DestroyImmediate(component);
                }
            }
            foreach (ProjectileGhostController controller in HeldMine.GetComponentsInChildren<ProjectileGhostController>(true))
            {
                UnityEngine.Object.DestroyImmediate(controller);
            }
            // Without colliders, the held copy can't collide with the body or the world while it
            // rides the muzzle.
            foreach (Collider collider in HeldMine.GetComponentsInChildren<Collider>(true))
            {
                UnityEngine.Object.DestroyImmediate(collider);
            }
        }
    }


    //Caps each owner's live mines at the mine limit, destroying the oldest first.
    public class MineCap : MonoBehaviour
    {
        /// <summary>
        /// Static across all mines: owner object to that owner's mines in spawn order, oldest
        /// first.
        /// </summary>
        static readonly Dictionary<GameObject, List<GameObject>> byOwner = new Dictionary<GameObject, List<GameObject>>();

        void Start ()
        {
            // Only the server counts and destroys mines; clients do nothing here.
            if (!UnityEngine.Networking.NetworkServer.active)
            {
                return;
            }
            ProjectileController controller = GetComponent<ProjectileController>();
            GameObject owner = controller ? controller.owner : null;
            if (!owner)
            {
                return;
            }

            if (!byOwner.TryGetValue(owner, out List<GameObject> list))
            {
                byOwner[owner] = list = new List<GameObject>();
            }
            // Entries for mines already destroyed are dropped first, so they don't count against
            // the limit.
            list.RemoveAll(m => !m);
            list.Add(gameObject);

            int max = ScavPlugin.MinesMax.Value;
            // A limit of zero or less means no cap. Example: with a limit of 3, a fourth mine
            // makes the count 4, and the first mine in the list is destroyed.
            while (max > 0 && list.Count > max)
            {
                GameObject oldest = list[0];
                list.RemoveAt(0);
                if (oldest)
                {
                    Destroy(oldest);
                }
            }
        }
    }


    //The secondary: a mine is held during the windup, then the throw releases the mines.
    public class ThrowMines : BaseSkillState
    {
        float windup;
        float duration;
        float releaseTime;
        bool throwing;
        bool thrown;
        GameObject heldMine;

        public override void OnEnter ()
        {
            base.OnEnter();
            ScavMoves.LookUp();
            Planted.Begin(this);

            // A setting of zero or less falls back to the stock timing, and both times shrink with
            // attack speed. Example: windup 1, duration 2 and release point 0.5 at a rate of 1
            // start the throw at 1 s, release at 2 s and leave at 3 s.
            windup = (ScavPlugin.MinesWindup.Value > 0f ? ScavPlugin.MinesWindup.Value : ScavMoves.PrepSackDuration) / ScavAssets.Rate(attackSpeedStat);
            float throwTime = ScavPlugin.MinesDuration.Value > 0f ? ScavPlugin.MinesDuration.Value : ScavMoves.ThrowDuration;
            duration = throwTime / ScavAssets.Rate(attackSpeedStat);
            // The release point is clamped to 0..1, so release always falls between the end of the
            // windup and the end of the state.
            releaseTime = windup + duration * Mathf.Clamp01(ScavPlugin.MinesReleasePoint.Value);
            // Aim mode lasts the whole state plus one second.
            StartAimMode(windup + duration + 1f);

            ScavAssets.Play(this, "Body", "PrepSack", "PrepSack.playbackRate", windup, 0.1f);
            // A mine shown at the sack muzzle until it is thrown, sized by the option (floored at
            // 0.05).
            heldMine = ScavAssets.Hold(this, HandfulOfMines.HeldMine, ScavMoves.SackMuzzle, Mathf.Max(0.05f, ScavPlugin.MinesHeldSize.Value));
        }

        //Starts the throwing animation.
        void StartThrow ()
        {
            throwing = true;
            ScavAssets.Play(this, "Body", "ThrowSack", "ThrowSack.playbackRate", duration, 0.1f);
        }

        public override void FixedUpdate ()
        {
            base.FixedUpdate();
            // These checks run on every machine, so the throw animation and effects show
            // everywhere; firing itself is limited to the authority inside Release. With a zero
            // windup, throw and release can both happen in the same tick.
            if (!throwing && fixedAge >= windup)
            {
                StartThrow();
            }
            if (!thrown && fixedAge >= releaseTime)
            {
                Release();
            }
            if (isAuthority && fixedAge >= windup + duration)
            {
                outer.SetNextStateToMain();
            }
        }

        public override void OnExit ()
        {
            // Removes the held copy when the state ends before release, for example when it is
            // interrupted.
            if (heldMine)
            {
                Destroy(heldMine);
            }
            Planted.End(this);
            base.OnExit();
        }

        void Release ()
        {
            thrown = true;
            if (heldMine)
            {
                Destroy(heldMine);
            }

            MageEffects.LookUp();
            ScavAssets.PlayFirstSound(gameObject, MageEffects.MineTossSound, "Play_engi_M2_throw");
            if (ScavMoves.SackFlash)
            {
                EffectManager.SimpleMuzzleFlash(ScavMoves.SackFlash, gameObject, ScavMoves.SackMuzzle, false);
            }
            AddRecoil(-2f, -3f, -1f, 1f);

            // Only the authority fires, and only when the mine prefab was built.
            if (!isAuthority || !HandfulOfMines.Mine)
            {
                return;
            }

            ScavAssets.FromMuzzle(this, ScavMoves.SackMuzzle, out Vector3 aimOrigin, out Vector3 aimDir);

            //Thrown from in front of his body, at no less than chest height, along his flat aim direction,
            //and tilted upward by the option.
            Vector3 forward = new Vector3(aimDir.x, 0f, aimDir.z);
            if (forward.sqrMagnitude < 0.01f)
            {
                forward = characterDirection ? characterDirection.forward : transform.forward;
            }
            forward.Normalize();
            // Example: a core at (0, 10, 0) with radius 2, a muzzle height of 12 and forward (0,
            // 0, 1) gives an origin of (0, 12, 3.5).
            aimOrigin = new Vector3(characterBody.corePosition.x, Mathf.Max(aimOrigin.y, characterBody.corePosition.y), characterBody.corePosition.z)
                      + forward * (characterBody.radius + 1.5f);

            Vector3 left = Vector3.Cross(Vector3.up, forward);
            // Lifted the same way SkywardAim lifts its aim, so a positive angle throws higher.
            Vector3 lofted = Quaternion.AngleAxis(-ScavPlugin.MinesUpwardAngle.Value, left) * aimDir;

            // At least one mine is always thrown, even with a count of zero or less.
            int count = Mathf.Max(1, ScavPlugin.MinesCount.Value);
            for (int i = 0; i < count; i++)
            {
                Vector3 direction = Util.ApplySpread(lofted, 0f, ScavPlugin.MinesSpread.Value, 1f, 1f);
                // The random speed sets how far each mine flies, between the minimum and maximum
                // settings.
                float speed = UnityEngine.Random.Range(ScavPlugin.MinesMinSpeed.Value, ScavPlugin.MinesMaxSpeed.Value);
                // Each mine starts up to one unit to either side along the left axis, so the mines
                // don't share a starting point.
                float sideways = UnityEngine.Random.Range(-1f, 1f);

                FireProjectileInfo fire = new FireProjectileInfo
                {
                    projectilePrefab = HandfulOfMines.Mine,
                    position = aimOrigin + left * sideways,
                    rotation = Util.QuaternionSafeLookRotation(direction),
                    owner = gameObject,
                    damage = damageStat * ScavPlugin.MinesDamage.Value / 100f,
                    force = 0f,
                    crit = RollCrit(),
                    speedOverride = speed,
                    damageTypeOverride = new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic, DamageSource.Secondary)
                };
                ProjectileManager.instance.FireProjectile(fire);
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority ()
        {
            //until the mines are released only higher-priority states may interrupt
            return thrown ? InterruptPriority.Skill : InterruptPriority.PrioritySkill;
        }
    }
}
