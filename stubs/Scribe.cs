// A plain stand-in of the game (RimWorld), not the game: saving and loading, in memory instead of a file.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Verse
{
	public interface IExposable { void ExposeData(); }

	public enum LoadSaveMode { Inactive, Saving, LoadingVars }

	/// <summary>A save is a tree of nodes, one a label; an object's node keeps its class beside its values.</summary>
	public static class Scribe
	{
		public static LoadSaveMode mode = LoadSaveMode.Inactive;
		internal static Dictionary<string, object> curNode;

		public static Dictionary<string, object> SaveToMemory(IExposable obj)
		{
			mode = LoadSaveMode.Saving;
			try { return (Dictionary<string, object>)SaveNode(obj); }
			finally { mode = LoadSaveMode.Inactive; }
		}

		public static T LoadFromMemory<T>(Dictionary<string, object> saved, params object[] ctorArgs) where T : IExposable
		{
			mode = LoadSaveMode.LoadingVars;
			try { return (T)LoadNode(saved, ctorArgs); }
			finally { mode = LoadSaveMode.Inactive; }
		}

		internal static object SaveNode(object obj)
		{
			if (!(obj is IExposable exposable)) return obj;
			var node = new Dictionary<string, object> { ["Class"] = obj.GetType() };
			Within(node, exposable);
			return node;
		}

		internal static object LoadNode(object saved, object[] ctorArgs)
		{
			if (!(saved is Dictionary<string, object> node)) return saved;
			var obj = (IExposable)Activator.CreateInstance((Type)node["Class"], ctorArgs);
			Within(node, obj);
			return obj;
		}

		static void Within(Dictionary<string, object> node, IExposable obj)
		{
			Dictionary<string, object> parent = curNode;
			curNode = node;
			try { obj.ExposeData(); }
			finally { curNode = parent; }
		}
	}

	public static class Scribe_Values
	{
		public static void Look<T>(ref T value, string label, T defaultValue = default(T), bool forceSave = false)
		{
			// Every value is stored here, even one equal to defaultValue. The game skips such a
			// value unless forceSave is set.
			if (Scribe.mode == LoadSaveMode.Saving) Scribe.curNode[label] = value;
			else if (Scribe.mode == LoadSaveMode.LoadingVars) value = Scribe.curNode.TryGetValue(label, out object v) ? (T)v : defaultValue;
		}
	}

	public static class Scribe_Deep
	{
		public static void Look<T>(ref T target, string label, params object[] ctorArgs)
		{
			// Saves go into nested dictionaries in memory. The game writes and reads an XML tree.
			if (Scribe.mode == LoadSaveMode.Saving) Scribe.curNode[label] = Scribe.SaveNode(target);
			else if (Scribe.mode == LoadSaveMode.LoadingVars) target = (T)Scribe.LoadNode(Scribe.curNode.TryGetValue(label, out object v) ? v : null, ctorArgs);
		}
	}

	public static class Scribe_Defs
	{
		public static void Look<T>(ref T value, string label) where T : Def
		{
			string defName = value?.defName;
			Scribe_Values.Look(ref defName, label);
			if (Scribe.mode == LoadSaveMode.LoadingVars) value = defName == null ? null : DefDatabase<T>.GetNamed(defName);
		}
	}

	public static class Scribe_Collections
	{
		public static void Look<T>(ref List<T> list, string label, LookMode lookMode)
		{
			if (Scribe.mode == LoadSaveMode.Saving)
				Scribe.curNode[label] = list?.Select(e => lookMode == LookMode.Def ? (e as Def)?.defName : Scribe.SaveNode(e)).ToList();
			else if (Scribe.mode == LoadSaveMode.LoadingVars && Scribe.curNode.TryGetValue(label, out object v))
				list = ((List<object>)v)?.Select(e => (T)(lookMode == LookMode.Def ? PlayDataLoader.defs.First(d => d.defName == (string)e && d is T) : Scribe.LoadNode(e, new object[0]))).ToList();
		}
	}
}
