// A plain stand-in of the game (RimWorld), not the game: things, comps, containers and storage.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RimWorld;

namespace Verse
{
	public enum DestroyMode { Vanish, KillFinalize, Deconstruct }
	public enum WipeMode { Vanish, VanishOrMoveAside }
	public enum ThingPlaceMode { Direct, Near }
	public enum LookMode { Value, Deep, Def }

	public abstract class Gizmo { }

	public class Thing : IExposable
	{
		public ThingDef def;
		public int stackCount = 1;
		public ThingOwner holdingOwner;
		public bool forbidden;
		Map map;
		IntVec3 position = IntVec3.Invalid;
		Faction faction;
		bool destroyed;

		public Map Map => map;
		public bool Spawned => map != null;
		public bool Destroyed => destroyed;
		public Faction Faction => faction;
		public Rot4 Rotation { get; set; }
		public virtual IntVec3 Position { get => position; set => position = value; }
		public float AmbientTemperature => map?.mapTemperature.OutdoorTemp ?? 21f;

		public void SetFaction(Faction newFaction) => faction = newFaction;
		public virtual void PostMake() { }
		public virtual void SpawnSetup(Map map, bool respawningAfterLoad) { this.map = map; map.listerThings.AllThings.Add(this); }
		public virtual void DeSpawn(DestroyMode mode = DestroyMode.Vanish) { map.listerThings.AllThings.Remove(this); map = null; }

		public virtual void Destroy(DestroyMode mode = DestroyMode.Vanish)
		{
			if (Spawned) DeSpawn(mode);
			holdingOwner?.Remove(this);
			destroyed = true;
		}

		public virtual void Tick() { }
		public virtual void TickRare() { }
		public virtual string GetInspectString() => "";
		public virtual IEnumerable<Gizmo> GetGizmos() { yield break; }

		public virtual void ExposeData()
		{
			Scribe_Defs.Look(ref def, "def");
			Scribe_Values.Look(ref stackCount, "stackCount", 1);
			Scribe_Values.Look(ref forbidden, "forbidden");
		}

		/// <summary>Splits count off the stack; the whole stack leaves the map or its holder.</summary>
		public Thing SplitOff(int count)
		{
			if (count >= stackCount)
			{
				if (Spawned) DeSpawn();
				holdingOwner?.Remove(this);
				return this;
			}
			Thing piece = ThingMaker.MakeThing(def);
			piece.stackCount = count;
			stackCount -= count;
			return piece;
		}
	}

	public class ThingWithComps : Thing
	{
		public List<ThingComp> comps = new List<ThingComp>();

		public T GetComp<T>() where T : ThingComp => comps.OfType<T>().FirstOrDefault();

		public override void PostMake() { base.PostMake(); InitializeComps(); }

		void InitializeComps()
		{
			comps.Clear();
			foreach (CompProperties props in def.comps)
			{
				var comp = (ThingComp)Activator.CreateInstance(props.compClass);
				comp.parent = this;
				comp.props = props;
				comps.Add(comp);
			}
		}

		public override void ExposeData()
		{
			base.ExposeData();
			if (Scribe.mode == LoadSaveMode.LoadingVars) InitializeComps();
			comps.ForEach(c => c.PostExposeData());
		}

		public override void Tick() { comps.ForEach(c => c.CompTick()); }
		public override void TickRare() { comps.ToList().ForEach(c => c.CompTickRare()); }
		public void BroadcastCompSignal(string signal) { ReceiveCompSignal(signal); comps.ForEach(c => c.ReceiveCompSignal(signal)); }
		protected virtual void ReceiveCompSignal(string signal) { }
	}

	public class Building : ThingWithComps { }

	public class ThingComp
	{
		public ThingWithComps parent;
		public CompProperties props;
		public virtual void CompTick() { }
		public virtual void CompTickRare() { }
		public virtual void PostExposeData() { }
		public virtual void ReceiveCompSignal(string signal) { }
	}

	public static class ThingCompUtility
	{
		public static T TryGetComp<T>(this Thing thing) where T : ThingComp => (thing as ThingWithComps)?.GetComp<T>();
	}

	public static class ThingMaker
	{
		public static Thing MakeThing(ThingDef def, ThingDef stuff = null)
		{
			var thing = (Thing)Activator.CreateInstance(def.thingClass ?? (def.category == ThingCategory.Building ? typeof(Building) : typeof(ThingWithComps)));
			thing.def = def;
			thing.PostMake();
			return thing;
		}
	}

	public static class GenSpawn
	{
		public static Thing Spawn(Thing newThing, IntVec3 loc, Map map, WipeMode wipeMode = WipeMode.Vanish) => Spawn(newThing, loc, map, Rot4.North, wipeMode);

