/*
 * Stand-in for the game's (RoR2) run, as the host and the tests drive it: a stage with flat
 * ground, the player's master and body from a survivor with the loadout's special, enemies,
 * the aim and the four skill keys, items, and broken machines to use. Each call steps the world
 * only as far as it says.
 */
using System.Linq;
using RoR2.Projectile;
using UnityEngine;

namespace RoR2
{
    public static class HostGame
    {
        public static CharacterBody Player { get; private set; }

        /// <summary>Clears the scene and the event log and lays flat ground at height 0.</summary>
        public static void StartStage()
        {
            World.Reset();
            EventLog.Clear();
            EffectManager.Shown.Clear();
            Util.Played.Clear();
            Player = null;
            GameObject ground = new GameObject("Ground") { layer = LayerIndex.world.intVal };
            BoxCollider box = ground.AddComponent<BoxCollider>();
            box.size = new Vector3(1000f, 2f, 1000f);
            box.center = new Vector3(0f, -1f, 0f);
        }

        /// <summary>The player's master on the player team, and the survivor's body with its feet at the origin; specialVariant picks the special's variant, as the lobby does.</summary>
        public static CharacterBody SpawnPlayer(SurvivorDef survivor, int specialVariant = 0)
        {
            GameObject masterObject = new GameObject("PlayerMaster");
            CharacterMaster master = masterObject.AddComponent<CharacterMaster>();
            masterObject.AddComponent<Inventory>();
            master.bodyPrefab = survivor.bodyPrefab;
            master.teamIndex = TeamIndex.Player;
            Player = master.SpawnBody(Vector3.zero, Quaternion.identity);
            if (Player.skillLocator && Player.skillLocator.special)
            {
                Player.skillLocator.special.variantIndex = specialVariant;
            }
            return Player;
        }

        /// <summary>A monster of the enemy team with its feet at the point, facing the origin.</summary>
        public static CharacterBody SpawnEnemy(Vector3 feet)
        {
            GameObject masterObject = Object.Instantiate(GameContent.EnemyMaster);
            masterObject.name = GameContent.EnemyMaster.name;
            CharacterMaster master = masterObject.GetComponent<CharacterMaster>();
            master.teamIndex = TeamIndex.Monster;
            CharacterBody enemy = master.SpawnBody(feet, Quaternion.identity);
            EventLog.Add($"{enemy.name} stands at {feet}");
            return enemy;
        }

        /// <summary>The camera aims at the point: the aim runs from the player's core to it.</summary>
        public static void Aim(Vector3 point)
        {
            Player.inputBank.aimDirection = (point - Player.corePosition).normalized;
        }

        /// <summary>The move keys: the player walks along the direction on the ground; (0, 0) stops him.</summary>
        public static void Walk(float x, float z)
        {
            Player.characterMotor.moveDirection = new Vector3(x, 0f, z).normalized;
        }

        /// <summary>Holds or lets go of a skill key: 1 primary, 2 secondary, 3 utility, 4 special.</summary>
        public static void SetKey(int slot, bool down)
        {
            InputBankTest input = Player.inputBank;
            switch (slot)
            {
                case 1:
                    input.skill1.down = down;
                    break;
                case 2:
                    input.skill2.down = down;
                    break;
                case 3:
                    input.skill3.down = down;
                    break;
                default:
                    input.skill4.down = down;
                    break;
            }
        }

        /// <summary>True while a skill state runs or a thrown projectile is still flying.</summary>
        public static bool Busy
        {
            get
            {
                EntityStateMachine body = Player ? EntityStateMachine.FindByCustomName(Player.gameObject, "Body") : null;
                EntityStateMachine weapon = Player ? EntityStateMachine.FindByCustomName(Player.gameObject, "Weapon") : null;
                bool acting = (body && !(body.state is EntityStates.GenericCharacterMain)) || (weapon && !(weapon.state is EntityStates.Idle));
                bool flying = World.Objects.Any(o => o.GetComponent<ProjectileController>() && o.GetComponent<Rigidbody>() && !o.GetComponent<Rigidbody>().isKinematic);
                return acting || flying;
            }
        }

        /// <summary>Holds the key for the seconds, lets go, then steps until the skill is done and what it threw has landed (30 s at most).</summary>
        public static void Press(int slot, float seconds)
        {
            SetKey(slot, true);
            World.Run(Mathf.Max(World.StepLength, seconds));
            SetKey(slot, false);
            for (int i = 0; i < 1500 && (Busy || i < 2); i++)
            {
                World.Step();
            }
        }

        /// <summary>Gives the player items; false when there is no such item.</summary>
        public static bool Give(string itemName, int count)
        {
            ItemIndex index = ItemCatalog.FindItemIndex(itemName);
            if (index == ItemIndex.None)
            {
                return false;
            }
            Player.master.inventory.GiveItem(index, count);
            return true;
        }

        /// <summary>A broken drone at the point: one that opens to its master, or one that reboots; it costs 40.</summary>
        public static GameObject PlaceBrokenDrone(Vector3 at, bool reboots)
        {
            GameObject drone = new GameObject(reboots ? "BrokenDroneRepair" : "BrokenDrone1");
            drone.transform.position = at;
            drone.AddComponent<PurchaseInteraction>().cost = 40;
            if (reboots)
            {
                drone.AddComponent<DronePurchaseRepair>().masterPrefab = GameContent.Drone1Master;
            }
            else
            {
                drone.AddComponent<SummonMasterBehavior>().masterPrefab = GameContent.Drone1Master;
            }
            return drone;
        }
    }
}
