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
                if (!parts.Contains(cause.Message))
                    parts.Add(cause.Message.ReplaceLineEndings(" ").Trim());
            }
            return string.Join(" → ", parts);
        }
    }
}
