namespace Oblevan.Core.Sync;

/// <summary>
/// Der Austausch zusammen mit seiner Signatur.
/// </summary>
public sealed record ExchangeEnvelope(ExchangePackage Package, string Signature);
