// A plain stand-in of the game (RimWorld), not the game: pawns, their needs, skills and health, and the job and work givers.
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using Verse.AI;

namespace Verse
{
	public class Pawn : ThingWithComps
	{
		public Pawn_JobTracker jobs;
		public Pawn_PathFollower pather;
		public Pawn_InventoryTracker inventory;
		public Pawn_CarryTracker carryTracker;
		public Pawn_RotationTracker rotationTracker;
		public Pawn_NeedsTracker needs = new Pawn_NeedsTracker();
		public Pawn_SkillTracker skills = new Pawn_SkillTracker();
		public Pawn_HealthTracker health;
		public Pawn_TimetableTracker timetable = new Pawn_TimetableTracker();

		public Pawn()
		{
			jobs = new Pawn_JobTracker(this);
			pather = new Pawn_PathFollower(this);
			inventory = new Pawn_InventoryTracker();
			carryTracker = new Pawn_CarryTracker();
			rotationTracker = new Pawn_RotationTracker { pawn = this };
			health = new Pawn_HealthTracker(this);
		}

		public Job CurJob => jobs.curJob;

		public override void Tick()
		{
			base.Tick();
			pather.PatherTick();
			jobs.JobTrackerTick();
			health.hediffSet.hediffs.RemoveAll(h => h is Hediff_Injury && h.Severity <= 0f);
		}
	}

	public class Pawn_InventoryTracker
	{
		public ThingOwner<Thing> innerContainer = new ThingOwner<Thing>(null);
		public bool Contains(Thing item) => innerContainer.Contains(item);
	}

	public class Pawn_CarryTracker
	{
		public ThingOwner<Thing> innerContainer = new ThingOwner<Thing>(null, true);
		public Thing CarriedThing => innerContainer.InnerListForReading.FirstOrDefault();
		public bool TryStartCarry(Thing item) => innerContainer.TryAdd(item);
	}

	public class Pawn_RotationTracker
	{
		public Pawn pawn;
		public void FaceCell(IntVec3 c) { if (c != pawn.Position) pawn.Rotation = Rot4.FromIntVec3(c - pawn.Position); }
	}

	public class Hediff
	{
		public HediffDef def;
		public Pawn pawn;
		public BodyPartRecord Part;
		public ThingDef source;
		public virtual float Severity { get; set; }
		public virtual void Heal(float amount) => Severity = Math.Max(0f, Severity - amount);
	}

	public class Hediff_Injury : Hediff { }
	public class Hediff_MissingPart : Hediff { }

	public class BodyPartRecord { public BodyPartDef def; public BodyPartRecord parent; }

	public static class HediffMaker
	{
		public static Hediff MakeHediff(HediffDef def, Pawn pawn, BodyPartRecord partRecord = null)
		{
			var hediff = (Hediff)Activator.CreateInstance(def.hediffClass);
			hediff.def = def;
			hediff.pawn = pawn;
			hediff.Part = partRecord;
			hediff.Severity = def.initialSeverity;
			return hediff;
		}
	}

	public class HediffSet
	{
		public List<Hediff> hediffs = new List<Hediff>();
		public void AddDirect(Hediff hediff) => hediffs.Add(hediff);
	}

	public class Pawn_HealthTracker
	{
		public HediffSet hediffSet = new HediffSet();
		public PawnCapacitiesHandler capacities;
		public Pawn_HealthTracker(Pawn pawn) { capacities = new PawnCapacitiesHandler { pawn = pawn }; }
		public void AddHediff(Hediff hediff) => hediffSet.AddDirect(hediff);
	}

	/// <summary>A capacity is lost while a hediff's stage sets its maximum to zero.</summary>
	public class PawnCapacitiesHandler
	{
		public Pawn pawn;
		/// <summary>
		/// In this stub every stage of every hediff counts, whatever its severity. In the game,
		/// only a hediff's current stage applies, and capacity levels are worked out from body
		/// parts and efficiency before CapableOf compares them.
		/// </summary>
		public bool CapableOf(PawnCapacityDef capacity) => !pawn.health.hediffSet.hediffs
			.SelectMany(h => h.def.stages.SelectMany(s => s.capMods)).Any(m => m.capacity == capacity && m.setMax <= 0f);
	}

	public static class ForbidUtility
	{
		/// <summary>
		/// In this stub, forbidden things bar only player pawns, and nothing else is checked. The
		/// game also applies the pawn's allowed area.
		/// </summary>
		public static bool IsForbidden(this Thing t, Pawn pawn) => t.forbidden && pawn.Faction == Faction.OfPlayer;
		/// <summary>
		/// In this stub warnOnFail is ignored and the flag is always set. The game needs a
		/// forbiddable comp, logs an error when that comp is missing and warnOnFail is true, and
		/// updates its listers.
		/// </summary>
		public static void SetForbidden(this Thing t, bool value, bool warnOnFail = true) => t.forbidden = value;
	}

