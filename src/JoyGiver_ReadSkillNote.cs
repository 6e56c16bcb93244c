using System;
using System.Linq;
using Verse;
using Verse.AI;

namespace MedTimes
{
    internal class JoyGiver_ReadSkillNote : IJoyGiver_SkillRead
    {
        private JobDef jobDef = ResourceBank.JobDefOf.ReadSkillNote;

        protected override Job CreateReadJob(Thing readSource, Pawn pawn)
        {
            if (readSource.IsForbidden(pawn))
            {
                return null;
            }
            Building_ContainerShelf shelf = readSource as Building_ContainerShelf;
            Thing note = readSource;
            if (shelf != null)
            {
                // Picked by weight for this pawn, as skill books are.
                note = shelf.GetDirectlyHeldThings().Where(t => def.thingDefs.Contains(t.def)).RandomElementByWeight(t => BookUtilites.GetReadSourceWeight(t, pawn));
            }
            // As many notes as may wear out within the joy duration, as for plain notes.
            return new Job(jobDef, shelf, note)
            {
                count = Math.Min(jobDef.joyDuration / ResourceBank.Numbers.TicksToDestroyScroll * 2 + 1, note.stackCount)
            };
        }
    }
}
