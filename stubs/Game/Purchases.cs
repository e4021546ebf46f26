/*
 * Stand-in for the game's (RoR2) purchase path: a PurchaseInteraction with a cost in the
 * interactor's money, its availability, and the hand-on to a SummonMasterBehavior (a broken
 * drone or turret whose master comes out) or a DronePurchaseRepair (a drone that reboots). Its two
 * hooked methods run through the On.RoR2.PurchaseInteraction events, as hooks do. An Interactor
 * uses a target within its reach.
 */
using UnityEngine;

namespace RoR2
{
    public class PurchaseInteraction : MonoBehaviour
    {
        public int cost;
        public bool available = true;
        public string displayNameToken;

        public void SetAvailable(bool newAvailable)
        {
            available = newAvailable;
        }

        /// <summary>Whether the activator's master has the money for it, through the hooks.</summary>
        public bool CanBeAffordedByInteractor(Interactor activator)
        {
            return On.RoR2.PurchaseInteraction.CallCanBeAffordedByInteractor(this, activator, (self, who) => self.Affordable(who));
        }

        /// <summary>Charges the activator and hands on to the machine's own behaviour, through the hooks.</summary>
        public void OnInteractionBegin(Interactor activator)
        {
            On.RoR2.PurchaseInteraction.CallOnInteractionBegin(this, activator, (self, who) => self.Purchase(who));
        }

        private static CharacterMaster MasterOf(Interactor activator)
        {
            CharacterBody body = activator ? activator.GetComponent<CharacterBody>() : null;
            return body ? body.master : null;
        }

        private bool Affordable(Interactor activator)
        {
            CharacterMaster master = MasterOf(activator);
            return master && master.money >= cost;
        }

        private void Purchase(Interactor activator)
        {
            if (!available || !CanBeAffordedByInteractor(activator))
            {
                return;
            }
            CharacterMaster master = MasterOf(activator);
            master.money -= (uint)cost;
            EventLog.Add($"{activator.name} pays {cost} for {name}; {master.money} left");
            SummonMasterBehavior summon = GetComponent<SummonMasterBehavior>();
            DronePurchaseRepair repair = GetComponent<DronePurchaseRepair>();
            if (summon)
            {
                summon.OpenSummonReturnMaster(activator);
            }
            else if (repair)
            {
                repair.PurchaseRepair();
            }
        }
    }

    /// <summary>A broken machine whose master comes out for the one who paid.</summary>
    public class SummonMasterBehavior : MonoBehaviour
    {
        public GameObject masterPrefab;
        public bool destroyAfterSummoning = true;

        public CharacterMaster OpenSummonReturnMaster(Interactor activator)
        {
            CharacterMaster master = new MasterSummon
            {
                masterPrefab = masterPrefab,
                position = transform.position + Vector3.up,
                rotation = transform.rotation,
                summonerBodyObject = activator ? activator.gameObject : null,
                ignoreTeamMemberLimit = true
            }.Perform();
            if (destroyAfterSummoning)
            {
                Destroy(gameObject);
            }
            return master;
        }
    }

    /// <summary>A drone that reboots where it lies.</summary>
    public class DronePurchaseRepair : MonoBehaviour
    {
        public GameObject masterPrefab;

        public bool PurchaseRepair()
        {
            new MasterSummon
            {
                masterPrefab = masterPrefab,
                position = transform.position + Vector3.up,
                rotation = transform.rotation,
                ignoreTeamMemberLimit = true,
                teamIndexOverride = TeamIndex.Player
            }.Perform();
            EventLog.Add($"{name} reboots");
            Destroy(gameObject);
            return true;
        }
    }

    public partial class Interactor
    {
        /// <summary>Uses a purchasable target within reach, as the player's use key does.</summary>
        public void AttemptInteraction(GameObject target)
        {
            PurchaseInteraction purchase = target ? target.GetComponent<PurchaseInteraction>() : null;
            CharacterBody body = GetComponent<CharacterBody>();
            Vector3 from = body ? body.corePosition : transform.position;
            if (!purchase || (target.transform.position - from).magnitude > maxInteractionDistance)
            {
                EventLog.Add($"{name} can't reach {(target ? target.name : "nothing")}");
                return;
            }
            if (!purchase.available || !purchase.CanBeAffordedByInteractor(this))
            {
                EventLog.Add($"{name} can't afford {target.name}");
                return;
            }
            EventLog.Add($"{name} uses {target.name}");
            purchase.OnInteractionBegin(this);
        }
    }
}
