/*
 * Replaces the materials on its object with olive-tinted copies, and re-checks every quarter
 * second. When the object has a character model, the model's renderer list is painted; otherwise
 * its child renderers are. Each source material gets one copy, shared by all instances through the
 * static maps, so a copy is recognised and never tinted twice. The first time any instance paints
 * something, one debug line is logged.
 */
using System.Collections.Generic;
using UnityEngine;
using RoR2;


namespace MegaScavenger
{
    //Paints its object olive, every material of every renderer.
    public class GreenPaint : MonoBehaviour
    {
        /// <summary>
        /// Multiplies the original tint channel by channel, so a white tint becomes exactly this
        /// colour and a grey tint of 0.5 becomes (0.21, 0.26, 0.14).
        /// </summary>
        static readonly Color olive = new Color(0.42f, 0.52f, 0.28f);

        //We never change the materials the game owns, only the ones we have copied.
        static readonly Dictionary<Material, Material> painted = new Dictionary<Material, Material>();
        /// <summary>
        /// Every copy made, so that Paint can refuse a material that is already green instead of
        /// darkening it again.
        /// </summary>
        static readonly HashSet<Material> greens = new HashSet<Material>();

        /// <summary>
        /// Static, so the debug line appears once for all instances together, not once per object.
        /// </summary>
        static bool reported;

        CharacterModel characterModel;
        /// <summary>
        /// Starts at zero, so the first LateUpdate always paints.
        /// </summary>
        float nextCheck;


        void Awake ()
        {
            characterModel = GetComponent<CharacterModel>();
        }

        void LateUpdate ()
        {
            // Painting is repeated rather than done once, so materials set after Awake are caught
            // on the next check.
            if (Time.time < nextCheck)
            {
                return;
            }
            nextCheck = Time.time + 0.25f;

            int count = 0;

            //If the body has a character model we paint through its renderer list, since the model
            //sets its renderers' materials from that list.
            if (characterModel && characterModel.baseRendererInfos != null)
            {
                // RendererInfo is a struct, but writing through the array index changes the
                // model's own list in place, not a copy.
                CharacterModel.RendererInfo[] infos = characterModel.baseRendererInfos;
                for (int i = 0; i < infos.Length; i++)
                {
                    Material paint = Paint(infos[i].defaultMaterial);
                    if (!paint)
                    {
                        continue;
                    }
                    infos[i].defaultMaterial = paint;
                    // The renderer is changed only when it shows neither this copy nor any other
                    // green copy.
                    if (infos[i].renderer && infos[i].renderer.sharedMaterial != paint && !greens.Contains(infos[i].renderer.sharedMaterial))
                    {
                        infos[i].renderer.sharedMaterial = paint;
                    }
                    count++;
                }
            }
            else
            {
                foreach (Renderer target in GetComponentsInChildren<Renderer>())
                {
                    Material[] materials = target.sharedMaterials;
                    for (int i = 0; i < materials.Length; i++)
                    {
                        Material paint = Paint(materials[i]);
                        if (!paint)
                        {
                            continue;
                        }
                        materials[i] = paint;
                        count++;
                    }
                    target.sharedMaterials = materials;
                }
            }

            // Counts only materials painted this pass, so nothing is logged until at least one
            // paintable material is found.
            if (!reported && count > 0)
            {
                reported = true;
                ScavPlugin.Log.LogDebug($"Painted {count} of the Chaingun Turret's materials green.");
            }
        }


        /// <summary>
        /// Returns null for a missing material, an existing green copy or a shader with no _Color;
        /// otherwise the cached copy, created on the first request.
        /// </summary>
        static Material Paint (Material original)
        {
            if (!original || greens.Contains(original) || !original.HasProperty("_Color"))
            {
                return null;
            }

            Material paint;
            if (!painted.TryGetValue(original, out paint))
            {
                paint = new Material(original) { name = original.name + " (green)" };
                paint.SetColor("_Color", original.GetColor("_Color") * olive);
                painted[original] = paint;
                greens.Add(paint);
            }
            return paint;
        }
    }
}
