/*
 * Drives the mod's buildings on a fresh game per test. Things are spawned by def name at fixed
 * cells, time advances with Ticks, and state is read back through public members or, after
 * save-and-load round trips, by reflection. The cases cover the cheese press filling, fermenting
 * and being ruined, the shelf's storage limits and drops, a lantern losing its roof, and a
 * refrigerator stopping rot on its own cell.
 */
using System.Linq;
using RimWorld;
using Verse;
using Verse.AI;
using Xunit;
using static MedTimes.Tests.Harness;

namespace MedTimes.Tests
{
	public class BuildingTests
	{
		public BuildingTests() { NewGame(); }

		[Fact]
		public void CheesePressFermentsMilkIntoCheese()
		{
			var press = Spawn<Building_CheesePress>("MedTimes_CheesePress", 16, 5);
			Thing milk = Make("Milk", 50);
			// Putting 50 milk into the press leaves 10 on the stack, so the press holds 40 at
			// most.
			press.AddMilk(milk);
			Assert.Equal(10, milk.stackCount);
			Assert.Null(press.TakeOutCheese());
			Ticks(210000);
			// The press is already full, so this batch must not go in. A progress of 0.5 after
			// 210000 ticks at 21 degrees means a full batch takes 420000 ticks at that speed.
			press.AddMilk(Make("Milk", 40));
			Assert.Equal(0.5f, press.Progress, 3);
			map.mapTemperature.OutdoorTemp = 10f;
			Assert.Contains("Contains 40/40 milk", press.GetInspectString());
			Assert.Contains("at 55% speed", press.GetInspectString());
			map.mapTemperature.OutdoorTemp = 21f;
			Ticks(300000, () => press.Coagulated);
			Assert.Equal(0, press.SpaceLeftForMilk);
			// Milk offered to the coagulated press is refused, so 40 cheese come out, not 45.
			press.AddMilk(5);
			Thing cheese = press.TakeOutCheese();
			Assert.Equal("MedTimes_MealCheese", cheese.def.defName);
			Assert.Equal(40, cheese.stackCount);
			Assert.Equal(40, press.SpaceLeftForMilk);
		}

		[Fact]
		public void TemperatureRuinEmptiesThePress()
		{
			var press = Spawn<Building_CheesePress>("MedTimes_CheesePress", 16, 5);
			press.AddMilk(30);
			map.mapTemperature.OutdoorTemp = 100f;
			Ticks(2500);
			Assert.Equal(40, press.SpaceLeftForMilk);
			Assert.Equal(0f, press.Progress);
		}

		[Fact]
		public void ShelfTakesHauledReadablesUpToTwentyStacksAndRefusesOthers()
		{
			var shelf = Spawn<Building_ContainerShelf>("MedTimes_ContainerShelf", 5, 5);
			Thing book = Spawn<Thing>("MedTimes_Book", 1, 1);
			Run(HaulAIUtility.HaulToStorageJob(pawn, book));
			Assert.True(shelf.GetDirectlyHeldThings().Contains(book));
			Assert.Null(HaulAIUtility.HaulToStorageJob(pawn, Spawn<Thing>("Milk", 1, 2)));
			// The loop starts at 1 because the hauled book is already inside, so it fills the
			// shelf to 20 stacks.
			for (int i = 1; i < 20; i++) shelf.GetDirectlyHeldThings().TryAdd(Make("MedTimes_Book"));
			Assert.False(shelf.Accepts(Make("MedTimes_Book")));
			Thing note = Make("MedTimes_Note");
			Assert.False(shelf.Accepts(note));
			// Dropping the book frees the twentieth slot, so the note refused for lack of room is
			// now taken, and the dropped book lies forbidden.
			Assert.True(shelf.TryDrop(book));
			Assert.True(book.Spawned && book.IsForbidden(pawn));
			Assert.True(shelf.Accepts(note));
		}

