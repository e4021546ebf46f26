/*
 * LocomotionWatchdog checks the Body animator layer every physics step. When both the body and the
 * weapon state machines are idle but the layer is stuck on a non-locomotion animation, it
 * crossfades back to Idle, Run, Sprint or AscendDescend, picked from the current motion. Planted
 * lowers walk speed when an attack state begins and sets it back to full when it ends. The
 * watchdog also resets walk speed to full whenever the machines are idle. Debug logging of
 * animator changes stops after 300 entries per body.
 */
using EntityStates;
using R2API;
using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace MegaScavenger
{
    public class LocomotionWatchdog : MonoBehaviour
    {
        /// <summary>
        /// Hashed once into the static locomotionHashes, which all instances share.
        /// </summary>
        private static readonly string[] LocomotionNames =
        {
            "Idle", "Run", "Sprint", "Jump", "AscendDescend",
        };

        /// <summary>
        /// Used only to turn hashes back into names for log lines.
        /// </summary>
        private static readonly string[] KnownNames =
        {
            "Idle", "Run", "Sprint", "Jump", "AscendDescend",
            "Spawn", "PrepEnergyCannon", "FireEnergyCannon", "PrepSack", "ThrowSack",
            "EnterSit", "SitLoop", "SitRummage", "ExitSit", "Death", "Walk", "Locomotion",
        };

        private CharacterBody body;
        private EntityStateMachine bodyMachine;
        private EntityStateMachine weaponMachine;
        private Animator animator;
        /// <summary>
        /// Stays at −1 when no animator or Body layer is found, and FixedUpdate then does nothing.
        /// </summary>
        private int layer = -1;
        private float stuckTime;
        /// <summary>
        /// Maps each locomotion state's short hash to the full path hash last seen for it.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<int, int> locomotionPaths = new System.Collections.Generic.Dictionary<int, int>();
        private int lastLogged;
        private int logCount;
        /// <summary>
        /// Static, so the animator's parameters are logged once per process, not once per body.
        /// </summary>
        private static bool reported;
        private static int[] locomotionHashes;

        private void Start()
        {
            body = GetComponent<CharacterBody>();
            bodyMachine = EntityStateMachine.FindByCustomName(gameObject, "Body");
            weaponMachine = EntityStateMachine.FindByCustomName(gameObject, "Weapon");

            Transform model = body && body.modelLocator ? body.modelLocator.modelTransform : null;
            animator = model ? model.GetComponent<Animator>() : null;
            if (!animator) { return; }

            // GetLayerIndex returns −1 for a missing layer, which keeps the watchdog idle.
            layer = animator.GetLayerIndex("Body");

            if (locomotionHashes == null)
            {
                locomotionHashes = new int[LocomotionNames.Length];
                for (int i = 0; i < LocomotionNames.Length; i++)
                {
                    locomotionHashes[i] = Animator.StringToHash(LocomotionNames[i]);
                }
            }

            if (!reported)
            {
                reported = true;
                System.Text.StringBuilder names = new System.Text.StringBuilder("Scavenger animator parameters: ");
                foreach (AnimatorControllerParameter param in animator.parameters) { names.Append($"{param.name} ({param.type}), "); }
                ScavPlugin.Log.LogDebug(names.ToString());
            }
        }

        private static string NameOf(int shortHash)
        {
            foreach (string name in KnownNames)
            {
                // Hashes every name on each call; it runs only for log lines.
                if (Animator.StringToHash(name) == shortHash) { return name; }
            }
            return "unknown " + shortHash;
        }

        private bool IsLocomotion(int shortHash)
        {
            for (int i = 0; i < locomotionHashes.Length; i++)
            {
                if (locomotionHashes[i] == shortHash) { return true; }
            }
            return false;
        }

        private void FixedUpdate()
        {
            if (!animator || layer < 0 || !body) { return; }

            AnimatorStateInfo info = animator.GetCurrentAnimatorStateInfo(layer);
            LogChange(info);

            // Remember each locomotion state's full path, so it can be crossfaded to
            // later.
            if (IsLocomotion(info.shortNameHash)) { locomotionPaths[info.shortNameHash] = info.fullPathHash; }

            // A machine that doesn't exist counts as not busy; while either machine is in any
            // other state, the attack owns the animation and the timer is reset.
            bool busy = (bodyMachine && !(bodyMachine.state is GenericCharacterMain))
                     || (weaponMachine && !(weaponMachine.state is Idle));

            if (busy)
            {
                stuckTime = 0f;
                return;
            }

            // Clears any slowdown still left from an attack once both machines are idle.
            if (body.characterMotor) { body.characterMotor.walkSpeedPenaltyCoefficient = 1f; }

            // Already in locomotion or blending between states, so there is nothing to rescue.
            if (IsLocomotion(info.shortNameHash) || animator.IsInTransition(layer))
            {
                stuckTime = 0f;
                return;
            }

            stuckTime += Time.fixedDeltaTime;

            // A looping animation never counts as finished; a horizontal speed above 1 counts as
            // moving and skips the wait.
            bool finished = !info.loop && info.normalizedTime >= 1f;
            Vector3 velocity = body.characterMotor ? body.characterMotor.velocity : Vector3.zero;
            Vector3 flat = new Vector3(velocity.x, 0f, velocity.z);
            bool moving = flat.sqrMagnitude > 1f;

            // A non-locomotion animation gets up to a second to finish on its own,
            // unless the body is already moving.
            if (!finished && stuckTime < 1f && !moving) { return; }

            // Reset so the next rescue again waits its full grace period.
            stuckTime = 0f;

            string target = PickLocomotion();
            if (logCount < 300) { ScavPlugin.Log.LogDebug($"[anim] Stuck in {NameOf(info.shortNameHash)} after a skill; easing into {target}."); }

            // Prefer the full path seen earlier for the chosen state, then Idle's, and
            // fall back to the state's name.
            if (locomotionPaths.TryGetValue(Animator.StringToHash(target), out int path))
            {
                animator.CrossFadeInFixedTime(path, 0.25f, layer);
            }
            else if (locomotionPaths.TryGetValue(Animator.StringToHash("Idle"), out int idle))
            {
                animator.CrossFadeInFixedTime(idle, 0.25f, layer);
            }
            else
            {
                animator.CrossFadeInFixedTime(target, 0.25f, layer);
            }
        }

        private string PickLocomotion()
        {
            CharacterMotor motor = body.characterMotor;

            // A body that isn't grounded always gets AscendDescend, whatever its speed.
            if (motor && !motor.isGrounded) { return "AscendDescend"; }

            Vector3 velocity = motor ? motor.velocity : Vector3.zero;
            Vector3 flat = new Vector3(velocity.x, 0f, velocity.z);

            // A squared horizontal speed of 0.5, about 0.71, or less counts as standing still.
            if (flat.sqrMagnitude <= 0.5f) { return "Idle"; }

            return body.isSprinting ? "Sprint" : "Run";
        }

        private void LogChange(AnimatorStateInfo info)
        {
            // Logs only changes of state, and at most 300 per watchdog.
            if (info.shortNameHash == lastLogged || logCount >= 300) { return; }

            lastLogged = info.shortNameHash;
            logCount++;

            CharacterMotor motor = body.characterMotor;
            string weaponState = weaponMachine && weaponMachine.state != null ? weaponMachine.state.GetType().Name : "-";
            string bodyState = bodyMachine && bodyMachine.state != null ? bodyMachine.state.GetType().Name : "-";

            ScavPlugin.Log.LogDebug($"[anim] Body is now playing {NameOf(info.shortNameHash)} (loops: {info.loop}, length {info.length:0.00}s, speed {info.speed * info.speedMultiplier:0.00}); " +
                $"body state {bodyState}, weapon state {weaponState}, grounded {(motor ? motor.isGrounded : false)}, speed {(motor ? new Vector3(motor.velocity.x, 0f, motor.velocity.z).magnitude : 0f):0.0}.");
        }
    }

    /// <summary>
    /// Begin and End bracket an attack state: End always restores full speed (1) and never the
    /// value Begin replaced.
    /// </summary>
    internal static class Planted
    {
        public static void Begin(BaseState state)
        {
            if (state.characterMotor)
            {
                // Clamped into 0 to 1: a setting of 1.5 becomes 1 and −0.2 becomes 0.
                state.characterMotor.walkSpeedPenaltyCoefficient = Mathf.Clamp01(ScavPlugin.AttackMoveSpeed.Value);
            }
        }

        public static void End(BaseState state)
        {
            if (state.characterMotor)
            {
                state.characterMotor.walkSpeedPenaltyCoefficient = 1f;
            }
        }
    }
}
