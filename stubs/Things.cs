// A plain stand-in of the game (RimWorld), not the game: things, comps, containers and storage.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RimWorld;

namespace Verse
{
	public enum DestroyMode { Vanish, KillFinalize }
	public enum WipeMode { Vanish, VanishOrMoveAside }
	public enum ThingPlaceMode { Near }
	public enum LookMode { Value, Deep, Def }

	public abstract class Gizmo { }

	public class Thing : IExposable
	{
		public ThingDef def;
		public int stackCount = 1;
		public ThingOwner holdingOwner;
		public bool forbidden;
		public Map Map { get; private set; }
		public bool Spawned => Map != null;
		public bool Destroyed { get; private set; }
		public Faction Faction { get; private set; }
		public Rot4 Rotation { get; set; }
		public IntVec3 Position { get; set; } = IntVec3.Invalid;
		/// <summary>
		/// In this stub an unspawned thing always gets 21, and a spawned one gets the map's outdoor
		/// temperature. The game reads the temperature of the cell or room the thing is in.
		/// </summary>
		public float AmbientTemperature => Map?.mapTemperature.OutdoorTemp ?? 21f;

		public void SetFaction(Faction newFaction) => Faction = newFaction;
		public virtual void PostMake() { }
		public virtual void SpawnSetup(Map map, bool respawningAfterLoad) { Map = map; map.listerThings.AllThings.Add(this); }
		public virtual void DeSpawn(DestroyMode mode = DestroyMode.Vanish) { Map.listerThings.AllThings.Remove(this); Map = null; }

		public virtual void Destroy(DestroyMode mode = DestroyMode.Vanish)
		{
			if (Spawned) DeSpawn(mode);
			holdingOwner?.Remove(this);
			Destroyed = true;
		}

		public virtual void Tick() { }
		public virtual void TickRare() { }
		public virtual string GetInspectString() => "";
		public virtual IEnumerable<Gizmo> GetGizmos() { yield break; }

		public virtual void ExposeData()
		{
			Scribe_Defs.Look(ref def, "def");
			Scribe_Values.Look(ref stackCount, "stackCount", 1);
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

		public override void PostMake()
		{
			comps = def.comps.Select(props =>
			{
				var comp = (ThingComp)Activator.CreateInstance(props.compClass);
				comp.parent = this;
				comp.props = props;
				return comp;
			}).ToList();
		}

		public override void ExposeData()
		{
			base.ExposeData();
			if (Scribe.mode == LoadSaveMode.LoadingVars) PostMake();
			comps.ForEach(c => c.PostExposeData());
		}

		public override void TickRare() => comps.ToList().ForEach(c => c.CompTickRare());
		/// <summary>
		/// In this stub only the thing itself receives the signal. The game also passes it to every
		/// comp's ReceiveCompSignal.
		/// </summary>
		public void BroadcastCompSignal(string signal) => ReceiveCompSignal(signal);
		protected virtual void ReceiveCompSignal(string signal) { }
	}

	public class Building : ThingWithComps { }

	public class ThingComp
	{
		public ThingWithComps parent;
		public CompProperties props;
		public virtual void CompTickRare() { }
		public virtual void PostExposeData() { }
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
		public static Thing Spawn(Thing newThing, IntVec3 loc, Map map, WipeMode wipeMode = WipeMode.Vanish) => Spawn(newThing, loc, map, Rot4.North);

		public static Thing Spawn(Thing newThing, IntVec3 loc, Map map, Rot4 rot, WipeMode wipeMode = WipeMode.Vanish, bool respawningAfterLoad = false)
		{
			newThing.Position = loc;
			newThing.Rotation = rot;
			newThing.SpawnSetup(map, respawningAfterLoad);
			return newThing;
		}
	}

	public interface IThingHolder
	{
		ThingOwner GetDirectlyHeldThings();
		void GetChildHolders(List<IThingHolder> outChildren);
	}

	public static class ThingOwnerUtility
	{
		public static void AppendThingHoldersFromThings(List<IThingHolder> outThingsHolders, IEnumerable<Thing> container) =>
			outThingsHolders.AddRange(container.OfType<IThingHolder>());
	}

	/// <summary>Holds up to maxStacks stacks; a thing it takes leaves the map or its former holder.</summary>
	public abstract class ThingOwner : IEnumerable<Thing>, IExposable
	{
		protected IThingHolder owner;
		protected int maxStacks = 999999;
		protected LookMode contentsLookMode = LookMode.Deep;
		protected abstract IList Things { get; }
		public int Count => Things.Count;
		public bool Contains(Thing item) => Things.Contains(item);
		/// <summary>
		/// In this stub only the count of stacks is checked. The game also looks at how much of the
		/// item can merge into stacks it already holds.
		/// </summary>
		public bool CanAcceptAnyOf(Thing item) => Count < maxStacks;

		/// <summary>
		/// In this stub an added item never merges into an existing stack. The game's TryAdd
		/// absorbs what it can into stacks of the same kind.
		/// </summary>
		public bool TryAdd(Thing item)
		{
			if (!CanAcceptAnyOf(item)) return false;
			if (item.Spawned) item.DeSpawn();
			item.holdingOwner?.Remove(item);
			Things.Add(item);
			item.holdingOwner = this;
			return true;
		}