	public static class Log
	{
		public static void Warning(string text, bool ignoreStopLoggingLimit = false) => Console.WriteLine("Warning: " + text);
		public static void Error(string text, bool ignoreStopLoggingLimit = false) => Console.WriteLine("Error: " + text);
	}
}

namespace RimWorld
{
	using Verse;

	public class Faction { public static readonly Faction OfPlayer = new Faction(); }

	public class StatDef : Def { public float defaultBaseValue = 1f; }
	public class SkillDef : Def { }
	public class JoyKindDef : Def { }
	public class TimeAssignmentDef : Def { public bool allowJoy; }
	public class WorkTypeDef : Def { }
	public class ThoughtStage { public float baseMoodEffect; }
	public class ThoughtDef : Def
	{
		public float durationDays;
		public List<ThoughtStage> stages = new List<ThoughtStage>();
		public int DurationTicks => (int)(durationDays * 60000f);
	}

	public static class StatExtension
	{
		/// <summary>
		/// In this stub only the def's statBases entry counts, or the stat's default when there is
		/// none. The game's GetStatValue also applies stuff, quality, stat parts and
		/// post-processing.
		/// </summary>
		public static float GetStatValue(this Thing thing, StatDef stat, bool applyPostProcess = true) =>
			thing.def.statBases.FirstOrDefault(m => m.stat == stat)?.value ?? stat.defaultBaseValue;
	}

	public static class ThingUtility
	{
		public static bool IsSociallyProper(this Thing t, Pawn p) => true;
		public static bool IsPoliticallyProper(this Thing t, Pawn p) => true;
		/// <summary>
		/// In this stub this is always false. The game reports a thing as burning when a fire is
		/// attached to it or, for immobile things, stands on its cells.
		/// </summary>
		public static bool IsBurning(this Thing t) => false;
		/// <summary>
		/// In this stub, any two different non-null factions count as hostile. The game decides
		/// from the relation between the factions.
		/// </summary>
		public static bool HostileTo(this Thing a, Thing b) => a.Faction != null && b.Faction != null && a.Faction != b.Faction;
	}

	public class SkillRecord
	{
		public SkillDef def;
		public int levelInt;
		public float xpSinceLastLevel;
		/// <summary>
		/// In this stub xp only piles up: there is no learning-rate factor and levelInt never
		/// rises. The game levels the skill up when enough xp has been gained.
		/// </summary>
		public void Learn(float xp, bool direct = false) => xpSinceLastLevel += xp;
	}

	public class Pawn_SkillTracker
	{
		public List<SkillRecord> skills = new List<SkillRecord>();

		public SkillRecord GetSkill(SkillDef skillDef)
		{
			SkillRecord record = skills.FirstOrDefault(s => s.def == skillDef);
			if (record == null) skills.Add(record = new SkillRecord { def = skillDef });
			return record;
		}

		public void Learn(SkillDef sDef, float xp, bool direct = false) => GetSkill(sDef).Learn(xp, direct);
	}

	public class Need { public float curLevelInt = 0.5f; public float CurLevel { get => curLevelInt; set => curLevelInt = Math.Min(1f, Math.Max(0f, value)); } }
	/// <summary>
	/// In this stub the amount is added unchanged. The game scales it by the pawn's tolerance for
	/// the joy kind.
	/// </summary>
	public class Need_Joy : Need { public void GainJoy(float amount, JoyKindDef joyKind) => CurLevel += amount; }
	public class Need_Mood : Need { public ThoughtHandler thoughts = new ThoughtHandler(); }
	public class ThoughtHandler { public MemoryThoughtHandler memories = new MemoryThoughtHandler(); }
	public class MemoryThoughtHandler { public List<Thought_Memory> Memories = new List<Thought_Memory>(); }
	public class Pawn_NeedsTracker { public Need_Joy joy = new Need_Joy(); public Need_Mood mood = new Need_Mood(); }

	public class Thought_Memory
	{
		public ThoughtDef def;
		public int age;
		public float MoodOffset() => def.stages[0].baseMoodEffect;
	}

	public class Pawn_TimetableTracker
	{
		public List<TimeAssignmentDef> times = Enumerable.Repeat(TimeAssignmentDefOf.Anything, 24).ToList();
		public TimeAssignmentDef CurrentAssignment => times[Find.TickManager.TicksGame / 2500 % 24];
		public void SetAssignment(int hour, TimeAssignmentDef ta) => times[hour] = ta;
	}

	public static class TimetableUtility
	{
		public static TimeAssignmentDef GetTimeAssignment(this Pawn pawn) => pawn.timetable?.CurrentAssignment ?? TimeAssignmentDefOf.Anything;
	}

	public enum JoyTickFullJoyAction { None, EndJob, GoToNextToil }

