/*
 * Immutable record with a single flag stating whether setup is required.
 */
namespace Oblevan.Contracts.Responses;

public sealed record SetupStatusResponse(bool IsRequired);
