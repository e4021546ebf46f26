/*
 * Stand-in for the game's (RoR2) characters: bodies and their stats, health, teams, hurtboxes,
 * masters, inventories and items, summons, motors and the other parts a body carries. Health
 * takes damage, dies and reports each hit as a DamageReport through
 * GlobalEventManager.onServerDamageDealt; buffs can be timed; inventories raise
 * onInventoryChanged. What a player would notice goes to the event log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using UnityEngine;

namespace RoR2
{
    public enum TeamIndex
    {
        None = -1,
        Neutral = 0,
        Player = 1,
        Monster = 2
    }

    /// <summary>A physics layer by index; its mask has that one bit.</summary>
    public struct LayerIndex
    {
        public int intVal;

        public int mask => 1 << intVal;

        public static LayerIndex defaultLayer => new LayerIndex { intVal = 0 };
        public static LayerIndex body => new LayerIndex { intVal = 8 };
        public static LayerIndex world => new LayerIndex { intVal = 11 };
        public static LayerIndex entityPrecise => new LayerIndex { intVal = 12 };
    }

    public class TeamComponent : MonoBehaviour
    {
        public TeamIndex teamIndex = TeamIndex.None;

        /// <summary>The team of an object's TeamComponent, or None.</summary>
        public static TeamIndex GetObjectTeam(GameObject gameObject)
        {
            TeamComponent team = gameObject ? gameObject.GetComponent<TeamComponent>() : null;
            return team ? team.teamIndex : TeamIndex.None;
        }
    }

    /// <summary>A collider that takes hits for a body's health.</summary>
    public class HurtBox : MonoBehaviour
    {
        public HealthComponent healthComponent;

        public TeamIndex teamIndex => healthComponent ? TeamComponent.GetObjectTeam(healthComponent.gameObject) : TeamIndex.None;
    }

    public class DamageInfo
    {
        public GameObject attacker;
        public GameObject inflictor;
        public float damage;
        public bool crit;
        public Vector3 position;
        public float force;
        public float procCoefficient = 1f;
        public DamageTypeCombo damageType;
    }

    public class DamageReport
    {
        public DamageInfo damageInfo;
        public CharacterBody attackerBody;
        public HealthComponent victim;
        public CharacterBody victimBody;
        public float damageDealt;
    }

    public static class GlobalEventManager
    {
        public static event Action<DamageReport> onServerDamageDealt;

        internal static void ServerDamageDealt(DamageReport report)
        {
            onServerDamageDealt?.Invoke(report);
        }

        /// <summary>Drops every handler, for a new game in the same process.</summary>
        public static void ClearHandlers()
        {
            onServerDamageDealt = null;
        }
    }

    public class HealthComponent : MonoBehaviour
    {
        public float health;

        public CharacterBody body => GetComponent<CharacterBody>();

        public bool alive => health > 0f;

        public float fullHealth => body ? body.maxHealth : 100f;

        /// <summary>Takes a hit: armor reduces it, a crit doubles it; the hit is reported and may kill.</summary>
        public void TakeDamage(DamageInfo damageInfo)
        {
            if (!alive)
            {
                return;
            }
            float armor = body ? body.armor : 0f;
            // Only armor and crits change the hit here, by the game's armor formula, so 10 damage
            // against 100 armor deals 10 × 100/200 = 5. The game's own TakeDamage also takes
            // shield and barrier into account, which this stub lacks.
            float dealt = damageInfo.damage * (damageInfo.crit ? 2f : 1f) * (armor >= 0f ? 100f / (100f + armor) : 2f - 100f / (100f - armor));
            health -= dealt;
            CharacterBody attackerBody = damageInfo.attacker ? damageInfo.attacker.GetComponent<CharacterBody>() : null;
            EventLog.Add($"{name} takes {dealt:0.0} damage from {(damageInfo.attacker ? damageInfo.attacker.name : "nothing")}{(damageInfo.crit ? " (crit)" : "")}, {damageInfo.damageType.damageSource}; health {Mathf.Max(0f, health):0.0}/{fullHealth:0.0}");
            GlobalEventManager.ServerDamageDealt(new DamageReport { damageInfo = damageInfo, attackerBody = attackerBody, victim = this, victimBody = body, damageDealt = dealt });
            if (health <= 0f)
            {
                Die();
            }
        }

        /// <summary>Kills the body outright.</summary>
        public void Suicide()
        {
            if (alive)
            {
                health = 0f;
                Die();
            }
        }

        /// <summary>
        /// Dying destroys the body object at once here, while in the game the body first goes
        /// through its death state.
        /// </summary>
        private void Die()
        {
            health = 0f;
            EventLog.Add($"{name} dies");
            Destroy(gameObject);
        }
    }

    public class BuffDef : ScriptableObject
    {
        public bool isHidden;
        public bool canStack;
        public bool isDebuff;
        public Color buffColor = Color.white;
    }

    public class CharacterBody : MonoBehaviour
    {
        public string baseNameToken;
        public string subtitleNameToken;
        public Color bodyColor;
        public float baseMaxHealth = 100f;
        public float levelMaxHealth;
        public float baseRegen;
        public float levelRegen;
        public float baseArmor;
        public float levelArmor;
        public float baseDamage = 12f;
        public float levelDamage;
        public float baseMoveSpeed = 7f;
        public float levelMoveSpeed;
        public float baseAcceleration = 80f;
        public float baseJumpPower = 15f;
        public float levelJumpPower;
        public int baseJumpCount = 1;
        public float sprintingSpeedMultiplier = 1.45f;
        public float baseCrit = 1f;
        public float levelCrit;
        public float baseAttackSpeed = 1f;
        public float levelAttackSpeed;
        public float baseMaxShield;
        public float levelMaxShield;
        public bool isChampion;
        public bool rootMotionInMainState;
        public bool hideCrosshair;
        public GameObject _defaultCrosshairPrefab;
        public GameObject preferredPodPrefab;
        public SerializableEntityStateType preferredInitialStateType;
        public float level = 1f;
        public bool isSprinting;

        private readonly Dictionary<BuffDef, int> buffs = new Dictionary<BuffDef, int>();
        private readonly List<(BuffDef buff, float endsAt)> timedBuffs = new List<(BuffDef, float)>();

        public CharacterMaster master { get; internal set; }

        /// <summary>
        /// These stats come from base and per-level values on each read, and only ArmorBoost is
        /// added. The game keeps them from RecalculateStats, which also counts items and buffs.
        /// </summary>
        public float maxHealth => baseMaxHealth + levelMaxHealth * (level - 1f);
        public float regen => baseRegen + levelRegen * (level - 1f);
        public float armor => baseArmor + levelArmor * (level - 1f) + (HasBuff(RoR2Content.Buffs.ArmorBoost) ? 100f : 0f);
        public float damage => baseDamage + levelDamage * (level - 1f);
        public float moveSpeed => baseMoveSpeed + levelMoveSpeed * (level - 1f);
        public float attackSpeed => baseAttackSpeed + levelAttackSpeed * (level - 1f);
        public float crit => baseCrit + levelCrit * (level - 1f);

        public TeamComponent teamComponent => GetComponent<TeamComponent>();
        public HealthComponent healthComponent => GetComponent<HealthComponent>();
        public CharacterMotor characterMotor => GetComponent<CharacterMotor>();
        public CharacterDirection characterDirection => GetComponent<CharacterDirection>();
        public ModelLocator modelLocator => GetComponent<ModelLocator>();
        public InputBankTest inputBank => GetComponent<InputBankTest>();
        public SkillLocator skillLocator => GetComponent<SkillLocator>();

        /// <summary>This is a one-player host, so the body's owner has authority over it.</summary>
        public bool hasEffectiveAuthority => true;

        public string GetDisplayName() => Language.GetString(baseNameToken);

        private CapsuleCollider Capsule => GetComponent<CapsuleCollider>();

        public float radius
        {
            get
            {
                CapsuleCollider capsule = Capsule;
                return capsule ? capsule.radius * Mathf.Abs(transform.lossyScale.x) : 1f;
            }
        }

        public Vector3 corePosition
        {
            get
            {
                CapsuleCollider capsule = Capsule;
                return capsule ? transform.TransformPoint(capsule.center) : transform.position;
            }
        }

        /// <summary>The bottom of the capsule.</summary>
        public Vector3 footPosition
        {
            get
            {
                CapsuleCollider capsule = Capsule;
                return capsule ? transform.TransformPoint(capsule.center - Vector3.up * capsule.height * 0.5f) : transform.position;
            }
        }

        public bool HasBuff(BuffDef buff) => buff && buffs.TryGetValue(buff, out int count) && count > 0;

        public int GetBuffCount(BuffDef buff) => buff && buffs.TryGetValue(buff, out int count) ? count : 0;

        public void AddBuff(BuffDef buff)
        {
            if (!buff || (!buff.canStack && HasBuff(buff)))
            {
                return;
            }
            buffs[buff] = GetBuffCount(buff) + 1;
            EventLog.Add($"{name} gains buff {buff.name}");
        }

        public void RemoveBuff(BuffDef buff)
        {
            if (!HasBuff(buff))
            {
                return;
            }
            buffs[buff]--;
            EventLog.Add($"{name} loses buff {buff.name}");
        }

        /// <summary>Adds a buff that ends by itself after the duration; a non-stacking buff only has its time renewed.</summary>
        public void AddTimedBuff(BuffDef buff, float duration)
        {
            if (!buff)
            {
                return;
            }
            if (!buff.canStack && HasBuff(buff))
            {
                timedBuffs.RemoveAll(t => t.buff == buff);
            }
            else
            {
                AddBuff(buff);
            }
            timedBuffs.Add((buff, Time.time + duration));
            EventLog.Add($"{name} has {buff.name} for {duration:0.0}s");
        }

        /// <summary>
        /// This does nothing here, while in the game it widens the crosshair's spread.
        /// </summary>
        public void AddSpreadBloom(float value)
        {
        }

        private void FixedUpdate()
        {
            foreach ((BuffDef buff, float endsAt) timed in timedBuffs.Where(t => Time.time >= t.endsAt).ToArray())
            {
                timedBuffs.Remove(timed);
                RemoveBuff(timed.buff);
            }
        }
    }

    public class CharacterMaster : MonoBehaviour
    {
        public GameObject bodyPrefab;
        public TeamIndex teamIndex = TeamIndex.Monster;
        public uint money;
        private CharacterBody body;

        public Inventory inventory => GetComponent<Inventory>();

        public CharacterBody GetBody() => body ? body : null;

        public GameObject GetBodyObject() => body ? body.gameObject : null;

        /// <summary>Makes the master's body from its body prefab, with its feet at the position, turned by the rotation, on its team.</summary>
        public CharacterBody SpawnBody(Vector3 position, Quaternion rotation)
        {
            GameObject made = Instantiate(bodyPrefab, position, rotation);
            made.name = bodyPrefab.name;
            body = made.GetComponent<CharacterBody>();
            made.transform.position += position - body.footPosition;
            body.master = this;
            TeamComponent team = made.GetComponent<TeamComponent>() ?? made.AddComponent<TeamComponent>();
            team.teamIndex = teamIndex;
            HealthComponent health = body.healthComponent;
            if (health)
            {
                health.health = body.maxHealth;
            }
            return body;
        }

        /// <summary>Kills the body for good and removes the master.</summary>
        public void TrueKill()
        {
            EventLog.Add($"{name} is killed for good");
            if (body && body.healthComponent)
            {
                body.healthComponent.Suicide();
            }
            Destroy(gameObject);
        }
    }

    public enum ItemIndex
    {
        None = -1
    }

    public enum ItemTag
    {
        Any,
        Damage,
        Healing,
        Utility,
        Cleansable
    }

    public class ItemDef : ScriptableObject
    {
        public ItemIndex itemIndex = ItemIndex.None;
        public bool hidden;
        public ItemTag[] tags = new ItemTag[0];

        public bool ContainsTag(ItemTag tag) => tags.Contains(tag);
    }

    public static class ItemCatalog
    {
        private static readonly List<ItemDef> defs = new List<ItemDef>();

        public static IEnumerable<ItemIndex> allItems => defs.Select(d => d.itemIndex).ToArray();

        public static ItemDef GetItemDef(ItemIndex index) => (int)index >= 0 && (int)index < defs.Count ? defs[(int)index] : null;

        /// <summary>Adds an item to the catalog and gives it its index.</summary>
        public static ItemIndex Register(ItemDef def)
        {
            def.itemIndex = (ItemIndex)defs.Count;
            defs.Add(def);
            return def.itemIndex;
        }

        public static void Clear()
        {
            defs.Clear();
        }

        public static ItemIndex FindItemIndex(string itemName)
        {
            ItemDef def = defs.FirstOrDefault(d => string.Equals(d.name, itemName, StringComparison.OrdinalIgnoreCase));
            return def ? def.itemIndex : ItemIndex.None;
        }
    }

    public class Inventory : MonoBehaviour
    {
        private readonly Dictionary<ItemIndex, int> counts = new Dictionary<ItemIndex, int>();

        public event Action onInventoryChanged;

        public int GetItemCount(ItemIndex index) => counts.TryGetValue(index, out int count) ? count : 0;

        public void GiveItem(ItemIndex index, int count = 1)
        {
            Change(index, count);
        }

        public void RemoveItem(ItemIndex index, int count = 1)
        {
            Change(index, -Mathf.Min(count, GetItemCount(index)));
        }

        private void Change(ItemIndex index, int by)
        {
            if (by == 0)
            {
                return;
            }
            counts[index] = GetItemCount(index) + by;
            ItemDef def = ItemCatalog.GetItemDef(index);
            EventLog.Add($"{name} now has {counts[index]} {(def ? def.name : index.ToString())}");
            onInventoryChanged?.Invoke();
        }
    }

    /// <summary>Brings a master and its body into the world for a summoner.</summary>
    public class MasterSummon
    {
        public GameObject masterPrefab;
        public Vector3 position;
        public Quaternion rotation;
        public GameObject summonerBodyObject;
        public TeamIndex? teamIndexOverride;
        /// <summary>
        /// Perform never reads this here, while the game checks the team's member limit unless it
        /// is set.
        /// </summary>
        public bool ignoreTeamMemberLimit;

        /// <summary>The master on the override team or else the summoner's, its body at the position and rotation.</summary>
        public CharacterMaster Perform()
        {
            if (!masterPrefab)
            {
                return null;
            }
            GameObject made = UnityEngine.Object.Instantiate(masterPrefab);
            made.name = masterPrefab.name;
            CharacterMaster master = made.GetComponent<CharacterMaster>();
            master.teamIndex = teamIndexOverride ?? TeamComponent.GetObjectTeam(summonerBodyObject);
            CharacterBody body = master.SpawnBody(position, rotation);
            EventLog.Add($"summon: {made.name} ({body.name}) on team {master.teamIndex} at {position}{(summonerBodyObject ? " for " + summonerBodyObject.name : "")}");
            return master;
        }
    }

    public static class TeleportHelper
    {
        /// <summary>Moves a body so that its feet stand at the position.</summary>
        public static void TeleportBody(CharacterBody body, Vector3 footPosition)
        {
            body.transform.position += footPosition - body.footPosition;
            EventLog.Add($"{body.name} teleports to {footPosition}");
        }
    }

    public class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform;
        public Transform modelBaseTransform;
        public bool normalizeToFloor;
    }

    public class CharacterModel : MonoBehaviour
    {
        public struct RendererInfo
        {
            public Material defaultMaterial;
            public Renderer renderer;
        }

        public RendererInfo[] baseRendererInfos = new RendererInfo[0];
    }

    /// <summary>Named points on a model, such as muzzles.</summary>
    public class ChildLocator : MonoBehaviour
    {
        public struct NameTransformPair
        {
            public string name;
            public Transform transform;
        }

        public NameTransformPair[] transformPairs = new NameTransformPair[0];

        public Transform FindChild(string childName) => transformPairs.FirstOrDefault(p => p.name == childName).transform;
    }

    /// <summary>Walks the body, pulls it down when airborne and keeps it on the ground.</summary>
    public class CharacterMotor : MonoBehaviour
    {
        public Vector3 moveDirection;
        public Vector3 velocity;
        public float walkSpeedPenaltyCoefficient = 1f;
        public bool isGrounded;

        /// <summary>
        /// The game moves bodies through the kinematic character controller, with collisions. This
        /// stub only casts from half a metre above the feet, so it finds world ground no more than
        /// 0.1 m below them, and otherwise it moves the transform straight through anything.
        /// </summary>
        private void FixedUpdate()
        {
            CharacterBody body = GetComponent<CharacterBody>();
            Vector3 foot = body.footPosition;
            bool onGround = Physics.Raycast(foot + Vector3.up * 0.5f, Vector3.down, out RaycastHit ground, 0.6f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore);
            isGrounded = velocity.y <= 0.01f && onGround;
            if (isGrounded)
            {
                velocity.y = 0f;
                transform.position += Vector3.up * (ground.point.y - foot.y);
            }
            else
            {
                velocity += Physics.gravity * Time.fixedDeltaTime;
            }
            // The horizontal part of the velocity is the walk; the vertical part is the fall.
            Vector3 walk = moveDirection * body.moveSpeed * walkSpeedPenaltyCoefficient * (body.isSprinting ? body.sprintingSpeedMultiplier : 1f);
            velocity = new Vector3(walk.x, velocity.y, walk.z);
            transform.position += velocity * Time.fixedDeltaTime;
        }
    }

    public class CharacterDirection : MonoBehaviour
    {
        public Vector3 forward
        {
            get => transform.forward;
            set
            {
                Vector3 flat = new Vector3(value.x, 0f, value.z);
                if (flat.sqrMagnitude > 1e-4f)
                {
                    transform.rotation = Quaternion.LookRotation(flat);
                }
            }
        }
    }

    /// <summary>Whether a button is held and whether it went down this step.</summary>
    public struct ButtonState
    {
        public bool down;
        public bool wasDown;

        public bool justPressed => down && !wasDown;
    }

    /// <summary>The player's inputs: where he aims and which skill keys are held.</summary>
    public class InputBankTest : MonoBehaviour
    {
        public Vector3 aimDirection = Vector3.forward;
        public ButtonState skill1;
        public ButtonState skill2;
        public ButtonState skill3;
        public ButtonState skill4;

        /// <summary>Aims from the body's core along the aim direction.</summary>
        public Ray GetAimRay()
        {
            CharacterBody body = GetComponent<CharacterBody>();
            return new Ray(body ? body.corePosition : transform.position, aimDirection);
        }

        /// <summary>Marks this step's held keys as the last step's, so justPressed is true once.</summary>
        private void LateUpdate()
        {
            skill1.wasDown = skill1.down;
            skill2.wasDown = skill2.down;
            skill3.wasDown = skill3.down;
            skill4.wasDown = skill4.down;
        }
    }

    public class AimAnimator : MonoBehaviour
    {
        public InputBankTest inputBank;
    }

    public partial class Interactor : MonoBehaviour
    {
        public float maxInteractionDistance = 3f;
    }

    public class InteractionDriver : MonoBehaviour
    {
    }

    public class EquipmentSlot : MonoBehaviour
    {
    }

    public class DeathRewards : MonoBehaviour
    {
    }

    public class CharacterDeathBehavior : MonoBehaviour
    {
        public SerializableEntityStateType deathState;
    }

    public class CameraTargetParams : MonoBehaviour
    {
        public CharacterCameraParams cameraParams;
    }

    public class CharacterCameraParams : ScriptableObject
    {
        public CharacterCameraParamsData data;
    }

    public struct CharacterCameraParamsData
    {
        public HG.BlendableTypes.BlendableVector3 idealLocalCameraPos;
        public HG.BlendableTypes.BlendableFloat pivotVerticalOffset;

        /// <summary>The game's basic camera: 10 m behind, pivot 1.6 m up.</summary>
        public static CharacterCameraParamsData basic => new CharacterCameraParamsData
        {
            idealLocalCameraPos = new HG.BlendableTypes.BlendableVector3 { value = new Vector3(0f, 0f, -10f), alpha = 1f },
            pivotVerticalOffset = new HG.BlendableTypes.BlendableFloat { value = 1.6f, alpha = 1f }
        };
    }

    /// <summary>Puts a body into the shocked state, in which it can't act, when asked.</summary>
    public class SetStateOnHurt : MonoBehaviour
    {
        public bool canBeStunned = true;
        public bool canBeHitStunned = true;

        public void SetShock(float duration)
        {
            EventLog.Add($"{name} is shocked for {duration:0.0}s");
            foreach (EntityStateMachine machine in GetComponents<EntityStateMachine>())
            {
                if (machine.customName == "Body")
                {
                    machine.SetInterruptState(new ShockState { shockDuration = duration }, InterruptPriority.Pain);
                }
                else
                {
                    machine.SetInterruptState(new Idle(), InterruptPriority.Pain);
                }
            }
        }
    }

    public class SurvivorDef : ScriptableObject
    {
        public string cachedName;
        public GameObject bodyPrefab;
        public GameObject displayPrefab;
        public string displayNameToken;
        public string descriptionToken;
        public string outroFlavorToken;
        public string mainEndingEscapeFailureFlavorToken;
        public Color primaryColor;
        public float desiredSortPosition;
    }

    public class UnlockableDef : ScriptableObject
    {
    }

    public static class ViewablesCatalog
    {
        public class Node
        {
            public readonly string name;
            public readonly bool isFolder;

            public Node(string name, bool isFolder)
            {
                this.name = name;
                this.isFolder = isFolder;
            }
        }
    }

    public class AntiGravityForce : MonoBehaviour
    {
    }

    public class Deployable : MonoBehaviour
    {
    }

    public static class RoR2Content
    {
        public static class Buffs
        {
            public static BuffDef ArmorBoost;
        }
    }

    /// <summary>Placeholder for the camera rig; it has no camera, so the aim ray is kept as it is.</summary>
    public class CameraRigController : MonoBehaviour
    {
        public static Ray ModifyAimRayIfApplicable(Ray aimRay, GameObject target, out float extraRaycastDistance)
        {
            extraRaycastDistance = 0f;
            return aimRay;
        }
    }
}

namespace RoR2.CharacterAI
{
    /// <summary>Placeholder for the monsters' AI, which this host doesn't run.</summary>
    public class BaseAI : MonoBehaviour
    {
    }
}

namespace HG.BlendableTypes
{
    public struct BlendableVector3
    {
        public UnityEngine.Vector3 value;
        public float alpha;
    }

    public struct BlendableFloat
    {
        public float value;
        public float alpha;
    }
}

namespace KinematicCharacterController
{
    public class KinematicCharacterMotor : UnityEngine.MonoBehaviour
    {
        public float CapsuleRadius = 0.5f;
        public float CapsuleHeight = 2f;
        public float CapsuleYOffset = 1f;
    }
}
