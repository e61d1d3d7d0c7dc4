// Stand-in for Xamarin.Essentials Email: instead of opening the mail app, prints the line
// "[email] to <recipients>: <subject>" to standard output.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class EmailMessage
    {
        public string Subject { get; set; }

        public string Body { get; set; }

        public List<string> To { get; set; } = new List<string>();
    }

    public static class Email
    {
        public static Task ComposeAsync(EmailMessage message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }
            var to = string.Join(", ", message.To ?? new List<string>());
            Console.Out.WriteLine($"[email] to {OneLine(to)}: {OneLine(message.Subject)}");
            return Task.CompletedTask;
        }

        private static string OneLine(string text)
        {
            return (text ?? string.Empty).Replace("\r\n", " ").Replace('\r', ' ').Replace('\n', ' ');
        }
    }
}
