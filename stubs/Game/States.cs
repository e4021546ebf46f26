/*
 * Stand-in for the game's (RoR2) entity states, state machines and skills. A machine runs its
 * state's OnEnter, FixedUpdate, Update and OnExit, takes a next state at its next step, and takes
 * an interrupt state when its priority is high enough. A GenericSkill holds stock, recharges and
 * starts its def's activation state on the named machine. The player's main state presses the
 * skills whose keys the input bank holds and moves the Body layer between Idle and Run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace EntityStates
{
    public enum InterruptPriority
    {
        Any,
        Skill,
        PrioritySkill,
        Pain,
        Stun,
        Frozen,
        Vehicle,
        Death
    }

    public struct SerializableEntityStateType
    {
        [SerializeField]
        private Type typeValue;

        public SerializableEntityStateType(Type stateType)
        {
            typeValue = stateType;
        }

        public Type stateType => typeValue;

        /// <summary>A new state of this type, or null when there is no type.</summary>
        public EntityState Instantiate() => stateType == null ? null : (EntityState)Activator.CreateInstance(stateType);
    }

    public class EntityState
    {
        public EntityStateMachine outer;
        public float fixedAge;
        public float age;

        public GameObject gameObject => outer.gameObject;
        public Transform transform => outer.transform;
        public bool isAuthority => true;
        public CharacterBody characterBody => outer.GetComponent<CharacterBody>();
        public CharacterMotor characterMotor => outer.GetComponent<CharacterMotor>();
        public CharacterDirection characterDirection => outer.GetComponent<CharacterDirection>();
        public ModelLocator modelLocator => outer.GetComponent<ModelLocator>();
        public HealthComponent healthComponent => outer.GetComponent<HealthComponent>();
        public InputBankTest inputBank => outer.GetComponent<InputBankTest>();
        public SkillLocator skillLocator => outer.GetComponent<SkillLocator>();

        public virtual void OnEnter()
        {
        }

        public virtual void OnExit()
        {
        }

        public virtual void FixedUpdate()
        {
            fixedAge += Time.fixedDeltaTime;
        }

        public virtual void Update()
        {
            age += Time.deltaTime;
        }

        public virtual InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;

        public Transform GetModelTransform() => modelLocator ? modelLocator.modelTransform : null;

        public Animator GetModelAnimator()
        {
            Transform model = GetModelTransform();
            return model ? model.GetComponent<Animator>() : null;
        }

        /// <summary>A named point on the model, through its ChildLocator.</summary>
        public Transform FindModelChild(string childName)
        {
            Transform model = GetModelTransform();
            ChildLocator locator = model ? model.GetComponent<ChildLocator>() : null;
            return locator ? locator.FindChild(childName) : null;
        }

        public Ray GetAimRay()
        {
            return inputBank ? inputBank.GetAimRay() : new Ray(transform.position, transform.forward);
        }

        public void PlayCrossfade(string layerName, string animationStateName, float crossfadeDuration)
        {
            Animator animator = GetModelAnimator();
            if (animator)
            {
                animator.CrossFadeInFixedTime(animationStateName, crossfadeDuration, animator.GetLayerIndex(layerName));
            }
        }

        /// <summary>Crossfades to the state and sets its rate parameter so it plays over the duration.</summary>
        public void PlayCrossfade(string layerName, string animationStateName, string playbackRateParam, float duration, float crossfadeDuration)
        {
            Animator animator = GetModelAnimator();
            if (!animator)
            {
                return;
            }
            float length = animator.LengthOf(animationStateName);
            animator.SetFloat(playbackRateParam, length > 0f && duration > 0f ? length / duration : 1f);
            animator.CrossFadeInFixedTime(animationStateName, crossfadeDuration, animator.GetLayerIndex(layerName));
        }

        protected static void Destroy(UnityEngine.Object obj)
        {
            UnityEngine.Object.Destroy(obj);
        }
    }

    public class BaseState : EntityState
    {
        public float attackSpeedStat = 1f;
        public float damageStat;
        public float critStat;

        public override void OnEnter()
        {
            base.OnEnter();
            if (characterBody)
            {
                attackSpeedStat = characterBody.attackSpeed;
                damageStat = characterBody.damage;
                critStat = characterBody.crit;
            }
        }

        /// <summary>Turns the body to face the aim, as aiming does for a while.</summary>
        public void StartAimMode(float duration, bool snap = false)
        {
            if (characterDirection)
            {
                characterDirection.forward = GetAimRay().direction;
            }
        }

        /// <summary>The camera kick; there is no camera here.</summary>
        public void AddRecoil(float verticalMin, float verticalMax, float horizontalMin, float horizontalMax)
        {
        }

        public bool RollCrit() => Util.CheckRoll(critStat);
    }

    public class BaseSkillState : BaseState
    {
        /// <summary>The skill slot that started this state, set by GenericSkill.</summary>
        public GenericSkill activatorSkillSlot;

        /// <summary>Whether the key of the slot that started this state is still held.</summary>
        public bool IsKeyDownAuthority()
        {
            SkillLocator skills = skillLocator;
            InputBankTest input = inputBank;
            if (!skills || !input || !activatorSkillSlot)
            {
                return false;
            }
            return activatorSkillSlot == skills.primary ? input.skill1.down
                : activatorSkillSlot == skills.secondary ? input.skill2.down
                : activatorSkillSlot == skills.utility ? input.skill3.down
                : activatorSkillSlot == skills.special && input.skill4.down;
        }
    }

    /// <summary>The player's main state: presses the skills whose keys are held.</summary>
    public class GenericCharacterMain : BaseState
    {
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            UpdateLocomotion();
            SkillLocator skills = skillLocator;
            InputBankTest input = inputBank;
            if (!skills || !input)
            {
                return;
            }
            Press(skills.primary, input.skill1);
            Press(skills.secondary, input.skill2);
            Press(skills.utility, input.skill3);
            Press(skills.special, input.skill4);
        }

        /// <summary>
        /// The Body layer goes from Idle to Run while the body moves on the ground plane and back when
        /// it stops, as the game's animator controller does; any other state is left as it is.
        /// </summary>
        private void UpdateLocomotion()
        {
            Animator animator = GetModelAnimator();
            int layer = animator ? animator.GetLayerIndex("Body") : -1;
            if (layer < 0 || !characterMotor || animator.IsInTransition(layer))
            {
                return;
            }
            Vector3 velocity = characterMotor.velocity;
            bool moving = new Vector3(velocity.x, 0f, velocity.z).sqrMagnitude > 0.01f;
            int state = animator.GetCurrentAnimatorStateInfo(layer).shortNameHash;
            if (moving && state == Animator.StringToHash("Idle"))
            {
                animator.CrossFadeInFixedTime("Run", 0.1f, layer);
            }
            else if (!moving && state == Animator.StringToHash("Run"))
            {
                animator.CrossFadeInFixedTime("Idle", 0.1f, layer);
            }
        }

        private static void Press(GenericSkill skill, ButtonState button)
        {
            if (skill && skill.skillDef && (skill.skillDef.mustKeyPress ? button.justPressed : button.down))
            {
                skill.ExecuteIfReady();
            }
        }
    }

    public class GenericCharacterDeath : EntityState
    {
    }

    /// <summary>The player's arrival; after a moment the body goes to its main state.</summary>
    public class SpawnTeleporterState : BaseState
    {
        public static float duration = 0.5f;

        public override void OnEnter()
        {
            base.OnEnter();
            EventLog.Add($"{gameObject.name} arrives");
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (fixedAge >= duration)
            {
                outer.SetNextStateToMain();
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }

    public class Idle : EntityState
    {
    }

    /// <summary>A shocked body can't act until the shock wears off.</summary>
    public class ShockState : BaseState
    {
        public float shockDuration = 1f;

        public override void OnEnter()
        {
            base.OnEnter();
            if (characterMotor)
            {
                characterMotor.moveDirection = Vector3.zero;
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (fixedAge >= shockDuration)
            {
                EventLog.Add($"{gameObject.name} is no longer shocked");
                outer.SetNextStateToMain();
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Frozen;
    }
}

namespace RoR2
{
    using EntityStates;

    public class EntityStateMachine : MonoBehaviour
    {
        public string customName;
        public SerializableEntityStateType initialStateType;
        public SerializableEntityStateType mainStateType;

        public EntityState state { get; private set; }
        private EntityState nextState;

        public static EntityStateMachine FindByCustomName(GameObject gameObject, string customName)
        {
            return gameObject.GetComponents<EntityStateMachine>().FirstOrDefault(m => m.customName == customName);
        }

        private void Start()
        {
            if (state == null)
            {
                SetState(nextState ?? initialStateType.Instantiate() ?? mainStateType.Instantiate() ?? new Idle());
                nextState = null;
            }
        }

        public void SetNextState(EntityState newNextState)
        {
            nextState = newNextState;
        }

        public void SetNextStateToMain()
        {
            nextState = mainStateType.Instantiate() ?? new Idle();
        }

        /// <summary>Whether a state of the given priority may cut the current (or next) state short.</summary>
        public bool CanInterruptState(InterruptPriority interruptPriority)
        {
            EntityState current = nextState ?? state;
            return current == null || current.GetMinimumInterruptPriority() <= interruptPriority;
        }

        public bool SetInterruptState(EntityState newNextState, InterruptPriority interruptPriority)
        {
            if (!CanInterruptState(interruptPriority))
            {
                return false;
            }
            SetNextState(newNextState);
            return true;
        }

        /// <summary>Leaves the current state and enters the new one at once.</summary>
        public void SetState(EntityState newState)
        {
            nextState = null;
            EntityState old = state;
            state = null;
            old?.OnExit();
            newState.outer = this;
            state = newState;
            newState.OnEnter();
        }

        private void FixedUpdate()
        {
            if (nextState != null)
            {
                SetState(nextState);
            }
            state?.FixedUpdate();
        }

        private void Update()
        {
            state?.Update();
        }

        private void OnDestroy()
        {
            EntityState old = state;
            state = null;
            old?.OnExit();
        }
    }

    public class NetworkStateMachine : MonoBehaviour
    {
        public EntityStateMachine[] stateMachines = new EntityStateMachine[0];
    }

    /// <summary>The game's state types and their configured field values.</summary>
    public static class EntityStateCatalog
    {
        public static readonly List<Type> stateTypes = new List<Type>();
        private static readonly Dictionary<Type, Dictionary<string, object>> configurations = new Dictionary<Type, Dictionary<string, object>>();

        /// <summary>Sets the value the game configures for an instance field of a state type.</summary>
        public static void Configure(Type stateType, string fieldName, object value)
        {
            if (!configurations.TryGetValue(stateType, out Dictionary<string, object> fields))
            {
                configurations[stateType] = fields = new Dictionary<string, object>();
            }
            fields[fieldName] = value;
        }

        /// <summary>Fills a new state's instance fields with the values the game configures for its type.</summary>
        public static void InitializeStateFields(EntityState entityState)
        {
            if (!configurations.TryGetValue(entityState.GetType(), out Dictionary<string, object> fields))
            {
                return;
            }
            foreach (KeyValuePair<string, object> field in fields)
            {
                entityState.GetType().GetField(field.Key, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.SetValue(entityState, field.Value);
            }
        }
    }

    public class SkillLocator : MonoBehaviour
    {
        public struct PassiveSkill
        {
            public bool enabled;
            public string skillNameToken;
            public string skillDescriptionToken;
            public Sprite icon;
        }

        public GenericSkill primary;
        public GenericSkill secondary;
        public GenericSkill utility;
        public GenericSkill special;
        public PassiveSkill passiveSkill;
    }

    /// <summary>A skill slot: its family, the chosen variant, stock and recharge.</summary>
    public class GenericSkill : MonoBehaviour
    {
        public string skillName;
        public SkillFamily _skillFamily;
        /// <summary>Which of the family's variants the loadout picked.</summary>
        public int variantIndex;

        private SkillDef assigned;
        private int stock = -1;
        private float rechargeStopwatch;

        public SkillFamily skillFamily => _skillFamily;

        public SkillDef skillDef => assigned ?? (_skillFamily && _skillFamily.variants.Length > variantIndex ? _skillFamily.variants[variantIndex].skillDef : null);

        public int stockCount
        {
            get
            {
                if (stock < 0)
                {
                    stock = skillDef ? skillDef.baseMaxStock : 0;
                }
                return stock;
            }
        }

        /// <summary>Puts another def into this slot, as the loadout does.</summary>
        public void SetBaseSkill(SkillDef def)
        {
            assigned = def;
            stock = def.fullRestockOnAssign ? def.baseMaxStock : 0;
        }

        /// <summary>Starts the activation state on its machine when there is stock and the machine may be interrupted.</summary>
        public bool ExecuteIfReady()
        {
            SkillDef def = skillDef;
            if (!def || stockCount < def.requiredStock)
            {
                return false;
            }
            EntityStateMachine machine = EntityStateMachine.FindByCustomName(gameObject, def.activationStateMachineName);
            if (!machine || !machine.CanInterruptState(def.interruptPriority))
            {
                return false;
            }
            EntityState activation = def.activationState.Instantiate();
            if (activation is BaseSkillState skillState)
            {
                skillState.activatorSkillSlot = this;
            }
            machine.SetInterruptState(activation, def.interruptPriority);
            stock -= def.stockToConsume;
            EventLog.Add($"{gameObject.name} uses {Language.GetString(def.skillNameToken)}");
            return true;
        }

        private void FixedUpdate()
        {
            SkillDef def = skillDef;
            if (!def || stockCount >= def.baseMaxStock)
            {
                rechargeStopwatch = 0f;
                return;
            }
            rechargeStopwatch += Time.fixedDeltaTime;
            if (rechargeStopwatch >= def.baseRechargeInterval)
            {
                rechargeStopwatch = 0f;
                stock = Mathf.Max(stock + def.rechargeStock, 0);
                if (stock > def.baseMaxStock)
                {
                    stock = def.baseMaxStock;
                }
            }
        }
    }
}

namespace RoR2.Skills
{
    using EntityStates;

    public class SkillDef : ScriptableObject
    {
        public string skillName;
        public string skillNameToken;
        public string skillDescriptionToken;
        public Sprite icon;
        public SerializableEntityStateType activationState;
        public string activationStateMachineName;
        public InterruptPriority interruptPriority;
        public float baseRechargeInterval;
        public int baseMaxStock = 1;
        public int rechargeStock = 1;
        public int requiredStock = 1;
        public int stockToConsume = 1;
        public bool isCombatSkill;
        public bool mustKeyPress;
        public bool canceledFromSprinting;
        public bool cancelSprintingOnActivation;
        public bool fullRestockOnAssign;
        public bool beginSkillCooldownOnSkillEnd;
    }

    public class SkillFamily : ScriptableObject
    {
        public struct Variant
        {
            public SkillDef skillDef;
            public UnlockableDef unlockableDef;
            public ViewablesCatalog.Node viewableNode;
        }

        public Variant[] variants = new Variant[0];
    }
}
