// A plain stand-in of the game (RimWorld), not the game: cells, the map, its managers, the game's clock and the storyteller.
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using Verse.AI;

namespace Verse
{
	public struct IntVec3 : IEquatable<IntVec3>
	{
		public int x, y, z;
		public IntVec3(int x, int y, int z) { this.x = x; this.y = y; this.z = z; }
		public static readonly IntVec3 Invalid = new IntVec3(-1000, -1000, -1000);
		public bool IsValid => y >= 0;
		public int LengthHorizontalSquared => x * x + z * z;
		public static IntVec3 operator +(IntVec3 a, IntVec3 b) => new IntVec3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static IntVec3 operator -(IntVec3 a, IntVec3 b) => new IntVec3(a.x - b.x, a.y - b.y, a.z - b.z);
		public static bool operator ==(IntVec3 a, IntVec3 b) => a.Equals(b);
		public static bool operator !=(IntVec3 a, IntVec3 b) => !a.Equals(b);
		public bool Equals(IntVec3 o) => x == o.x && y == o.y && z == o.z;
		public override bool Equals(object o) => o is IntVec3 v && Equals(v);
		public override int GetHashCode() => (x * 397 + y) * 397 + z;
	}

	public struct Rot4
	{
		readonly int rotInt;
		public Rot4(int rot) { rotInt = rot & 3; }
		public static Rot4 North => new Rot4(0);
		public int AsInt => rotInt;
		public IntVec3 FacingCell => new[] { new IntVec3(0, 0, 1), new IntVec3(1, 0, 0), new IntVec3(0, 0, -1), new IntVec3(-1, 0, 0) }[rotInt];
		public static Rot4 FromIntVec3(IntVec3 offset) => new Rot4(offset.x > 0 ? 1 : offset.x < 0 ? 3 : offset.z < 0 ? 2 : 0);
	}

	/// <summary>
	/// The constructor keeps neither the cell nor the map, unlike the game's TargetInfo, which
	/// holds both.
	/// </summary>
	public struct TargetInfo { public TargetInfo(IntVec3 cell, Map map, bool allowNullMap = false) { } }

	public struct LocalTargetInfo
	{
		Thing thingInt;
		IntVec3 cellInt;
		bool hasCell;
		public static LocalTargetInfo Invalid => default(LocalTargetInfo);
		public Thing Thing => thingInt;
		public IntVec3 Cell => thingInt?.Position ?? (hasCell ? cellInt : IntVec3.Invalid);
		public bool IsValid => thingInt != null || hasCell;
		public static implicit operator LocalTargetInfo(Thing t) => new LocalTargetInfo { thingInt = t };
		public static implicit operator LocalTargetInfo(IntVec3 c) => new LocalTargetInfo { cellInt = c, hasCell = c.IsValid };
		public bool Equals(LocalTargetInfo o) => thingInt == o.thingInt && cellInt == o.cellInt;
	}

	public enum Danger { None, Deadly }

	public class Map
	{
		public IntVec3 Size;
		public ListerThings listerThings = new ListerThings();
		public ThingGrid thingGrid;
		public RoofGrid roofGrid = new RoofGrid();
		public MapTemperature mapTemperature = new MapTemperature();
		public DesignationManager designationManager = new DesignationManager();
		public ReservationManager reservationManager = new ReservationManager();
		public PhysicalInteractionReservationManager physicalInteractionReservationManager = new PhysicalInteractionReservationManager();
		public PawnDestinationReservationManager pawnDestinationReservationManager = new PawnDestinationReservationManager();
		public HaulDestinationManager haulDestinationManager = new HaulDestinationManager();

		public Map(int size) { Size = new IntVec3(size, 1, size); thingGrid = new ThingGrid(this); }
	}

	public class ListerThings { public List<Thing> AllThings = new List<Thing>(); }

	public class ThingGrid
	{
		readonly Map map;
		public ThingGrid(Map map) { this.map = map; }
		public List<Thing> ThingsListAt(IntVec3 c) => map.listerThings.AllThings.Where(t => t.Position == c).ToList();
		public Thing ThingAt(IntVec3 c, ThingCategory cat) => ThingsListAt(c).FirstOrDefault(t => t.def.category == cat);
	}

	public class RoofGrid
	{
		readonly Dictionary<IntVec3, RoofDef> roofs = new Dictionary<IntVec3, RoofDef>();
		public bool Roofed(IntVec3 c) => roofs.ContainsKey(c);
		public void SetRoof(IntVec3 c, RoofDef def) { if (def == null) roofs.Remove(c); else roofs[c] = def; }
	}

