/*
 * Carries a single fingerprint string for a licence check.
 */
namespace Oblevan.Contracts.Requests;

public sealed record LicenceCheckRequest(string Fingerprint);
