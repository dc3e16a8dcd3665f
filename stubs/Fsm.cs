// Stand-in for PlayMaker's state machine, the host's part: states of actions, transitions by event
// name, and variables shared by name. The host calls Start once, then Update once a frame.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace HutongGames.PlayMaker
{
	public class Fsm
	{
		class State
		{
			public string Name;
			public FsmStateAction[] Actions;
			public Dictionary<string, State> Transitions = new Dictionary<string, State> ();
		}

		readonly Dictionary<string, State> states = new Dictionary<string, State> ();
		readonly Dictionary<string, NamedVariable> variables = new Dictionary<string, NamedVariable> ();
		State active;

		public GameObject GameObject { get; }

		/// <summary>Every event sent to the machine, in order, whether a transition took it or not.</summary>
		public readonly List<string> EventLog = new List<string> ();

		public Fsm (GameObject gameObject)
		{
			GameObject = gameObject;
		}

		public string ActiveStateName { get { return active == null ? null : active.Name; } }

		/// <summary>True while the active state has an action that has not finished.</summary>
		public bool IsRunning { get { return active != null && !Array.TrueForAll (active.Actions, a => a.Finished); } }

		public void AddState (string name, params FsmStateAction[] actions)
		{
			foreach (FsmStateAction action in actions) {
				action.Fsm = this;
				// As PlayMaker's loader does, a variable field left null gets an empty value.
				foreach (FieldInfo field in action.GetType ().GetFields ()) {
					if (typeof(NamedVariable).IsAssignableFrom (field.FieldType) && field.GetValue (action) == null) {
						field.SetValue (action, Activator.CreateInstance (field.FieldType));
					}
				}
			}
			states [name] = new State { Name = name, Actions = actions };
		}

		public void AddTransition (string from, string eventName, string to)
		{
			states [from].Transitions [eventName] = states [to];
		}

		public void Start (string stateName)
		{
			Enter (states [stateName]);
		}

		/// <summary>One frame: OnUpdate of each action of the active state that has not finished.</summary>
		public void Update ()
		{
			State state = active;
			if (!IsRunning) {
				return;
			}
			foreach (FsmStateAction action in state.Actions) {
				if (active != state) {
					return;
				}
				if (!action.Finished) {
					action.OnUpdate ();
				}
			}
			SendFinishedIfDone (state);
		}

		/// <summary>Takes the active state's transition for the event at once.</summary>
		public void Event (FsmEvent fsmEvent)
		{
			if (FsmEvent.IsNullOrEmpty (fsmEvent)) {
				return;
			}
			EventLog.Add (fsmEvent.Name);
			State target;
			if (active == null || !active.Transitions.TryGetValue (fsmEvent.Name, out target)) {
				Debug.Log ("[Fsm] " + fsmEvent.Name + ": no transition from " + ActiveStateName);
				return;
			}
			Debug.Log ("[Fsm] " + active.Name + " --" + fsmEvent.Name + "--> " + target.Name);
			foreach (FsmStateAction action in active.Actions) {
				action.OnExit ();
			}
			Enter (target);
		}

		void Enter (State state)
		{
			active = state;
			foreach (FsmStateAction action in state.Actions) {
				action.Finished = false;
			}
			foreach (FsmStateAction action in state.Actions) {
				if (active != state) {
					return;
				}
				action.OnEnter ();
			}
			SendFinishedIfDone (state);
		}

		void SendFinishedIfDone (State state)
		{
			if (active == state && !IsRunning) {
				Event (new FsmEvent ("FINISHED"));
			}
		}

		T Variable<T> (string name) where T : NamedVariable, new()
		{
			NamedVariable variable;
			if (!variables.TryGetValue (name, out variable)) {
				variables [name] = variable = new T { Name = name };
			}
			return (T)variable;
		}

		public FsmString GetFsmString (string name) { return Variable<FsmString> (name); }
		public FsmBool GetFsmBool (string name) { return Variable<FsmBool> (name); }
		public FsmObject GetFsmObject (string name) { return Variable<FsmObject> (name); }
		public FsmArray GetFsmArray (string name) { return Variable<FsmArray> (name); }
	}
}
