/*
 * Tests the trap-rearming and quarry work givers. Work returns the first job a named giver offers,
 * or null, and Run carries that job out.
 */
using MedTimes;
using RimWorld;
using Verse;
using Xunit;
using static MedTimes.Tests.Harness;

namespace MedTimes.Tests
{
	public class WorkTests
	{
		public WorkTests() { NewGame(); }

		bool Designated(Thing trap) => map.designationManager.DesignationOn(trap, ResourceBank.DesignationDefOf.Designtaion_RearmTrap) != null;

		[Fact]
		public void SprungTrapIsRearmed()
		{
			var trap = Spawn<Building_TrapRearmable>("MedTimes_RearmableTrap", 10, 2);
			trap.Spring(pawn);
			Assert.False(trap.Armed);
			Assert.True(Designated(trap));
			Assert.Single(pawn.health.hediffSet.hediffs);
			Run(Work("MedTimes_RearmTrap"));
			Assert.True(trap.Armed);
			Assert.False(Designated(trap));
			Assert.Null(Work("MedTimes_RearmTrap"));
		}

		[Fact]
		public void UnarmedTrapDoesNothingAndCancelledRearmingLeavesItUnarmed()
		{
			var trap = Spawn<Building_TrapRearmable>("MedTimes_RearmableTrap", 10, 2);
			trap.Spring(pawn);
			// Springing a trap that has already sprung adds no second injury and no second
			// designation.
			trap.Spring(pawn);
			Assert.Single(pawn.health.hediffSet.hediffs);
			Assert.Single(map.designationManager.allDesignations);
			pawn.jobs.StartJob(Work("MedTimes_RearmTrap"));
			Ticks(50);
			map.designationManager.TryRemoveDesignationOn(trap, ResourceBank.DesignationDefOf.Designtaion_RearmTrap);
			// One tick after the designation is removed, the rearm job must have ended with the
			// trap still unarmed.
			Ticks(1);
			Assert.Null(pawn.CurJob);
			Assert.False(trap.Armed);
		}

		[Fact]
		public void QuarryYieldsAChunkPerThousandWorkThenWaitsForItsHaul()
		{
			Thing quarry = Spawn<Thing>("MedTimes_Quarry", 14, 2);
			Run(Work("MedTimes_WorkAtQuarry"));
			// The job ends on tick 1001, in line with one chunk per thousand work.
			Assert.Equal(1001, Find.TickManager.TicksGame);
			Thing chunk = quarry.Position.GetFirstItem(map);
			Assert.Equal("ChunkGranite", chunk.def.defName);
			Assert.True(pawn.skills.GetSkill(SkillDefOf.Mining).xpSinceLastLevel > 60f);
			// While the chunk lies on the quarry's cell no work is offered, and once the chunk is
			// destroyed the work returns.
			Assert.Null(Work("MedTimes_WorkAtQuarry"));
			chunk.Destroy();
			Assert.NotNull(Work("MedTimes_WorkAtQuarry"));
		}

		[Fact]
		public void QuarryToUninstallGetsNoWork()
		{
			Thing quarry = Spawn<Thing>("MedTimes_Quarry", 14, 2);
			map.designationManager.AddDesignation(new Designation(quarry, DesignationDefOf.Uninstall));
			// An Uninstall designation on the quarry must keep the work giver from offering any
			// job.
			Assert.Null(Work("MedTimes_WorkAtQuarry"));
		}
	}
}
