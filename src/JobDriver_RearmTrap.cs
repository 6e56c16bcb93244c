/*
 * Drives a pawn rearming a trap that carries the rearm designation. After reserving the trap, the
 * pawn walks to touch it and waits 150 ticks with a progress bar. Then, in one instant step, it
 * sets Armed and removes the designation. The job fails at any point if the trap despawns or the
 * designation is cleared.
 */
using System.Collections.Generic;
using RimWorld;
using Verse;
using Verse.AI;

namespace MedTimes
{
    public class JobDriver_RearmTrap : JobDriver
    {

        public override bool TryMakePreToilReservations(bool errorOnFailed)
        {
            return this.pawn.Reserve(this.job.targetA, this.job, 1, -1, null, errorOnFailed);
        }

        protected override IEnumerable<Toil> MakeNewToils()
        {
            this.FailOnDespawnedOrNull(TargetIndex.A);
            // The job fails as soon as the rearm designation is gone, so a cancelled order stops
            // the pawn mid-walk or mid-wait.
            this.FailOn(delegate ()
            {
                Designation designation = this.Map.designationManager.DesignationOn(this.TargetThingA, ResourceBank.DesignationDefOf.Designtaion_RearmTrap);
                if (designation != null)
                {
                    return false;
                }
                return true;
            });

            yield return Toils_Goto.GotoThing(TargetIndex.A, PathEndMode.Touch);
            // Losing touch during the wait also fails the job, so arming happens only after the
            // full 150 ticks beside the trap.
            yield return Toils_General.Wait(150, TargetIndex.A).FailOnCannotTouch(TargetIndex.A, PathEndMode.Touch).WithProgressBarToilDelay(TargetIndex.A);
            Toil work = new Toil();
            work.initAction = delegate ()
            {
                Pawn actor = work.actor;
                // Armed is set only when the target really is a Building_TrapRearmable.
                Building_TrapRearmable trap = actor.CurJob.targetA.Thing as Building_TrapRearmable;
                if (trap != null) trap.Armed = true;
                this.Map.designationManager.TryRemoveDesignationOn(trap, ResourceBank.DesignationDefOf.Designtaion_RearmTrap);
            };
            work.defaultCompleteMode = ToilCompleteMode.Instant;
            yield return work;
            yield break;
        }
    }
}
