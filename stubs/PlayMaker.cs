// Stand-in for PlayMaker's runtime: the attributes, variables and action base that the actions use.
// The attributes only label fields for PlayMaker's editor, so here they do nothing.
using System;
using System.Reflection;

namespace HutongGames.PlayMaker
{
	public class ActionCategoryAttribute : Attribute
	{
		public ActionCategoryAttribute (string category) { }
	}

	public class TooltipAttribute : Attribute
	{
		public TooltipAttribute (string text) { }
	}

	public class ActionSectionAttribute : Attribute
	{
		public ActionSectionAttribute (string section) { }
	}

	public class RequiredFieldAttribute : Attribute
	{
	}

	public class ActionTargetAttribute : Attribute
	{
		public ActionTargetAttribute (Type objectType, string fieldName, bool allowPrefabs) { }
	}

	public enum UIHint
	{
		TextArea,
		Variable
	}

	public class UIHintAttribute : Attribute
	{
		public UIHintAttribute (UIHint hint) { }
	}

	public class FsmEvent
	{
		public string Name;

		public FsmEvent (string name)
		{
			Name = name;
		}

		public static bool IsNullOrEmpty (FsmEvent fsmEvent)
		{
			return fsmEvent == null || string.IsNullOrEmpty (fsmEvent.Name);
		}
	}

	/// <summary>A variable that a machine and its actions share by name.</summary>
	public class NamedVariable
	{
		public string Name;
	}

	public class FsmBool : NamedVariable
	{
		public bool Value;
	}

	public class FsmInt : NamedVariable
	{
		public int Value;
	}

	public class FsmString : NamedVariable
	{
		public string Value;
	}

	public class FsmObject : NamedVariable
	{
		public UnityEngine.Object Value;
	}

	public class FsmArray : NamedVariable
	{
		public string[] stringValues = new string[0];

		public void Set (int index, object value)
		{
			stringValues [index] = (string)value;
		}

		/// <summary>Values are stored as they are set, so there is nothing left to save.</summary>
		public void SaveChanges ()
		{
		}
	}

	/// <summary>Reads a public field or property of an object variable into a string variable.</summary>
	public class FsmProperty
	{
		public FsmObject TargetObject;
		public string PropertyName;
		public Type PropertyType;
		public FsmString StringParameter;
		public bool setProperty;

		public void GetValue ()
		{
			object target = TargetObject == null ? null : TargetObject.Value;
			if (target == null) {
				return;
			}
			FieldInfo field = target.GetType ().GetField (PropertyName);
			PropertyInfo property = target.GetType ().GetProperty (PropertyName);
			if (field == null && property == null) {
				PropertyType = null;
				return;
			}
			PropertyType = field != null ? field.FieldType : property.PropertyType;
			object value = field != null ? field.GetValue (target) : property.GetValue (target);
			if (PropertyType == typeof(string)) {
				StringParameter.Value = (string)value;
			}
		}
	}

	public class FsmStateAction
	{
		public Fsm Fsm { get; internal set; }
		public bool Finished { get; internal set; }

		public virtual void Reset () { }
		public virtual void OnEnter () { }
		public virtual void OnUpdate () { }
		public virtual void OnExit () { }

		public void Finish ()
		{
			Finished = true;
		}
	}
}
