using System.Reflection;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;
using Xunit;

// The stand-ins, the Facebook login and the IAP manager are static, as in Unity.
[assembly: CollectionBehavior (DisableTestParallelization = true)]

/// <summary>Plays the host: runs actions in a state machine until it rests.</summary>
static class Host
{
	public static Fsm NewFsm ()
	{
		return new Fsm (new GameObject ("Test"));
	}

	/// <summary>
	/// Puts the actions into one state, each of their events that the test left unset leading to a state
	/// named after the event's field, steps frames until the machine rests, and at an open friend picker picks the friends at
	/// picks and confirms. Returns the state the machine rests in.
	/// </summary>
	public static string Run (Fsm fsm, int[] picks, params FsmStateAction[] actions)
	{
		fsm.AddState ("Run", actions);
		fsm.AddState ("FINISHED");
		fsm.AddTransition ("Run", "FINISHED", "FINISHED");
		foreach (FsmStateAction action in actions) {
			foreach (FieldInfo field in action.GetType ().GetFields ()) {
				if (field.FieldType == typeof(FsmEvent) && field.GetValue (action) == null) {
					field.SetValue (action, new FsmEvent (field.Name));
					fsm.AddState (field.Name);
					fsm.AddTransition ("Run", field.Name, field.Name);
				}
			}
		}
		return Enter (fsm, "Run", picks);
	}

	/// <summary>Enters the state, then steps frames as Run does. Returns the state the machine rests in.</summary>
	public static string Enter (Fsm fsm, string state, int[] picks)
	{
		fsm.Start (state);
		for (int frame = 0; frame < 100 && fsm.IsRunning; frame++) {
			Time.time += 0.1f;
			fsm.Update ();
			foreach (fbCustomFriend picker in fsm.GameObject.GetComponents<fbCustomFriend> ()) {
				if (picker.objCustomDialog.activeSelf) {
					foreach (int pick in picks) {
						picker.pickFriend (pick, true);
					}
					picker.confirm ();
				}
			}
		}
		return fsm.ActiveStateName;
	}
}
