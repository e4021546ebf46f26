/*
 * Jobs 8 and 9: the Tinkerer passive (free repairs after a rummage, or at once when he can't start
 * one, cancelled when interrupted, paid by anyone else; the two starting drones once) and the
 * animation helpers (the watchdog that eases a stuck body layer back to locomotion, and Planted,
 * which slows his walk while a skill runs).
 */
using EntityStates;
using RoR2;
using UnityEngine;
using Xunit;

namespace MegaScavenger.Tests
{
    public class PassiveAndAnimationTests
    {
        /// <summary>
        /// 8 m ahead is within his 10 m interaction distance.
        /// </summary>
        private static readonly Vector3 DronePlace = new Vector3(0f, 0f, 8f);

        [Fact]
        public void HeRummagesThenRepairsEachKindOfBrokenDroneForFree()
        {
            CharacterBody player = TestGame.Start();
            // With starting drones off, every Drone1Body counted below comes from a repair.
            ScavPlugin.StartingDronesEnabled.Value = false;
            EntityStateMachine body = EntityStateMachine.FindByCustomName(player.gameObject, "Body");
            // 0: opens and goes, 1: opens but stays put, 2: reboots
            for (int kind = 0; kind < 3; kind++)
            {
                // The flag is true only for kind 2, which places a drone that reboots rather than
                // one that opens.
                GameObject drone = HostGame.PlaceBrokenDrone(DronePlace, kind == 2);
                if (kind == 1)
                {
                    // This drone would normally stay after summoning, yet the test still expects
                    // it gone once the repair is done.
                    drone.GetComponent<SummonMasterBehavior>().destroyAfterSummoning = false;
                }
                player.GetComponent<Interactor>().AttemptInteraction(drone);
                World.Step();
                Assert.IsType<RummageAlloys>(body.state);
                // While he rummages, this drone is not yet repaired, so the count is still the
                // number from earlier passes.
                Assert.Equal(kind, TestGame.Bodies("Drone1Body").Count);
                World.Run(4f);
                Assert.False(drone);
                Assert.Equal(kind + 1, TestGame.Bodies("Drone1Body").Count);
            }
            // He starts with no money and still has none, and nothing is logged as paid.
            Assert.Equal(0u, player.master.money);
            Assert.Empty(EventLog.With(" pays "));
        }

        [Fact]
        public void AnInterruptedRummageRepairsNothingAndPutsTheDroneBackOnSaleAndAShockedOneRepairsAtOnce()
        {
            CharacterBody player = TestGame.Start();
            ScavPlugin.StartingDronesEnabled.Value = false;
            GameObject drone = HostGame.PlaceBrokenDrone(DronePlace, false);
            player.GetComponent<Interactor>().AttemptInteraction(drone);
            World.Run(0.5f);
            // Half a second in, the drone is off sale so no one else can buy it during the
            // rummage.
            Assert.False(drone.GetComponent<PurchaseInteraction>().available);

            // Forcing the Body machine back to its main state with Death priority interrupts the
            // rummage.
            EntityStateMachine.FindByCustomName(player.gameObject, "Body").SetInterruptState(new GenericCharacterMain(), InterruptPriority.Death);
            World.Run(4f);

            // The drone survives and is on sale again, and no drone body was made.
            Assert.True(drone);
            Assert.True(drone.GetComponent<PurchaseInteraction>().available);
            Assert.Empty(TestGame.Bodies("Drone1Body"));

            // Shocked, he can't start a rummage, so the repair happens at once.
            player.GetComponent<SetStateOnHurt>().SetShock(2f);
            World.Step();
            player.GetComponent<Interactor>().AttemptInteraction(drone);
            World.Step();
            Assert.False(drone);
            Assert.Single(TestGame.Bodies("Drone1Body"));
        }

        [Fact]
        public void OthersAndHimWithoutFreeRepairsOrOnOtherPurchasesPay()
        {
            CharacterBody player = TestGame.Start();
            CharacterBody other = HostGame.SpawnEnemy(new Vector3(0f, 0f, 4f));
            Interactor hand = other.gameObject.AddComponent<Interactor>();
            // The Lemurian stands 4 m ahead, and a 20 m reach lets it use the drone at 8 m.
            hand.maxInteractionDistance = 20f;
            GameObject drone = HostGame.PlaceBrokenDrone(DronePlace, false);
            hand.AttemptInteraction(drone);
            Assert.Single(EventLog.With("LemurianBody can't afford BrokenDrone1"));
            other.master.money = 100;
            hand.AttemptInteraction(drone);
            // Others pay the normal price: 100 drops to 60, so the drone costs 40.
            Assert.Equal(60u, other.master.money);

            GameObject chest = new GameObject("Chest");
            chest.transform.position = DronePlace;
            chest.AddComponent<PurchaseInteraction>().cost = 25;
            player.GetComponent<Interactor>().AttemptInteraction(chest);
            // Free repairs cover drones only, so with no money he can't buy the chest.
            Assert.Single(EventLog.With("MegaScavengerBody can't afford Chest"));

            ScavPlugin.FreeRepairs.Value = false;
            drone = HostGame.PlaceBrokenDrone(DronePlace, true);
            player.GetComponent<Interactor>().AttemptInteraction(drone);
            Assert.Single(EventLog.With("MegaScavengerBody can't afford BrokenDroneRepair"));
            player.master.money = 50;
            player.GetComponent<Interactor>().AttemptInteraction(drone);
            // With free repairs off he pays the reboot drone's 40 (50 to 10), and it still
            // reboots.
            Assert.Equal(10u, player.master.money);
            Assert.Single(EventLog.With("BrokenDroneRepair reboots"));
        }