		public static Thing Spawn(Thing newThing, IntVec3 loc, Map map, Rot4 rot, WipeMode wipeMode = WipeMode.Vanish, bool respawningAfterLoad = false)
		{
			newThing.Position = loc;
			newThing.Rotation = rot;
			newThing.SpawnSetup(map, respawningAfterLoad);
			return newThing;
		}
	}

	public static class GenPlace
	{
		/// <summary>Direct places on the cell; Near places on the nearest cell without an item.</summary>
		public static bool TryPlaceThing(Thing thing, IntVec3 center, Map map, ThingPlaceMode mode)
		{
			IntVec3 cell = mode == ThingPlaceMode.Direct ? center : GenRadial.RadialCellsAround(center, 5f, true)
				.FirstOrDefault(c => c.InBounds(map) && c.GetFirstItem(map) == null);
			if (!cell.IsValid) return false;
			GenSpawn.Spawn(thing, cell, map);
			return true;
		}
	}

	public interface IThingHolder
	{
		ThingOwner GetDirectlyHeldThings();
		void GetChildHolders(List<IThingHolder> outChildren);
	}

	public static class ThingOwnerUtility
	{
		public static void AppendThingHoldersFromThings(List<IThingHolder> outThingsHolders, IEnumerable<Thing> container)
		{
			outThingsHolders.AddRange(container.OfType<IThingHolder>());
		}
	}

	public abstract class ThingOwner : IEnumerable<Thing>, IExposable
	{
		protected IThingHolder owner;
		protected int maxStacks = 999999;
		protected LookMode contentsLookMode = LookMode.Deep;

		protected abstract IEnumerable<Thing> Things { get; }
		protected abstract void AddItem(Thing item);
		protected abstract bool RemoveItem(Thing item);
		public int Count => Things.Count();

		Thing Root => owner as Thing ?? (owner as Pawn_InventoryTracker)?.pawn ?? (owner as Pawn_CarryTracker)?.pawn;

		public bool CanAcceptAnyOf(Thing item) => Count < maxStacks || Things.Any(t => t.def == item.def && t.stackCount < t.def.stackLimit);

		/// <summary>Merges into stacks of the same def first; takes what is left while a stack is free.</summary>
		public bool TryAdd(Thing item, bool canMergeWithExistingStacks = true)
		{
			if (item.Spawned) item.DeSpawn();
			item.holdingOwner?.Remove(item);
			foreach (Thing t in Things.Where(t => canMergeWithExistingStacks && t.def == item.def).ToList())
			{
				int moved = Math.Min(item.stackCount, t.def.stackLimit - t.stackCount);
				if (moved <= 0) continue;
				t.stackCount += moved;
				item.stackCount -= moved;
				if (item.stackCount == 0) { item.Destroy(); return true; }
			}
			if (Count >= maxStacks) return false;
			AddItem(item);
			item.holdingOwner = this;
			return true;
		}

		public bool Remove(Thing item)
		{
			if (!RemoveItem(item)) return false;
			item.holdingOwner = null;
			return true;
		}

		public Thing Take(Thing thing, int count) => count >= thing.stackCount ? (Remove(thing) ? thing : null) : thing.SplitOff(count);
		public Thing Take(Thing thing) => Take(thing, thing.stackCount);

		public int TryTransferToContainer(Thing item, ThingOwner otherContainer, int count)
		{
			int taken = Math.Min(count, item.stackCount);
			return otherContainer.TryAdd(Take(item, taken)) ? taken : 0;
		}

		public bool TryDrop(Thing thing, ThingPlaceMode mode, out Thing lastResultingThing) =>
			TryDrop(thing, Root.Position, Root.Map, mode, out lastResultingThing);

		public bool TryDrop(Thing thing, IntVec3 dropLoc, Map map, ThingPlaceMode mode, out Thing lastResultingThing)
		{
			lastResultingThing = Take(thing);
			return GenPlace.TryPlaceThing(lastResultingThing, dropLoc, map, mode);
		}

		public bool TryDropAll(IntVec3 dropLoc, Map map, ThingPlaceMode mode) =>
			Things.ToList().All(t => TryDrop(t, dropLoc, map, mode, out _));

		public virtual void ExposeData()
		{
			Scribe_Values.Look(ref maxStacks, "maxStacks", 999999);
			Scribe_Values.Look(ref contentsLookMode, "contentsLookMode", LookMode.Deep);
		}

