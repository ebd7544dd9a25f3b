/*
 * Immutable record carrying one help entry's display text and its learn-more link.
 */
using System;

namespace App.Licensing.Models;

public sealed record class HelpArticle(
    string Id,
    string Title,
    string Summary,
    string Workflow,
    string Safety,
    string Limitations,
    Uri LearnMoreUrl);
