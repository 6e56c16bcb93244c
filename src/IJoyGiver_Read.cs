/*
 * Joy givers that choose a readable thing for a pawn and hand it to a subclass's CreateReadJob.
 * Items of the def's thingDefs in the pawn's inventory are tried first; only when there are none
 * does the search move to the map, adding player-owned, reachable shelves holding such items to
 * the base search set. The base picks the closest reachable candidate, while the skill variant
 * weights inventory picks and ranks map candidates by the best matching item they hold.
 * tmpCandidates is one static list shared by all instances and refilled on every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using UnityEngine;
using Verse;
using Verse.AI;



namespace MedTimes
{
	abstract class IJoyGiver_SkillRead : IJoyGiver_Read
	{
		protected override Thing GetDesiredReadSource(Pawn pawn)
		{
			GetInnerContainerSearchSet(pawn, tmpCandidates);
			if (tmpCandidates.Count > 0)
			{
				// Inventory items are drawn at random weighted by GetReadSourceWeight; when no
				// item has weight, the pawn gets no job.
				if (tmpCandidates.TryRandomElementByWeight((Thing thing) => BookUtilites.GetReadSourceWeight(thing, pawn), out Thing reader))
				{
					return reader;
				}
				return null;
			}

			GetSearchSet(pawn, tmpCandidates);
			return SelectBookSourceToRead(pawn, tmpCandidates);
		}

		/// <summary>
		/// Value of a scroll source estimated by its containing skill-required scrolls
		/// </summary>
		protected virtual float ReadSourcePriority(Pawn pawn, Thing readSource)
		{
			float valueBySkill = 0;
			// A shelf is worth its best matching book: weights 0.2 and 0.7 give 0.7, and a shelf
			// with no matching book is worth 0.
			if (readSource is Building_ContainerShelf shelf)
			{
				foreach (Thing book in shelf.GetDirectlyHeldThings())
				{
					if (def.thingDefs.Contains(book.def))
					{
						valueBySkill = Mathf.Max(BookUtilites.GetReadSourceWeight(book, pawn), valueBySkill);
					}
				}
			}
			else if (def.thingDefs.Contains(readSource.def))
			{
				return BookUtilites.GetReadSourceWeight(readSource, pawn);
			}
			return valueBySkill;
		}

		protected override Thing SelectBookSourceToRead(Pawn pawn, List<Thing> candidates)
		{
			IntVec3 position = pawn.Position;
			Map map = pawn.Map;
			// Searches tmpCandidates, which is the same list both callers pass in as candidates.
			List<Thing> searchSet = tmpCandidates;
			PathEndMode peMode = PathEndMode.OnCell;
			TraverseParms traverseParams = TraverseParms.For(pawn);
			Predicate<Thing> validator = (Thing thing) => thing.Spawned && !ForbidUtility.IsForbidden(thing, pawn);
			// Candidates are ranked by ReadSourcePriority during the reachable search, not by
			// distance alone.
			return GenClosest.ClosestThing_Global_Reachable(position, map, searchSet, peMode, traverseParams, 9999f, validator,
				// value determining priority 
				(Thing thing) => ReadSourcePriority(pawn, thing));
		}
	}

	internal abstract class IJoyGiver_Read : JoyGiver
	{
		public override Job TryGiveJobInGatheringArea(Pawn pawn, IntVec3 gatherSpot)
		{
			// 避免在集会中胡闹
			return null;
		}

		public override Job TryGiveJob(Pawn pawn)
		{
			// Clears the shared static list left over from an earlier call.
			tmpCandidates.Clear();

			Thing desiredReadSource = GetDesiredReadSource(pawn);
			if (desiredReadSource == null)
			{
				return null;
			}

			return CreateReadJob(desiredReadSource, pawn);
		}

		/// <summary>
		/// Find things that are contained in pawn's inventory
		/// </summary>
		protected virtual void GetInnerContainerSearchSet(Pawn pawn, List<Thing> outCandidates)
		{
			outCandidates.Clear();
			// A def without thingDefs yields no inventory candidates, so the search falls through
			// to the map.
			if (def.thingDefs == null)
			{
				return;
			}
			if (def.thingDefs.Count == 1)
			{
				outCandidates.AddRange(from thing in pawn.inventory.innerContainer.InnerListForReading
									   where thing.def == def.thingDefs[0]
									   select thing);
				return;
			}
			for (int thingIndex = 0; thingIndex < def.thingDefs.Count; thingIndex++)
			{
				outCandidates.AddRange(from thing in pawn.inventory.innerContainer.InnerListForReading
									   where def.thingDefs.Contains(thing.def)
									   select thing);
			}
		}

		/// <summary>
		/// Find things that are contained in shelf
		/// </summary>
		protected override void GetSearchSet(Pawn pawn, List<Thing> outCandidates)
		{
			base.GetSearchSet(pawn, outCandidates);
			// Only player-owned, unforbidden, politically proper shelves that hold at least one
			// matching item and can be reserved and reached without danger are added.
			outCandidates.AddRange(from x in pawn.Map.listerThings.AllThings.FindAll(y => y is Building_ContainerShelf)
								   where x.Faction == Faction.OfPlayer &&  !ForbidUtility.IsForbidden(x, pawn) &&
								   x is Building_ContainerShelf shelf && shelf.GetDirectlyHeldThings()?.Any(t=> def.thingDefs.Contains(t.def)) == true
								   && pawn.CanReserveAndReach(x, PathEndMode.Touch, Danger.None) &&
									x.IsPoliticallyProper(pawn)
								   select x);
		}

		protected virtual Thing GetDesiredReadSource(Pawn pawn)
		{
			GetInnerContainerSearchSet(pawn, tmpCandidates);
			if (tmpCandidates.Count > 0)
			{
				// Any inventory match wins over map sources; one is picked at random.
				return tmpCandidates[(int)(tmpCandidates.Count() * Rand.Value)];
			}

			GetSearchSet(pawn, tmpCandidates);
			return SelectBookSourceToRead(pawn, tmpCandidates);
		}

		protected virtual Thing SelectBookSourceToRead(Pawn pawn, List<Thing> candidates)
		{
			IntVec3 position = pawn.Position;
			Map map = pawn.Map;
			List<Thing> searchSet = tmpCandidates;
			PathEndMode peMode = PathEndMode.OnCell;
			TraverseParms traverseParams = TraverseParms.For(pawn);
			Predicate<Thing> validator = (Thing thing) => thing.Spawned && !ForbidUtility.IsForbidden(thing, pawn);
			// The 9999 radius leaves distance unlimited; only spawned, unforbidden candidates the
			// pawn can reach count.
			return GenClosest.ClosestThing_Global_Reachable(position, map, searchSet, peMode, traverseParams, 9999f, validator);
		}

		protected abstract Job CreateReadJob(Thing book, Pawn pawn);

		/// <summary>
		/// Static, so every joy giver of these types shares and overwrites the same list.
		/// </summary>
		protected static List<Thing> tmpCandidates = new List<Thing>();
	}
}
