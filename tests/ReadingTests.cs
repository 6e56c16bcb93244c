/*
 * Tests the reading joy jobs on a game with a shelf at (5,5), a dining chair at (8,8) turned to
 * face east and a table at (9,8), with the pawn's joy set low at 0.2. Each test stocks the shelf,
 * the pawn's inventory or the ground, takes the job from a joy giver and runs it. It then checks
 * where the pawn ended up, what joy or skill it gained, how many notes wore away and where the
 * item went back to.
 */
using System.Linq;
using RimWorld;
using Verse;
using Verse.AI;
using Xunit;
using static MedTimes.Tests.Harness;

namespace MedTimes.Tests
{
	public class ReadingTests
	{
		readonly Building_ContainerShelf shelf;
		readonly Thing chair;

		public ReadingTests()
		{
			NewGame();
			shelf = Spawn<Building_ContainerShelf>("MedTimes_ContainerShelf", 5, 5);
			chair = Spawn<Thing>("DiningChair", 8, 8, rot: 1);
			Spawn<Thing>("Table2x2c", 9, 8);
			pawn.needs.joy.CurLevel = 0.2f;
		}

		/// <summary>
		/// Sums stack counts over every stack of the def, so split stacks are counted in full.
		/// </summary>
		int InShelf(string defName) => shelf.GetDirectlyHeldThings().Where(t => t.def.defName == defName).Sum(t => t.stackCount);

		[Fact]
		public void BookFromShelfIsReadAtTheTableAndGoesBack()
		{
			Thing book = Make("MedTimes_Book");
			shelf.GetDirectlyHeldThings().TryAdd(book);
			Job job = Give("MedTimes_ReadBook");
			pawn.jobs.StartJob(job);
			Ticks(100);
			Assert.Equal(chair.Position, pawn.Position);
			Assert.Equal(book, pawn.carryTracker.CarriedThing);
			Assert.False(map.reservationManager.ReservedBy(shelf, pawn));
			Ticks(30000, () => pawn.CurJob == null);
			// Rotation 1 faces east, toward the table at (9,8) beside the chair.
			Assert.Equal(1, pawn.Rotation.AsInt);
			Assert.InRange(pawn.needs.joy.CurLevel, 0.45f, 0.55f);
			Assert.True(shelf.GetDirectlyHeldThings().Contains(book));
			Assert.Null(pawn.carryTracker.CarriedThing);
		}

		[Fact]
		public void NoteFromShelfWearsOnceAndTheShelfStands()
		{
			shelf.GetDirectlyHeldThings().TryAdd(Make("MedTimes_Note", 5));
			Job job = Give("MedTimes_ReadNote");
			Assert.Equal(3, job.count);
			Rand.Seed = 18;
			Run(job);
			Assert.False(shelf.Destroyed);
			// The job takes 3 of the 5 notes, one of them wears away and the rest return, leaving
			// 4 in the shelf.
			Assert.Equal(4, InShelf("MedTimes_Note"));
			Assert.True(pawn.needs.joy.CurLevel > 0.4f);
		}

		[Fact]
		public void NoteFromInventoryWearsAndGoesBackToInventory()
		{
			Thing notes = Make("MedTimes_Note", 2);
			pawn.inventory.innerContainer.TryAdd(notes);
			Job job = Give("MedTimes_ReadNote");
			Assert.Equal(notes, job.targetB.Thing);
			Rand.Seed = 18;
			Run(job);
			// Of the 2 carried notes, one wears away and the other returns to the inventory, not
			// to the shelf.
			Assert.Equal(1, pawn.inventory.innerContainer.Sum(t => t.stackCount));
			Assert.Equal(0, InShelf("MedTimes_Note"));
		}

		[Fact]
		public void LooseSkillBookIsPickedUpTrainsItsSkillAndIsStored()
		{
			Spawn<Thing>("MedTimes_SkillBook", 3, 3);
			Run(Give("MedTimes_ReadSkillBook"));
			Assert.InRange(pawn.skills.GetSkill(SkillDefOf.Intellectual).xpSinceLastLevel, 200f, 260f);
			Assert.Equal(1, InShelf("MedTimes_SkillBook"));
		}

		[Fact]
		public void SkillNoteTrainsTheNotesSkillByLevelAndWearsOnce()
		{
			shelf.GetDirectlyHeldThings().TryAdd(Make("MedTimes_SkillNote", 2));
			pawn.skills.GetSkill(SkillDefOf.Melee).levelInt = 4;
			Job job = Give("MedTimes_ReadSkillNote");
			Rand.Seed = 18;
			Run(job);
			Assert.InRange(pawn.skills.GetSkill(SkillDefOf.Melee).xpSinceLastLevel, 35f, 45f);
			Assert.False(shelf.Destroyed);
			Assert.Equal(1, InShelf("MedTimes_SkillNote"));
		}

		[Fact]
		public void NoReadingInAGathering()
		{
			shelf.GetDirectlyHeldThings().TryAdd(Make("MedTimes_Book"));
			Assert.Null(DefDatabase<JoyGiverDef>.GetNamed("MedTimes_ReadBook").Worker.TryGiveJobInGatheringArea(pawn, pawn.Position));
		}

		[Theory, InlineData(0.2f), InlineData(1f)]
		public void ScheduleWithoutJoyInterruptsAndStoresTheBook(float joy)
		{
			Thing book = Make("MedTimes_Book");
			shelf.GetDirectlyHeldThings().TryAdd(book);
			pawn.jobs.StartJob(Give("MedTimes_ReadBook"));
			Ticks(100);
			pawn.needs.joy.CurLevel = joy;
			for (int hour = 0; hour < 24; hour++) pawn.timetable.SetAssignment(hour, TimeAssignmentDefOf.Work);
			Ticks(30000, () => pawn.CurJob == null);
			// The schedule changes at tick 100, and the job, including the return of the book,
			// must end before tick 200 whether joy is low or full.
			Assert.True(Find.TickManager.TicksGame < 200);
			Assert.True(shelf.GetDirectlyHeldThings().Contains(book));
		}

		[Fact]
		public void PawnThatCannotManipulateReadsWhereTheBookLies()
		{
			var noHands = new HediffDef { stages = { new HediffStage { capMods = { new PawnCapacityModifier { capacity = PawnCapacityDefOf.Manipulation, setMax = 0f } } } } };
			pawn.health.AddHediff(HediffMaker.MakeHediff(noHands, pawn));
			Thing book = Spawn<Thing>("MedTimes_Book", 3, 3);
			pawn.jobs.StartJob(Give("MedTimes_ReadBook"));
			Ticks(100);
			Assert.True(book.Spawned);
			// With manipulation capped at 0, the book stays spawned and the pawn reads standing on
			// its cell.
			Assert.Equal(book.Position, pawn.Position);
			Assert.True(pawn.needs.joy.CurLevel > 0.2f);
		}

		[Theory, InlineData(false), InlineData(true)]
		public void ReadEndsWithoutAHaulWhenNoStorageTakesTheBook(bool scheduleEndsJoy)
		{
			Spawn<Thing>("MedTimes_Book", 3, 3);
			shelf.Destroy();
			if (scheduleEndsJoy) for (int hour = 0; hour < 24; hour++) pawn.timetable.SetAssignment(hour, TimeAssignmentDefOf.Work);
			// The only check is Run's own: the job must end within 30000 ticks even with no
			// storage to haul to.
			Run(Give("MedTimes_ReadBook"));
		}
	}
}
