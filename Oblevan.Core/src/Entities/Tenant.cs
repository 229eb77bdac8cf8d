using Oblevan.Core.Constants;
using Oblevan.Core.Exceptions;
using Oblevan.Core.Interfaces;

namespace Oblevan.Core.Entities;

/// <summary>
/// A tenant with its name, address, work rules, holiday region and optional own database.
/// </summary>
public class Tenant : IAuditable
{
    public string Name { get; private set; } = string.Empty;

    /// <summary>
    /// Anschrift des Betriebs. Eigener Wertetyp statt Einzelfelder am Mandanten:
    /// Strasse, PLZ, Ort und Koordinaten gehoeren zusammen.
    /// </summary>
    public Address Address { get; private set; } = new();

    /// <summary>
    /// Tarif des Betriebs. Eigener Wertetyp statt Einzelfelder am Mandanten: Die
    /// Arbeitszeitregeln gehoeren zusammen, die Auswertung reicht sie als Stueck weiter.
    /// </summary>
    public WorkRules WorkRules { get; private set; } = new();

    /// <summary>Bundesland des Betriebs. <c>none</c>, solange keines gemeldet ist.</summary>
    public string HolidayRegion { get; private set; } = "none";

    // EF Core
    private Tenant() { }

    private Tenant(Guid id, string name, DateTimeOffset createdAt)
    {
        Id = id;
        Name = name;
        CreatedAt = createdAt;
    }

    public Guid Id { get; private set; }

    /// <summary>
    /// Separate Datenbank (Dedicated-Modus). <c>null</c> heißt Shared-Modus.
    /// </summary>
    public string? ConnectionString { get; private set; }

    /// <summary>
    /// Zeitstempel der Anlage, gesetzt bei Erstellung.
    /// </summary>
    public DateTimeOffset CreatedAt { get; private set; }

    public static Tenant Create(string name)
    {
        if (string.IsNullOrWhiteSpace(name))
            throw new ValidationException(nameof(name), "Name ist erforderlich.");

        // The name is trimmed, and CreatedAt is taken from the UTC clock.
        return new Tenant(Guid.NewGuid(), name.Trim(), DateTimeOffset.UtcNow);
    }

    public void Rename(string name)
    {
        if (string.IsNullOrWhiteSpace(name))
            throw new ValidationException(nameof(name), "Name ist erforderlich.");

        Name = name.Trim();
    }

    /// <summary>
    /// Validation is left to Address.Set. The tenant only forwards the values.
    /// </summary>
    public void SetAddress(string street, string postalCode, string city,
        double? latitude = null, double? longitude = null)
        => Address.Set(street, postalCode, city, latitude, longitude);

    public void SetWorkRules(decimal weeklyHours, decimal vacationDays)
        => WorkRules.Set(weeklyHours, vacationDays);

    /// <summary>
    /// Null or blank becomes "none". Clearing the region therefore succeeds only while
    /// Bundeslaender.IsKnown accepts "none".
    /// </summary>
    public void SetHolidayRegion(string? region)
    {
        var normalized = string.IsNullOrWhiteSpace(region) ? "none" : region.Trim();

        // The message shows the value as passed, before trimming.
        if (!Bundeslaender.IsKnown(normalized))
            throw new ValidationException(nameof(region), $"Unbekanntes Bundesland '{region}'.");

        HolidayRegion = normalized;
    }

    /// <summary>
    /// Vom Anbieter eingetragene eigene Datenbank des Betriebs.
    /// </summary>
    public void UseOwnDatabase(string connectionString)
    {
        // No member here resets ConnectionString to null. Once set, the tenant stays in dedicated
        // mode.
        if (string.IsNullOrWhiteSpace(connectionString))
            throw new ValidationException(nameof(connectionString), "Verbindungszeichenfolge ist erforderlich.");

        ConnectionString = connectionString.Trim();
    }
}
