/*
 * Builds the special skill family, and on the server turns one call into a summoned ally.
 * SpawnUnit picks a random master prefab from UnitMasters, grounds the point by raycast and
 * summons the ally on the owner's team. It then attaches three pieces: InheritItems on the ally
 * mirrors the owner's inventory, AllyLifetime on the ally kills it after a countdown, and
 * AlloySquad on the owner's master kills the oldest allies once the cap is passed. Create must run
 * before SpawnUnit, since UnitMasters is only filled there. RummageMoves.LookUp must succeed
 * before any pop effect can appear.
 */
using System.Collections.Generic;
using EntityStates;
using R2API;
using RoR2;
using RoR2.Skills;
using RoR2BepInExPack;
using UnityEngine;
using UnityEngine.Networking;

namespace MegaScavenger
{
    // ============================================================
    // The Scavenger's special skill and what goes with it:
    //
    //  1. AlloyRummage: the units the skill can summon, the skill
    //     and its family, and the spawn of one random unit.
    //
    //  2. RummageMoves: the Amalgamator's thruster detach effect,
    //     played where a unit appears.
    //
    //  3. AllyLifetime: a countdown after which a summoned unit is
    //     killed (RummageAllyLifetime, 0 disables it).
    //
    //  4. InheritItems: every summoned unit gets a copy of the
    //     owner's items, kept in step as the owner's inventory
    //     changes.
    //
    //  5. AlloySquad: caps how many exist at a time per owner,
    //     killing the OLDEST one rather than refusing. How many is
    //     the setting RummageMaxAllies.
    // ============================================================

    internal static class AlloyRummage
    {
        /// <summary>
        /// Filled once by Create. An entry can be null when its prefab fails to load, and SpawnUnit
        /// then returns without summoning for that roll.
        /// </summary>
        public static GameObject[] UnitMasters;
        public static SkillDef Def;
        public static SkillFamily Family;

        public static void Create()
        {
            UnitMasters = new[]
            {
                ScavAssets.Load<GameObject>(GameAssetPathsBetter.RoR2_DLC3_SolusAmalgamator.SolusAmalgamatorFlamethrowerCannonMaster_prefab),
                ScavAssets.Load<GameObject>(GameAssetPathsBetter.RoR2_DLC3_SolusAmalgamator.SolusAmalgamatorThrusterMaster_prefab),
                ScavAssets.Load<GameObject>(GameAssetPathsBetter.RoR2_DLC3_SolusAmalgamator.SolusAmalgamatorMissilePodMaster_prefab),
                ScavAssets.Load<GameObject>(GameAssetPathsBetter.RoR2_DLC3_MinePod.MinePodMaster_prefab),
                ScavAssets.Load<GameObject>(GameAssetPathsBetter.RoR2_DLC3_DefectiveUnit.DefectiveUnitMaster_prefab),
                ScavAssets.Load<GameObject>(GameAssetPathsBetter.RoR2_DLC3_WorkerUnit.WorkerUnitMaster_prefab),
                ScavAssets.Load<GameObject>(GameAssetPathsBetter.RoR2_DLC3_Tanker.TankerMaster_prefab),
                ScavAssets.Load<GameObject>(GameAssetPathsBetter.RoR2_Base_RoboBallBoss.RoboBallMiniMaster_prefab),
                ScavAssets.Load<GameObject>(GameAssetPathsBetter.RoR2_DLC3_IronHauler.IronHaulerMaster_prefab),
            };
            // Only logs the missing prefabs; the nulls stay in the array, so any roll that lands
            // on one yields no unit.
            foreach (var master in UnitMasters)
                if (!master) ScavPlugin.Log.LogError("A Severed unit couldn't be found.");

            // Runs the RummageAlloys state on the "Body" state machine. The cooldown is read from
            // RummageCooldown once, here, and passed in as a number, so later changes to the
            // setting don't reach this SkillDef.
            Def = ScavAssets.MakeSkill("MegaScavAlloyRummage", "SPECIAL",
                typeof(RummageAlloys), "Body",
                ScavPlugin.RummageCooldown.Value,
                ScavAssets.IconOf(GameAssetPathsBetter.RoR2_Base_Engi.EngiBodyPlaceWalkerTurret_asset),
                true, true, InterruptPriority.PrioritySkill);

            // The family's second skill (ChaingunTurret.cs), created
            // before MakeFamily so its Def is in the list.
            ChaingunTurret.Create();

            Family = ScavAssets.MakeFamily("MegaScavSpecialFamily", new[] { Def, ChaingunTurret.Def });
        }

