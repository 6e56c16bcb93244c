/*
 * Component properties whose constructor sets CompRefrigerator as the component class.
 */
using Verse;

namespace MedTimes
{

	public class CompProperties_Refrigerator : CompProperties
	{
		public CompProperties_Refrigerator()
		{
			this.compClass = typeof(CompRefrigerator);
		}
	}
}
