using RimWorld;
using Verse;

namespace MedTimes
{
    /// <summary>
    /// A trap that is unarmed once sprung and designated for rearming; unarmed it does nothing.
    /// </summary>
    public class Building_TrapRearmable : Building_TrapDamager
    {
        public bool Armed = true;

        public override void ExposeData()
        {
            base.ExposeData();
            Scribe_Values.Look(ref Armed, "Armed", true);
        }

        protected override void SpringSub(Pawn p)
        {
            if (!Armed)
            {
                return;
            }
            base.SpringSub(p);
            Armed = false;
            Map.designationManager.AddDesignation(new Designation(this, ResourceBank.DesignationDefOf.Designtaion_RearmTrap));
        }
    }
}
