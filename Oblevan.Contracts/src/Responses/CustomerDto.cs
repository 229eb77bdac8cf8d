/*
 * Immutable response record holding one customer's identifiers, contact fields, note and active
 * flag.
 */
using System;

namespace Oblevan.Contracts.Responses;

public sealed record CustomerDto(
    Guid Id,
    string Name,
    string Number,
    string Email,
    string Phone,
    string Note,
    bool IsActive);
