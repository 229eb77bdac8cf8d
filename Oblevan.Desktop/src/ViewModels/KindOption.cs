/*
 * Immutable record pairing a Kind value with its display Text.
 */
namespace Oblevan.Desktop.ViewModels;

public sealed record KindOption(string Kind, string Text);
