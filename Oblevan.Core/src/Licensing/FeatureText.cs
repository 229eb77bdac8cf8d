namespace Oblevan.Core.Licensing;

/// <summary>
/// Anzeigetext einer Funktion: Gruppe und Bezeichnung.
/// </summary>
public sealed record FeatureText(string Group, string Label);
