/*
 * Gives the survivor free repairs of drones and turrets, plus two starting drones. Create loads
 * the drone master prefabs and hooks two purchase methods. One hook makes a repairable target
 * affordable for him. The other replaces the purchase with StartRepair, which locks the target and
 * then either starts a rummage state on his Body machine or repairs at once. FinishRepair and
 * CancelRepair are public and act only on the server. ScavDroneCrew sits on his body, both marking
 * him for these checks and spawning the starting drones.
 */
using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using static RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Drones;

namespace MegaScavenger
{
    /// <summary>
    /// The Scavenger's passive: drone and turret repairs cost nothing. These hooks let him afford
    /// the repair prompt, start the repair, and finish it without his credits.
    /// </summary>
    internal static class ScavPassive
    {
        /// <summary>
        /// Master prefabs for the starting drones. An entry stays null if loading failed, and
        /// ScavDroneCrew skips null entries.
        /// </summary>
        public static GameObject[] StartingDrones;

        public static void Create()
        {
            StartingDrones = new[]
            {
                ScavAssets.Load<GameObject>(Drone1Master_prefab),
                ScavAssets.Load<GameObject>(Drone2Master_prefab)
            };
            foreach (GameObject drone in StartingDrones)
            {
                if (!drone)
                {
                    ScavPlugin.Log.LogError("A starting drone couldn't be found.");
                }
            }

            // Lets him afford a repair regardless of his money.
            On.RoR2.PurchaseInteraction.CanBeAffordedByInteractor += (orig, self, activator) =>
                ScavPlugin.FreeRepairs.Value && IsRepairable(self) && IsScavenger(activator, out _) ||
                orig.Invoke(self, activator);
            // In both hooks the free-repair test is checked first; in the affordability hook &&
            // binds before ||, so the original runs only when that test fails. For him the
            // purchase is always swallowed, even on a client or when the target is unavailable, so
            // he is never charged.
            On.RoR2.PurchaseInteraction.OnInteractionBegin += (orig, self, activator) =>
            {
                if (ScavPlugin.FreeRepairs.Value && IsRepairable(self) && IsScavenger(activator, out CharacterBody body))
                {
                    // Only the server starts the repair, and only once, because the target is
                    // marked unavailable as soon as it starts.
                    if (NetworkServer.active && self.available)
                    {
                        StartRepair(self, activator, body);
                    }
                    return;
                }
                orig.Invoke(self, activator);
            };
        }

        private static bool IsRepairable(PurchaseInteraction interaction)
        {
            // Repairable means the interaction carries either a summon behaviour or a drone repair
            // component.
            return interaction && (interaction.GetComponent<SummonMasterBehavior>() || interaction.GetComponent<DronePurchaseRepair>());
        }

        private static bool IsScavenger(Interactor activator, out CharacterBody body)
        {
            // He is recognised by the ScavDroneCrew component on his body; with no activator, body
            // is null and the check fails.
            body = activator ? activator.GetComponent<CharacterBody>() : null;
            return body && body.GetComponent<ScavDroneCrew>();
        }

        /// <summary>
        /// Sets him to work for a moment, then fixes the machine. If he can't do that for any reason
        /// the repair still happens, so a repair can never be left switched off.
        /// </summary>
        private static void StartRepair(PurchaseInteraction interaction, Interactor activator, CharacterBody body)
        {
            EntityStateMachine bodyMachine = EntityStateMachine.FindByCustomName(body.gameObject, "Body");
            // The target is made unavailable before any rummage starts, so it cannot be bought
            // again while he works.
            interaction.SetAvailable(false);
            // The rummage starts only where this code has authority over his body and his current
            // state lets it interrupt. Otherwise the repair completes immediately, so the target is
            // never left unavailable.
            if (!bodyMachine || !body.hasEffectiveAuthority ||
                !bodyMachine.SetInterruptState(new RummageAlloys { repairTarget = interaction.gameObject, repairer = activator }, InterruptPriority.PrioritySkill))
            {
                FinishRepair(interaction.gameObject, activator);
            }
        }

