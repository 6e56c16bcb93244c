/*
 * Replaces the idol reward with a coin flip: half the time the storyteller fires one incident
 * picked at random from those it makes for the current interval, and otherwise the base memory
 * shortening runs.
 */
using System;
using System.Linq;
using Verse;
using RimWorld;
using Verse.AI;

namespace MedTimes
{
    public class JobDriver_ViewIdolRNG : JobDriver_ViewIdol
    {
        protected override void DoFinishAction()
        {
            if (Rand.Value < 0.5)
            {
                var allowedIncidents = Find.Storyteller.MakeIncidentsForInterval().ToList();
                // If the storyteller offers no incidents, the flip is spent and nothing happens;
                // the memory shortening does not run instead.
                if (allowedIncidents.Count > 0)
                {
                    // Range's upper bound is exclusive, so any index from 0 to Count - 1 can be
                    // chosen.
                    int index = Rand.Range(0, allowedIncidents.Count());
                    Find.Storyteller.TryFire(allowedIncidents.ElementAt(index));
                }
            }
            else
            {
                base.DoFinishAction();
            }
        }
    }
}
