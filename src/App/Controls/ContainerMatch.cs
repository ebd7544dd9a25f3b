/*
 * Holds one detected name with its source, category and confidence.
 */
namespace App.Controls;

internal readonly record struct ContainerMatch(string Name, string Source, ContainerKind Category, int Confidence);
