// A plain stand-in of the game (RimWorld), not the game: the toils, fail conditions, searches and hauling that jobs use.
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;

namespace Verse.AI
{
	public static class Toils_Goto
	{
		public static Toil GotoThing(TargetIndex ind, PathEndMode peMode)
		{
			Toil toil = new Toil { defaultCompleteMode = ToilCompleteMode.PatherArrival };
			toil.initAction = () => toil.actor.pather.StartPath(toil.actor.CurJob.GetTarget(ind), peMode);
			return toil;
		}
	}

	public static class Toils_Jump
	{
		public static Toil Jump(Toil jumpTarget) => JumpIf(jumpTarget, () => true);

		public static Toil JumpIf(Toil jumpTarget, Func<bool> condition)
		{
			Toil toil = new Toil();
			toil.initAction = () => { if (condition()) toil.actor.jobs.curDriver.JumpToToil(jumpTarget); };
			return toil;
		}
	}

	public static class Toils_General
	{
		public static Toil Wait(int ticks, TargetIndex face = TargetIndex.None)
		{
			// In this stub the face argument is ignored. The game's Wait turns the pawn toward
			// that target each tick.
			Toil toil = new Toil { defaultCompleteMode = ToilCompleteMode.Delay, defaultDuration = ticks };
			toil.initAction = () => toil.actor.pather.StopDead();
			return toil;
		}
	}

	public static class Toils_Misc
	{
		public static Toil TakeItemFromInventoryToCarrier(Pawn pawn, TargetIndex itemInd)
		{
			Toil toil = new Toil();
			toil.initAction = delegate
			{
				Job job = pawn.CurJob;
				Thing item = job.GetTarget(itemInd).Thing;
				pawn.inventory.innerContainer.TryTransferToContainer(item, pawn.carryTracker.innerContainer, job.count < 0 ? item.stackCount : job.count);
				job.SetTarget(itemInd, pawn.carryTracker.CarriedThing);
			};
			return toil;
		}
	}

	public static class Toils_Haul
	{
		public static Toil TakeToInventory(TargetIndex ind, int count)
		{
			Toil toil = new Toil();
			toil.initAction = delegate
			{
				Thing thing = toil.actor.CurJob.GetTarget(ind).Thing;
				toil.actor.inventory.innerContainer.TryAdd(thing.SplitOff(Math.Min(count, thing.stackCount)));
			};
			return toil;
		}
	}

	public static class Toils_Ingest
	{
		/// <summary>Faces the first cardinal neighbour with an eating surface and makes it the surface target.</summary>
		public static Toil FindAdjacentEatSurface(TargetIndex eatSurfaceInd, TargetIndex foodInd)
		{
			Toil toil = new Toil();
			toil.initAction = delegate
			{
				Pawn actor = toil.actor;
				for (int i = 0; i < 4; i++)
				{
					IntVec3 c = actor.Position + new Rot4(i).FacingCell;
					if (c.GetEdifice(actor.Map)?.def.surfaceType == SurfaceType.Eat)
					{
						actor.CurJob.SetTarget(eatSurfaceInd, c);
						actor.rotationTracker.FaceCell(c);
						return;
					}
				}
			};
			return toil;
		}
	}

	public static class ToilFailConditions
	{
		public static T FailOn<T>(this T f, Func<bool> condition) where T : IJobEndable
		{
			f.AddEndCondition(() => condition() ? JobCondition.Incompletable : JobCondition.Ongoing);
			return f;
		}

		static Thing Target(IJobEndable f, TargetIndex ind) => f.GetActor().CurJob.GetTarget(ind).Thing;

		public static T FailOnDestroyedOrNull<T>(this T f, TargetIndex ind) where T : IJobEndable => f.FailOn(() => Target(f, ind)?.Destroyed != false);
		public static T FailOnDespawnedOrNull<T>(this T f, TargetIndex ind) where T : IJobEndable => f.FailOn(() => Target(f, ind)?.Spawned != true);
		public static T FailOnDespawnedNullOrForbidden<T>(this T f, TargetIndex ind) where T : IJobEndable =>
			f.FailOn(() => Target(f, ind)?.Spawned != true || Target(f, ind).IsForbidden(f.GetActor()));
		public static T FailOnDestroyedNullOrForbidden<T>(this T f, TargetIndex ind) where T : IJobEndable =>
			f.FailOn(() => Target(f, ind)?.Destroyed != false || Target(f, ind).IsForbidden(f.GetActor()));
		public static T FailOnBurningImmobile<T>(this T f, TargetIndex ind) where T : IJobEndable => f.FailOn(() => Target(f, ind)?.IsBurning() == true);
		public static T FailOnThingHavingDesignation<T>(this T f, TargetIndex ind, DesignationDef def) where T : IJobEndable =>
			f.FailOn(() => f.GetActor().Map.designationManager.DesignationOn(Target(f, ind), def) != null);

		/// <summary>Touching is standing on the target's cell or next to it.</summary>
		public static T FailOnCannotTouch<T>(this T f, TargetIndex ind, PathEndMode peMode) where T : IJobEndable =>
			f.FailOn(delegate
			{
				// In this stub peMode is ignored. The game checks whether the pawn can touch the
				// target for that path end mode, so a building's whole footprint counts.
				IntVec3 d = f.GetActor().CurJob.GetTarget(ind).Cell - f.GetActor().Position;
				return Math.Abs(d.x) > 1 || Math.Abs(d.z) > 1;
			});

