// A plain stand-in of the game (RimWorld), not the game: defs, the def database and the loader of XML defs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using RimWorld;
using Verse.AI;

namespace Verse
{
	public class Def { public string defName; public override string ToString() => defName; }

	public static class DefDatabase<T> where T : Def
	{
		public static IEnumerable<T> AllDefs => PlayDataLoader.defs.OfType<T>();
		public static T GetNamedSilentFail(string defName) => AllDefs.FirstOrDefault(d => d.defName == defName);
		public static T GetNamed(string defName)
		{
			T def = GetNamedSilentFail(defName);
			if (def == null) Log.Error("Could not find " + typeof(T).Name + " named " + defName);
			return def;
		}
	}

	public class StatModifier { public StatDef stat; public float value; }
	public class CompProperties { public Type compClass = typeof(ThingComp); }
	public class BuildingProperties { public bool isSittable; public StorageSettings defaultStorageSettings, fixedStorageSettings; }
	public enum ThingCategory { None, Pawn, Item, Building }
	public enum Traversability { Standable, PassThroughOnly, Impassable }
	public enum SurfaceType { None, Item, Eat }

	public class ThingDef : Def
	{
		public Type thingClass;
		public ThingCategory category;
		public List<CompProperties> comps = new List<CompProperties>();
		public BuildingProperties building;
		public Traversability passability;
		public SurfaceType surfaceType;
		public List<StatModifier> statBases = new List<StatModifier>();
		public T GetCompProperties<T>() where T : CompProperties => comps.OfType<T>().FirstOrDefault();
	}

	public class JobDef : Def
	{
		public Type driverClass;
		public int joyDuration = 4000;
		public float joyGainRate = 1f, joyXpPerTick;
		public JoyKindDef joyKind;
		public SkillDef joySkill;
	}

	public class SoundDef : Def { }
	public class DesignationDef : Def { }
	public class PawnCapacityDef : Def { }
	/// <summary>
	/// Returns hitPoints as it is, whereas the game scales a part's maximum health by the pawn's
	/// health scale.
	/// </summary>
	public class BodyPartDef : Def { public float hitPoints = 10f; public float GetMaxHealth(Pawn pawn) => hitPoints; }
	public class RoofDef : Def { }

	public class HediffStage { public List<PawnCapacityModifier> capMods = new List<PawnCapacityModifier>(); }
	public class PawnCapacityModifier { public PawnCapacityDef capacity; public float setMax = 999f; }
	public class HediffDef : Def
	{
		public Type hediffClass = typeof(Hediff);
		public float initialSeverity = 0.5f;
		public List<HediffStage> stages = new List<HediffStage>();
	}

	public static class LanguageDatabase { public static Dictionary<string, string> keyed = new Dictionary<string, string>(); }

	/// <summary>Reads the XML defs and keyed strings of each folder, as the game does at start.</summary>
	public static class PlayDataLoader
	{
		internal static List<Def> defs = new List<Def>();
		static List<Action> crossRefs = new List<Action>();

		public static void LoadAllPlayData(params string[] folders)
		{
			defs.Clear();
			crossRefs.Clear();
			LanguageDatabase.keyed.Clear();
			foreach (string folder in folders)
			{
				foreach (string file in Files(Path.Combine(folder, "Defs")))
					foreach (XmlElement el in Load(file).DocumentElement.ChildNodes.OfType<XmlElement>())
					{
						// Only the Class attribute is read. The game applies ParentName
						// inheritance and skips Abstract entries, but here such entries load as
						// plain defs and inherit nothing.
						Type type = TypeNamed(el.GetAttribute("Class") is string c && c != "" ? c : el.Name);
						if (type != null) defs.Add((Def)Parse(el, type));
					}
				foreach (string file in Files(Path.Combine(folder, "Languages", "English", "Keyed")))
					foreach (XmlElement el in Load(file).DocumentElement.ChildNodes.OfType<XmlElement>())
						LanguageDatabase.keyed[el.Name] = el.InnerText;
			}
			crossRefs.ForEach(a => a());
			foreach (Type t in AllTypes().Where(t => t.IsDefined(typeof(DefOf), false)))
				foreach (FieldInfo f in t.GetFields(BindingFlags.Public | BindingFlags.Static))
				{
					Def def = defs.FirstOrDefault(d => d.defName == f.Name && f.FieldType.IsInstanceOfType(d));
					if (def == null) Log.Error("DefOf field " + t.FullName + "." + f.Name + " found no def");
					f.SetValue(null, def);
				}
		}

		static IEnumerable<string> Files(string dir) =>
			Directory.Exists(dir) ? Directory.GetFiles(dir, "*.xml", SearchOption.AllDirectories).OrderBy(f => f) : Enumerable.Empty<string>();

		static XmlDocument Load(string file) { var doc = new XmlDocument(); doc.Load(file); return doc; }

		static IEnumerable<Type> AllTypes() => AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(a =>
		{
			try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
		});

		public static Type TypeNamed(string name)
		{
			Type type = AllTypes().FirstOrDefault(t => t.FullName == name) ?? AllTypes().FirstOrDefault(t => t.Name == name && t.Namespace != null
				&& (t.Namespace.StartsWith("Verse") || t.Namespace == "RimWorld" || t.Namespace == "MedTimes"));
			if (type == null) Log.Error("Could not find a type named " + name);
			return type;
		}

		static object Parse(XmlElement el, Type type)
		{
			string text = el.InnerText.Trim();
			if (type == typeof(string)) return text;
			if (type == typeof(Type)) return TypeNamed(text);
			if (type.IsEnum) return Enum.Parse(type, text);
			if (type.IsPrimitive) return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
			if (el.HasAttribute("Class")) type = TypeNamed(el.GetAttribute("Class"));
			object obj = Activator.CreateInstance(type, true);
			if (obj is IList list)
			{
				Type itemType = type.GetGenericArguments()[0];
				foreach (XmlElement li in el.ChildNodes.OfType<XmlElement>())
				{
					if (itemType == typeof(StatModifier))
					{
						var mod = new StatModifier { value = float.Parse(li.InnerText, CultureInfo.InvariantCulture) };
						Ref(li.Name, typeof(StatDef), d => mod.stat = (StatDef)d);
						list.Add(mod);
					}
					else if (typeof(Def).IsAssignableFrom(itemType)) Ref(li.InnerText.Trim(), itemType, d => list.Add(d));
					else list.Add(Parse(li, itemType));
				}
				return obj;
			}
			foreach (XmlElement child in el.ChildNodes.OfType<XmlElement>())
			{
				FieldInfo field = null;
				for (Type t = type; field == null && t != null; t = t.BaseType)
					field = t.GetField(child.Name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
				if (field == null) Log.Error(type.Name + " has no field " + child.Name);
				else if (typeof(Def).IsAssignableFrom(field.FieldType)) Ref(child.InnerText.Trim(), field.FieldType, d => field.SetValue(obj, d));
				else field.SetValue(obj, Parse(child, field.FieldType));
			}
			return obj;
		}

		static void Ref(string defName, Type type, Action<Def> set) => crossRefs.Add(() =>
		{
			Def def = defs.FirstOrDefault(d => d.defName == defName && type.IsInstanceOfType(d));
			if (def == null) Log.Error("Could not resolve the " + type.Name + " named " + defName);
			else set(def);
		});
	}
}

namespace RimWorld
{
	[System.AttributeUsage(System.AttributeTargets.Class)]
	public class DefOf : System.Attribute { }
}
