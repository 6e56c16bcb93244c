/*
 * Finds things carrying the rearm designation, which Building_TrapRearmable adds when it springs
 * while armed, and gives the RearmTrap job for one. The job is given only while that designation
 * is still on it, it is not forbidden and the pawn can reserve it.
 */
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using Verse;
using Verse.AI;

namespace MedTimes
{
    /// <summary>
    /// Gives the RearmTrap job for a trap designated for rearming.
    /// </summary>
    public class WorkGiver_RearmTrap : WorkGiver_Scanner
    {
        public override IEnumerable<Thing> PotentialWorkThingsGlobal(Pawn pawn)
        {
            return pawn.Map.designationManager.SpawnedDesignationsOfDef(ResourceBank.DesignationDefOf.Designtaion_RearmTrap).Select(d => d.target.Thing);
        }

        public override Job JobOnThing(Pawn pawn, Thing t, bool forced = false)
        {
            // The designation is checked again because JobOnThing can be called for any thing, so
            // a trap whose designation is already gone gives null.
            if (pawn.Map.designationManager.DesignationOn(t, ResourceBank.DesignationDefOf.Designtaion_RearmTrap) == null
                || t.IsForbidden(pawn) || !pawn.CanReserve(t, 1, -1, null, forced))
            {
                return null;
            }
            return new Job(ResourceBank.JobDefOf.RearmTrap, t);
        }
    }
}
