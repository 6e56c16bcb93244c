/*
 * Builds ReadNote jobs: from a shelf, target A is the shelf and B a random matching item in it;
 * otherwise B is the item and A is empty.
 */
using System;
using System.Linq;
using Verse;
using Verse.AI;

namespace MedTimes
{
    internal class JoyGiver_ReadNote : IJoyGiver_Read
    {
        private JobDef jobDef = ResourceBank.JobDefOf.ReadNote;
		
		protected override Job CreateReadJob(Thing readSource, Pawn pawn)
		{
			if (readSource.IsForbidden(pawn))
				return null;
			else
			{
				Job job = null;
				if (readSource is Building_ContainerShelf scrollShelf)
				{
					ThingOwner things = scrollShelf.GetDirectlyHeldThings();
					Thing book = things.Where(t => def.thingDefs.Contains(t.def)).RandomElement();
					job = new Job(jobDef, readSource, book)
					{
						count = Math.Min(jobDef.joyDuration / ResourceBank.Numbers.TicksToDestroyScroll * 2 + 1, book.stackCount)
					};
				}
				else
				{
					job = new Job(jobDef, null, readSource)
					{
						count = Math.Min(jobDef.joyDuration / ResourceBank.Numbers.TicksToDestroyScroll * 2 + 1, readSource.stackCount),
					};
				}
				return job;
			}
		}
    }
}
