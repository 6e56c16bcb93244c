// A plain stand-in of the game (RimWorld), not the game: jobs, their drivers and toils, run tick by tick, and reservations.
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;

namespace Verse.AI
{
	public enum TargetIndex { None, A, B, C }
	public enum JobCondition { None, Ongoing, Succeeded, Incompletable, InterruptForced }
	public enum ToilCompleteMode { Instant, PatherArrival, Delay, Never }
	public enum PathEndMode { None, OnCell, Touch, ClosestTouch, InteractionCell }

	public class Job
	{
		public JobDef def;
		public int count = -1, startTick = -1;
		public bool ignoreJoyTimeAssignment;
		readonly LocalTargetInfo[] targets;

		public Job(JobDef def, LocalTargetInfo targetA, LocalTargetInfo targetB = default(LocalTargetInfo))
		{
			this.def = def;
			targets = new[] { LocalTargetInfo.Invalid, targetA, targetB, LocalTargetInfo.Invalid };
		}

		public LocalTargetInfo targetA { get => targets[1]; set => targets[1] = value; }
		public LocalTargetInfo targetB => targets[2];
		public LocalTargetInfo GetTarget(TargetIndex ind) => targets[(int)ind];
		public void SetTarget(TargetIndex ind, LocalTargetInfo target) => targets[(int)ind] = target;

		public JobDriver MakeDriver(Pawn driverPawn)
		{
			var driver = (JobDriver)Activator.CreateInstance(def.driverClass);
			driver.pawn = driverPawn;
			driver.job = this;
			return driver;
		}
	}

	public interface IJobEndable
	{
		Pawn GetActor();
		void AddEndCondition(Func<JobCondition> newEndCondition);
	}

	public class Toil : IJobEndable
	{
		public Pawn actor;
		public Action initAction, tickAction;
		public ToilCompleteMode defaultCompleteMode = ToilCompleteMode.Instant;
		public int defaultDuration;
		public bool atomicWithPrevious, handlingFacing;
		public Func<SkillDef> activeSkill;
		public List<Func<JobCondition>> endConditions = new List<Func<JobCondition>>();
		public List<Action> finishActions = new List<Action>();

		public Pawn GetActor() => actor;
		public void AddEndCondition(Func<JobCondition> newEndCondition) => endConditions.Add(newEndCondition);
		public void AddFinishAction(Action newAct) => finishActions.Add(newAct);
	}

	/// <summary>
	/// Runs a job's toils: each toil's initAction when it starts, then each tick the fail conditions, its tickAction and its
	/// complete mode; finish actions when a toil or the job ends. A driver that is ended or replaced stops at once.
	/// </summary>
	public abstract class JobDriver : IExposable, IJobEndable
	{
		public Pawn pawn;
		public Job job;
		public int startTick = -1;
		bool ended;
		List<Toil> toils = new List<Toil>();
		List<Func<JobCondition>> globalFailConditions = new List<Func<JobCondition>>();
		int curToilIndex = -1, nextToilIndex = -1, ticksLeftThisToil, toilStarts;
		bool curToilFinished;

		public Toil CurToil => curToilIndex >= 0 && curToilIndex < toils.Count ? toils[curToilIndex] : null;
		public Map Map => pawn.Map;
		public Thing TargetThingA => job.targetA.Thing;
		bool Stopped => ended || pawn.jobs.curDriver != this;

		public abstract bool TryMakePreToilReservations(bool errorOnFailed);
		protected abstract IEnumerable<Toil> MakeNewToils();
		public virtual void Notify_Starting() { startTick = Find.TickManager.TicksGame; }

		public virtual void ExposeData()
		{
			Scribe_Values.Look(ref startTick, "startTick", -1);
		}

		public Pawn GetActor() => pawn;
		public void AddEndCondition(Func<JobCondition> newEndCondition) => globalFailConditions.Add(newEndCondition);

