/*
 * Extends the idol reward: after the base memory shortening, each injury above 0.3 severity heals
 * by a third of its severity or 0.3, whichever is larger, and a 20% roll grants 1000 Melee
 * experience.
 */
using System;
using Verse;
using RimWorld;
using Verse.AI;

namespace MedTimes
{
    public class JobDriver_ViewIdolPangLi : JobDriver_ViewIdol
    {
        protected override void DoFinishAction()
        {
            base.DoFinishAction();
            foreach (var hediff in pawn.health.hediffSet.hediffs)
            {
                if (hediff is Hediff_Injury)
                {
                    if (hediff.Severity > 0.3f)
                    {
                        // Example: a 1.5 severity injury heals by 0.5, while a 0.6 one heals by
                        // 0.3, since its third (0.2) is below the floor.
                        hediff.Heal(Math.Max(hediff.Severity / 3, 0.3f));
                    }
                }
            }
            if (Rand.Value < 0.2)
            {
                pawn.skills.Learn(SkillDefOf.Melee, 1000f, true);
            }
        }
    }
}