	/// <summary>
	/// Outdoor temperature is a plain field that starts at 21 and is set by hand in tests, unlike
	/// the game, where it is a computed value with no setter.
	/// </summary>
	public class MapTemperature { public float OutdoorTemp = 21f; }

	public class Designation
	{
		public LocalTargetInfo target;
		public DesignationDef def;
		public Designation(LocalTargetInfo target, DesignationDef def) { this.target = target; this.def = def; }
	}

	public class DesignationManager
	{
		public List<Designation> allDesignations = new List<Designation>();
		public void AddDesignation(Designation d) => allDesignations.Add(d);
		public void RemoveDesignation(Designation d) => allDesignations.Remove(d);
		public Designation DesignationOn(Thing t, DesignationDef def) => allDesignations.FirstOrDefault(d => d.target.Thing == t && d.def == def);
		public IEnumerable<Designation> SpawnedDesignationsOfDef(DesignationDef def) => allDesignations.Where(d => d.def == def && d.target.Thing?.Spawned != false).ToList();
		public void TryRemoveDesignationOn(Thing t, DesignationDef def) { Designation d = DesignationOn(t, def); if (d != null) RemoveDesignation(d); }
	}

	public static class GridsUtility
	{
		public static bool InBounds(this IntVec3 c, Map map) => c.x >= 0 && c.z >= 0 && c.x < map.Size.x && c.z < map.Size.z;
		public static Building GetEdifice(this IntVec3 c, Map map) => map.thingGrid.ThingAt(c, ThingCategory.Building) as Building;
		public static Thing GetFirstItem(this IntVec3 c, Map map) => map.thingGrid.ThingAt(c, ThingCategory.Item);
		public static bool Roofed(this IntVec3 c, Map map) => map.roofGrid.Roofed(c);
		/// <summary>
		/// Every cell gives Danger.None for every pawn in this stub, unlike the game, which works
		/// out the danger for that pawn.
		/// </summary>
		public static Danger GetDangerFor(this IntVec3 c, Pawn p, Map map) => Danger.None;
	}

	public static class GenRadial
	{
		public static IEnumerable<IntVec3> RadialCellsAround(IntVec3 center, float radius, bool useCenter)
		{
			int r = (int)radius;
			return from dx in Enumerable.Range(-r, 2 * r + 1)
				   from dz in Enumerable.Range(-r, 2 * r + 1)
				   let c = new IntVec3(center.x + dx, 0, center.z + dz)
				   where (useCenter || c != center) && dx * dx + dz * dz <= radius * radius
				   orderby dx * dx + dz * dz
				   select c;
		}
	}

	public static class GenTicks { public const int TickRareInterval = 250; }

	public class TickManager
	{
		int ticksGameInt;
		public int TicksGame => ticksGameInt;

		/// <summary>Ticks every spawned thing; every TickRareInterval ticks, their rare tick too.</summary>
		public void DoSingleTick()
		{
			ticksGameInt++;
			foreach (Map map in Find.Maps)
				foreach (Thing thing in map.listerThings.AllThings.ToList().Where(t => t.Spawned))
				{
					// Each spawned thing gets Tick and, on multiples of 250, TickRare whatever its
					// ticker type, and every rare tick lands on the same tick. The game ticks a
					// thing only by its ticker type and spreads rare ticks across the interval.
					thing.Tick();
					if (ticksGameInt % GenTicks.TickRareInterval == 0 && thing.Spawned) thing.TickRare();
				}
		}
	}

	public class Game
	{
		public List<Map> Maps = new List<Map>();
		public TickManager tickManager = new TickManager();
		public Storyteller storyteller = new Storyteller();
	}

	public static class Current { public static Game Game = new Game(); }

	public static class Find
	{
		public static List<Map> Maps => Current.Game.Maps;
		public static TickManager TickManager => Current.Game.tickManager;
		public static Storyteller Storyteller => Current.Game.storyteller;
	}
}

namespace RimWorld
{
	using Verse;

	public class IncidentDef : Def { }

	public class FiringIncident
	{
		public IncidentDef def;
		public FiringIncident(IncidentDef def) { this.def = def; }
	}

	/// <summary>Offers every IncidentDef and keeps what it fired; it makes nothing happen on the map.</summary>
	public class Storyteller
	{
		public List<FiringIncident> firedIncidents = new List<FiringIncident>();
		public IEnumerable<FiringIncident> MakeIncidentsForInterval() => DefDatabase<IncidentDef>.AllDefs.Select(d => new FiringIncident(d));
		public bool TryFire(FiringIncident fi) { firedIncidents.Add(fi); return true; }
	}

	public static class GenTemperature
	{
		public static float RotRateAtTemperature(float t) => t < 0f ? 0f : t < 10f ? t / 10f : 1f;
	}
}
