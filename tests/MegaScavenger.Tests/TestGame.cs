/*
 * Starts each test the loader's way: fresh game content, the plug-in loaded by the chainloader
 * with its config file in a new folder (optionally with values already saved there), then a stage
 * with the player's Scavenger. The plug-in is static, so tests run one at a time; the random
 * numbers start from the same seed in each.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using RoR2;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MegaScavenger.Tests
{
    internal static class TestGame
    {
        /// <summary>The config file of the last load.</summary>
        public static string ConfigFile { get; private set; }

        /// <summary>Warnings and errors the plug-in logged since the last load.</summary>
        public static readonly List<string> Problems = new List<string>();

        static TestGame()
        {
            BepInEx.Logging.ManualLogSource.Logged += (level, source, message) =>
            {
                if (level <= BepInEx.Logging.LogLevel.Warning)
                {
                    Problems.Add(message);
                }
            };
        }

        /// <summary>Builds the content and loads the plug-in; each saved line is "Section|Key|Value", written to the config file first.</summary>
        public static void Load(params string[] saved)
        {
            string folder = Path.Combine(Path.GetTempPath(), "scav-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Paths.ConfigPath = folder;
            ConfigFile = Path.Combine(folder, ScavPlugin.PluginGUID + ".cfg");
            File.WriteAllLines(ConfigFile, saved.Select(line => line.Split('|')).GroupBy(p => p[0])
                .SelectMany(section => new[] { "[" + section.Key + "]" }.Concat(section.Select(p => p[1] + " = " + p[2]))));
            UnityEngine.Networking.NetworkServer.active = true;
            UnityEngine.Random.InitState(1);
            GameContent.Build();
            Problems.Clear();
            Chainloader.LoadPlugins(typeof(ScavPlugin).Assembly);
        }

        /// <summary>Loads as Load does, then starts a stage with his body at the origin, its special variant picked, and runs one second.</summary>
        public static CharacterBody Start(int special = 0, params string[] saved)
        {
            Load(saved);
            HostGame.StartStage();
            CharacterBody player = HostGame.SpawnPlayer(SurvivorCatalog.allSurvivorDefs[0], special);
            World.Run(1f);
            return player;
        }

        /// <summary>Living bodies whose name starts with the given text.</summary>
        public static List<CharacterBody> Bodies(string name)
        {
            return World.Objects.Select(o => o.GetComponent<CharacterBody>()).Where(b => b && b.name.StartsWith(name) && b.healthComponent.alive).ToList();
        }
    }
}