		public bool Contains(Thing item) => Things.Contains(item);
		public IEnumerator<Thing> GetEnumerator() => Things.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public class ThingOwner<T> : ThingOwner where T : Thing
	{
		List<T> innerList = new List<T>();

		public ThingOwner(IThingHolder owner) { this.owner = owner; }
		public ThingOwner(IThingHolder owner, bool oneStackOnly, LookMode contentsLookMode = LookMode.Deep) : this(owner)
		{
			maxStacks = oneStackOnly ? 1 : 999999;
			this.contentsLookMode = contentsLookMode;
		}

		public List<T> InnerListForReading => innerList;
		protected override IEnumerable<Thing> Things => innerList;
		protected override void AddItem(Thing item) => innerList.Add((T)item);
		protected override bool RemoveItem(Thing item) => item is T t && innerList.Remove(t);

		public override void ExposeData()
		{
			base.ExposeData();
			Scribe_Collections.Look(ref innerList, "innerList", contentsLookMode);
			if (Scribe.mode == LoadSaveMode.LoadingVars) innerList.ForEach(t => t.holdingOwner = this);
		}
	}

	public class ThingFilter
	{
		public List<ThingDef> thingDefs = new List<ThingDef>();
		public bool Allows(Thing t) => thingDefs.Contains(t.def);
		public void CopyAllowancesFrom(ThingFilter other) => thingDefs = other.thingDefs.ToList();
	}

	public interface IHaulDestination : IStoreSettingsParent
	{
		IntVec3 Position { get; }
		Map Map { get; }
		bool Accepts(Thing t);
	}

	public class HaulDestinationManager
	{
		List<IHaulDestination> destinations = new List<IHaulDestination>();
		public IEnumerable<IHaulDestination> AllHaulDestinationsListInPriorityOrder =>
			destinations.OrderByDescending(d => d.GetStoreSettings().Priority);
		public void AddHaulDestination(IHaulDestination destination) => destinations.Add(destination);
		public void RemoveHaulDestination(IHaulDestination destination) => destinations.Remove(destination);
	}
}

namespace RimWorld
{
	using Verse;

	public enum StoragePriority { Unstored, Low, Normal, Preferred, Important, Critical }

	public interface IStoreSettingsParent
	{
		bool StorageTabVisible { get; }
		StorageSettings GetStoreSettings();
		StorageSettings GetParentStoreSettings();
	}

	public class StorageSettings : IExposable
	{
		public IStoreSettingsParent owner;
		public ThingFilter filter = new ThingFilter();
		public StoragePriority priority = StoragePriority.Normal;
		public StoragePriority Priority => priority;

		public StorageSettings() { }
		public StorageSettings(IStoreSettingsParent owner) { this.owner = owner; }

		/// <summary>Its own filter must allow the thing, and so must the parent's settings, which bound it.</summary>
		public bool AllowedToAccept(Thing t)
		{
			StorageSettings parent = owner?.GetParentStoreSettings();
			return filter.Allows(t) && (parent == null || parent.AllowedToAccept(t));
		}

		public void CopyFrom(StorageSettings other)
		{
			priority = other.priority;
			filter.CopyAllowancesFrom(other.filter);
		}

		public void ExposeData()
		{
			Scribe_Values.Look(ref priority, "priority", StoragePriority.Normal);
			Scribe_Collections.Look(ref filter.thingDefs, "thingDefs", LookMode.Def);
		}
	}

	public class CompProperties_Rottable : CompProperties { public CompProperties_Rottable() { compClass = typeof(CompRottable); } }

	public class CompRottable : ThingComp
	{
		public float RotProgress { get; set; }
		public override void CompTickRare() { RotProgress += GenTicks.TickRareInterval * GenTemperature.RotRateAtTemperature(parent.AmbientTemperature); }
		public override void PostExposeData() { float rot = RotProgress; Scribe_Values.Look(ref rot, "rotProg"); RotProgress = rot; }
	}

	public class CompProperties_TemperatureRuinable : CompProperties
	{
		public float minSafeTemperature, maxSafeTemperature = 100f, progressPerDegreePerTick = 1E-05f;
		public CompProperties_TemperatureRuinable() { compClass = typeof(CompTemperatureRuinable); }
	}

	/// <summary>Ruin grows with the degrees outside the safe range; when complete it signals "RuinedByTemperature".</summary>
	public class CompTemperatureRuinable : ThingComp
	{
		protected float ruinedPercent;
		public CompProperties_TemperatureRuinable Props => (CompProperties_TemperatureRuinable)props;
		public bool Ruined => ruinedPercent >= 1f;
		public void Reset() => ruinedPercent = 0f;

		public override void CompTickRare()
		{
			if (Ruined) return;
			float t = parent.AmbientTemperature;
			float degrees = t > Props.maxSafeTemperature ? t - Props.maxSafeTemperature : t < Props.minSafeTemperature ? Props.minSafeTemperature - t : 0f;
			ruinedPercent += degrees * Props.progressPerDegreePerTick * GenTicks.TickRareInterval;
			if (Ruined) parent.BroadcastCompSignal("RuinedByTemperature");
		}

		public override void PostExposeData() => Scribe_Values.Look(ref ruinedPercent, "ruinedPercent");
	}
}
