/*
 * Drives a pawn through reading an item held in its inventory, stored in a
 * Building_ContainerShelf, or lying on the ground. MakeNewToils builds the toil chain: reserve,
 * walk to the source, take and carry the item, walk to a chosen chair or standing spot, find an
 * adjacent surface, then repeat the subclass's read toil until the joy duration passes or joy is
 * almost full. ReadTick grants the per-tick joy and skill XP and ends or interrupts the job.
 * readingFromInventory is set at start and saved, so after loading the job still returns the item
 * to inventory instead of hauling it to storage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using UnityEngine;
using Verse;
using Verse.AI;
using Verse.Sound;



namespace MedTimes
{
	abstract class IJobDriver_Read : JobDriver
	{
		/// <summary>
		/// Target A is the shelf when reading from one; it is empty when the item is read from the
		/// ground or inventory.
		/// </summary>
		public const TargetIndex ReadSourceIndex = TargetIndex.A;

		/// <summary>
		/// Target B is the item being read; the pickup toil re-points it at the separate thing
		/// split off or taken out.
		/// </summary>
		public const TargetIndex ReadItemIndex = TargetIndex.B;

		/// <summary>
		/// Target C is the surface found next to the reading spot, which ReadTick turns the pawn to
		/// face.
		/// </summary>
		public const TargetIndex ReadSurfaceIndex = TargetIndex.C;

		/// <summary>
		/// Saved in ExposeData and decided in Notify_Starting; MakeNewToils branches on it at both
		/// ends of the toil chain.
		/// </summary>
		protected bool readingFromInventory = false;

		/// <summary>
		/// Receives the length of one reading pass in ticks, computed in MakeNewToils from 300 and
		/// ReadDurationMultiplier.
		/// </summary>
		protected abstract Toil GetReadToil(int duration);

		/// <summary>
		/// Null whenever target A is not a shelf, which is how every branch below tells shelf
		/// reading from ground or inventory reading.
		/// </summary>
		protected Building_ContainerShelf ReadSource
		{
			get
			{
				return job.GetTarget(ReadSourceIndex).Thing as Building_ContainerShelf;
			}
		}

		protected Thing ReadItem
		{
			get
			{
				return job.GetTarget(ReadItemIndex).Thing;
			}
		}

		/// <summary>
		/// Inverse of the pawn's GeneralLaborSpeed: a speed of 1.5 gives about 0.667, shortening a
		/// 300-tick pass to 200 ticks.
		/// </summary>
		protected float ReadDurationMultiplier
		{
			get
			{
				return 1f / pawn.GetStatValue(StatDefOf.GeneralLaborSpeed, true);
			}
		}

		public override void ExposeData()
		{
			base.ExposeData();
			Scribe_Values.Look<bool>(ref readingFromInventory, "readingFromInventory", false, false);
		}

		public override void Notify_Starting()
		{
			base.Notify_Starting();
			// MakeNewToils reads this flag, so it has to be set here before the toils are built.
			readingFromInventory = pawn.inventory != null && pawn.inventory.Contains(ReadItem);
		}

		/// <summary>
		/// With a shelf, the whole shelf is reserved for one pawn; otherwise job.count units of the
		/// item's stack are reserved. Returning false keeps the job from starting.
		/// </summary>
		public override bool TryMakePreToilReservations(bool errorOnFailed)
		{
			if (ReadSource != null)
			{
				if (!pawn.Reserve(ReadSource, job, 1, -1, null, errorOnFailed))
				{
					return false;
				}
			}
			else if (!pawn.Reserve(ReadItem, job, 1, job.count, null, errorOnFailed))
			{
				return false;
			}
			return true;
		}

		protected Toil PickupReadable()
		{
			Toil toil = new Toil();
			toil.initAction = delegate
			{
				Pawn actor = toil.actor;
				Job curJob = actor.jobs.curJob;
				if (ReadSource != null && ReadSource.Destroyed)
				{
					pawn.jobs.EndCurrentJob(JobCondition.Incompletable, true, true);
					return;
				}
				Building_ContainerShelf shelf = ReadSource;
				if (shelf != null)
				{
					// Take removes up to job.count from the shelf's container as its own thing, so
					// later toils follow the taken part and not the shelf's stack.
					Thing takenItem = shelf.GetDirectlyHeldThings().Take(ReadItem, job.count);
					job.SetTarget(ReadItemIndex, takenItem);
					// When carrying fails, the job ends and the taken item is placed on the map at
					// the pawn's cell, since it is no longer inside the shelf.
					if (!actor.carryTracker.TryStartCarry(takenItem))
					{
						pawn.jobs.EndCurrentJob(JobCondition.Incompletable, true, true);
						GenSpawn.Spawn(takenItem, pawn.Position, pawn.Map, WipeMode.VanishOrMoveAside);
						return;
					}
					// Once the item is in hand, the shelf reservation is released so other pawns
					// can use the shelf.
					if (ReadSource.Spawned && actor.Map.reservationManager.ReservedBy(ReadSource, actor, curJob))
					{
						actor.Map.reservationManager.Release(ReadSource, actor, curJob);
					}
					actor.jobs.curJob.SetTarget(ReadItemIndex, actor.carryTracker.CarriedThing);
				}
				else if (!ReadItem.Spawned)
				{
					pawn.jobs.EndCurrentJob(JobCondition.Incompletable, true, true);
				}
				else
				{
					Thing readItem = ReadItem;
					// SplitOff takes job.count from the stack: a stack of 5 with count 3 leaves 2
					// on the ground and gives a new thing of 3 to carry.
					Thing splitItem = readItem.SplitOff(curJob.count);
					job.SetTarget(ReadItemIndex, splitItem);
					actor.carryTracker.TryStartCarry(splitItem);
					// The reservation is released only on the leftover ground stack, not on what
					// is now carried.
					if (readItem.Spawned && readItem != actor.carryTracker.CarriedThing && actor.Map.reservationManager.ReservedBy(readItem, actor, curJob))
					{
						actor.Map.reservationManager.Release(readItem, actor, curJob);
					}
					actor.jobs.curJob.targetA = actor.carryTracker.CarriedThing;
				}
			};
			return toil;
		}

		/// <summary>
		/// Instant and atomic with the toil before it; for an item still on the map it reserves
		/// physical interaction, which covers pawns that read without picking it up.
		/// </summary>
		protected virtual Toil InitRead()
		{
			Toil toil = new Toil
			{
				defaultCompleteMode = ToilCompleteMode.Instant
			};
			toil.atomicWithPrevious = true;
			toil.initAction = delegate
			{
				if (ReadItem.Spawned)
				{
					ReadItem.Map.physicalInteractionReservationManager.Reserve(pawn, pawn.CurJob, ReadItem);
				}
			};
			return toil;
		}

		/// <summary>
		/// An instant, atomic placeholder that marks where the reading loop exits; subclasses may
		/// add behavior.
		/// </summary>
		protected virtual Toil EndRead()
		{
			Toil toil = new Toil
			{
				defaultCompleteMode = ToilCompleteMode.Instant
			};
			toil.atomicWithPrevious = true;
			return toil;
		}

		private Toil ReserveToil()
		{
			Toil toil = new Toil();
			toil.initAction = delegate
			{
				// Pawns without a faction skip reservation entirely.
				if (pawn.Faction == null)
				{
					return;
				}
				// Reserves again with errorOnFailed set, preferring the shelf when it is still
				// spawned, else the ground item.
				if (ReadSource != null && ReadSource.Spawned)
				{
					pawn.Reserve(ReadSource, job, 1, -1, null, true);
				}
				else if (ReadItem != null && ReadItem.Spawned)
				{
					pawn.Reserve(ReadItem, job, -1, job.count, null, true);
				}
			};
			toil.defaultCompleteMode = ToilCompleteMode.Instant;
			toil.atomicWithPrevious = true;
			return toil;
		}

		protected override IEnumerable<Toil> MakeNewToils()
		{
			if (ReadItem != null)
			{
				// The destroyed-item check is only attached when an item is known when the toils
				// are built.
				this.FailOn(() => ReadItem.Destroyed);
			}
			Toil initReadToil = InitRead();
			// One pass lasts 300 ticks scaled by labor speed: a speed of 0.8 gives a multiplier of
			// 1.25 and 375 ticks.
			Toil readToil = GetReadToil(Mathf.RoundToInt(300f * ReadDurationMultiplier)).FailOnDestroyedOrNull(ReadItemIndex);
			Toil endReadToil = EndRead();
			if (readingFromInventory)
			{
				// Inventory reading skips reservation and walking to a source; the item moves
				// straight into the pawn's hands.
				yield return Toils_Misc.TakeItemFromInventoryToCarrier(pawn, ReadItemIndex);
			}
			else
			{
				yield return ReserveToil();
				if (ReadSource != null)
				{
					yield return Toils_Goto.GotoThing(ReadSourceIndex, PathEndMode.Touch).FailOnDespawnedNullOrForbidden(ReadSourceIndex);
				}
				else
				{
					Toil gotoToPickup = Toils_Goto.GotoThing(ReadItemIndex, PathEndMode.ClosestTouch).FailOnDespawnedNullOrForbidden(ReadItemIndex);
					yield return Toils_Jump.JumpIf(gotoToPickup, () => pawn.health.capacities.CapableOf(PawnCapacityDefOf.Manipulation));
					yield return Toils_Goto.GotoThing(ReadItemIndex, PathEndMode.Touch).FailOnDespawnedNullOrForbidden(ReadItemIndex);
					yield return Toils_Jump.Jump(initReadToil);
					yield return gotoToPickup;
				}
				yield return PickupReadable();
			}
			yield return CarryReadableToReadSpot(pawn, ReadItemIndex).FailOnDestroyedOrNull(ReadItemIndex);
			// Fills target C with a surface next to the reading spot when one exists.
			yield return Toils_Ingest.FindAdjacentEatSurface(ReadSurfaceIndex, ReadItemIndex);
			yield return initReadToil;
			yield return readToil;
			// Loops back to the read toil while the game is within joyDuration ticks of the job's
			// start and joy is below 0.99999. With joyDuration 2000 and 300-tick passes, checks at
			// 300, 600 … 1800 repeat and the one at 2100 stops, so at most 7 passes, fewer when
			// walking time is counted.
			yield return Toils_Jump.JumpIf(readToil, () => Find.TickManager.TicksGame < startTick + job.def.joyDuration && pawn.needs.joy.CurLevel < 0.99999f);
			yield return endReadToil;
			if (readingFromInventory)
			{
				// The whole carried stack goes back into the inventory.
				yield return Toils_Haul.TakeToInventory(ReadItemIndex, ReadItem.stackCount);
			}
			else
			{
				Toil haulJobToil = new Toil();
				haulJobToil.initAction = delegate
				{
					Job haulJob = HaulAIUtility.HaulToStorageJob(pawn, ReadItem);
					// Ends this job as succeeded and replaces it with the haul job; with no storage
					// for the item, this job just ends here.
					if (haulJob != null)
					{
						pawn.jobs.StartJob(haulJob, JobCondition.Succeeded, null, false, true, null, null, false, false);
					}
				};
				haulJobToil.defaultCompleteMode = ToilCompleteMode.Instant;
				yield return haulJobToil;
			}
		}

		/// <summary>
		/// Applies one tick of reading: joy and XP scaled by extraJoyGainFactor and the source's
		/// quality, then an interrupt or end check. fullJoyAction decides what happens at full joy.
		/// </summary>
		protected virtual void ReadTick(Pawn pawn, Thing scrollSource, SkillDef skill, float extraJoyGainFactor = 1f, JoyTickFullJoyAction fullJoyAction = JoyTickFullJoyAction.EndJob)
		{
			Job curJob = pawn.CurJob;
			if (curJob.def.joyKind == null)
			{
				Log.Warning("This method can only be called for jobs with joyKind.", false);
				return;
			}
			if (scrollSource != null)
			{
				// A source's BookQualityFactor multiplies both the joy and the skill gain below.
				extraJoyGainFactor *= scrollSource.GetStatValue(ResourceBank.StatDefOf.BookQualityFactor, true);
			}
			if (skill != null)
			{
				SkillRecord skillRecord = pawn.skills.GetSkill(skill);
				// XP falls with level: with joyXpPerTick 0.1 and factor 1, level 0 gains 0.2 per
				// tick and level 4 gains 0.04.
				skillRecord.Learn(2f * extraJoyGainFactor * curJob.def.joyXpPerTick / (skillRecord.levelInt + 1), false);
			}
			if (pawn.CurJob.GetTarget(ReadSurfaceIndex).IsValid)
			{
				pawn.rotationTracker.FaceCell(pawn.CurJob.GetTarget(ReadSurfaceIndex).Cell);
			}
			// With joyGainRate 1 and factor 1, this is 0.000144 per tick, or 0.36 over a 2500-tick
			// in-game hour.
			pawn.needs.joy.GainJoy(extraJoyGainFactor * curJob.def.joyGainRate * 0.36f / 2500f, curJob.def.joyKind);
			// The job def's joySkill gets its own unscaled XP on top of the skill passed in.
			if (curJob.def.joySkill != null)
			{
				pawn.skills.GetSkill(curJob.def.joySkill).Learn(curJob.def.joyXpPerTick, false);
			}
			// Once the schedule stops allowing joy, reading is interrupted and the item is hauled
			// to storage, where there is storage for it.
			if (!curJob.ignoreJoyTimeAssignment && !pawn.GetTimeAssignment().allowJoy)
			{
				Job haulJob = HaulAIUtility.HaulToStorageJob(pawn, ReadItem);
				if (haulJob == null)
				{
					pawn.jobs.EndCurrentJob(JobCondition.InterruptForced, true, true);
					return;
				}
				pawn.jobs.StartJob(haulJob, JobCondition.InterruptForced, null, false, true, null, null, false, false);
				return;
			}
			// At full joy, EndJob ends the job as succeeded and GoToNextToil moves past the
			// current toil; any other action leaves the job running.
			if (pawn.needs.joy.CurLevel > 0.9999f)
			{
				switch (fullJoyAction)
				{
					case JoyTickFullJoyAction.EndJob:
						pawn.jobs.curDriver.EndJobWith(JobCondition.Succeeded);
						break;
					case JoyTickFullJoyAction.GoToNextToil:
						pawn.jobs.curDriver.ReadyForNextToil();
						break;
				}
			}
		}

		/// <summary>
		/// Picks a chair, or failing that a standing spot, near where the pawn is, reserves it and
		/// paths there; the toil completes on arrival.
		/// </summary>
		public static Toil CarryReadableToReadSpot(Pawn pawn, TargetIndex readableIndex)
		{
			Toil toil = new Toil();
			toil.initAction = delegate
			{
				Pawn actor = toil.actor;
				IntVec3 position = IntVec3.Invalid;
				Thing thing = null;
				Thing read = actor.CurJob.GetTarget(readableIndex).Thing;
				
				// A chair qualifies only if it is sittable, unforbidden, reservable, socially
				// proper, not burning, not hostile, and has a building on the cell it faces, such
				// as a table.
				Predicate<Thing> baseChairValidator = delegate(Thing t)
				{
					if (t.def.building == null || !t.def.building.isSittable)
					{
						return false;
					}
					if (t.IsForbidden(pawn))
					{
						return false;
					}
					if (!actor.CanReserve(t, 1, -1, null, false))
					{
						return false;
					}
					if (!t.IsSociallyProper(actor))
					{
						return false; 
						// 环境不好，不社会不正常行为
					}
					if (t.IsBurning())
					{
						return false; // 燃烧不能坐
					}
					if (t.HostileTo(pawn))
					{
						return false;
					}
					bool result = false;
					IntVec3 c = t.Position + t.Rotation.FacingCell;
					Building edifice = c.GetEdifice(t.Map);
					if (edifice != null && edifice.def.passability != Traversability.Impassable)
					{
						result = true;
					}
					else if (t.Map.thingGrid.ThingAt(c, ThingCategory.Building) != null) 
					{
						result = true;
					}
					return result;
				};
				// The chair search runs only when the item's BookChairSearchRadius stat is
				// positive, uses that radius, and accepts only chairs standing in no danger.
				if (read.GetStatValue(ResourceBank.StatDefOf.BookChairSearchRadius, true) > 0f)
				{
					Predicate<Thing> goodChairValidator = (Thing t) => baseChairValidator(t) &&
						(t.Position.GetDangerFor(pawn, t.Map) == Danger.None);
					thing = GenClosest.ClosestThingReachable(actor.Position, actor.Map, ThingRequest.ForGroup(ThingRequestGroup.BuildingArtificial), PathEndMode.OnCell,
						TraverseParms.For(actor, Danger.Deadly, TraverseMode.ByPawn, false), // 与运动速度，危险度影响
						read.GetStatValue(ResourceBank.StatDefOf.BookChairSearchRadius, true), // 与距离影响
						goodChairValidator,
						null, 0, -1, false, RegionType.Set_Passable, false);
				}
				// With no safe chair, a standing spot near the item is chosen; if that spot is
				// itself dangerous, a chair no more dangerous than the spot is searched for within
				// the same radius.
				if (thing == null)
				{
					// 排除掉书所在的地方并寻找可以站立的地方
					position = RCellFinder.SpotToChewStandingNear(actor, actor.CurJob.GetTarget(readableIndex).Thing);
					Danger chewSpotDanger = position.GetDangerFor(pawn, actor.Map);
					if (chewSpotDanger != Danger.None)
					{
						Predicate<Thing> chewableValidator = (Thing t) => baseChairValidator(t) && 
							(t.Position.GetDangerFor(pawn, t.Map) <= chewSpotDanger);
						thing = GenClosest.ClosestThingReachable(actor.Position, actor.Map, ThingRequest.ForGroup(ThingRequestGroup.BuildingArtificial), 
							PathEndMode.OnCell,
							TraverseParms.For(actor, Danger.Deadly, TraverseMode.ByPawn, false), // 与运动速度，危险度影响
							read.GetStatValue(ResourceBank.StatDefOf.BookChairSearchRadius, true), // 与距离影响
							chewableValidator,
							null, 0, -1, false, RegionType.Set_Passable, false);
					}
				}
				// A found chair overrides the standing spot and is reserved along with the
				// destination cell.
				if (thing != null)
				{
					position = thing.Position;
					actor.Reserve(thing, actor.CurJob, 1, -1, null, true);
				}
				actor.Map.pawnDestinationReservationManager.Reserve(actor, actor.CurJob, position);
				actor.pather.StartPath(position, PathEndMode.OnCell);
			};
			toil.defaultCompleteMode = ToilCompleteMode.PatherArrival;
			return toil;
		}
	}
}