		[Theory]
		[InlineData(DestroyMode.KillFinalize, 2)]
		[InlineData(DestroyMode.Vanish, 0)]
		public void DestroyedShelfDropsItsContentsUnlessItVanishes(DestroyMode mode, int dropped)
		{
			var shelf = Spawn<Building_ContainerShelf>("MedTimes_ContainerShelf", 5, 5);
			shelf.GetDirectlyHeldThings().TryAdd(Make("MedTimes_Book"));
			shelf.GetDirectlyHeldThings().TryAdd(Make("MedTimes_Note", 3));
			shelf.Destroy(mode);
			// The book and the three notes are one stack each, hence 2 dropped items. In either
			// mode the shelf leaves the haul destination list.
			Assert.Equal(dropped, map.listerThings.AllThings.Count(t => t.def.category == ThingCategory.Item));
			Assert.Empty(map.haulDestinationManager.AllHaulDestinationsListInPriorityOrder);
		}

		[Fact]
		public void HangerFallsWhenTheRoofGoes()
		{
			Thing lantern = Spawn<Thing>("MedTimes_HangingLantern", 12, 12);
			map.roofGrid.SetRoof(lantern.Position, DefDatabase<RoofDef>.GetNamed("RoofConstructed"));
			Ticks(500);
			Assert.False(lantern.Destroyed);
			map.roofGrid.SetRoof(lantern.Position, null);
			// The clock reaches 750, a multiple of 250, so a rare tick falls within these 250
			// ticks.
			Ticks(250);
			Assert.True(lantern.Destroyed);
		}

		[Fact]
		public void RefrigeratorKeepsFoodOnItsCellFresh()
		{
			Thing inside = Spawn<Thing>("MedTimes_MealCheese", 15, 15);
			Spawn<Thing>("MedTimes_Refrigerator", 15, 15);
			Thing beside = Spawn<Thing>("MedTimes_MealCheese", 16, 15);
			Ticks(2500);
			Assert.Equal(0f, inside.TryGetComp<CompRottable>().RotProgress);
			// At 21 degrees the stub's rot rate is 1, so the meal beside the fridge reaches 2500
			// rot in 2500 ticks, while the one on the fridge's cell gets none.
			Assert.Equal(2500f, beside.TryGetComp<CompRottable>().RotProgress);
		}

		static T SaveAndLoad<T>(T obj) where T : IExposable => Scribe.LoadFromMemory<T>(Scribe.SaveToMemory(obj));

		[Fact]
		public void SaveAndLoadKeepsTheState()
		{
			var press = Spawn<Building_CheesePress>("MedTimes_CheesePress", 16, 5);
			press.AddMilk(25);
			Ticks(2500);
			var loadedPress = SaveAndLoad(press);
			Assert.Equal(15, loadedPress.SpaceLeftForMilk);
			Assert.Equal(press.Progress, loadedPress.Progress);

			var shelf = Spawn<Building_ContainerShelf>("MedTimes_ContainerShelf", 5, 5);
			for (int i = 0; i < 19; i++) shelf.GetDirectlyHeldThings().TryAdd(Make("MedTimes_Book"));
			ThingOwner loadedShelf = SaveAndLoad(shelf).GetDirectlyHeldThings();
			Assert.Equal(19, loadedShelf.Count);
			Assert.True(loadedShelf.TryAdd(Make("MedTimes_Note")));
			Assert.False(loadedShelf.TryAdd(Make("MedTimes_Note")));

			var trap = Spawn<Building_TrapRearmable>("MedTimes_RearmableTrap", 10, 2);
			trap.Spring(pawn);
			Assert.False(SaveAndLoad(trap).Armed);

			var quarry = Spawn<ThingWithComps>("MedTimes_Quarry", 14, 2);
			for (int i = 0; i < 600; i++) quarry.GetComp<CompQuarryWorker>().MineWorkDone(pawn);
			Assert.Equal(600f, Field(SaveAndLoad(quarry).GetComp<CompQuarryWorker>(), "workDone"));

			pawn.inventory.innerContainer.TryAdd(Make("MedTimes_Note", 2));
			pawn.jobs.StartJob(Give("MedTimes_ReadNote"));
			Ticks(10);
			JobDriver loadedDriver = SaveAndLoad(pawn.jobs.curDriver);
			Assert.True((bool)Field(loadedDriver, "readingFromInventory"));
			// TicksGame is 2510 after the press's 2500 ticks and these 10, so the last exhaust
			// tick is 2501, the first tick of the reading job.
			Assert.Equal(Find.TickManager.TicksGame - 9, Field(loadedDriver, "LastExaustTick"));
		}
	}
}
