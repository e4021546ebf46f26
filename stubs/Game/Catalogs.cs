/*
 * Stand-in for the game's (RoR2) content catalogs, its language table and its event log. The
 * catalogs are filled by R2API's ContentAddition; the language by LanguageAPI. The event log holds
 * what a player would see or hear, one line each with the game time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace RoR2
{
    public static class BodyCatalog
    {
        public static readonly List<GameObject> bodyPrefabs = new List<GameObject>();

        public static GameObject FindBodyPrefab(string bodyName)
        {
            return bodyPrefabs.FirstOrDefault(b => b && b.name == bodyName);
        }
    }

    public static class MasterCatalog
    {
        public static readonly List<GameObject> masterPrefabs = new List<GameObject>();
    }

    public static class SurvivorCatalog
    {
        public static readonly List<SurvivorDef> allSurvivorDefs = new List<SurvivorDef>();
    }

    public static class BuffCatalog
    {
        public static readonly List<BuffDef> buffDefs = new List<BuffDef>();
    }

    public static class ProjectileCatalog
    {
        public static readonly List<GameObject> projectilePrefabs = new List<GameObject>();
    }

    public static class SkillCatalog
    {
        public static readonly List<Skills.SkillDef> allSkillDefs = new List<Skills.SkillDef>();
        public static readonly List<Skills.SkillFamily> allSkillFamilies = new List<Skills.SkillFamily>();
    }

    /// <summary>The game's display strings by token.</summary>
    public static class Language
    {
        private static readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        public static void SetString(string token, string value)
        {
            strings[token] = value;
        }

        /// <summary>The string for a token, or the token itself when it has none, as the game shows it.</summary>
        public static string GetString(string token)
        {
            return token != null && strings.TryGetValue(token, out string value) ? value : token;
        }

        public static void Clear()
        {
            strings.Clear();
        }

        public static bool HasToken(string token)
        {
            return token != null && strings.ContainsKey(token);
        }
    }

    /// <summary>What a player would see or hear, one line each with the game time.</summary>
    public static class EventLog
    {
        public static readonly List<string> Lines = new List<string>();

        /// <summary>Raised with each line as it is added, so a host can print it.</summary>
        public static event Action<string> LineAdded;

        public static void Add(string what)
        {
            string line = string.Format(CultureInfo.InvariantCulture, "[game {0,6:0.00}s] {1}", Time.time, what);
            Lines.Add(line);
            LineAdded?.Invoke(line);
        }

        /// <summary>The lines that contain the given text.</summary>
        public static List<string> With(string text)
        {
            return Lines.Where(l => l.Contains(text)).ToList();
        }

        public static void Clear()
        {
            Lines.Clear();
        }
    }
}
