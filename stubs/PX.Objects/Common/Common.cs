// Stand-in for the ERP host: small collection helpers and a processing result holder of the application layer.
using System;
using System.Collections.Generic;
using System.Linq;

namespace PX.Objects.Common.Extensions
{
    public static class CollectionExtensions
    {
        public static List<T> SingleToList<T>(this T item) => new List<T> { item };

        public static bool HasAtLeast<T>(this IEnumerable<T> source, int count) => source.Take(count).Count() == count;

        public static bool HasAtLeastTwoItems<T>(this IEnumerable<T> source) => source.HasAtLeast(2);

        public static bool IsEmpty<T>(this IEnumerable<T> source) => !source.Any();

        public static bool IsSingleElement<T>(this IEnumerable<T> source) => source.Take(2).Count() == 1;

        /// <summary>"a, b, c" of at most maxCount items, with "..." when there are more.</summary>
        public static string JoinIntoStringForMessageNoQuotes(this IEnumerable<string> source, int maxCount)
        {
            var items = source.ToList();
            string text = string.Join(", ", items.Take(maxCount));
            return items.Count > maxCount ? text + "..." : text;
        }
    }
}

namespace PX.Objects.Common
{
    /// <summary>Messages gathered by a validation; IsSuccess while it holds no error.</summary>
    public class ProcessingResult
    {
        public List<string> Messages { get; } = new List<string>();

        public bool IsSuccess { get; private set; } = true;

        public void AddErrorMessage(string format, params object[] args)
        {
            Messages.Add(args == null || args.Length == 0 ? format : string.Format(format, args));
            IsSuccess = false;
        }

        public void Aggregate(ProcessingResult other)
        {
            if (other == null) return;
            Messages.AddRange(other.Messages);
            IsSuccess &= other.IsSuccess;
        }
    }
}