        /// <summary>
        /// Completes the repair without charging him: opens the summon directly, or reboots the drone.
        /// </summary>
        public static void FinishRepair(GameObject target, Interactor repairer)
        {
            // Does nothing on clients or when the target is already gone.
            if (!NetworkServer.active || !target)
            {
                return;
            }
            var summon = target.GetComponent<SummonMasterBehavior>();
            var drone = target.GetComponent<DronePurchaseRepair>();
            // A summon needs the repairer as its summoner. With no repairer and no drone repair
            // component, nothing happens.
            if (summon && repairer)
            {
                var master = summon.OpenSummonReturnMaster(repairer);
                ScavPlugin.Log.LogDebug($"Repaired {target.name} for free{(master ? "" : " (nothing came out!)")}.");
                // When the summon behaviour won't destroy the object itself, it is destroyed here,
                // so the broken machine is removed either way.
                if (target && !summon.destroyAfterSummoning)
                {
                    Object.Destroy(target);
                }
            }
            else if (drone)
            {
                drone.PurchaseRepair();
                ScavPlugin.Log.LogDebug($"Rebooted {target.name} for free.");
            }
        }

        /// <summary>
        /// The rummage was cancelled while he was working, so put the machine back on the market.
        /// </summary>
        public static void CancelRepair(GameObject target)
        {
            if (!NetworkServer.active || !target)
            {
                return;
            }
            var interaction = target.GetComponent<PurchaseInteraction>();
            if (interaction)
            {
                // Reverses the SetAvailable(false) from StartRepair, making the target purchasable
                // again.
                interaction.SetAvailable(true);
            }
        }
    }

    /// <summary>
    /// Gives the Scavenger the standard Gunner and Healing drones once per run, two seconds after
    /// he spawns on the server.
    /// </summary>
    public class ScavDroneCrew : MonoBehaviour
    {
        /// <summary>
        /// Seconds of server fixed time counted since counting began; it stops growing once the
        /// check has run.
        /// </summary>
        private float age;
        /// <summary>
        /// Set as soon as the two-second check runs, even if no drones are then given, so this
        /// component never checks again.
        /// </summary>
        private bool checkedThisStage;

        private void FixedUpdate()
        {
            if (checkedThisStage || !NetworkServer.active || !ScavPlugin.StartingDronesEnabled.Value || ScavPassive.StartingDrones == null)
            {
                return;
            }
            age += Time.fixedDeltaTime;
            if (age < 2f)
            {
                return;
            }
            checkedThisStage = true;

            CharacterBody body = GetComponent<CharacterBody>();
            CharacterMaster master = body ? body.master : null;
            // The marker sits on the master, not the body, so a later body of the same master gets
            // no drones.
            if (!master || master.GetComponent<StartingDronesGiven>() || !body.healthComponent || !body.healthComponent.alive)
            {
                return;
            }
            master.gameObject.AddComponent<StartingDronesGiven>();

            foreach (GameObject drone in ScavPassive.StartingDrones)
            {
                if (!drone)
                {
                    continue;
                }
                // Example: with a body radius of 5, each drone appears 8 m from the core at a
                // random heading, raised 2 m.
                Vector3 offset = Quaternion.AngleAxis(Random.Range(0f, 360f), Vector3.up) * Vector3.forward * (body.radius + 3f);
                // ignoreTeamMemberLimit keeps team size limits from blocking these summons.
                var summon = new MasterSummon
                {
                    masterPrefab = drone,
                    position = body.corePosition + offset + Vector3.up * 2f,
                    rotation = body.transform.rotation,
                    summonerBodyObject = body.gameObject,
                    ignoreTeamMemberLimit = true
                };
                // Perform yields the summoned master, so the message is logged only when a drone
                // actually came out.
                if (summon.Perform())
                {
                    ScavPlugin.Log.LogDebug($"Gave him his starting {drone.name}.");
                }
            }
        }
    }

    /// <summary>Marks a scav that already had his starting drones this run.</summary>
    public class StartingDronesGiven : MonoBehaviour
    { }
}
