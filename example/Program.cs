// The start: does the game's part through the stand-in of the game in stubs/ (loads the defs, builds a map with a
// colonist, lets each giver give its job, ticks the game) and prints what each job did.
using System;
using System.IO;
using System.Linq;
using MedTimes;
using RimWorld;
using Verse;
using Verse.AI;

/// <summary>
/// map and pawn are set once in Main and shared by every helper below, so each scene runs on the
/// same map with the same colonist. Whatever one scene leaves behind carries into the next, such as
/// spawned things, ticks passed and skill xp.
/// </summary>
static class Program
{
	static Map map;
	static Pawn pawn;

	static void Main()
	{
		// Climbs from the build output folder until one holds About/About.xml, taken as the mod's
		// root. Only '/' is trimmed, so the walk assumes '/' separators.
		string root = AppContext.BaseDirectory;
		while (!File.Exists(Path.Combine(root, "About", "About.xml"))) root = Path.GetDirectoryName(root.TrimEnd('/'));
		// Both folders load into one def list, stubs first. Lookups take the first match by name,
		// so a def named in both resolves to the one under stubs.
		PlayDataLoader.LoadAllPlayData(Path.Combine(root, "stubs"), root);
		// A fixed seed makes the random rolls, and so the printed lines, the same on each run
		// until ViewIdol reseeds.
		Rand.Seed = 7;
		Current.Game.Maps.Add(map = new Map(20));
		pawn = (Pawn)Spawn("Human", 2, 2);
		Spawn("DiningChair", 8, 8);
		Spawn("Table2x2c", 8, 9);
		var shelf = (Building_ContainerShelf)Spawn("MedTimes_ContainerShelf", 5, 5);
		// Each readable is added to the shelf and read at once. The two note kinds go in as stacks
		// of 5 and the books as single items, which is the count Read prints against.
		foreach (string name in new[] { "Book", "Note", "SkillBook", "SkillNote" })
		{
			shelf.GetDirectlyHeldThings().TryAdd(Make("MedTimes_" + name, name.Contains("Note") ? 5 : 1));
			Read(name, shelf);
		}
		foreach (string idol in new[] { "Idol", "IdolTynan", "IdolPangLi", "IdolRNG" }) ViewIdol(idol);
		RearmTrap();
		Quarry();
		CheesePress();
		Shelf(shelf);
		HangerAndRefrigerator();
	}

	/// <summary>
	/// GetNamed logs an error and gives null for an unknown def name; the stack size is set only
	/// after the thing is made.
	/// </summary>
	static Thing Make(string defName, int count = 1)
	{
		Thing thing = ThingMaker.MakeThing(DefDatabase<ThingDef>.GetNamed(defName));
		thing.stackCount = count;
		return thing;
	}

	/// <summary>
	/// Spawned things belong to the player, and so does the colonist. WorkGiver_WorkAtQuarry needs
	/// this, since it gives no job for a quarry of another faction than the pawn's.
	/// </summary>
	static Thing Spawn(string defName, int x, int z)
	{
		Thing thing = GenSpawn.Spawn(Make(defName), new IntVec3(x, 0, z), map);
		thing.SetFaction(Faction.OfPlayer);
		return thing;
	}

	/// <summary>
	/// Starts the job and ticks the game until the pawn has no job, so a job that never ends keeps
	/// this loop going. A null job, which a giver returns when it finds nothing, fails inside
	/// StartJob when it sets the job's startTick.
	/// </summary>
	static void Run(Job job)
	{
		pawn.jobs.StartJob(job);
		while (pawn.CurJob != null) Find.TickManager.DoSingleTick();
	}

	static void Read(string name, Building_ContainerShelf shelf)
	{
		// Joy starts from a known 0.2, so the printed change is the gain of this reading alone.
		pawn.needs.joy.CurLevel = 0.2f;
		Run(DefDatabase<JoyGiverDef>.GetNamed("MedTimes_Read" + name).Worker.TryGiveJob(pawn));
		Console.WriteLine($"Read{name}: joy 0.20 -> {pawn.needs.joy.CurLevel:F2}, xp: {string.Join(", ", pawn.skills.skills.Select(s => $"{s.def} {s.xpSinceLastLevel:F0}").DefaultIfEmpty("none"))}, "
			+ $"back in the shelf: {shelf.GetDirectlyHeldThings().Where(t => t.def.defName == "MedTimes_" + name).Sum(t => t.stackCount)} of 5 notes or 1 book");
	}

	static void ViewIdol(string idol)
	{
		// Each idol goes on the same cell, and none is removed afterwards.
		Spawn("MedTimes_" + idol, 3, 12);
		var memories = pawn.needs.mood.thoughts.memories.Memories;
		// Memories, hediffs and fired incidents are reset so that each idol acts on one fresh
		// KnowColonistDied memory, a surgical cut and a missing part. The printed changes then
		// belong to that idol alone.
		memories.Clear();
		memories.Add(new Thought_Memory { def = DefDatabase<ThoughtDef>.GetNamed("KnowColonistDied") });
		var hediffs = pawn.health.hediffSet.hediffs;
		hediffs.Clear();
		hediffs.Add(HediffMaker.MakeHediff(HediffDefOf.SurgicalCut, pawn));
		hediffs.Add(HediffMaker.MakeHediff(DefDatabase<HediffDef>.GetNamed("MissingBodyPart"), pawn, new BodyPartRecord { def = new BodyPartDef() }));
		Find.Storyteller.firedIncidents.Clear();
		Rand.Seed = 18; // its first rolls are under 0.2, so each idol's chances come up
		Run(DefDatabase<JoyGiverDef>.GetNamed("MedTimes_View" + idol).Worker.TryGiveJob(pawn));
		Console.WriteLine($"View{idol}: memory age {memories[0].age} of {memories[0].def.DurationTicks}; hediffs {string.Join(", ", hediffs.Select(h => $"{h.def} {h.Severity:F1}"))}; "
			+ $"melee xp {pawn.skills.GetSkill(SkillDefOf.Melee).xpSinceLastLevel:F0}; incident fired: {Find.Storyteller.firedIncidents.FirstOrDefault()?.def.defName ?? "none"}");
	}

