/*
 * Tests the idol viewing jobs against a pawn given two memories and two surgical cuts of severity
 * 0.9 and 0.2. View spawns the idol at (3,0,12), fixes Rand.Seed and runs the matching view job to
 * its end. The tests then check memory ages, injuries, skill xp or fired incidents.
 */
using System.Linq;
using RimWorld;
using Verse;
using Xunit;
using static MedTimes.Tests.Harness;

namespace MedTimes.Tests
{
	public class IdolTests
	{
		readonly Thought_Memory shortMemory, longMemory;
		readonly Hediff cut, smallCut;

		public IdolTests()
		{
			NewGame();
			var memories = pawn.needs.mood.thoughts.memories.Memories;
			memories.Add(shortMemory = new Thought_Memory { def = DefDatabase<ThoughtDef>.GetNamed("AteWithoutTable") });
			memories.Add(longMemory = new Thought_Memory { def = DefDatabase<ThoughtDef>.GetNamed("KnowColonistDied") });
			pawn.health.AddHediff(cut = HediffMaker.MakeHediff(HediffDefOf.SurgicalCut, pawn));
			pawn.health.AddHediff(smallCut = HediffMaker.MakeHediff(HediffDefOf.SurgicalCut, pawn));
			cut.Severity = 0.9f;
			smallCut.Severity = 0.2f;
		}

		void View(string idol, int seed)
		{
			Spawn<Thing>("MedTimes_" + idol, 3, 12);
			Rand.Seed = seed;
			Run(Give("MedTimes_View" + idol));
		}

		[Fact]
		public void IdolEasesBadMemories()
		{
			View("Idol", 18);
			Assert.Equal(59999, shortMemory.age);
			Assert.Equal(300000, longMemory.age);
			Assert.True(pawn.needs.joy.CurLevel > 0.5f);
		}

		[Fact]
		public void ViewingInterruptedEarlyChangesNothing()
		{
			Spawn<Thing>("MedTimes_Idol", 3, 12);
			pawn.jobs.StartJob(Give("MedTimes_ViewIdol"));
			Rand.Seed = 18;
			Ticks(1400);
			pawn.jobs.EndCurrentJob(Verse.AI.JobCondition.InterruptForced);
			// Both ages start at 0, so a sum of 0 shows that stopping the job after 1400 ticks
			// left them untouched.
			Assert.Equal(0, shortMemory.age + longMemory.age);
		}

		[Fact]
		public void TynanIdolHealsAndRegrowsTheHighestMissingPart()
		{
			pawn.needs.mood.thoughts.memories.Memories.Clear();
			var arm = new BodyPartRecord { def = new BodyPartDef { hitPoints = 30 } };
			var hand = new BodyPartRecord { def = new BodyPartDef(), parent = arm };
			HediffDef missing = DefDatabase<HediffDef>.GetNamed("MissingBodyPart");
			pawn.health.AddHediff(HediffMaker.MakeHediff(missing, pawn, hand));
			pawn.health.AddHediff(HediffMaker.MakeHediff(missing, pawn, arm));
			View("IdolTynan", 18);
			// This idol takes the 0.9 cut down to 0.6 and removes the 0.2 cut. The arm, parent of
			// the missing hand, comes back as an injury of severity 29 on its 30 hit points.
			Assert.Equal(0.6f, cut.Severity, 3);
			Assert.DoesNotContain(smallCut, pawn.health.hediffSet.hediffs);
			Hediff regrown = pawn.health.hediffSet.hediffs.Single(h => h.Part == arm);
			Assert.IsType<Hediff_Injury>(regrown);
			Assert.Equal(29f, regrown.Severity);
		}

		[Fact]
		public void PangLiIdolHealsBigInjuriesAndTrainsMelee()
		{
			pawn.needs.mood.thoughts.memories.Memories.Clear();
			View("IdolPangLi", 18);
			Assert.Equal(0.6f, cut.Severity, 3);
			// This idol lowers only the big cut, from 0.9 to 0.6, and leaves the 0.2 cut as it is.
			Assert.Equal(0.2f, smallCut.Severity);
			Assert.Equal(1000f, pawn.skills.GetSkill(SkillDefOf.Melee).xpSinceLastLevel);
		}

		[Theory]
		[InlineData(18, "ResourcePodCrash")]
		[InlineData(7, "RaidEnemy")]
		public void RngIdolFiresAnyIncident(int seed, string incident)
		{
			pawn.needs.mood.thoughts.memories.Memories.Clear();
			View("IdolRNG", seed);
			// Single also checks that exactly one incident fired for the seed.
			Assert.Equal(incident, Find.Storyteller.firedIncidents.Single().def.defName);
		}
	}
}
