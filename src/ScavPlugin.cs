/*
 * Entry point of the BepInEx plugin. Awake binds every config entry first, then loads assets,
 * creates the passive and each skill, builds the body and adds the language strings, in that
 * order. The config entries are static fields, so the skill classes read their values directly
 * while they are created. BepInEx will not load the plugin unless the listed R2API modules are
 * present.
 */
using System;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using R2API;
using RoR2;
using UnityEngine;

namespace MegaScavenger
{
    // Scavenger as a playable survivor.
    [BepInDependency("com.bepis.r2api.content_management", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.language", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.prefab", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.recalculatestats", BepInDependency.DependencyFlags.HardDependency)]
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    public class ScavPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// BepInEx identifies the plugin by this id and names its config file after it, so changing
        /// it gives players a new, default config.
        /// </summary>
        public const string PluginGUID = "Mega.Scavenger";
        public const string PluginName = "Scavenger";
        public const string PluginVersion = "1.0.0";

        /// <summary>
        /// Assigned at the start of Awake. Before that it is null, so nothing may log until Awake
        /// has run.
        /// </summary>
        internal static BepInEx.Logging.ManualLogSource Log;

        // Config. Stats use the same at-level-1 and per-level-growth shape as
        // the vanilla survivors'.
        internal static ConfigEntry<float> MaxHealth, Regen, Armor, Damage,
            MoveSpeed, Acceleration, JumpPower, SprintMultiplier, InteractionRange,
            Size, LobbyScale, LobbyOffset, CameraDistance, CameraHeight,
            AttackMoveSpeed, AnimationSpeed;

        /// <summary>
        /// Read by the Tinkerer passive.
        /// </summary>
        internal static ConfigEntry<bool> FreeRepairs;
        internal static ConfigEntry<bool> StartingDronesEnabled;

        // Primary: Icicle Cannon.
        internal static ConfigEntry<float> IcicleDamage, IcicleWindup, IcicleRecovery,
            IcicleFreeToMove,
            IcicleSpread, IcicleSpeed, IcicleSize, IcicleHitboxSize, IcicleBlastRadius,
            IcicleGravity, IcicleMaxFlightTime;
        /// <summary>
        /// Number of projectiles per shot. It is an integer entry, unlike the float entries above
        /// it.
        /// </summary>
        internal static ConfigEntry<int> IcicleCount;
        internal static ConfigEntry<bool> IcicleScavChargeSound;

        // Secondary: Handful of Mines.
        internal static ConfigEntry<float> MinesCooldown, MinesDamage, MinesShockTime, MinesSpread,
            MinesMinSpeed, MinesMaxSpeed, MinesUpwardAngle, MinesDuration,
            MinesWindup, MinesHeldSize,
            MinesReleasePoint;
        /// <summary>
        /// Number of mines per throw.
        /// </summary>
        internal static ConfigEntry<int> MinesCount;
        /// <summary>
        /// A cap on mines out at once. Per its description, 0 means no limit.
        /// </summary>
        internal static ConfigEntry<int> MinesMax;
        // Which Engineer skin's spider mine look the mine takes.
        internal static ConfigEntry<string> MinesSkin;

        // Utility: Wormhole Slug (a lobbed lightning orb; where it lands he
        // teleports there, with a lightning strike, and he crackles with
        // lightning for a few seconds after).
        internal static ConfigEntry<float> WormholeCooldown, WormholeDamage, WormholeSpeed,
            WormholeRange, WormholeElectrifiedTime, WormholeSize;
        // Whether the orb zaps nearby enemies while it flies, as the Nano-Bomb does.
        internal static ConfigEntry<bool> WormholeZaps;

        // Special: Alloy Rummage
        internal static ConfigEntry<float> RummageCooldown, RummageSitTime, RummageTime, RummageStandTime,
            RummageSpawnDistance, RummageAllyLifetime;
        /// <summary>
        /// Units per use and a cap on units alive at once. Per its description, 0 means no limit.
        /// </summary>
        internal static ConfigEntry<int> RummageCount, RummageMaxAllies;

        // Alt special: Chaingun Turret.
        internal static ConfigEntry<float> TurretCooldown, TurretHealth, TurretSize, TurretRange, TurretAimPitch,
            TurretFireRate, TurretCrateDamage, TurretCrateRadius, TurretCrateSpeed, TurretCrateMaxFlightTime,
            TurretCrateSize;
        /// <summary>
        /// A cap on turrets out at once. Per its description, 0 means no limit.
        /// </summary>
        internal static ConfigEntry<int> TurretMax;
        internal static ConfigEntry<bool> TurretGreen;

        /// <summary>
        /// BindConfig has to run before the Create calls, because they read entry values such as
        /// WormholeSpeed, WormholeZaps, WormholeSize and WormholeCooldown. Each skill's Create runs
        /// before ScavBody.Build.
        /// </summary>
        public void Awake()
        {
            // Logger is the log source BepInEx gives this plugin. Keeping it in a static field
            // lets static classes such as WormholeSlug write warnings.
            Log = Logger;
            BindConfig();

            ScavAssets.Load();
            ScavPassive.Create();
            IcicleCannon.Create();
            HandfulOfMines.Create();
            WormholeSlug.Create();
            AlloyRummage.Create();
            ScavBody.Build();
            ScavLanguage.Add();
        }

        /// <summary>
        /// Config.Bind creates each entry with its default, or reads the value already saved in the
        /// config file, and a saved value wins over the default. The section and key strings
        /// identify an entry, so renaming one resets players' values to the default.
        /// </summary>
        private void BindConfig()
        {
            // Per its description, health grows by 30% of this each level. The default of 300 adds
            // 90 per level, giving 390 at level 2.
            MaxHealth = Config.Bind("Stats", "Max Health", 300f, "Health at level 1. Grows 30% of this per level. (Commando: 110, Loader: 160.)");
            Regen = Config.Bind("Stats", "Health Regen", 1.5f, "Health regenerated per second at level 1. Grows 20% of this per level. (Most survivors: 1.)");
            // With the game's armor formula, 20 armor scales damage taken by 100/120, a cut of
            // about 16.7%, which matches the description.
            Armor = Config.Bind("Stats", "Armor", 20f, "Flat armor. 20 armor = about 17% less damage taken. (Most survivors: 0.)");
            // Per its description, damage grows by 20% of this each level. 12 adds 2.4 per level,
            // giving 14.4 at level 2.
            Damage = Config.Bind("Stats", "Damage", 12f, "Base damage at level 1. Grows 20% of this per level. (All vanilla survivors: 12.)");
            MoveSpeed = Config.Bind("Stats", "Move Speed", 6f, "Walking speed. (All vanilla survivors: 7.)");
            Acceleration = Config.Bind("Stats", "Acceleration", 30f, "How quickly he speeds up and slows down. Lower feels heavier. (Most survivors: 80.)");
            JumpPower = Config.Bind("Stats", "Jump Power", 15f, "Jump strength. (Most survivors: 15.)");
            SprintMultiplier = Config.Bind("Stats", "Sprint Multiplier", 1.45f, "Sprinting speed compared to walking. (Most survivors: 1.45.)");
            // The description measures range from his center, so the value is larger than the
            // usual 3 to reach past his own size.
            InteractionRange = Config.Bind("Stats", "Interaction Range", 10f, "How far away he can open chests and use shrines, measured from his center. (Most survivors: 3.)");
            // 1 means the monster's full size.
            Size = Config.Bind("Stats", "Size", 0.75f, "His size compared to the Scavenger monster (1 = full monster size, which is huge).");
            LobbyScale = Config.Bind("Stats", "Lobby Model Size", 0.25f, "Size of his model on the character select screen, compared to the monster.");
            LobbyOffset = Config.Bind("Stats", "Lobby Model Push Back", 1.5f, "How many meters his character select model is pushed back, away from the camera.");
            // A multiplier on animation speed. 1.3 plays the animations 30% faster.
            AnimationSpeed = Config.Bind("Stats", "Attack Animation Speed", 1.3f, "How fast all his skill animations play, compared to the monster's own (1 = the monster's timing, 1.3 = 30% faster).");

            // A fraction of normal walking speed while a skill plays. 0 plants him in place.
            AttackMoveSpeed = Config.Bind("Stats", "Move Speed While Attacking", 0f, "Walking speed while a skill plays, compared to normal (0 = he plants his feet, 1 = full speed). His attack animations don't move his legs, so above 0 he slides.");
            // For distance and height, 0 means the value is worked out from his size rather than
            // used as a literal 0.
            CameraDistance = Config.Bind("Camera", "Distance", 0f, "How far behind him the camera sits. 0 = picked from his size. (Most survivors: 10.)");
            CameraHeight = Config.Bind("Camera", "Height", 0f, "How far above his center the camera aims. 0 = picked from his size.");

            // A percentage of his damage. At level 1, 700% of 12 is 84 per blast.
            IcicleDamage = Config.Bind("Primary: Icicle Cannon", "Damage", 700f, "Damage of each blast's explosion, in % of his damage.");
            IcicleSpeed = Config.Bind("Primary: Icicle Cannon", "Projectile Speed", 30f, "Sideways flight speed of the blast; it arcs up and falls onto what you aim at. (The Alloy Worship Unit's own: 90.)");
            IcicleSize = Config.Bind("Primary: Icicle Cannon", "Projectile Size", 6f, "How much bigger the blast looks than the Alloy Worship Unit's.");
            IcicleHitboxSize = Config.Bind("Primary: Icicle Cannon", "Hitbox Size", 1.5f, "How much bigger the blast's hitbox is than the Alloy Worship Unit's (kept small so it doesn't clip the ground in front of him).");
            // 1 means normal gravity and 0 means a straight flight.
            IcicleGravity = Config.Bind("Primary: Icicle Cannon", "Gravity", 1f, "How strongly the blast falls (1 = normal gravity, 0 = flies straight).");
            IcicleMaxFlightTime = Config.Bind("Primary: Icicle Cannon", "Max Flight Time", 2.5f, "Longest time a blast spends in the air when aiming far away, in seconds (longer = higher arcs).");
            IcicleBlastRadius = Config.Bind("Primary: Icicle Cannon", "Explosion Radius", 10f, "Radius of the explosion when the blast hits something, in meters.");
            // Per its description, the fan width below applies only when this is above 1.
            IcicleCount = Config.Bind("Primary: Icicle Cannon", "Shots", 1, "How many eye blasts he fires at once (the Alloy Worship Unit fires a fan of several).");
            IcicleSpread = Config.Bind("Primary: Icicle Cannon", "Fan Width", 20f, "How wide the fan is when firing more than one, in degrees.");
            // For wind-up and recovery, 0 means the monster's own timing, not an instant action.
            IcicleWindup = Config.Bind("Primary: Icicle Cannon", "Wind-up", 0f, "Seconds he charges the cannon before firing (before attack speed). 0 = the monster's own timing (about 2.3s).");
            IcicleRecovery = Config.Bind("Primary: Icicle Cannon", "Recovery", 0f, "Seconds after firing before he can act again (before attack speed). 0 = the monster's own timing.");
            // A fraction from 0 to 1 through the kick-back animation.
            IcicleFreeToMove = Config.Bind("Primary: Icicle Cannon", "Free To Move At", 0.45f, "How far into the cannon's kick-back animation he can move and act again (0 = right after firing, 1 = when the animation ends). The animation keeps playing unless he walks.");
            IcicleScavChargeSound = Config.Bind("Primary: Icicle Cannon", "Scavenger Charge Sound", true, "Whether the monster's own cannon charge-up sound plays under the Alloy Worship Unit's.");

            // Both passive switches default to on.
            FreeRepairs = Config.Bind("Passive: Tinkerer", "Free Repairs", true, "Whether he repairs broken drones and turrets for free, by sitting down and rummaging through his pack.");
            StartingDronesEnabled = Config.Bind("Passive: Tinkerer", "Starting Drones", true, "Whether he starts the run with a Gunner Drone and a Healing Drone.");

            MinesCooldown = Config.Bind("Secondary: Handful of Mines", "Cooldown", 10f, "Seconds between uses.");
            MinesCount = Config.Bind("Secondary: Handful of Mines", "Mine Count", 5, "How many mines he throws.");
            // At level 1, 100% of 12 is 12 damage per mine.
            MinesDamage = Config.Bind("Secondary: Handful of Mines", "Mine Damage", 100f, "Damage of each spider mine, in % of his damage. They also shock enemies, stunning them for a few seconds.");
            MinesShockTime = Config.Bind("Secondary: Handful of Mines", "Shock Time", 4f, "Seconds a spider mine leaves enemies shocked (stunned).");
            MinesSpread = Config.Bind("Secondary: Handful of Mines", "Spread", 25f, "How widely the mines scatter, in degrees.");
            // Per the descriptions, each mine's throw speed falls between the min and the max, so
            // the min should stay at or below the max.
            MinesMinSpeed = Config.Bind("Secondary: Handful of Mines", "Min Throw Speed", 12f, "Slowest throw speed of a mine.");
            MinesMaxSpeed = Config.Bind("Secondary: Handful of Mines", "Max Throw Speed", 35f, "Fastest throw speed of a mine.");
            MinesUpwardAngle = Config.Bind("Secondary: Handful of Mines", "Throw Upward Angle", 20f, "How many degrees above your aim the mines are thrown.");
            MinesWindup = Config.Bind("Secondary: Handful of Mines", "Wind-up", 0f, "Seconds he winds up before the throw (before attack speed). 0 = the monster's own timing.");
            // Per its description, 0 here means the monster's sack throw timing.
            MinesDuration = Config.Bind("Secondary: Handful of Mines", "Throw Duration", 1.12f, "Seconds the throw takes (before attack speed). 0 = the monster's own sack throw timing.");
            // A fraction from 0 to 1 through the throw animation.
            MinesReleasePoint = Config.Bind("Secondary: Handful of Mines", "Release Point", 0.2f, "How far into the throw animation the mines come out (0 = at the start, 1 = at the end).");
            MinesHeldSize = Config.Bind("Secondary: Handful of Mines", "Held Mine Size", 4f, "How big the mine in his hand is during the wind-up, compared to a thrown one.");
            // A string entry. Its description lists the skin names it accepts.
            MinesSkin = Config.Bind("Secondary: Handful of Mines", "Mine Skin", "Alt",
                "Which Engineer skin's spider mine look to use: Alt (EOD Tech, green), Default, AltColossus, AltHallow, AltVulture, or Green (the greenest one, picked automatically).");
            MinesMax = Config.Bind("Secondary: Handful of Mines", "Max Mines", 15,
                "Most of his mines out at once. The oldest disappears when a new one goes past this. 0 = no limit.");

            // WormholeSlug.Create reads this once when it builds the skill definition.
            WormholeCooldown = Config.Bind("Utility: Wormhole Slug", "Cooldown", 12f, "Seconds between uses.");
            // At level 1, 200% of 12 is 24.
            WormholeDamage = Config.Bind("Utility: Wormhole Slug", "Damage", 200f, "Damage of the slug's blast, in % of his damage.");
            // Set as the projectile's forward speed at launch. Gravity then bends the path.
            WormholeSpeed = Config.Bind("Utility: Wormhole Slug", "Speed", 70f, "Launch speed of the slug (it falls with gravity).");
            WormholeRange = Config.Bind("Utility: Wormhole Slug", "Aim Range", 70f, "Furthest point you can aim at, in meters.");
            // Create floors this at 0.1 and grows the hitbox only by its square root. The default
            // of 2 gives about 1.41 times the radius.
            WormholeSize = Config.Bind("Utility: Wormhole Slug", "Orb Size", 2f, "How much bigger the lightning orb looks than the Overloading Worm's.");
            // Length of the hidden buff added after the teleport. 0 or less adds no buff.
            WormholeElectrifiedTime = Config.Bind("Utility: Wormhole Slug", "Electrified Time", 3f, "Seconds he crackles with electricity after teleporting.");
            // Off by default, in which case Create removes the Nano-Bomb's in-flight beam
            // controllers from the orb.
            WormholeZaps = Config.Bind("Utility: Wormhole Slug", "Zaps In Flight", false, "Whether the slug zaps nearby enemies while flying, like Artificer's Nano-Bomb.");

            RummageCooldown = Config.Bind("Special: Alloy Rummage", "Cooldown", 30f, "Seconds between uses.");
            // Units pulled out per use.
            RummageCount = Config.Bind("Special: Alloy Rummage", "Units", 1, "How many Severed units he pulls out of his pack each time.");
            RummageSitTime = Config.Bind("Special: Alloy Rummage", "Sit Down Time", 0f, "Seconds to sit down (before attack speed). 0 = the monster's own timing.");
            RummageTime = Config.Bind("Special: Alloy Rummage", "Rummage Time", 0f, "Seconds spent rummaging (before attack speed). 0 = the monster's own timing.");
            RummageStandTime = Config.Bind("Special: Alloy Rummage", "Stand Up Time", 0f, "Seconds to stand back up (before attack speed). 0 = the monster's own timing.");
            RummageSpawnDistance = Config.Bind("Special: Alloy Rummage", "Spawn Distance", 6f, "How far in front of him the units land, in meters (on top of his own size).");
            // 0 means the units last until killed.
            RummageAllyLifetime = Config.Bind("Special: Alloy Rummage", "Unit Lifetime", 0f, "Seconds before each unit breaks down. 0 = they last until killed.");
            RummageMaxAllies = Config.Bind("Special: Alloy Rummage", "Max Units", 4, "Most units alive at once. The oldest breaks down when a new one comes out past this. 0 = no limit.");

            // These entries set up the alternate special, which sits in its own config section.
            TurretCooldown = Config.Bind("Special (alternate): Chaingun Turret", "Cooldown", 30f, "Seconds between uses.");
            TurretCrateDamage = Config.Bind("Special (alternate): Chaingun Turret", "Crate Damage", 800f, "Damage of the crate's impact, in % of his damage.");
            TurretCrateRadius = Config.Bind("Special (alternate): Chaingun Turret", "Crate Impact Radius", 8f, "Radius of the crate's impact, in meters.");
            TurretRange = Config.Bind("Special (alternate): Chaingun Turret", "Range", 60f, "Furthest away he can call the crate down, in meters.");
            // A lower sideways speed makes a longer, higher arc, and the max flight time below
            // caps that arc.
            TurretCrateSpeed = Config.Bind("Special (alternate): Chaingun Turret", "Crate Speed", 15f, "Sideways speed of the lobbed crate; slower means a higher, longer arc.");
            TurretCrateMaxFlightTime = Config.Bind("Special (alternate): Chaingun Turret", "Crate Max Flight Time", 4f, "Longest time the crate spends in the air, in seconds.");
            TurretCrateSize = Config.Bind("Special (alternate): Chaingun Turret", "Crate Size", 1.5f, "Size of the crate compared to MUL-T's.");
            TurretAimPitch = Config.Bind("Special (alternate): Chaingun Turret", "Cannon Aim Angle", 60f, "How many degrees above level he points his cannon when lobbing the crate.");
            // A multiplier on the fire rate. 0.7 makes it 30% slower.
            TurretFireRate = Config.Bind("Special (alternate): Chaingun Turret", "Turret Fire Rate", 0.7f, "The Chaingun Turret's rate of fire compared to a normal Gunner Turret (0.7 = 30% slower).");
            TurretHealth = Config.Bind("Special (alternate): Chaingun Turret", "Turret Health", 1.25f, "The Chaingun Turret's health compared to a normal Gunner Turret.");
            TurretSize = Config.Bind("Special (alternate): Chaingun Turret", "Turret Size", 1.5f, "The Chaingun Turret's size compared to a normal Gunner Turret.");
            TurretMax = Config.Bind("Special (alternate): Chaingun Turret", "Max Turrets", 4, "Most Chaingun Turrets out at once. The oldest breaks down when a new one lands past this. 0 = no limit.");
            // On by default.
            TurretGreen = Config.Bind("Special (alternate): Chaingun Turret", "Military Green", true, "Whether the Chaingun Turrets are painted military green.");
        }
    }
}