		/// <summary>
		/// In this stub the toil is returned unchanged. The game attaches a progress bar effecter
		/// to it.
		/// </summary>
		public static Toil WithProgressBarToilDelay(this Toil toil, TargetIndex ind) => toil;
	}

	public enum TraverseMode { ByPawn, PassDoors, NoPassClosedDoors }

	/// <summary>Every cell can be reached in the stand-in, so the parameters are not kept.</summary>
	public struct TraverseParms
	{
		public static TraverseParms For(Pawn pawn, Danger maxDanger = Danger.Deadly, TraverseMode mode = TraverseMode.ByPawn, bool canBash = false) =>
			new TraverseParms();
	}

	public static class HaulAIUtility
	{
		/// <summary>A job to carry the thing into the best haul destination that accepts it, or null where none does.</summary>
		public static Job HaulToStorageJob(Pawn p, Thing t)
		{
			// In this stub only destinations that are Things count, and the nearest accepting one
			// wins. The game also weighs storage priority and stockpile cells.
			IHaulDestination dest = p.Map.haulDestinationManager.AllHaulDestinationsListInPriorityOrder
				.Where(d => d.Accepts(t)).OrderBy(d => (d.Position - p.Position).LengthHorizontalSquared).FirstOrDefault();
			return dest is Thing container ? new Job(JobDefOf.HaulToContainer, t, container) { count = t.stackCount } : null;
		}
	}

	/// <summary>Picks up target A unless it is carried already, walks to container B and puts it in.</summary>
	public class JobDriver_HaulToContainer : JobDriver
	{
		/// <summary>
		/// In this stub only container B is reserved. The game's driver reserves the thing being
		/// hauled as well.
		/// </summary>
		public override bool TryMakePreToilReservations(bool errorOnFailed) => pawn.Reserve(job.targetB, job, 1, -1, null, errorOnFailed);

		protected override IEnumerable<Toil> MakeNewToils()
		{
			this.FailOnDestroyedOrNull(TargetIndex.A);
			Toil deliver = Toils_Goto.GotoThing(TargetIndex.B, PathEndMode.Touch);
			yield return Toils_Jump.JumpIf(deliver, () => pawn.carryTracker.CarriedThing == job.targetA.Thing);
			yield return Toils_Goto.GotoThing(TargetIndex.A, PathEndMode.Touch);
			yield return new Toil { initAction = () => pawn.carryTracker.TryStartCarry(job.targetA.Thing) };
			yield return deliver;
			yield return new Toil
			{
				initAction = () => ((IThingHolder)job.targetB.Thing).GetDirectlyHeldThings().TryAdd(job.targetA.Thing)
			};
		}
	}

	public static class GenClosest
	{
		/// <summary>
		/// In this stub regions and reachability are ignored, and only BuildingArtificial requests
		/// match anything.
		/// </summary>
		public static Thing ClosestThingReachable(IntVec3 root, Map map, ThingRequest thingReq, PathEndMode peMode, TraverseParms traverseParams,
			float maxDistance = 9999f, Predicate<Thing> validator = null, IEnumerable<Thing> customGlobalSearchSet = null, int searchRegionsMin = 0,
			int searchRegionsMax = -1, bool forceAllowGlobalSearch = false, RegionType traversableRegionTypes = RegionType.Set_Passable,
			bool ignoreEntirelyForbiddenRegions = false) =>
			ClosestThing_Global_Reachable(root, map, map.listerThings.AllThings.Where(thingReq.Accepts), peMode, traverseParams, maxDistance, validator);

		/// <summary>The valid thing within reach of the highest priority, the closest among equals.</summary>
		public static Thing ClosestThing_Global_Reachable(IntVec3 center, Map map, IEnumerable<Thing> searchSet, PathEndMode peMode, TraverseParms traverseParams,
			float maxDistance = 9999f, Predicate<Thing> validator = null, Func<Thing, float> priorityGetter = null) =>
			searchSet.Where(t => (t.Position - center).LengthHorizontalSquared <= maxDistance * maxDistance && (validator == null || validator(t)))
				.OrderByDescending(t => priorityGetter?.Invoke(t) ?? 0f).ThenBy(t => (t.Position - center).LengthHorizontalSquared).FirstOrDefault();
	}

	public enum RegionType { Set_Passable }
	public enum ThingRequestGroup { Undefined, BuildingArtificial }

	public struct ThingRequest
	{
		public ThingRequestGroup group;
		public static ThingRequest ForGroup(ThingRequestGroup group) => new ThingRequest { group = group };
		public bool Accepts(Thing t) => group == ThingRequestGroup.BuildingArtificial && t.def.category == ThingCategory.Building;
	}
}

namespace RimWorld
{
	using Verse;
	using Verse.AI;

	public static class RCellFinder
	{
		/// <summary>The nearest free cell beside the pawn: no building and not where the thing lies.</summary>
		public static IntVec3 SpotToChewStandingNear(Pawn pawn, Thing ingestible) =>
			GenRadial.RadialCellsAround(pawn.Position, 3f, false).FirstOrDefault(c => c.InBounds(pawn.Map) && c.GetEdifice(pawn.Map) == null && c != ingestible.Position);
	}
}
