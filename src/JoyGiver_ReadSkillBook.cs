/*
 * Builds a skill-reading job the same way as the plain reading giver. The difference is that a
 * shelf's book is drawn by weight from BookUtilites.GetReadSourceWeight for this pawn rather than
 * uniformly. A forbidden source gives null, and a non-shelf source becomes the book target with no
 * shelf.
 */
using System.Linq;
using RimWorld;
using Verse;
using Verse.AI;

namespace MedTimes
{
    internal class JoyGiver_ReadSkillBook : IJoyGiver_SkillRead
    {
        private JobDef jobDef = ResourceBank.JobDefOf.ReadSkillBook;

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
                // Only held things whose def is listed in def.thingDefs are candidates. A book
                // with twice another's weight is twice as likely to be chosen.
                Thing book = directlyHeldThings.Where((Thing t) => def.thingDefs.Contains(t.def)).RandomElementByWeight((Thing thing) => BookUtilites.GetReadSourceWeight(thing, pawn));
                job = new Job(jobDef, shelf, book);
            }
            else
            {
                job = new Job(jobDef, null, readSource);
            }
            // Count 1 limits the job to a single book.
            job.count = 1;
            return job;
        }
    }
}
