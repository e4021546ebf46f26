/*
 * Small working replacement for R2API, the modding library: PrefabAPI (prefab copies, registered
 * with the network), ContentAddition (adds bodies, masters, projectiles, survivors, buffs, skills
 * and entity states to the game's catalogs) and LanguageAPI (adds display strings).
 */
using System;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace R2API
{
    /// <summary>Makes prefab copies of game objects.</summary>
    public static class PrefabAPI
    {
        /// <summary>
        /// A prefab copy of the object, named nameToSet; it gets no lifecycle calls. With
        /// registerNetwork it gets a NetworkIdentity (if it has none) and is registered with the
        /// network's prefab list.
        /// </summary>
        public static GameObject InstantiateClone(GameObject g, string nameToSet, bool registerNetwork = true)
        {
            if (!g)
            {
                throw new ArgumentNullException(nameof(g));
            }
            GameObject copy = World.ClonePrefab(g);
            copy.name = nameToSet;
            if (registerNetwork)
            {
                if (!copy.GetComponent<NetworkIdentity>())
                {
                    copy.AddComponent<NetworkIdentity>();
                }
                ClientScene.RegisterPrefab(copy);
            }
            return copy;
        }
    }

    /// <summary>Adds content to the game's catalogs. Each Add returns true when it added, false when already there or null.</summary>
    public static class ContentAddition
    {
        public static bool AddBody(GameObject bodyPrefab)
        {
            return AddTo(BodyCatalog.bodyPrefabs, bodyPrefab);
        }

        public static bool AddMaster(GameObject masterPrefab)
        {
            return AddTo(MasterCatalog.masterPrefabs, masterPrefab);
        }

        public static bool AddProjectile(GameObject projectilePrefab)
        {
            return AddTo(ProjectileCatalog.projectilePrefabs, projectilePrefab);
        }

        public static bool AddSurvivorDef(SurvivorDef survivorDef)
        {
            return AddTo(SurvivorCatalog.allSurvivorDefs, survivorDef);
        }

        public static bool AddBuffDef(BuffDef buffDef)
        {
            return AddTo(BuffCatalog.buffDefs, buffDef);
        }

        public static bool AddSkillDef(SkillDef skillDef)
        {
            return AddTo(SkillCatalog.allSkillDefs, skillDef);
        }

        public static bool AddSkillFamily(SkillFamily skillFamily)
        {
            return AddTo(SkillCatalog.allSkillFamilies, skillFamily);
        }

        /// <summary>
        /// Registers an entity state type. wasAdded is true only when the type derives from
        /// EntityState, is not abstract and was not registered before. Returns the serializable
        /// form of the type, or default when it is not a usable state type.
        /// </summary>
        public static EntityStates.SerializableEntityStateType AddEntityState(Type entityStateType, out bool wasAdded)
        {
            wasAdded = false;
            if (entityStateType == null || entityStateType.IsAbstract || !typeof(EntityStates.EntityState).IsAssignableFrom(entityStateType))
            {
                return default;
            }
            if (!EntityStateCatalog.stateTypes.Contains(entityStateType))
            {
                EntityStateCatalog.stateTypes.Add(entityStateType);
                wasAdded = true;
            }
            return new EntityStates.SerializableEntityStateType(entityStateType);
        }

        /// <summary>As AddEntityState(typeof(T), out wasAdded).</summary>
        public static EntityStates.SerializableEntityStateType AddEntityState<T>(out bool wasAdded) where T : EntityStates.EntityState
        {
            return AddEntityState(typeof(T), out wasAdded);
        }

        private static bool AddTo<T>(System.Collections.Generic.List<T> catalog, T item) where T : UnityEngine.Object
        {
            if (!item || catalog.Contains(item))
            {
                return false;
            }
            catalog.Add(item);
            return true;
        }
    }

    /// <summary>Adds display strings to the game's language.</summary>
    public static class LanguageAPI
    {
        public static void Add(string key, string value)
        {
            Language.SetString(key, value);
        }
    }
}