	public static class JoyUtility
	{
		/// <summary>Gains the job's joy for a tick; once joy is full, does the given action.</summary>
		public static void JoyTickCheckEnd(Pawn pawn, JoyTickFullJoyAction fullJoyAction = JoyTickFullJoyAction.EndJob, float extraJoyGainFactor = 1f, Building joySource = null)
		{
			JobDef def = pawn.CurJob.def;
			pawn.needs.joy.GainJoy(extraJoyGainFactor * def.joyGainRate * 0.36f / 2500f, def.joyKind);
			if (pawn.needs.joy.CurLevel <= 0.9999f) return;
			if (fullJoyAction == JoyTickFullJoyAction.EndJob) pawn.jobs.curDriver.EndJobWith(Verse.AI.JobCondition.Succeeded);
			else if (fullJoyAction == JoyTickFullJoyAction.GoToNextToil) pawn.jobs.curDriver.ReadyForNextToil();
		}

		/// <summary>The game gives a thought for the room; the stand-in has no rooms.</summary>
		public static void TryGainRecRoomThought(Pawn pawn) { }
	}

	public static class PawnUtility
	{
		/// <summary>The stand-in has no comfort need.</summary>
		public static void GainComfortFromCellIfPossible(Pawn p, bool chairsOnly = false) { }
	}

	public class JoyGiverDef : Def
	{
		public Type giverClass;
		public JobDef jobDef;
		public List<ThingDef> thingDefs = new List<ThingDef>();
		JoyGiver worker;
		public JoyGiver Worker { get { if (worker == null) { worker = (JoyGiver)Activator.CreateInstance(giverClass, true); worker.def = this; } return worker; } }
	}

	public abstract class JoyGiver
	{
		public JoyGiverDef def;
		public abstract Job TryGiveJob(Pawn pawn);
		public virtual Job TryGiveJobInGatheringArea(Pawn pawn, IntVec3 gatherSpot) => TryGiveJob(pawn);

		/// <summary>The spawned things of the def's thingDefs.</summary>
		protected virtual void GetSearchSet(Pawn pawn, List<Thing> outCandidates)
		{
			outCandidates.Clear();
			outCandidates.AddRange(pawn.Map.listerThings.AllThings.Where(t => def.thingDefs.Contains(t.def)));
		}
	}

	/// <summary>Gives the def's job at the closest usable thing of its thingDefs.</summary>
	public class JoyGiver_InteractBuildingInteractionCell : JoyGiver
	{
		public override Job TryGiveJob(Pawn pawn)
		{
			var candidates = new List<Thing>();
			GetSearchSet(pawn, candidates);
			Thing thing = GenClosest.ClosestThing_Global_Reachable(pawn.Position, pawn.Map, candidates, PathEndMode.InteractionCell, TraverseParms.For(pawn),
				9999f, t => !t.IsForbidden(pawn) && pawn.CanReserve(t));
			return thing == null ? null : new Job(def.jobDef, thing);
		}
	}

	public class WorkGiverDef : Def
	{
		public Type giverClass;
		public WorkTypeDef workType;
		WorkGiver worker;
		public WorkGiver Worker { get { if (worker == null) { worker = (WorkGiver)Activator.CreateInstance(giverClass, true); worker.def = this; } return worker; } }
	}

	public abstract class WorkGiver { public WorkGiverDef def; }

	public abstract class WorkGiver_Scanner : WorkGiver
	{
		public virtual IEnumerable<Thing> PotentialWorkThingsGlobal(Pawn pawn) => null;
		public virtual Job JobOnThing(Pawn pawn, Thing t, bool forced = false) => null;
	}

	public abstract class Building_Trap : Building
	{
		/// <summary>Called when a pawn steps on the trap.</summary>
		public void Spring(Pawn p) => SpringSub(p);
		protected abstract void SpringSub(Pawn p);
	}

	/// <summary>Wounds the pawn that springs it (the stand-in's one injury def stands for the game's damage).</summary>
	public class Building_TrapDamager : Building_Trap
	{
		protected override void SpringSub(Pawn p)
		{
			if (p != null) p.health.AddHediff(HediffMaker.MakeHediff(HediffDefOf.SurgicalCut, p));
		}
	}

	[DefOf] public static class StatDefOf { public static StatDef GeneralLaborSpeed, MiningSpeed; }
	[DefOf] public static class SkillDefOf { public static SkillDef Melee, Mining, Intellectual; }
	[DefOf] public static class HediffDefOf { public static HediffDef SurgicalCut; }
	[DefOf] public static class DesignationDefOf { public static DesignationDef Uninstall; }
	[DefOf] public static class PawnCapacityDefOf { public static PawnCapacityDef Manipulation; }
	[DefOf] public static class TimeAssignmentDefOf { public static TimeAssignmentDef Anything, Work; }
	[DefOf] public static class JobDefOf { public static JobDef HaulToContainer; }
}
