using Verse;

namespace MedTimes
{
	/// <summary>
	/// Marks a readable; its CompProperties_Book names the skill it trains.
	/// </summary>
	public class CompBook : ThingComp
	{
	}
}
