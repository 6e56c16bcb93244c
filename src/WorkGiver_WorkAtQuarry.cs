/*
 * Lists every thing with a CompQuarryWorker on the pawn's map and gives the WorkAtQuarry job for
 * one the pawn may work.
 */
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using Verse;
using Verse.AI;

namespace MedTimes
{
    /// <summary>
    /// Gives the WorkAtQuarry job for a player's quarry that can be mined now.
    /// </summary>
    public class WorkGiver_WorkAtQuarry : WorkGiver_Scanner
    {
        public override IEnumerable<Thing> PotentialWorkThingsGlobal(Pawn pawn)
        {
            return pawn.Map.listerThings.AllThings.Where(t => t.TryGetComp<CompQuarryWorker>() != null);
        }

        public override Job JobOnThing(Pawn pawn, Thing t, bool forced = false)
        {
            CompQuarryWorker quarryWorker = t.TryGetComp<CompQuarryWorker>();
            // The job is refused for a quarry of another faction, a forbidden one, one marked for
            // uninstall, or one the pawn can't reserve. It is also refused while any item lies on
            // the quarry's cell, such as the chunk CompQuarryWorker leaves, until that item is
            // hauled away.
            if (quarryWorker == null || t.Faction != pawn.Faction || !quarryWorker.CanMineNow() || t.IsForbidden(pawn)
                || pawn.Map.designationManager.DesignationOn(t, DesignationDefOf.Uninstall) != null || !pawn.CanReserve(t, 1, -1, null, forced))
            {
                return null;
            }
            return new Job(ResourceBank.JobDefOf.WorkAtQuarry, t);
        }
    }
}
