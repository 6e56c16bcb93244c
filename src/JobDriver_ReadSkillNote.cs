/*
 * Drives a pawn reading a skill note, combining the note's wear with the skill book's learning. An
 * instant toil stamps the current tick and reserves the note. A timed toil then passes the note's
 * CompProperties_Book skill into the base ReadTick each tick. When that toil finishes, and only if
 * more than TicksToDestroyScroll ticks have passed since the stamp, a roll against
 * ChanceToDestroyScroll may take one note off the stack, or destroy a last single note and
 * force-end the job.
 */
using RimWorld;
using Verse;
using Verse.AI;
using Verse.Sound;

namespace MedTimes
{
    class JobDriver_ReadSkillNote : IJobDriver_Read
    {
        /// <summary>
        /// -1 until InitRead stamps it; saved as "ExaustTicks" alongside the job.
        /// </summary>
        protected int LastExaustTick = -1;

        public override void ExposeData()
        {
            base.ExposeData();
            Scribe_Values.Look(ref this.LastExaustTick, "ExaustTicks", -1, false);
        }

        protected override Toil InitRead()
        {
            return new Toil
            {
                defaultCompleteMode = ToilCompleteMode.Instant,
                initAction = delegate
                {
                    // Example: with TicksToDestroyScroll at 2500 and a start at tick 10000, a read
                    // ending at tick 12000 leaves the note intact, since 12500 is not below 12000.
                    this.LastExaustTick = Find.TickManager.TicksGame;
                    if (this.ReadItem.Spawned)
                    {
                        this.ReadItem.Map.physicalInteractionReservationManager.Reserve(pawn, pawn.CurJob, this.ReadItem);
                    }
                }
            };
        }

        protected SkillDef GetScrollSkill()
        {
            // The skill is the one named on the note being read, as for skill books.
            return this.ReadItem.def.GetCompProperties<CompProperties_Book>().Skill;
        }

        protected override Toil GetReadToil(int duration)
        {
            Toil read = new Toil();
            // Resolved once, before any tick runs, and shared by every tick of the read.
            SkillDef skill = GetScrollSkill();
            read.defaultDuration = duration;
            read.defaultCompleteMode = ToilCompleteMode.Delay;
            read.handlingFacing = true;
            read.initAction = delegate
            {
                SoundStarter.PlayOneShot(ResourceBank.SoundDefOf.BookPageFlips, new TargetInfo(pawn.Position, pawn.Map, false));
                if (pawn.CurJob.GetTarget(ReadSurfaceIndex).IsValid)
                {
                    pawn.rotationTracker.FaceCell(pawn.CurJob.GetTarget(ReadSurfaceIndex).Cell);
                }
            };
            read.tickAction = delegate
            {
                PawnUtility.GainComfortFromCellIfPossible(pawn, false);
                // Unlike the plain note driver, the note's skill is passed here.
                ReadTick(pawn, ReadItem, skill, 1f, JoyTickFullJoyAction.EndJob);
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
                    // The wear window restarts whenever the check passes, even if the roll spares
                    // the note.
                    LastExaustTick = Find.TickManager.TicksGame;
                    if(Rand.Value < ResourceBank.Numbers.ChanceToDestroyScroll)
                    {
                        Thing note = job.GetTarget(ReadItemIndex).Thing;
                        // Destroying a last note removes the job's target, so the job is ended at
                        // once; otherwise one is taken off the stack.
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
