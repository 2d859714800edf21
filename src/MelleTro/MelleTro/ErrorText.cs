using System;
using System.Collections.Generic;

namespace MelleTro
{
    internal static class ErrorText
    {
        /// <summary>Čitelný jednořádkový popis výjimky i všech jejích příčin.</summary>
        public static string Describe(Exception ex)
        {
            var parts = new List<string>();
            for (var cause = ex; cause != null; cause = cause.InnerException)
            {
                var message = cause.Message.ReplaceLineEndings(" ").Trim();
                // Vnější výjimka často jen opakuje zprávu své příčiny.
                if (!parts.Contains(message))
                    parts.Add(message);
            }
            return string.Join(" → ", parts);
        }
    }
}