		public void SetupToils()
		{
			foreach (Toil toil in MakeNewToils())
			{
				toil.actor = pawn;
				toils.Add(toil);
			}
		}

		public void JumpToToil(Toil to)
		{
			nextToilIndex = toils.IndexOf(to);
			ReadyForNextToil();
		}

		public void ReadyForNextToil()
		{
			if (Stopped) return;
			FinishCurToil();
			if (Stopped) return;
			curToilIndex = nextToilIndex >= 0 ? nextToilIndex : curToilIndex + 1;
			nextToilIndex = -1;
			if (CurToil == null)
			{
				EndJobWith(JobCondition.Succeeded);
				return;
			}
			Toil toil = CurToil;
			int start = ++toilStarts;
			curToilFinished = false;
			ticksLeftThisToil = toil.defaultDuration;
			toil.initAction?.Invoke();
			if (start == toilStarts && !Stopped && toil.defaultCompleteMode == ToilCompleteMode.Instant) ReadyForNextToil();
		}

		void FinishCurToil()
		{
			if (curToilFinished || CurToil == null) return;
			curToilFinished = true;
			CurToil.finishActions.ForEach(a => a());
		}

		public void DriverTick()
		{
			Toil toil = CurToil;
			if (Stopped || toil == null) return;
			foreach (Func<JobCondition> cond in globalFailConditions.Concat(toil.endConditions))
			{
				JobCondition result = cond();
				if (result != JobCondition.Ongoing)
				{
					EndJobWith(result);
					return;
				}
			}
			int start = toilStarts;
			toil.tickAction?.Invoke();
			if (start == toilStarts && !Stopped && toil.defaultCompleteMode == ToilCompleteMode.Delay && --ticksLeftThisToil <= 0) ReadyForNextToil();
		}

		public void Notify_PatherArrived()
		{
			if (CurToil?.defaultCompleteMode == ToilCompleteMode.PatherArrival) ReadyForNextToil();
		}

		public void EndJobWith(JobCondition condition)
		{
			if (!Stopped) pawn.jobs.EndCurrentJob(condition);
		}

		public void Cleanup()
		{
			if (ended) return;
			ended = true;
			FinishCurToil();
			pawn.Map?.reservationManager.ReleaseClaimedBy(pawn, job);
		}
	}

	public class Pawn_JobTracker
	{
		public Pawn pawn;
		public Job curJob;
		public JobDriver curDriver;

		public Pawn_JobTracker(Pawn pawn) { this.pawn = pawn; }

		/// <summary>Ends the current job, then reserves, starts and runs the new one up to its first waiting toil.</summary>
		public void StartJob(Job newJob, JobCondition lastJobEndCondition = JobCondition.None, object jobGiver = null, bool resumeCurJobAfterwards = false,
			bool cancelBusyStances = true, object thinkTree = null, object tag = null, bool fromQueue = false, bool canReturnCurJobToPool = false)
		{
			// Only lastJobEndCondition and fromQueue are used. resumeCurJobAfterwards and the rest
			// are ignored, so an interrupted job is never queued to resume as it is in the game.
			if (curJob != null) EndCurrentJob(lastJobEndCondition == JobCondition.None ? JobCondition.InterruptForced : lastJobEndCondition, false);
			curJob = newJob;
			newJob.startTick = Find.TickManager.TicksGame;
			curDriver = newJob.MakeDriver(pawn);
			if (!curDriver.TryMakePreToilReservations(!fromQueue))
			{
				EndCurrentJob(JobCondition.Incompletable);
				return;
			}
			curDriver.Notify_Starting();
			curDriver.SetupToils();
			curDriver.ReadyForNextToil();
		}

		/// <summary>
		/// startNewJob is ignored, and the pawn is left with no job where the game's tracker would
		/// pick the next one; Program.Run relies on this to stop ticking.
		/// </summary>
		public void EndCurrentJob(JobCondition condition, bool startNewJob = true, bool canReturnToPool = true)
		{
			JobDriver driver = curDriver;
			if (driver == null) return;
			driver.Cleanup();
			if (curDriver == driver)
			{
				curDriver = null;
				curJob = null;
			}
		}

