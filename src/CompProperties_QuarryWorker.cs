/*
 * Component properties whose constructor does nothing but set CompQuarryWorker as the component
 * class.
 */
using RimWorld;
using Verse.AI;
using Verse;
using UnityEngine;

namespace MedTimes
{
	public class CompProperties_QuarryWorker : CompProperties
	{
		public CompProperties_QuarryWorker()
		{
			this.compClass = typeof(CompQuarryWorker);
		}
	}
}
