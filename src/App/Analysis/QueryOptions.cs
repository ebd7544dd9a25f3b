/*
 * Collects mutable filter, range and output settings for running a query; most text settings start
 * empty, while Severity, SortOrder and Format start from encrypted-string lookups.
 */
namespace App.Analysis;

using App.Resources;
using System;
using System.Collections.Generic;
using System.Linq;

public sealed class QueryOptions
{
    public string Keyword { get; set; } = string.Empty;

    public string Scope { get; set; } = string.Empty;

    public string Label { get; set; } = string.Empty;

    public string Region { get; set; } = string.Empty;

    public System.DateTimeOffset StartDate { get; set; }

    public System.DateTimeOffset EndDate { get; set; }

    /// <summary>
    /// Being nullable, MinScore, MaxScore and Threshold can stay unset, which differs from a value
    /// of zero.
    /// </summary>
    public double? MinScore { get; set; }

    /// <summary>
    /// Severity and SortOrder read the same table entry, so they start equal.
    /// </summary>
    public string Severity { get; set; } = EncryptedStrings.Lookup(8452);

    public string Host { get; set; } = string.Empty;

    public string Path { get; set; } = string.Empty;

    public double? MaxScore { get; set; }

    public double? Threshold { get; set; }

    public bool IsEnabled { get; set; }

    public string SortOrder { get; set; } = EncryptedStrings.Lookup(8452);

    /// <summary>
    /// FirstSeen and LastSeen can be null, unlike StartDate and EndDate, which hold
    /// DateTimeOffset.MinValue until set.
    /// </summary>
    public System.DateTimeOffset? FirstSeen { get; set; }

    public System.DateTimeOffset? LastSeen { get; set; }

    public string Filter { get; set; } = string.Empty;

    public App.Analysis.Severity Mode { get; set; } = App.Analysis.Severity.High;

    public string Format { get; set; } = EncryptedStrings.Lookup(8558);

    public System.Collections.Generic.List<string> Exclusions { get; set; } = new System.Collections.Generic.List<string>();
}