		public void JobTrackerTick() => curDriver?.DriverTick();
	}

	public class ReservationManager
	{
		class Reservation { public Pawn claimant; public Job job; public LocalTargetInfo target; }
		readonly List<Reservation> reservations = new List<Reservation>();

		public bool CanReserve(Pawn claimant, LocalTargetInfo target) => !reservations.Any(r => r.target.Equals(target) && r.claimant != claimant);
		public bool ReservedBy(LocalTargetInfo target, Pawn claimant, Job job = null) => reservations.Any(r => r.target.Equals(target) && r.claimant == claimant && (job == null || r.job == job));
		public void Release(LocalTargetInfo target, Pawn claimant, Job job) => reservations.RemoveAll(r => r.target.Equals(target) && r.claimant == claimant && r.job == job);
		public void ReleaseClaimedBy(Pawn claimant, Job job) => reservations.RemoveAll(r => r.claimant == claimant && r.job == job);

		public bool Reserve(Pawn claimant, Job job, LocalTargetInfo target, bool errorOnFailed = true)
		{
			if (!CanReserve(claimant, target))
			{
				if (errorOnFailed) Log.Error(claimant + " could not reserve " + target.Thing);
				return false;
			}
			if (!ReservedBy(target, claimant, job)) reservations.Add(new Reservation { claimant = claimant, job = job, target = target });
			return true;
		}
	}

	/// <summary>Nothing in the stand-in competes for the things and cells that these two claim.</summary>
	public class PhysicalInteractionReservationManager { public void Reserve(Pawn claimant, Job job, LocalTargetInfo target) { } }
	public class PawnDestinationReservationManager { public void Reserve(Pawn p, Job job, IntVec3 loc) { } }

	public static class ReservationUtility
	{
		/// <summary>
		/// maxPawns, stackCount and layer are dropped, so a target takes only one claimant here,
		/// while the game lets up to maxPawns pawns hold it.
		/// </summary>
		public static bool Reserve(this Pawn p, LocalTargetInfo target, Job job, int maxPawns = 1, int stackCount = -1, object layer = null, bool errorOnFailed = true) =>
			p.Map.reservationManager.Reserve(p, job, target, errorOnFailed);

		public static bool CanReserve(this Pawn p, LocalTargetInfo target, int maxPawns = 1, int stackCount = -1, object layer = null, bool ignoreOtherReservations = false) =>
			ignoreOtherReservations || p.Map.reservationManager.CanReserve(p, target);

		/// <summary>
		/// Reach and danger are not checked, so every target counts as reachable, unlike the game,
		/// which also needs a path within maxDanger.
		/// </summary>
		public static bool CanReserveAndReach(this Pawn p, LocalTargetInfo target, PathEndMode peMode, Danger maxDanger, int maxPawns = 1, int stackCount = -1,
			object layer = null, bool ignoreOtherReservations = false) => p.CanReserve(target, maxPawns, stackCount, layer, ignoreOtherReservations);
	}

	/// <summary>Arrives on the next tick: there are no paths in the stand-in.</summary>
	public class Pawn_PathFollower
	{
		public Pawn pawn;
		IntVec3 destination = IntVec3.Invalid;
		public Pawn_PathFollower(Pawn pawn) { this.pawn = pawn; }
		public bool Moving => destination.IsValid;
		public void StartPath(LocalTargetInfo dest, PathEndMode peMode) => destination = dest.Cell;
		public void StopDead() => destination = IntVec3.Invalid;

		public void PatherTick()
		{
			if (!Moving) return;
			pawn.Position = destination;
			destination = IntVec3.Invalid;
			pawn.jobs.curDriver?.Notify_PatherArrived();
		}
	}
}
