/*
 * Drives a pawn reading a note item for recreation. A first instant toil stamps the current tick
 * and reserves the note. A timed reading toil then flips pages, faces the reading surface, and
 * each tick grants comfort and calls the base ReadTick with no skill. When the reading toil
 * finishes, the pawn may get a rec-room thought and the note may wear: if enough ticks have passed
 * since the stamp, a random roll takes one note off the stack, or destroys a last single note and
 * ends the job.
 */
using RimWorld;
using Verse;
using Verse.AI;
using Verse.Sound;

namespace MedTimes
{
    class JobDriver_ReadNote : IJobDriver_Read
    {
        /// <summary>
        /// Game tick of the last wear check, -1 until InitRead stamps it; the finish action
        /// compares it with TicksToDestroyScroll.
        /// </summary>
        protected int LastExaustTick = -1;

        public override void ExposeData()
        {
            base.ExposeData();
            // Saved under "ExaustTicks" so the wear window carries across save and load; a missing
            // value loads as -1.
            Scribe_Values.Look(ref this.LastExaustTick, "ExaustTicks", -1, false);
        }

        protected override Toil InitRead()
        {
            return new Toil
            {
                defaultCompleteMode = ToilCompleteMode.Instant,
                initAction = delegate
                {
                    // Stamping at the start means the read itself must last more than
                    // TicksToDestroyScroll ticks before the note can wear.
                    this.LastExaustTick = Find.TickManager.TicksGame;
                    if (this.ReadItem.Spawned)
                    {
                        // Only a spawned note has a map whose reservation manager can hold it.
                        this.ReadItem.Map.physicalInteractionReservationManager.Reserve(pawn, pawn.CurJob, this.ReadItem);
                    }
                }
            };
        }

        protected override Toil GetReadToil(int duration)
        {
            Toil read = new Toil();
            read.defaultDuration = duration;
            read.defaultCompleteMode = ToilCompleteMode.Delay;
            read.handlingFacing = true;
            read.initAction = delegate
            {
                SoundStarter.PlayOneShot(ResourceBank.SoundDefOf.BookPageFlips, new TargetInfo(pawn.Position, pawn.Map, false));
                // The pawn turns only when the job has a reading surface target; otherwise it
                // keeps its facing.
                if (pawn.CurJob.GetTarget(ReadSurfaceIndex).IsValid)
                {
                    pawn.rotationTracker.FaceCell(pawn.CurJob.GetTarget(ReadSurfaceIndex).Cell);
                }
            };
            read.tickAction = delegate
            {
                PawnUtility.GainComfortFromCellIfPossible(pawn, false);
                // No skill is passed here, unlike the skill drivers; EndJob is the action asked
                // for once joy is full.
                ReadTick(pawn, ReadItem, null, 1f, JoyTickFullJoyAction.EndJob);
            };
            read.AddFinishAction(delegate
            {
                JoyUtility.TryGainRecRoomThought(pawn);
            });
            read.AddFinishAction(delegate
            {
                // A note wears at most once per TicksToDestroyScroll ticks.
                if (LastExaustTick + ResourceBank.Numbers.TicksToDestroyScroll < Find.TickManager.TicksGame)
                {
                    // The window restarts on every check that passes, whether or not the roll then
                    // wears the note.
                    LastExaustTick = Find.TickManager.TicksGame;
                    if(Rand.Value < ResourceBank.Numbers.ChanceToDestroyScroll)
                    {
                        Thing note = job.GetTarget(ReadItemIndex).Thing;
                        // A single note is destroyed and the job force-ended because its target is
                        // gone; a larger stack just loses one.
                        if (note.stackCount == 1)
                        {
                            note.Destroy();
                            pawn.jobs.EndCurrentJob(JobCondition.InterruptForced);
                        }
                        else note.stackCount--;
                    }
                }
            });
            return read;
        }
    }
}
