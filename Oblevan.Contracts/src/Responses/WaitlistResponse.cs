/*
 * Holds a single flag saying whether the request was queued.
 */
namespace Oblevan.Contracts.Responses;

public sealed record WaitlistResponse(bool Queued);
