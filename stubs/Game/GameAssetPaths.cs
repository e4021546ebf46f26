/*
 * Stand-in for RoR2BepInExPack's table of the game's asset addresses (GameAssetPathsBetter): one
 * nested class per asset folder, one constant per asset. Each value is the address the asset is
 * loaded by, e.g. RoR2_Base_Mage.MageBody_prefab = "RoR2/Base/Mage/MageBody.prefab": the class
 * name with '_' read as '/', then the member name with its last '_' read as '.'. Only the assets
 * the plug-in loads are listed.
 */
namespace RoR2BepInExPack
{
    /// <summary>The game's asset addresses, by folder.</summary>
    public static class GameAssetPathsBetter
    {
        public static class RoR2_Base_Captain
        {
            public const string CaptainTazer_asset = "RoR2/Base/Captain/CaptainTazer.asset";
        }

        public static class RoR2_Base_Common
        {
            public const string matIsShocked_mat = "RoR2/Base/Common/matIsShocked.mat";
        }

        public static class RoR2_Base_Common_VFX
        {
            public const string BasicThrowableVisualizer_prefab = "RoR2/Base/Common/VFX/BasicThrowableVisualizer.prefab";
            public const string ShockedEffect_prefab = "RoR2/Base/Common/VFX/ShockedEffect.prefab";
        }

        public static class RoR2_Base_Drones
        {
            public const string Drone1Master_prefab = "RoR2/Base/Drones/Drone1Master.prefab";
            public const string Drone2Master_prefab = "RoR2/Base/Drones/Drone2Master.prefab";
            public const string Turret1Body_prefab = "RoR2/Base/Drones/Turret1Body.prefab";
            public const string Turret1Master_prefab = "RoR2/Base/Drones/Turret1Master.prefab";
        }

        public static class RoR2_Base_ElectricWorm
        {
            public const string ElectricOrbGhost_prefab = "RoR2/Base/ElectricWorm/ElectricOrbGhost.prefab";
            public const string ElectricOrbProjectile_prefab = "RoR2/Base/ElectricWorm/ElectricOrbProjectile.prefab";
            public const string ElectricWormBody_prefab = "RoR2/Base/ElectricWorm/ElectricWormBody.prefab";
        }

        public static class RoR2_Base_Engi
        {
            public const string EngiBody_prefab = "RoR2/Base/Engi/EngiBody.prefab";
            public const string EngiBodyPlaceMine_asset = "RoR2/Base/Engi/EngiBodyPlaceMine.asset";
            public const string EngiBodyPlaceTurret_asset = "RoR2/Base/Engi/EngiBodyPlaceTurret.asset";
            public const string EngiBodyPlaceWalkerTurret_asset = "RoR2/Base/Engi/EngiBodyPlaceWalkerTurret.asset";
            public const string SpiderMine_prefab = "RoR2/Base/Engi/SpiderMine.prefab";
            public const string SpiderMineGhost_prefab = "RoR2/Base/Engi/SpiderMineGhost.prefab";
            public const string SpiderMineGhost2_prefab = "RoR2/Base/Engi/SpiderMineGhost2.prefab";
            public const string SpiderMineGhost3_prefab = "RoR2/Base/Engi/SpiderMineGhost3.prefab";
            public const string SpiderMineGhost4_prefab = "RoR2/Base/Engi/SpiderMineGhost4.prefab";
            public const string SpiderMineGhost5_prefab = "RoR2/Base/Engi/SpiderMineGhost5.prefab";
        }

        public static class RoR2_Base_Huntress
        {
            public const string HuntressArrowRainIndicator_prefab = "RoR2/Base/Huntress/HuntressArrowRainIndicator.prefab";
        }

        public static class RoR2_Base_Lightning
        {
            public const string LightningStrikeImpact_prefab = "RoR2/Base/Lightning/LightningStrikeImpact.prefab";
        }

