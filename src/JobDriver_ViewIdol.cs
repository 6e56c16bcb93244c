/*
 * Drives a pawn viewing an idol for recreation and, if the pawn stays long enough, applies a
 * reward through the virtual DoFinishAction that subclasses override. The pawn reserves and walks
 * to touch the idol, then waits for the job def's joyDuration, gaining comfort and joy each tick.
 * On finish, the reward runs only if more than three quarters of joyDuration has passed since the
 * job started; the rec-room thought is tried either way.
 */
using System.Collections.Generic;
using Verse;
using RimWorld;
using Verse.AI;

namespace MedTimes
{
    public class JobDriver_ViewIdol : JobDriver
    {
        protected const TargetIndex TargetThingIndex = TargetIndex.A;

        protected Thing ArtThing
        {
            get
            {
                return this.job.GetTarget(TargetThingIndex).Thing;
            }
        }

        public override bool TryMakePreToilReservations(bool errorOnFailed)
        {
            return pawn.Reserve(job.GetTarget(TargetThingIndex), job, 1, -1, null, errorOnFailed);
        }

        protected override IEnumerable<Toil> MakeNewToils()
        {
            this.FailOnDestroyedNullOrForbidden(TargetThingIndex);
            yield return Toils_Goto.GotoThing(TargetThingIndex, PathEndMode.Touch);
            var toil = Toils_General.Wait(job.def.joyDuration);
            toil.FailOnCannotTouch(TargetThingIndex, PathEndMode.Touch);
            toil.tickAction = WaitTickAction;
            toil.AddFinishAction(() =>
            {
                // Elapsed time counts from job.startTick, so walking time counts too. Example:
                // with joyDuration 2000 the reward needs more than 1500 ticks, and an early
                // interruption gives only the thought.
                if (Find.TickManager.TicksGame - job.startTick > job.def.joyDuration * 0.75) DoFinishAction();
                JoyUtility.TryGainRecRoomThought(pawn);
            });
            yield return toil;
        }

        protected virtual void WaitTickAction()
        {
            PawnUtility.GainComfortFromCellIfPossible(pawn);
            // None keeps the pawn viewing after joy is full, so the wait toil's duration decides
            // when viewing ends.
            JoyUtility.JoyTickCheckEnd(pawn, JoyTickFullJoyAction.None, 1f);
        }

        protected virtual void DoFinishAction()
        {
            List<Thought_Memory> memories = pawn.needs.mood.thoughts.memories.Memories;
            foreach (Thought_Memory memory in memories)
            {
                // Each memory with a negative mood effect has a 30% chance to be shortened.
                if (memory.MoodOffset() < 0 && Rand.Value < 0.3)
                {
                    // Memories with under 240000 ticks left are pushed to one tick short of their
                    // duration. Longer ones lose half their remaining time: e.g. DurationTicks
                    // 600000 and age 100000 leave 500000, so age becomes 350000.
                    if (memory.def.DurationTicks - memory.age < 60000 * 4)
                    {
                        memory.age = memory.def.DurationTicks - 1;
                    }
                    else
                    {
                        memory.age += (memory.def.DurationTicks - memory.age) / 2;
                    }
                }
            }
        }
    }
}
