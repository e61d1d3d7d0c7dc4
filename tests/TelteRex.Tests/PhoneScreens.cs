using System;
using System.Linq;
using System.Threading;
using PhoneStandIn;
using Xamarin.Forms;
using Xunit;

namespace TelteRex.Tests
{
    /// <summary>
    /// What the tests do with the phone stand-in's screen.
    /// </summary>
    internal static class PhoneScreens
    {
        /// <summary>
        /// Runs the command and looks again until the screen shows what it should: the phone reads
        /// the screen once its main thread is quiet, and a slow answer from the server can come later.
        /// </summary>
        internal static string Until(Phone phone, string command, Func<string, bool> shows)
        {
            var screen = phone.Run(command);
            for (var tries = 0; tries < 20 && !shows(screen); tries++)
            {
                screen = phone.Run("wait 0.5");
            }
            return screen;
        }

        internal static string Until(Phone phone, string command, string text)
        {
            return Until(phone, command, screen => screen.Contains(text));
        }

        internal static string Row(string screen, string text)
        {
            return screen.Split('\n').FirstOrDefault(l => l.Contains(text));
        }

        /// <summary>
        /// Runs work on the phone's main thread, where the app's objects live, and hands back its result.
        /// </summary>
        internal static T OnMain<T>(Func<T> work)
        {
            var result = default(T);
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        result = work();
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    done.Set();
                });
                Assert.True(done.Wait(TimeSpan.FromSeconds(10)));
            }
            if (error != null)
            {
                throw error;
            }
            return result;
        }
    }
}
