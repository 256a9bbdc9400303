/*
 * Starts an action as a task with the caller's creation options.
 */
using System;
using System.Threading.Tasks;

namespace Zalbevan.Cloud
{
    internal static class Helpers
    {
        public static Task StartNewTask(Action action, TaskCreationOptions creationOptions)
        {
            return Task.Factory.StartNew(action, creationOptions);
        }
    }
}
