// Stand-in for the U3D threading plug-in (U3D.Threading.Tasks): Task.Run runs an action on a worker
// thread of the .NET thread pool. The project's own part of the plug-in (U3D.AggregateException) is
// in src/U3D.
using System;

namespace U3D.Threading.Tasks
{
	public class Task
	{
		private readonly System.Threading.Tasks.Task inner;

		private Task(System.Threading.Tasks.Task inner)
		{
			this.inner = inner;
		}

		public bool IsCompleted { get { return inner.IsCompleted; } }

		public static Task Run(Action action)
		{
			return new Task(System.Threading.Tasks.Task.Run(action));
		}
	}
}