	/// <summary>
	/// Asks the named scanner for its candidates and returns the first job it gives for one, or
	/// null when none qualifies; candidates are checked unforced.
	/// </summary>
	static Job WorkJob(string giverDef)
	{
		var giver = (WorkGiver_Scanner)DefDatabase<WorkGiverDef>.GetNamed(giverDef).Worker;
		return giver.PotentialWorkThingsGlobal(pawn).Select(t => giver.JobOnThing(pawn, t)).FirstOrDefault(j => j != null);
	}

	static void RearmTrap()
	{
		var trap = (Building_TrapRearmable)Spawn("MedTimes_RearmableTrap", 10, 2);
		trap.Spring(pawn);
		// Armed and the designation count are printed both before and after the rearm job, so the
		// line shows what springing and rearming each changed.
		Console.Write($"RearmTrap: sprung, armed: {trap.Armed}, designated: {map.designationManager.allDesignations.Count}; ");
		Run(WorkJob("MedTimes_RearmTrap"));
		Console.WriteLine($"rearmed, armed: {trap.Armed}, designated: {map.designationManager.allDesignations.Count}");
	}

	static void Quarry()
	{
		Thing quarry = Spawn("MedTimes_Quarry", 14, 2);
		Run(WorkJob("MedTimes_WorkAtQuarry"));
		// Asking for work again once the chunk lies there shows the quarry giving none, because
		// CanMineNow is false while any item lies on its cell.
		Console.WriteLine($"WorkAtQuarry: at tick {Find.TickManager.TicksGame} {quarry.Position.GetFirstItem(map)?.def.defName ?? "nothing"} lies on the quarry, "
			+ $"mining xp {pawn.skills.GetSkill(SkillDefOf.Mining).xpSinceLastLevel:F0}, more work given: {WorkJob("MedTimes_WorkAtQuarry") != null}");
	}

	static void CheesePress()
	{
		var press = (Building_CheesePress)Spawn("MedTimes_CheesePress", 16, 5);
		Thing milk = Make("Milk", 50);
		press.AddMilk(milk);
		for (int i = 0; i < 100000; i++) Find.TickManager.DoSingleTick();
		Console.WriteLine($"CheesePress: {milk.stackCount} milk left over; " + press.GetInspectString().Replace(Environment.NewLine, "; "));
		// Saves the press to memory and loads a copy, so the two Progress values show whether its
		// saved data keeps the progress.
		var loaded = Scribe.LoadFromMemory<Building_CheesePress>(Scribe.SaveToMemory(press));
		Console.WriteLine($"Save and load of the press: progress {press.Progress:F3} -> {loaded.Progress:F3}, room for milk {loaded.SpaceLeftForMilk}");
		while (!press.Coagulated) Find.TickManager.DoSingleTick();
		Thing cheese = press.TakeOutCheese();
		Console.WriteLine($"CheesePress: took out {cheese.stackCount} {cheese.def}");
	}

	static void Shelf(Building_ContainerShelf shelf)
	{
		Thing book = Spawn("MedTimes_Book", 1, 1);
		// Hauls a loose book with the stock hauling job. The shelf holding it afterwards, and
		// refusing milk, show its storage filter at work.
		Run(HaulAIUtility.HaulToStorageJob(pawn, book));
		Console.Write($"ContainerShelf: book hauled in: {shelf.GetDirectlyHeldThings().Contains(book)}, takes milk: {shelf.Accepts(Make("Milk"))}; ");
		shelf.Destroy(DestroyMode.KillFinalize);
		// After the shelf is destroyed, item stacks of MedTimes defs lying on the map are counted
		// to show what it dropped.
		Console.WriteLine($"destroyed, dropped {map.listerThings.AllThings.Count(t => t.def.defName.StartsWith("MedTimes_") && t.def.category == ThingCategory.Item)} stacks of readables");
	}

	static void HangerAndRefrigerator()
	{
		Thing lantern = Spawn("MedTimes_HangingLantern", 12, 12);
		// The lantern is roofed first, so the 2500 ticks show it staying up. The roof is then
		// removed, and 250 more ticks give CompCeilingHanger a rare tick in which to drop it.
		map.roofGrid.SetRoof(lantern.Position, DefDatabase<RoofDef>.GetNamed("RoofConstructed"));
		Spawn("MedTimes_Refrigerator", 15, 15);
		// One meal lies on the refrigerator's own cell and one on the next cell. CompRefrigerator
		// takes back rot only on its own cell, so the two printed rot values differ.
		Thing inside = Spawn("MedTimes_MealCheese", 15, 15), beside = Spawn("MedTimes_MealCheese", 16, 15);
		for (int i = 0; i < 2500; i++) Find.TickManager.DoSingleTick();
		Console.Write($"CeilingHanger: under the roof, fallen: {lantern.Destroyed}; ");
		map.roofGrid.SetRoof(lantern.Position, null);
		for (int i = 0; i < 250; i++) Find.TickManager.DoSingleTick();
		Console.WriteLine($"roof removed, fallen: {lantern.Destroyed}");
		Console.WriteLine($"Refrigerator: rot of the cheese on it {inside.TryGetComp<CompRottable>().RotProgress:F0}, beside it {beside.TryGetComp<CompRottable>().RotProgress:F0}");
	}
}
