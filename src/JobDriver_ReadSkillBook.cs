/*
 * Drives a pawn reading a skill book, taking the skill from the book def's CompProperties_Book. A
 * timed toil faces the reading surface and plays the page-flip sound, then each tick grants
 * comfort and passes that skill into the base ReadTick. Unlike the note drivers, this driver never
 * wears or destroys the book.
 */
using RimWorld;
using Verse;
using Verse.AI;
using Verse.Sound;

namespace MedTimes
{
    class JobDriver_ReadSkillBook : IJobDriver_Read
    {
        protected SkillDef GetBookSkill()
        {
            return this.ReadItem.def.GetCompProperties<CompProperties_Book>().Skill;
        }

        protected override Toil GetReadToil(int duration)
        {
            Toil read = new Toil();
            // Looked up once when the toil is built, so every tick reuses the same SkillDef.
            SkillDef skill = GetBookSkill();
            read.defaultDuration = duration;
            read.defaultCompleteMode = ToilCompleteMode.Delay;
            read.handlingFacing = true;
            read.initAction = delegate
            {
                if (pawn.CurJob.GetTarget(ReadSurfaceIndex).IsValid)
                {
                    pawn.rotationTracker.FaceCell(pawn.CurJob.GetTarget(ReadSurfaceIndex).Cell);
                }
                SoundStarter.PlayOneShot(ResourceBank.SoundDefOf.BookPageFlips, new TargetInfo(pawn.Position, pawn.Map, false));
            };
            read.tickAction = delegate
            {
                PawnUtility.GainComfortFromCellIfPossible(pawn, false);
                ReadTick(pawn, ReadItem, skill, 1f, JoyTickFullJoyAction.EndJob);
            };
            read.AddFinishAction(delegate
            {
                JoyUtility.TryGainRecRoomThought(pawn);
            });
            return read;
        }
    }
}
