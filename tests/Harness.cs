/*
 * Holds the shared game state for every test class in statics. NewGame swaps in a new Current.Game
 * with a 20 by 20 map and a player pawn at (2,0,2), while Make, Spawn, Ticks, Run, Give and Work
 * build things and drive jobs on that game. Since map, pawn and the game are static, the assembly
 * attribute turns off parallel test runs.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using RimWorld;
using Verse;
using Verse.AI;
using Xunit;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace MedTimes.Tests
{
	/// <summary>A new game for each test, on the defs read once through the stand-in's loader, as the game reads them.</summary>
	static class Harness
	{
		public static Map map;
		public static Pawn pawn;

		static Harness()
		{
			Assembly.Load(typeof(ResourceBank).Assembly.GetName()); // the game loads the mod's assembly before its defs
			string root = AppContext.BaseDirectory;
			while (!File.Exists(Path.Combine(root, "About", "About.xml"))) root = Path.GetDirectoryName(root.TrimEnd('/'));
			PlayDataLoader.LoadAllPlayData(Path.Combine(root, "stubs"), root);
		}

		public static void NewGame()
		{
			Current.Game = new Game();
			map = new Map(20);
			Current.Game.Maps.Add(map);
			pawn = Spawn<Pawn>("Human", 2, 2);
		}

		public static Thing Make(string defName, int count = 1)
		{
			Thing thing = ThingMaker.MakeThing(DefDatabase<ThingDef>.GetNamed(defName));
			thing.stackCount = count;
			return thing;
		}

		public static T Spawn<T>(string defName, int x, int z, int count = 1, int rot = 0) where T : Thing
		{
			Thing thing = GenSpawn.Spawn(Make(defName, count), new IntVec3(x, 0, z), map, new Rot4(rot));
			thing.SetFaction(Faction.OfPlayer);
			return (T)thing;
		}

		public static void Ticks(int n, Func<bool> until = null)
		{
			// The condition is checked before each tick, so a condition that is already true runs
			// no tick at all.
			for (int i = 0; i < n && until?.Invoke() != true; i++) Find.TickManager.DoSingleTick();
		}

		public static void Run(Job job)
		{
			pawn.jobs.StartJob(job);
			// If the job is still running after 30000 ticks, the assert fails the test.
			Ticks(30000, () => pawn.CurJob == null);
			Assert.Null(pawn.CurJob);
		}

		public static Job Give(string joyGiverDef) => DefDatabase<JoyGiverDef>.GetNamed(joyGiverDef).Worker.TryGiveJob(pawn);

		public static Job Work(string workGiverDef)
		{
			var giver = (WorkGiver_Scanner)DefDatabase<WorkGiverDef>.GetNamed(workGiverDef).Worker;
			return giver.PotentialWorkThingsGlobal(pawn).Select(t => giver.JobOnThing(pawn, t)).FirstOrDefault(j => j != null);
		}

		public static object Field(object obj, string name) => obj.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(obj);
	}
}