		public bool Remove(Thing item)
		{
			if (!Contains(item)) return false;
			Things.Remove(item);
			item.holdingOwner = null;
			return true;
		}

		public Thing Take(Thing thing, int count) => count >= thing.stackCount ? (Remove(thing) ? thing : null) : thing.SplitOff(count);

		public int TryTransferToContainer(Thing item, ThingOwner otherContainer, int count)
		{
			Thing taken = Take(item, Math.Min(count, item.stackCount));
			return otherContainer.TryAdd(taken) ? taken.stackCount : 0;
		}

		public bool TryDrop(Thing thing, ThingPlaceMode mode, out Thing lastResultingThing) =>
			TryDrop(thing, ((Thing)owner).Position, ((Thing)owner).Map, mode, out lastResultingThing);

		/// <summary>Onto the nearest cell without an item.</summary>
		public bool TryDrop(Thing thing, IntVec3 dropLoc, Map map, ThingPlaceMode mode, out Thing lastResultingThing)
		{
			lastResultingThing = Take(thing, thing.stackCount);
			IntVec3 cell = GenRadial.RadialCellsAround(dropLoc, 5f, true).FirstOrDefault(c => c.InBounds(map) && c.GetFirstItem(map) == null);
			GenSpawn.Spawn(lastResultingThing, cell, map);
			return true;
		}

		public bool TryDropAll(IntVec3 dropLoc, Map map, ThingPlaceMode mode) => this.ToList().All(t => TryDrop(t, dropLoc, map, mode, out _));

		public virtual void ExposeData()
		{
			Scribe_Values.Look(ref maxStacks, "maxStacks", 999999);
			Scribe_Values.Look(ref contentsLookMode, "contentsLookMode", LookMode.Deep);
		}

		public IEnumerator<Thing> GetEnumerator() => Things.Cast<Thing>().GetEnumerator();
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
		protected override IList Things => innerList;

		public override void ExposeData()
		{
			base.ExposeData();
			Scribe_Collections.Look(ref innerList, "innerList", contentsLookMode);
			innerList.ForEach(t => t.holdingOwner = this);
		}
	}

	public class ThingFilter
	{
		public List<ThingDef> thingDefs = new List<ThingDef>();
		public bool Allows(Thing t) => thingDefs.Contains(t.def);
	}

	public interface IHaulDestination : IStoreSettingsParent
	{
		IntVec3 Position { get; }
		Map Map { get; }
		bool Accepts(Thing t);
	}

	public class HaulDestinationManager
	{
		public List<IHaulDestination> AllHaulDestinationsListInPriorityOrder = new List<IHaulDestination>();
		/// <summary>
		/// In this stub destinations stay in the order they were added. The game keeps this list
		/// sorted by storage priority.
		/// </summary>
		public void AddHaulDestination(IHaulDestination destination) => AllHaulDestinationsListInPriorityOrder.Add(destination);
		public void RemoveHaulDestination(IHaulDestination destination) => AllHaulDestinationsListInPriorityOrder.Remove(destination);
	}
}

namespace RimWorld
{
	using Verse;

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
		public StorageSettings() { }
		public StorageSettings(IStoreSettingsParent owner) { this.owner = owner; }

		/// <summary>Its own filter must allow the thing, and so must the parent's settings, which bound it.</summary>
		public bool AllowedToAccept(Thing t) => filter.Allows(t) && owner?.GetParentStoreSettings()?.AllowedToAccept(t) != false;
		public void CopyFrom(StorageSettings other) => filter.thingDefs = other.filter.thingDefs.ToList();
		public void ExposeData() => Scribe_Collections.Look(ref filter.thingDefs, "thingDefs", LookMode.Def);
	}

	public class CompProperties_Rottable : CompProperties { public CompProperties_Rottable() { compClass = typeof(CompRottable); } }

	public class CompRottable : ThingComp
	{
		public float RotProgress { get; set; }
		public override void CompTickRare() => RotProgress += GenTicks.TickRareInterval * GenTemperature.RotRateAtTemperature(parent.AmbientTemperature);
	}

	public class CompProperties_TemperatureRuinable : CompProperties
	{
		public float minSafeTemperature, maxSafeTemperature, progressPerDegreePerTick = 1E-05f;
		public CompProperties_TemperatureRuinable() { compClass = typeof(CompTemperatureRuinable); }
	}

	/// <summary>Ruin grows with the degrees outside the safe range; when complete it signals "RuinedByTemperature".</summary>
	public class CompTemperatureRuinable : ThingComp
	{
		float ruinedPercent;
		public CompProperties_TemperatureRuinable Props => (CompProperties_TemperatureRuinable)props;
		public bool Ruined => ruinedPercent >= 1f;
		public void Reset() => ruinedPercent = 0f;

		public override void CompTickRare()
		{
			float t = parent.AmbientTemperature;
			float degrees = Math.Max(0f, Math.Max(t - Props.maxSafeTemperature, Props.minSafeTemperature - t));
			if (Ruined || degrees == 0f) return;
			ruinedPercent += degrees * Props.progressPerDegreePerTick * GenTicks.TickRareInterval;
			if (Ruined) parent.BroadcastCompSignal("RuinedByTemperature");
		}

		public override void PostExposeData() => Scribe_Values.Look(ref ruinedPercent, "ruinedPercent");
	}
}