        public static class RoR2_Base_Mage
        {
            public const string ChargeMageIceBomb_prefab = "RoR2/Base/Mage/ChargeMageIceBomb.prefab";
            public const string ChargeMageLightningBomb_prefab = "RoR2/Base/Mage/ChargeMageLightningBomb.prefab";
            public const string MageBody_prefab = "RoR2/Base/Mage/MageBody.prefab";
            public const string MageIceExplosion_prefab = "RoR2/Base/Mage/MageIceExplosion.prefab";
            public const string MageLightningBombProjectile_prefab = "RoR2/Base/Mage/MageLightningBombProjectile.prefab";
            public const string MuzzleflashMageIceLarge_prefab = "RoR2/Base/Mage/MuzzleflashMageIceLarge.prefab";
        }

        public static class RoR2_Base_RoboBallBoss
        {
            public const string ChargeEyeBlast_prefab = "RoR2/Base/RoboBallBoss/ChargeEyeBlast.prefab";
            public const string EyeBlast_asset = "RoR2/Base/RoboBallBoss/EyeBlast.asset";
            public const string MuzzleflashRoboBall_prefab = "RoR2/Base/RoboBallBoss/MuzzleflashRoboBall.prefab";
            public const string OmniExplosionVFXRoboBallDeath_prefab = "RoR2/Base/RoboBallBoss/OmniExplosionVFXRoboBallDeath.prefab";
            public const string RoboBallMiniMaster_prefab = "RoR2/Base/RoboBallBoss/RoboBallMiniMaster.prefab";
            public const string SuperRoboBallBossBody_prefab = "RoR2/Base/RoboBallBoss/SuperRoboBallBossBody.prefab";
            public const string SuperRoboBallProjectile_prefab = "RoR2/Base/RoboBallBoss/SuperRoboBallProjectile.prefab";
        }

        public static class RoR2_Base_Scav
        {
            public const string ScavBody_prefab = "RoR2/Base/Scav/ScavBody.prefab";
        }

        public static class RoR2_Base_Toolbot
        {
            public const string RoboCratePod_prefab = "RoR2/Base/Toolbot/RoboCratePod.prefab";
            public const string RoboCratePodGroundImpact_prefab = "RoR2/Base/Toolbot/RoboCratePodGroundImpact.prefab";
        }

        public static class RoR2_Base_UI
        {
            public const string StandardCrosshair_prefab = "RoR2/Base/UI/StandardCrosshair.prefab";
        }

        public static class RoR2_DLC3_DefectiveUnit
        {
            public const string DefectiveUnitMaster_prefab = "RoR2/DLC3/DefectiveUnit/DefectiveUnitMaster.prefab";
        }

        public static class RoR2_DLC3_IronHauler
        {
            public const string IronHaulerMaster_prefab = "RoR2/DLC3/IronHauler/IronHaulerMaster.prefab";
        }

        public static class RoR2_DLC3_MinePod
        {
            public const string MinePodMaster_prefab = "RoR2/DLC3/MinePod/MinePodMaster.prefab";
        }

        public static class RoR2_DLC3_SolusAmalgamator
        {
            public const string SolusAmalgamatorFlamethrowerCannonMaster_prefab = "RoR2/DLC3/SolusAmalgamator/SolusAmalgamatorFlamethrowerCannonMaster.prefab";
            public const string SolusAmalgamatorMissilePodMaster_prefab = "RoR2/DLC3/SolusAmalgamator/SolusAmalgamatorMissilePodMaster.prefab";
            public const string SolusAmalgamatorThrusterMaster_prefab = "RoR2/DLC3/SolusAmalgamator/SolusAmalgamatorThrusterMaster.prefab";
        }

        public static class RoR2_DLC3_Tanker
        {
            public const string TankerMaster_prefab = "RoR2/DLC3/Tanker/TankerMaster.prefab";
        }

        public static class RoR2_DLC3_WorkerUnit
        {
            public const string WorkerUnitMaster_prefab = "RoR2/DLC3/WorkerUnit/WorkerUnitMaster.prefab";
        }
    }
}
