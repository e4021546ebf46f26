/*
 * Shows the Scavenger crackling with electricity while his body carries the hidden Electrified
 * buff that WormholeSlug.Teleport gives him. Once a frame it compares the buff with what is shown.
 * When the buff is on and nothing shows, the crackling overlay material is added to every renderer
 * under his model, and the crackle effect is made as a child of the model, so it follows him. When
 * the buff is gone, the effect is destroyed and each renderer gets back the material array it had.
 * Destroying the body removes both as well. Nothing shows while he has no buff.
 */
using System.Collections.Generic;
using UnityEngine;
using RoR2;


namespace MegaScavenger
{
    //Makes him crackle with electricity while he has the Electrified buff.
    public class ElectrifiedVisuals : MonoBehaviour
    {
        CharacterBody body;
        /// <summary>
        /// True from Show to Hide, so each runs once per buff rather than every frame.
        /// </summary>
        bool shown;
        /// <summary>
        /// The crackle effect while it is shown.
        /// </summary>
        GameObject crackle;
        /// <summary>
        /// Each renderer given the overlay, with the material array it had before, so Hide can put
        /// that array back.
        /// </summary>
        readonly Dictionary<Renderer, Material[]> originals = new Dictionary<Renderer, Material[]>();


        void Awake ()
        {
            body = GetComponent<CharacterBody>();
        }

        void LateUpdate ()
        {
            bool electrified = body && body.HasBuff(WormholeSlug.Electrified);
            if (electrified && !shown)
            {
                Show();
            }
            else if (!electrified && shown)
            {
                Hide();
            }
        }

        void OnDestroy ()
        {
            if (shown)
            {
                Hide();
            }
        }

        //Adds the overlay to his model's renderers and puts the crackle on him.
        void Show ()
        {
            shown = true;
            // The model when he has one, otherwise the body itself.
            Transform model = body.modelLocator && body.modelLocator.modelTransform ? body.modelLocator.modelTransform : transform;

            // The renderers are collected before the crackle is made, so the crackle's own
            // renderers don't get the overlay.
            if (WormholeSlug.ShockedOverlay)
            {
                foreach (Renderer renderer in model.GetComponentsInChildren<Renderer>())
                {
                    // The overlay goes after the renderer's own materials, which stay as they were.
                    Material[] materials = renderer.sharedMaterials;
                    Material[] overlaid = new Material[materials.Length + 1];
                    materials.CopyTo(overlaid, 0);
                    overlaid[materials.Length] = WormholeSlug.ShockedOverlay;
                    originals[renderer] = materials;
                    renderer.sharedMaterials = overlaid;
                }
            }

            // Made at the middle of his body and parented to the model, so it moves with him.
            if (WormholeSlug.ShockedEffect)
            {
                crackle = Instantiate(WormholeSlug.ShockedEffect, body.corePosition, model.rotation, model);
            }
        }

        //Takes the crackle off him and gives each renderer back its own materials.
        void Hide ()
        {
            shown = false;
            if (crackle)
            {
                Destroy(crackle);
            }
            crackle = null;
            foreach (KeyValuePair<Renderer, Material[]> entry in originals)
            {
                // A renderer destroyed in the meantime, for example along with the body, is
                // skipped.
                if (entry.Key)
                {
                    entry.Key.sharedMaterials = entry.Value;
                }
            }
            originals.Clear();
        }
    }
}
