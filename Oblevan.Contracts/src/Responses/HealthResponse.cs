/*
 * Immutable response record reporting service status, version, deployment mode and an offset-aware
 * timestamp.
 */
using System;

namespace Oblevan.Contracts.Responses;

public sealed record HealthResponse(string Status, string Version, string DeploymentMode, DateTimeOffset Timestamp);
