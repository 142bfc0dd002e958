using System;

namespace Shared.Utilities
{
    public static class DelegateExtensions
    {
        /// <summary>
        /// The name of the method an action runs, e.g. "FirstRace".
        /// </summary>
        public static string GetDelegateName(this Action action)
        {
            return action.Method.Name;
        }
    }
}
