/*
 * Turns a read source into a reading job for a pawn, returning null if the source is forbidden to
 * it. For a shelf, the job targets the shelf plus one held book whose def is in def.thingDefs,
 * picked uniformly at random. Any other thing is read directly.
 */
using System.Linq;
using RimWorld;
using Verse;
using Verse.AI;

namespace MedTimes
{
    internal class JoyGiver_ReadBook : IJoyGiver_Read
    {
        private JobDef jobDef = ResourceBank.JobDefOf.ReadBook;

        protected override Job CreateReadJob(Thing readSource, Pawn pawn)
        {
            if (readSource.IsForbidden(pawn))
            {
                return null;
            }
            Job job = null;
            Building_ContainerShelf shelf = readSource as Building_ContainerShelf;
            if (shelf != null)
            {
                ThingOwner directlyHeldThings = shelf.GetDirectlyHeldThings();
                Thing book = directlyHeldThings.Where((Thing t) => def.thingDefs.Contains(t.def)).RandomElement();
                job = new Job(jobDef, shelf, book);
            }
            else
            {
                // Target A stays null, so the book is target B in both branches.
                job = new Job(jobDef, null, readSource);
            }
            job.count = 1;
            return job;
        }
    }
}
