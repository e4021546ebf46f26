/*
 * Stand-in for the engine's (UnityEngine) Animator. Each layer has a current state whose
 * normalized time runs over its length, scaled by its speed parameter; a crossfade switches the
 * state and counts as a transition for its fade time. Crossfades go to the game's event log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RoR2;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType
    {
        Float = 1,
        Int = 3,
        Bool = 4,
        Trigger = 9
    }

    public class AnimatorControllerParameter
    {
        public string name;
        public AnimatorControllerParameterType type;
    }

    /// <summary>A state of a layer, as the content defines it.</summary>
    public class AnimatorState
    {
        public string name;
        public float length = 1f;
        public bool loop;
        /// <summary>The float parameter that scales this state's speed, or null.</summary>
        public string speedParameter;
    }

    public struct AnimatorStateInfo
    {
        public int shortNameHash;
        public int fullPathHash;
        public bool loop;
        public float normalizedTime;
        public float length;
        public float speed;
        public float speedMultiplier;
    }

    public class Animator : Behaviour
    {
        /// <summary>Layer names; each layer starts in the state named in defaultStates at the same index.</summary>
        public string[] layerNames = new string[0];
        public string[] defaultStates = new string[0];
        public AnimatorState[] states = new AnimatorState[0];
        public AnimatorControllerParameter[] parameters = new AnimatorControllerParameter[0];

        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        private AnimatorState[] current;
        private float[] times;
        private float[] fades;

        public static int StringToHash(string name)
        {
            unchecked
            {
                uint hash = 2166136261;
                foreach (char c in name)
                {
                    hash = (hash ^ c) * 16777619;
                }
                return (int)hash;
            }
        }

        public int GetLayerIndex(string layerName) => Array.IndexOf(layerNames, layerName);

        public float GetFloat(string parameter) => floats.TryGetValue(parameter, out float value) ? value : 0f;

        /// <summary>
        /// Any name is stored here and read back, and a name never set reads as 0, with no check
        /// against parameters; Unity warns when the parameter does not exist.
        /// </summary>
        public void SetFloat(string parameter, float value) => floats[parameter] = value;

        /// <summary>The length in seconds of the named state at speed 1, or 0 when there is none.</summary>
        public float LengthOf(string stateName) => states.FirstOrDefault(s => s.name == stateName)?.length ?? 0f;

        private void EnsureLayers()
        {
            if (current != null)
            {
                return;
            }
            current = layerNames.Select((_, i) => states.FirstOrDefault(s => i < defaultStates.Length && s.name == defaultStates[i])).ToArray();
            times = new float[layerNames.Length];
            fades = new float[layerNames.Length];
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            EnsureLayers();
            AnimatorState state = current[layerIndex];
            if (state == null)
            {
                return default;
            }
            // speed is fixed at 1 here, while Unity reports the state's own speed setting.
            return new AnimatorStateInfo
            {
                shortNameHash = StringToHash(state.name),
                fullPathHash = StringToHash(layerNames[layerIndex] + "." + state.name),
                loop = state.loop,
                normalizedTime = state.length > 0f ? times[layerIndex] / state.length : 1f,
                length = state.length,
                speed = 1f,
                speedMultiplier = SpeedOf(state)
            };
        }

        private float SpeedOf(AnimatorState state)
        {
            return string.IsNullOrEmpty(state.speedParameter) || !floats.ContainsKey(state.speedParameter) ? 1f : floats[state.speedParameter];
        }

        public bool IsInTransition(int layerIndex)
        {
            EnsureLayers();
            return fades[layerIndex] > 0f;
        }

        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer)
        {
            CrossFade(states.FirstOrDefault(s => s.name == stateName), fixedTransitionDuration, layer);
        }

        /// <summary>Crossfades to the state whose short name or full path has this hash.</summary>
        public void CrossFadeInFixedTime(int stateHashName, float fixedTransitionDuration, int layer)
        {
            CrossFade(states.FirstOrDefault(s => StringToHash(s.name) == stateHashName || (layer >= 0 && layer < layerNames.Length && StringToHash(layerNames[layer] + "." + s.name) == stateHashName)), fixedTransitionDuration, layer);
        }

        private void CrossFade(AnimatorState state, float duration, int layer)
        {
            EnsureLayers();
            if (state == null || layer < 0 || layer >= layerNames.Length)
            {
                return;
            }
            string from = current[layer]?.name ?? "nothing";
            current[layer] = state;
            times[layer] = 0f;
            fades[layer] = duration;
            EventLog.Add($"{gameObject.name} animation {layerNames[layer]}: {from} -> {state.name} (fade {duration:0.00}s)");
        }

        private void Update()
        {
            EnsureLayers();
            for (int i = 0; i < current.Length; i++)
            {
                fades[i] = Mathf.Max(0f, fades[i] - Time.deltaTime);
                if (current[i] == null)
                {
                    continue;
                }
                times[i] += Time.deltaTime * SpeedOf(current[i]);
                if (current[i].loop && current[i].length > 0f)
                {
                    // Looping states wrap their time, so normalizedTime stays below 1 here; in
                    // Unity its whole part counts completed loops, giving 1.5 after one and a half
                    // loops.
                    times[i] %= current[i].length;
                }
            }
        }
    }
}
