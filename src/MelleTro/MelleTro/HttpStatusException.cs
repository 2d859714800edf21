using System;

namespace MelleTro
{
    /// <summary>Odpověď serveru s chybovým stavovým kódem HTTP.</summary>
    internal sealed class HttpStatusException : Exception
    {
        public HttpStatusException(int statusCode, string description, Uri uri)
            : base($"HTTP {statusCode} {description} ({uri})")
        {
            StatusCode = statusCode;
        }

        public int StatusCode { get; }

        /// <summary>Stavy 3xx a 4xx se opakováním požadavku nespraví. Výjimkou jsou 408 (vypršel čas)
        /// a 429 (příliš mnoho požadavků), které mohou později projít.</summary>
        public bool IsPermanent => StatusCode is >= 300 and < 500
            && StatusCode is not (408 or 429);
    }
}
