using Verse;

namespace MedTimes
{
    /// <summary>
    /// A ThingOwner that holds at most maxStacks stacks.
    /// </summary>
    internal class ThingStackOwner<T> : ThingOwner<T> where T : Thing
    {
        /// <summary>
        /// Used when loading; the stack limit comes back with the saved data.
        /// </summary>
        public ThingStackOwner(IThingHolder owner) : base(owner)
        {
        }

        public ThingStackOwner(IThingHolder owner, int maxStacks, LookMode contentsLookMode) : base(owner, false, contentsLookMode)
        {
            this.maxStacks = maxStacks;
        }
    }
}
