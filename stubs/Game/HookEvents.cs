/*
 * Stand-in for the hook events that the hook library generates for the game (On.RoR2.*): for
 * PurchaseInteraction.CanBeAffordedByInteractor and OnInteractionBegin. Handlers are kept in
 * subscription order; the game runs a method through them with the Call* methods, which wrap the
 * original as the hook library does: the last handler added is outermost and its orig calls the
 * one added before it, down to the original.
 */
using System.Collections.Generic;

namespace On.RoR2
{
    /// <summary>Hook events for RoR2.PurchaseInteraction.</summary>
    public static class PurchaseInteraction
    {
        public delegate bool orig_CanBeAffordedByInteractor(global::RoR2.PurchaseInteraction self, global::RoR2.Interactor activator);

        public delegate bool hook_CanBeAffordedByInteractor(orig_CanBeAffordedByInteractor orig, global::RoR2.PurchaseInteraction self, global::RoR2.Interactor activator);

        public delegate void orig_OnInteractionBegin(global::RoR2.PurchaseInteraction self, global::RoR2.Interactor activator);

        public delegate void hook_OnInteractionBegin(orig_OnInteractionBegin orig, global::RoR2.PurchaseInteraction self, global::RoR2.Interactor activator);

        private static readonly List<hook_CanBeAffordedByInteractor> canBeAffordedHooks = new List<hook_CanBeAffordedByInteractor>();
        private static readonly List<hook_OnInteractionBegin> interactionBeginHooks = new List<hook_OnInteractionBegin>();

        public static event hook_CanBeAffordedByInteractor CanBeAffordedByInteractor
        {
            add
            {
                if (value != null)
                {
                    canBeAffordedHooks.Add(value);
                }
            }
            remove
            {
                int index = canBeAffordedHooks.LastIndexOf(value);
                if (index >= 0)
                {
                    canBeAffordedHooks.RemoveAt(index);
                }
            }
        }

        public static event hook_OnInteractionBegin OnInteractionBegin
        {
            add
            {
                if (value != null)
                {
                    interactionBeginHooks.Add(value);
                }
            }
            remove
            {
                int index = interactionBeginHooks.LastIndexOf(value);
                if (index >= 0)
                {
                    interactionBeginHooks.RemoveAt(index);
                }
            }
        }

        /// <summary>Runs CanBeAffordedByInteractor through its hooks, the original innermost.</summary>
        public static bool CallCanBeAffordedByInteractor(global::RoR2.PurchaseInteraction self, global::RoR2.Interactor activator, orig_CanBeAffordedByInteractor original)
        {
            orig_CanBeAffordedByInteractor chain = original;
            foreach (hook_CanBeAffordedByInteractor hook in canBeAffordedHooks.ToArray())
            {
                orig_CanBeAffordedByInteractor inner = chain;
                chain = (s, a) => hook(inner, s, a);
            }
            return chain(self, activator);
        }

        /// <summary>Runs OnInteractionBegin through its hooks, the original innermost.</summary>
        public static void CallOnInteractionBegin(global::RoR2.PurchaseInteraction self, global::RoR2.Interactor activator, orig_OnInteractionBegin original)
        {
            orig_OnInteractionBegin chain = original;
            foreach (hook_OnInteractionBegin hook in interactionBeginHooks.ToArray())
            {
                orig_OnInteractionBegin inner = chain;
                chain = (s, a) => hook(inner, s, a);
            }
            chain(self, activator);
        }

        /// <summary>Removes every handler (for tests).</summary>
        public static void ClearHooks()
        {
            canBeAffordedHooks.Clear();
            interactionBeginHooks.Clear();
        }
    }
}
