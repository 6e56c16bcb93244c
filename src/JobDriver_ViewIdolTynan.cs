/*
 * Extends the idol reward with a 20% roll that, after the base memory shortening, heals each
 * injury by up to 0.3 severity and turns one missing body part back into a surgical cut. The first
 * missing-part hediff found is traced up through parent parts while they are also missing, so the
 * outermost missing part is the one restored. That hediff is taken off the list and replaced by a
 * cut whose severity leaves the part with one health.
 */
using System.Collections.Generic;
using Verse;
using RimWorld;
using Verse.AI;

namespace MedTimes
{
    public class JobDriver_ViewIdolTynan : JobDriver_ViewIdol
    {
        protected override void DoFinishAction()
        {
            base.DoFinishAction();
            if (Rand.Value < 0.2)
            {
                Hediff_MissingPart hediff_MissingPart = null;
                foreach (Hediff current in pawn.health.hediffSet.hediffs)
                {
                    if (current is Hediff_Injury)
                    {
                        // Injuries at or below 0.3 severity heal fully; heavier ones lose exactly
                        // 0.3.
                        if (current.Severity <= 0.3f)
                        {
                            current.Heal(current.Severity);
                        }
                        else
                        {
                            current.Heal(0.3f);
                        }
                    }
                    else
                    {
                        if (current is Hediff_MissingPart && hediff_MissingPart == null)
                        {
                            hediff_MissingPart = current as Hediff_MissingPart;

                        }
                    }
                }
                if (hediff_MissingPart == null)
                {
                    return;
                }
                var foundParent = false;
                // Each pass scans every hediff for a missing part on the current part's parent and
                // climbs to it. E.g. a missing finger whose hand is also missing climbs to the
                // hand, and stops once the hand's parent is not missing.
                do
                {
                    foundParent = false;
                    for (int i = 0; i < pawn.health.hediffSet.hediffs.Count; i++)
                    {
                        Hediff_MissingPart parentMissingPart = pawn.health.hediffSet.hediffs[i] as Hediff_MissingPart;
                        if (parentMissingPart != null && parentMissingPart.Part == hediff_MissingPart.Part.parent)
                        {
                            hediff_MissingPart = parentMissingPart;
                            foundParent = true;
                        }
                    }
                }
                while (foundParent);
                // The missing-part hediff is removed from the list itself, and the cut is then
                // added with AddDirect.
                pawn.health.hediffSet.hediffs.Remove(hediff_MissingPart);
                Hediff_Injury cut = (Hediff_Injury)HediffMaker.MakeHediff(HediffDefOf.SurgicalCut, pawn);
                cut.Part = hediff_MissingPart.Part;
                cut.source = ArtThing.def;
                // Severity of max health minus 1 leaves the restored part with 1 health; a part
                // with 10 max health gets a severity 9 cut.
                cut.Severity = hediff_MissingPart.Part.def.GetMaxHealth(pawn) - 1f;
                pawn.health.hediffSet.AddDirect(cut);
            }
        }
    }
}