        [Fact]
        public void HisTwoStartingDronesComeOnceTwoSecondsAfterTheSpawnUnlessDisabled()
        {
            TestGame.Start(0, "Passive: Tinkerer|Starting Drones|false");
            World.Run(3f);
            // With the setting off, no summon happens within 3 s.
            Assert.Empty(EventLog.With("summon:"));

            CharacterBody player = TestGame.Start();
            World.Run(0.94f);
            Assert.Empty(EventLog.With("summon:"));
            // After a fresh start, the drones are not there at 0.94 s but both are at 1.04 s.
            World.Run(0.1f);
            Assert.Single(TestGame.Bodies("Drone1Body"));
            Assert.Single(TestGame.Bodies("Drone2Body"));
            player.master.SpawnBody(new Vector3(10f, 0f, 0f), Quaternion.identity);
            World.Run(3f);
            // Respawning his body in the same game does not bring the drones again: there are
            // still only two summons.
            Assert.Equal(2, EventLog.With("summon:").Count);
        }

        [Fact]
        public void AfterTheCannonTheWatchdogEasesTheBodyLayerBackToIdle()
        {
            CharacterBody player = TestGame.Start();
            HostGame.Aim(new Vector3(0f, 0f, 40f));
            HostGame.Press(1, 0f);
            World.Run(2f);
            // After the cannon, layer 0 is eased from FireEnergyCannon back to Idle within 2 s.
            Assert.Single(EventLog.With("animation Body: FireEnergyCannon -> Idle"));
            Animator animator = player.modelLocator.modelTransform.GetComponent<Animator>();
            Assert.Equal(Animator.StringToHash("Idle"), animator.GetCurrentAnimatorStateInfo(0).shortNameHash);
        }

        [Fact]
        public void TheWatchdogPicksRunWhenMovingAndAscendDescendInTheAir()
        {
            CharacterBody player = TestGame.Start();
            Animator animator = player.modelLocator.modelTransform.GetComponent<Animator>();
            // He has run and jumped before, so the watchdog knows those states; then a stuck pose while he walks.
            HostGame.Walk(1f, 0f);
            World.Run(0.2f);
            foreach (string state in new[] { "AscendDescend", "FireEnergyCannon" })
            {
                // Cross-fading with zero time jumps layer 0 straight to each state: first
                // AscendDescend, so the watchdog has seen it, then the stuck FireEnergyCannon
                // pose.
                animator.CrossFadeInFixedTime(state, 0f, 0);
                World.Step();
            }
            World.Run(0.04f);
            Assert.Single(EventLog.With("FireEnergyCannon -> Run"));

            HostGame.Walk(0f, 0f);
            animator.CrossFadeInFixedTime("FireEnergyCannon", 0f, 0);
            // Lifted 60 m and standing still, he is in the air, so the watchdog must pick
            // AscendDescend over Run or Idle.
            player.transform.position += Vector3.up * 60f;
            World.Run(1.1f);
            Assert.Single(EventLog.With("FireEnergyCannon -> AscendDescend"));
        }

        [Fact]
        public void ASkillSlowsHisWalkToTheSettingWhileItRunsAndFullSpeedAfter()
        {
            CharacterBody player = TestGame.Start();
            ScavPlugin.AttackMoveSpeed.Value = 0.5f;
            HostGame.Walk(1f, 0f);
            HostGame.SetKey(1, true);
            World.Run(0.5f);
            float x = player.transform.position.x;
            World.Run(0.5f);
            // Base move speed is 6, and the 0.5 setting halves it to 3 per second, so he covers
            // 1.5 m in the measured 0.5 s while the skill runs.
            Assert.Equal(1.5f, player.transform.position.x - x, 2);
            HostGame.Press(1, 0f);
            // Once the press has finished, the walk penalty is back to 1, which is full speed.
            Assert.Equal(1f, player.characterMotor.walkSpeedPenaltyCoefficient);
        }
    }
}
