/*
 * Before every save, sync or async, this collects the tracked IAuditable entities that are added,
 * modified or deleted and adds one AuditLogEntry per entity to the same context, so the audit rows
 * are saved together with the changes they describe. Old and new values are stored as JSON objects
 * mapping property name to value, and updates record only the properties that changed. The tenant
 * comes from entities that implement ITenantScoped. The user id and IP address come from
 * ICurrentUserService at the time of the save.
 */
namespace Oblevan.Infrastructure.Persistence.Interceptors;

using System.Text.Json;
using Oblevan.Core.Entities;
using Oblevan.Core.Interfaces;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Diagnostics;

/// <summary>
/// Schreibt vor dem Speichern fuer jede angelegte, geaenderte oder geloeschte
/// <see cref="IAuditable"/>-Entitaet einen Eintrag ins Protokoll, im selben Speichervorgang.
/// </summary>
public sealed class AuditInterceptor : SaveChangesInterceptor
{
    private readonly ICurrentUserService _user;

    public AuditInterceptor(ICurrentUserService user)
    {
        ArgumentNullException.ThrowIfNull(user);
        _user = user;
    }

    /// <inheritdoc />
    public override InterceptionResult<int> SavingChanges(DbContextEventData eventData, InterceptionResult<int> result)
    {
        // This runs before base.SavingChanges so the audit entries it adds are already in the
        // change tracker when EF Core writes the batch, which puts them in the same save.
        Protokollieren(eventData.Context);
        return base.SavingChanges(eventData, result);
    }

    /// <inheritdoc />
    public override ValueTask<InterceptionResult<int>> SavingChangesAsync(
        DbContextEventData eventData, InterceptionResult<int> result, CancellationToken cancellationToken = default)
    {
        Protokollieren(eventData.Context);
        return base.SavingChangesAsync(eventData, result, cancellationToken);
    }

    private void Protokollieren(DbContext? context)
    {
        if (context is null)
        {
            return;
        }

        // The protocol's own entries are IAuditable too; they are not audited again.
        var eintraege = context.ChangeTracker.Entries<IAuditable>()
            .Where(entry => entry.Entity is not AuditLogEntry
                && entry.State is EntityState.Added or EntityState.Modified or EntityState.Deleted)
            .ToList();

        // The candidates were copied into a list before this loop because context.Add inside the
        // loop changes the change tracker that Entries reads from.
        foreach (var entry in eintraege)
        {
            // Suppose only Name changed from A to B: alt becomes {"Name":"A"} and neu becomes
            // {"Name":"B"}. The discard arm only ever sees Deleted, because the filter above lets
            // no other state through.
            var (aktion, alt, neu) = entry.State switch
            {
                EntityState.Added => ("Created", null, Werte(entry, aktuell: true, nurGeaendert: false)),
                EntityState.Modified => ("Updated", Werte(entry, aktuell: false, nurGeaendert: true), Werte(entry, aktuell: true, nurGeaendert: true)),
                _ => ("Deleted", Werte(entry, aktuell: false, nurGeaendert: false), (string?)null),
            };

            context.Add(AuditLogEntry.Create(
                entry.Metadata.ClrType.Name,
                entry.Entity.Id,
                aktion,
                alt,
                neu,
                tenantId: entry.Entity is ITenantScoped scoped ? scoped.TenantId : null,
                performedBy: _user.EmployeeId,
                ipAddress: _user.IpAddress));
        }
    }

    /// <summary>Die Werte als JSON-Objekt, Name zu Wert.</summary>
    private static string Werte(EntityEntry entry, bool aktuell, bool nurGeaendert)
    {
        // Unmodified properties are dropped only when nurGeaendert is true. Added entities
        // therefore record every current value, and deleted entities every original value.
        var werte = entry.Properties
            .Where(property => !nurGeaendert || property.IsModified)
            .ToDictionary(property => property.Metadata.Name,
                property => aktuell ? property.CurrentValue : property.OriginalValue);
        return JsonSerializer.Serialize(werte);
    }
}
