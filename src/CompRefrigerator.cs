using RimWorld;
using Verse;

namespace MedTimes
{
	public class CompRefrigerator : ThingComp
	{
		public override void CompTickRare()
		{
			base.CompTickRare();
			// Takes back the rot that a rare tick gives each rottable thing lying on this cell.
			foreach (Thing thing in parent.Map.thingGrid.ThingsListAt(parent.Position))
			{
				CompRottable rottable = thing.TryGetComp<CompRottable>();
				if (rottable != null)
				{
					rottable.RotProgress -= GenTicks.TickRareInterval * GenTemperature.RotRateAtTemperature(thing.AmbientTemperature);
				}
			}
		}
	}
}
