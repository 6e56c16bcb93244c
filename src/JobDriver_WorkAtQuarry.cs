/*
 * Drives a pawn working a quarry building. The pawn reserves the quarry and walks to its
 * interaction cell. It then works with no set end, each tick calling the CompQuarryWorker's
 * MineWorkDone and granting 0.065 Mining experience. The job ends through its fail conditions,
 * such as the quarry being despawned, forbidden, burning, marked for uninstall, out of touch, or
 * no longer able to mine.
 */
using System.Collections.Generic;
using RimWorld;
using Verse;
using Verse.AI;

namespace MedTimes
{
    public class JobDriver_WorkAtQuarry : JobDriver
    {
        public override bool TryMakePreToilReservations(bool errorOnFailed)
        {
            return this.pawn.Reserve(this.job.targetA, this.job, 1, -1, null, errorOnFailed);
        }

        protected override IEnumerable<Toil> MakeNewToils()
        {

            this.FailOnDespawnedNullOrForbidden(TargetIndex.A);
            this.FailOnBurningImmobile(TargetIndex.A);
            this.FailOnThingHavingDesignation(TargetIndex.A, DesignationDefOf.Uninstall);
            // Checked throughout the job, so the pawn stops as soon as the quarry reports it
            // cannot mine.
            this.FailOn(delegate ()
            {
                CompQuarryWorker quarryWorker = this.job.targetA.Thing.TryGetComp<CompQuarryWorker>();
                return !quarryWorker.CanMineNow();
            });
            yield return Toils_Goto.GotoThing(TargetIndex.A, PathEndMode.InteractionCell);
            Toil work = new Toil();
            work.tickAction = delegate ()
            {
                Pawn actor = work.actor;
                Building building = (Building)actor.CurJob.targetA.Thing;
                CompQuarryWorker quarryWorker = building.GetComp<CompQuarryWorker>();
                quarryWorker.MineWorkDone(actor);
                actor.skills.Learn(SkillDefOf.Mining, 0.065f);
            };
            // With Never, only a fail condition or an outside interruption ends the work toil.
            work.defaultCompleteMode = ToilCompleteMode.Never;
            work.FailOnCannotTouch(TargetIndex.A, PathEndMode.InteractionCell);
            work.activeSkill = (() => SkillDefOf.Mining);
            yield return work;
            yield break;
        }
    }
}
