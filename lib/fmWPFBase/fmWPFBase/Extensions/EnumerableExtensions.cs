using System.Collections.Generic;
using System.Linq;

/// <summary>Sequence helpers used without a namespace import (their users share no namespace but System's).</summary>
public static class EnumerableExtensions
{
    /// <summary>The items that are not null; an empty sequence for a null sequence.</summary>
    public static IEnumerable<T> WhereNotNull<T>(this IEnumerable<T> items) {
        return items == null ? Enumerable.Empty<T>() : items.Where(i => i != null);
    }

    /// <summary>True for a null or empty sequence.</summary>
    public static bool IsNullOrEmpty<T>(this IEnumerable<T> items) {
        return items == null || !items.Any();
    }
}
