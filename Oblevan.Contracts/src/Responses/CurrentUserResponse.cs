/*
 * Immutable record of a user's tenant and employee ids, user name, name and role.
 */
using System;

namespace Oblevan.Contracts.Responses;

public sealed record CurrentUserResponse(
    Guid TenantId,
    Guid EmployeeId,
    string UserName,
    string Name,
    string Role);
