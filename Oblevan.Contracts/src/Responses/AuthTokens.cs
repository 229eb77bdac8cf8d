/*
 * Immutable record pairing an access token and a refresh token with an expiry time.
 */
using System;

namespace Oblevan.Contracts.Responses;

public sealed record AuthTokens(string Token, string RefreshToken, DateTimeOffset ExpiresAt);
