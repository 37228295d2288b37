using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

// A profiler of nested, named scopes within one capture (e.g. a frame): Start(), Push()/Pop() or Call(), Stop()
// logs the tree of times.  While paused, Push/Pop/Call don't time.
public static class CallTimer
{
	private class Node
	{
		public readonly string Name;
		public readonly Node Parent;
		public readonly List<Node> Children = new List<Node>();
		public long Ticks;
		public int Calls;
		public long Started;

		public Node(string name, Node parent)
		{
			Name = name;
			Parent = parent;
		}

		public Node Child(string name)
		{
			foreach (Node child in Children)
			{
				if (child.Name == name)
				{
					return child;
				}
			}
			Node node = new Node(name, this);
			Children.Add(node);
			return node;
		}
	}

	private static Node Root;
	private static Node Current;
	private static bool Report;

	public static bool Running
	{
		get { return Root != null; }
	}

	public static bool Paused { get; private set; }

	// |report|: log the times when stopped.
	public static void Start(string name, bool report)
	{
		if (Running)
		{
			throw Debug.Exception("CallTimer already running {0} when starting {1}", Root.Name.Quote(), name.Quote());
		}
		Root = Current = new Node(name, null);
		Root.Started = Stopwatch.GetTimestamp();
		Report = report;
		Paused = false;
	}

	public static void Stop(string name)
	{
		if (!Running || Root.Name != name)
		{
			throw Debug.Exception("CallTimer stopping {0} but running {1}", name.Quote(), Running ? Root.Name.Quote() : "nothing");
		}
		if (Current != Root)
		{
			throw Debug.Exception("CallTimer stopping {0} with {1} still pushed", name.Quote(), Current.Name.Quote());
		}
		Root.Ticks = Stopwatch.GetTimestamp() - Root.Started;
		if (Report)
		{
			StringBuilder text = new StringBuilder();
			Write(text, Root, 0);
			Debug.Log(Topic.Performance, "{0}", text);
		}
		Root = Current = null;
	}

	public static void ForceStop(string reason)
	{
		if (Running)
		{
			Debug.LogWarning(Topic.Performance, "CallTimer {0} stopped: {1}", Root.Name.Quote(), reason);
		}
		Root = Current = null;
		Paused = false;
	}

	public static void Pause()
	{
		Paused = true;
	}

	public static void Unpause()
	{
		Paused = false;
	}

	public static void Push(string name)
	{
		if (!Running || Paused)
		{
			return;
		}
		Current = Current.Child(name);
		Current.Calls++;
		Current.Started = Stopwatch.GetTimestamp();
	}

	public static void Pop(string name)
	{
		if (!Running || Paused)
		{
			return;
		}
		if (Current.Name != name || Current == Root)
		{
			throw Debug.Exception("CallTimer popping {0} but {1} is pushed", name.Quote(), Current.Name.Quote());
		}
		Current.Ticks += Stopwatch.GetTimestamp() - Current.Started;
		Current = Current.Parent;
	}

	public static void Call(Action action)
	{
		string name = Timing ? MethodName(action) : null;
		Push(name);
		action();
		Pop(name);
	}

	public static void Call<T1>(Action<T1> action, T1 arg1)
	{
		string name = Timing ? MethodName(action) : null;
		Push(name);
		action(arg1);
		Pop(name);
	}

	public static void Call<T1, T2>(Action<T1, T2> action, T1 arg1, T2 arg2)
	{
		string name = Timing ? MethodName(action) : null;
		Push(name);
		action(arg1, arg2);
		Pop(name);
	}

	public static void Call<T1, T2, T3>(Action<T1, T2, T3> action, T1 arg1, T2 arg2, T3 arg3)
	{
		string name = Timing ? MethodName(action) : null;
		Push(name);
		action(arg1, arg2, arg3);
		Pop(name);
	}

	public static void Call<T1, T2, T3, T4>(Action<T1, T2, T3, T4> action, T1 arg1, T2 arg2, T3 arg3, T4 arg4)
	{
		string name = Timing ? MethodName(action) : null;
		Push(name);
		action(arg1, arg2, arg3, arg4);
		Pop(name);
	}

	// "Class.Method" of a delegate's target method.
	public static string MethodName(Delegate action)
	{
		return action.Method.DeclaringType.Name(false) + "." + action.Method.Name;
	}

	private static bool Timing
	{
		get { return Running && !Paused; }
	}

	private static void Write(StringBuilder text, Node node, int depth)
	{
		text.AppendFormat("{0}{1}: {2:0.000} ms", new string(' ', depth * 2), node.Name, node.Ticks * 1000.0 / Stopwatch.Frequency);
		if (node.Calls > 1)
		{
			text.AppendFormat(" ({0} calls)", node.Calls);
		}
		text.Append('\n');
		foreach (Node child in node.Children)
		{
			Write(text, child, depth + 1);
		}
	}
}
