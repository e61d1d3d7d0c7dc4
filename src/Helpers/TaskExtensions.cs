using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace TelteRex.Helpers
{
    public static class TaskExtensions
    {
        /// <summary>
        /// Awaits without coming back to the captured context, so a caller that blocks on the
        /// result cannot deadlock the main thread.
        /// </summary>
        public static ConfiguredTaskAwaitable<T> Caf<T>(this Task<T> task) => task.ConfigureAwait(false);

        public static ConfiguredTaskAwaitable Caf(this Task task) => task.ConfigureAwait(false);
    }
}
