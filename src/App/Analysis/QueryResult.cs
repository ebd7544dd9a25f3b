/*
 * Returns a query's items together with any error messages and its refresh time.
 */
namespace App.Analysis;

using System.Collections.Generic;

public sealed record QueryResult<T>(
    System.Collections.Generic.IReadOnlyList<T> Items,
    System.Collections.Generic.IReadOnlyList<string> Errors,
    System.DateTimeOffset RefreshedAt);
