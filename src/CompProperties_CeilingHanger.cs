/*
 * Component properties whose constructor sets CompCeilingHanger as the component class.
 */
using Verse;

namespace MedTimes
{
	public class CompProperties_CeilingHanger : CompProperties
	{
		public CompProperties_CeilingHanger()
		{
			this.compClass = typeof(CompCeilingHanger);
		}
	}
}