        // Server only: one random unit, set down on the ground at the
        // position, facing away from the owner, on the owner's team,
        // and counted in the owner's AlloySquad.
        public static void SpawnUnit(CharacterBody owner, Vector3 position)
        {
            // Clients get nothing, and so does an owner without a master, because the master is
            // needed for item copying and for the squad.
            if (!NetworkServer.active || !owner || !owner.master) return;
            // The int overload of Random.Range excludes its upper bound, so with nine prefabs the
            // index runs from 0 to 8.
            GameObject prefab = UnitMasters[Random.Range(0, UnitMasters.Length)];
            if (!prefab) return;

            // Casts down from 5 above the point over 30 units, so ground from 5 above to 25 below
            // the point is found, and the ally is lifted 0.5 off the hit. With no hit, for example
            // over a pit, the original point is kept.
            if (Physics.Raycast(position + Vector3.up * 5f, Vector3.down, out RaycastHit hit, 30f,
                    LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                position = hit.point + Vector3.up * 0.5f;

            // Only the horizontal direction from the owner to the spot is kept, so the ally faces
            // away from the owner. When the spot lies almost straight below the core (squared
            // length under 0.01), the owner's forward is used instead of a near-zero direction.
            Vector3 toward = position - owner.corePosition; toward.y = 0f;
            CharacterMaster ally = new MasterSummon
            {
                masterPrefab = prefab,
                position = position,
                rotation = Util.QuaternionSafeLookRotation(toward.sqrMagnitude > 0.01f ? toward : owner.transform.forward),
                summonerBodyObject = owner.gameObject,
                teamIndexOverride = owner.teamComponent.teamIndex,
                ignoreTeamMemberLimit = true
            }.Perform();
            // Perform can return null. In that case there are no items, no effect, no lifetime and
            // no squad entry.
            if (!ally) return;

            // Attach ignores a second call, so an ally can't be given the owner's items twice.
            InheritItems.Attach(ally, owner.master);
            ScavPlugin.Log.LogDebug("Rummaged out " + prefab.name + ".");
            // PopEffect stays null unless RummageMoves.LookUp has read it, and then no effect
            // plays.
            if (RummageMoves.PopEffect)
                EffectManager.SpawnEffect(RummageMoves.PopEffect,
                    new EffectData { origin = position, rotation = Quaternion.identity, scale = 2f }, true);

            // Zero or a negative value means no countdown, so the ally stays until it dies or is
            // pushed out by the squad cap.
            float lifetime = ScavPlugin.RummageAllyLifetime.Value;
            if (lifetime > 0f) ally.gameObject.AddComponent<AllyLifetime>().remaining = lifetime;

            // The squad lives on the owner's master and is created on the first spawn, so every
            // rummaged ally of that owner shares one count.
            AlloySquad squad = owner.master.GetComponent<AlloySquad>();
            if (!squad) squad = owner.master.gameObject.AddComponent<AlloySquad>();
            squad.Add(ally);
        }
    }

    // The Amalgamator's thruster detach effect, read once.
    internal static class RummageMoves
    {
        /// <summary>
        /// Set before the read, so LookUp runs at most once even when the read throws and PopEffect
        /// stays null.
        /// </summary>
        private static bool lookedUp;
        public static GameObject PopEffect;

        public static void LookUp()
        {
            if (lookedUp) return;
            lookedUp = true;
            try
            {
                var detachVfx = EntityStates.SolusAmalgamator.DetatchStateThruster.thrusterDetachVFX;
                // The field holds a component, and the effect spawned is that component's
                // GameObject; a null field leaves PopEffect null.
                PopEffect = detachVfx != null ? detachVfx.gameObject : null;
            }
            catch (System.Exception e)
            {
                ScavPlugin.Log.LogWarning("Couldn't read the Amalgamator's detach effect: " + e.Message);
            }
        }
    }

    // ------------------------------------------------------------
    // Countdown after which the unit is killed, on the server's
    // fixed clock.
    // ------------------------------------------------------------
    public class AllyLifetime : MonoBehaviour
    {
        /// <summary>
        /// Seconds left. SpawnUnit overwrites the 40 default with RummageAllyLifetime.
        /// </summary>
        public float remaining = 40f;
        void FixedUpdate()
        {
            if (!NetworkServer.active) return;
            // Counts down in fixed steps. For example, 40 seconds at a 0.02 step takes 2000
            // FixedUpdate calls.
            remaining -= Time.fixedDeltaTime;
            if (remaining > 0f) return;
            CharacterMaster master = GetComponent<CharacterMaster>();
            if (master) master.TrueKill();
            // Removing the component stops any further ticks, so TrueKill is called once even if
            // the master object lingers.
            Destroy(this);
        }
    }

    // ------------------------------------------------------------
    // Everything you summon takes a copy of YOUR items, hidden and
    // cleansable ones excepted, and the copy follows your inventory
    // as it changes.
    // ------------------------------------------------------------
    public class InheritItems : MonoBehaviour
    {
        /// <summary>
        /// Tracks how many of each item this component has given. Sync can then adjust by the
        /// difference and leave alone any items the ally carries on its own.
        /// </summary>
        private readonly Dictionary<ItemIndex, int> given = new Dictionary<ItemIndex, int>();
        /// <summary>
        /// Set by Attach right after AddComponent, which is before Start runs, so Start sees it.
        /// </summary>
        public CharacterMaster owner;
        private CharacterMaster self;
        private Inventory watched;
        /// <summary>
        /// Set while Sync is running, so a nested call that arrives through an inventory event
        /// returns at once.
        /// </summary>
        private bool syncing;

        public static void Attach(CharacterMaster ally, CharacterMaster owner)
        {
            if (!NetworkServer.active || !ally || !owner || ally.GetComponent<InheritItems>()) return;
            ally.gameObject.AddComponent<InheritItems>().owner = owner;
        }

        void Start()
        {
            self = GetComponent<CharacterMaster>();
            // If any of these is missing, no subscription is made and the ally never receives
            // items.
            if (!NetworkServer.active || !owner || !owner.inventory || !self || !self.inventory) return;
            watched = owner.inventory;
            // Every change to the owner's inventory reruns Sync. OnDestroy removes this handler
            // again.
            watched.onInventoryChanged += Sync;
            Sync();
        }

        void Sync()
        {
            if (syncing || !watched || !self || !self.inventory) return;
            syncing = true;
            try
            {
                // Walks the whole catalog each time, so an item the owner has lost entirely is
                // also taken back.
                foreach (ItemIndex index in ItemCatalog.allItems)
                {
                    ItemDef def = ItemCatalog.GetItemDef(index);
                    // Skipped items are never given and never entered in given.
                    if (!def || def.hidden || def.ContainsTag(ItemTag.Cleansable)) continue;
                    // had is 0 for an item never given. For example, if the owner holds 3 and had
                    // is 1, Sync gives 2 and records 3; if the owner then drops to 0, it removes 3
                    // and records 0.
                    int wanted = watched.GetItemCount(index), had;
                    given.TryGetValue(index, out had);
                    if (wanted > had) self.inventory.GiveItem(index, wanted - had);
                    else if (wanted < had) self.inventory.RemoveItem(index, had - wanted);
                    if (wanted != had) given[index] = wanted;
                }
            }
            finally { syncing = false; }
        }

        /// <summary>
        /// Without this, the owner's inventory would keep a handler pointing at this destroyed
        /// component.
        /// </summary>
        void OnDestroy()
        {
            if (watched) watched.onInventoryChanged -= Sync;
        }
    }

    // ------------------------------------------------------------
    // The cap: per owner, and it kills the oldest rather than
    // refusing the new one.
    // ------------------------------------------------------------
    public class AlloySquad : MonoBehaviour
    {
        /// <summary>
        /// Ordered oldest first: Add appends to the end and trims from the front.
        /// </summary>
        private readonly List<CharacterMaster> units = new List<CharacterMaster>();

        /// <summary>
        /// Read on every Add, so a changed RummageMaxAllies applies at the next spawn. It is
        /// virtual so that a subclass can supply its own limit.
        /// </summary>
        protected virtual int Max { get { return ScavPlugin.RummageMaxAllies.Value; } }

        public void Add(CharacterMaster unit)
        {
            // Dead ones out first.
            units.RemoveAll(u => !u || !u.GetBody() || !u.GetBody().healthComponent.alive);
            // Dead and destroyed masters are pruned before appending. They never count against the
            // cap, and the new unit is last in the list, so it is trimmed last.
            units.Add(unit);
            int max = Max;
            if (max <= 0) return; // 0/negative = no cap.
            // With a cap of 3 and four live units, index 0, the oldest, is removed and killed. If
            // the cap was lowered since the last Add, several can go in one call.
            while (units.Count > max)
            {
                CharacterMaster oldest = units[0];
                units.RemoveAt(0);
                // A master that is already destroyed is simply dropped, with no kill.
                if (oldest) oldest.TrueKill();
            }
        }
    }
}
