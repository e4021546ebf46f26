/*
 * The example: does the loader's and the game's part for the plug-in, and no more. It loads the
 * plug-in as BepInEx would, with its config file under BepInEx/config in the working folder,
 * prints the survivor as the lobby shows it, then starts a stage with the player's Scavenger and
 * runs the commands given, printing the plug-in's log and the game's event log.
 *
 *   dotnet run --project examples/Host -- [--special N] [COMMAND ...]
 *   aim X Y Z | walk X Z | press primary|secondary|utility|special [SECONDS] | wait SECONDS
 *   enemy X Y Z | give ITEM COUNT | repair X Y Z | reboot X Y Z
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using RoR2;
using RoR2.Skills;
using UnityEngine;

internal static class Program
{
    private static readonly string[] Slots = { "primary", "secondary", "utility", "special" };

    private static int Main(string[] args)
    {
        // 1. Loader: the game's content, then the plug-in, whose Awake binds its config.
        Paths.ConfigPath = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
        GameContent.Build();
        EventLog.LineAdded += Console.WriteLine;
        Chainloader.LoadPlugins(typeof(MegaScavenger.ScavPlugin).Assembly);

        // 2. Lobby: the survivor as the character select screen shows it.
        SurvivorDef survivor = SurvivorCatalog.allSurvivorDefs.FirstOrDefault();
        if (!survivor)
        {
            Console.WriteLine("No survivor was registered.");
            return 1;
        }
        PrintLobby(survivor);

        // 3. Game: the stage, the player with his loadout, then the commands in order.
        int index = 0;
        int special = 0;
        if (args.Length > 1 && args[0] == "--special")
        {
            special = int.Parse(args[1], CultureInfo.InvariantCulture);
            index = 2;
        }
        HostGame.StartStage();
        CharacterBody player = HostGame.SpawnPlayer(survivor, special);
        CameraTargetParams camera = player.GetComponent<CameraTargetParams>();
        CapsuleCollider capsule = player.GetComponent<CapsuleCollider>();
        Console.WriteLine(string.Format(CultureInfo.InvariantCulture,
            "Spawned {0}: health {1}, regen {2}, armor {3}, damage {4}, move speed {5}, capsule height {6:0.00}, camera distance {7:0.00}, pivot height {8:0.00}; special: {9}",
            player.GetDisplayName(), player.maxHealth, player.regen, player.armor, player.damage, player.moveSpeed, capsule ? capsule.height : 0f,
            -camera.cameraParams.data.idealLocalCameraPos.value.z, camera.cameraParams.data.pivotVerticalOffset.value,
            Language.GetString(player.skillLocator.special.skillDef.skillNameToken)));
        World.Run(1f);
        while (index < args.Length)
        {
            string command = args[index++];
            switch (command)
            {
                case "aim":
                    HostGame.Aim(ReadPoint(args, ref index));
                    break;
                case "walk":
                    float x = float.Parse(args[index++], CultureInfo.InvariantCulture);
                    HostGame.Walk(x, float.Parse(args[index++], CultureInfo.InvariantCulture));
                    break;
                case "press":
                    int slot = Array.IndexOf(Slots, args[index++]) + 1;
                    float seconds = index < args.Length && float.TryParse(args[index], NumberStyles.Float, CultureInfo.InvariantCulture, out float held) ? held : 0f;
                    if (seconds > 0f)
                    {
                        index++;
                    }
                    HostGame.Press(slot, seconds);
                    break;
                case "wait":
                    World.Run(float.Parse(args[index++], CultureInfo.InvariantCulture));
                    break;
                case "enemy":
                    HostGame.SpawnEnemy(ReadPoint(args, ref index));
                    break;
                case "give":
                    string item = args[index++];
                    if (!HostGame.Give(item, int.Parse(args[index++], CultureInfo.InvariantCulture)))
                    {
                        Console.WriteLine("No item named " + item + ".");
                    }
                    break;
                case "repair":
                case "reboot":
                    GameObject drone = HostGame.PlaceBrokenDrone(ReadPoint(args, ref index), command == "reboot");
                    player.GetComponent<Interactor>().AttemptInteraction(drone);
                    World.Run(0.04f);
                    for (int i = 0; i < 1500 && HostGame.Busy; i++)
                    {
                        World.Step();
                    }
                    break;
                default:
                    Console.WriteLine("Unknown command: " + command);
                    return 2;
            }
        }
        return 0;
    }

    private static Vector3 ReadPoint(string[] args, ref int index)
    {
        float x = float.Parse(args[index++], CultureInfo.InvariantCulture);
        float y = float.Parse(args[index++], CultureInfo.InvariantCulture);
        float z = float.Parse(args[index++], CultureInfo.InvariantCulture);
        return new Vector3(x, y, z);
    }

    private static void PrintLobby(SurvivorDef survivor)
    {
        CharacterBody body = survivor.bodyPrefab.GetComponent<CharacterBody>();
        SkillLocator skills = survivor.bodyPrefab.GetComponent<SkillLocator>();
        Console.WriteLine();
        Console.WriteLine("== " + Language.GetString(survivor.displayNameToken) + ", " + Language.GetString(body.subtitleNameToken));
        Console.WriteLine(Language.GetString(survivor.descriptionToken));
        Console.WriteLine("Passive: " + Language.GetString(skills.passiveSkill.skillNameToken) + ": " + Language.GetString(skills.passiveSkill.skillDescriptionToken));
        GenericSkill[] slots = { skills.primary, skills.secondary, skills.utility, skills.special };
        for (int i = 0; i < slots.Length; i++)
        {
            SkillFamily family = slots[i].skillFamily;
            for (int v = 0; v < family.variants.Length; v++)
            {
                SkillDef def = family.variants[v].skillDef;
                Console.WriteLine($"{Slots[i]} {v}: {Language.GetString(def.skillNameToken)}: {Language.GetString(def.skillDescriptionToken)}");
            }
        }
        Console.WriteLine();
    }
}
