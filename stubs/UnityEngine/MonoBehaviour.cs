// Stand-in for the Unity engine: behaviours, their messages, coroutines and the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class GameObject
	{
		public string name;
		public bool activeSelf { get; private set; } = true;

		public GameObject(string name) { this.name = name; }

		public void SetActive(bool value) { activeSelf = value; }

		public T AddComponent<T>() where T : MonoBehaviour, new()
		{
			var behaviour = new T { gameObject = this };
			Engine.Add(behaviour);
			return behaviour;
		}
	}

	public class MonoBehaviour
	{
		public GameObject gameObject { get; internal set; }
		internal bool alive = true, started;
		internal MethodInfo start, update;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			var coroutine = new Coroutine { routine = routine, owner = this };
			coroutine.Run();
			return coroutine;
		}

		public void StopCoroutine(Coroutine routine) { routine.stopped = true; }
	}

	public sealed class Coroutine
	{
		internal IEnumerator routine;
		internal MonoBehaviour owner;
		internal Coroutine waiter;
		internal bool done, stopped;

		internal bool Live => !stopped && owner.alive;

		internal bool Ready => routine.Current switch
		{
			WaitForSeconds wait => Time.now >= wait.until,
			WWW www => www.isDone,
			_ => true,
		};

		// Steps the routine to its next yield. When a routine ends, the one waiting on it goes on in
		// the same loop, so a chain of any depth unwinds without recursion.
		internal void Run()
		{
			for (var current = this; current != null && current.Live;)
			{
				if (!current.routine.MoveNext())
				{
					current.done = true;
					current = current.waiter;
				}
				else if (current.routine.Current is Coroutine inner)
				{
					if (!inner.done)
					{
						inner.waiter = current;
						return;
					}
				}
				else
				{
					Engine.waiting.Add(current);
					return;
				}
			}
		}
	}

	public sealed class WaitForSeconds
	{
		internal readonly double until;
		public WaitForSeconds(float seconds) { until = Time.now + seconds; }
	}

	public sealed class WaitForEndOfFrame { }

	/// <summary>Stand-in for the engine's player loop: the host runs one frame per call.</summary>
	public static class Engine
	{
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static List<Coroutine> waiting = new List<Coroutine>();
		const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		internal static void Add(MonoBehaviour behaviour)
		{
			var type = behaviour.GetType();
			behaviour.start = type.GetMethod("Start", Any, Type.EmptyTypes);
			behaviour.update = type.GetMethod("Update", Any, Type.EmptyTypes);
			behaviours.Add(behaviour);
			type.GetMethod("Awake", Any, Type.EmptyTypes)?.Invoke(behaviour, null);
		}

		/// <summary>Ends every live behaviour and its coroutines.</summary>
		internal static void Clear()
		{
			foreach (var behaviour in behaviours)
				behaviour.alive = false;
			behaviours.Clear();
			waiting.Clear();
		}

		/// <summary>Runs one frame: Start where it is due, Update, then the coroutines whose wait is over.</summary>
		public static void Frame(float delta)
		{
			Time.deltaTime = delta;
			Time.now += delta;
			foreach (var behaviour in behaviours.ToArray())
			{
				if (!behaviour.alive)
					continue;
				if (!behaviour.started)
				{
					behaviour.started = true;
					behaviour.start?.Invoke(behaviour, null);
				}
				behaviour.update?.Invoke(behaviour, null);
			}
			var due = waiting;
			waiting = new List<Coroutine>();
			foreach (var coroutine in due)
			{
				if (!coroutine.Live)
					continue;
				if (coroutine.Ready)
					coroutine.Run();
				else
					waiting.Add(coroutine);
			}
		}
	}
}
