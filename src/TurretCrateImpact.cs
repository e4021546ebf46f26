/*
 * The crate's first impact, on the server only, spawns a turret at the estimated impact point for
 * the projectile's owner, or for null when there is no controller.
 */
using UnityEngine;
using UnityEngine.Networking;
using RoR2;
using RoR2.Projectile;


namespace MegaScavenger
{
    //When the crate lands, the server calls in a turret at the point of impact for the crate's owner.
    public class TurretCrateImpact : MonoBehaviour, IProjectileImpactBehavior
    {
        /// <summary>
        /// Later impacts of the same crate do nothing once this is set.
        /// </summary>
        bool done;

        public void OnProjectileImpact (ProjectileImpactInfo impactInfo)
        {
            if (done || !NetworkServer.active)
            {
                return;
            }
            done = true;

            ProjectileController projectileController = GetComponent<ProjectileController>();
            ChaingunTurret.SpawnTurret(projectileController ? projectileController.owner : null, impactInfo.estimatedPointOfImpact);
        }
    }
}
