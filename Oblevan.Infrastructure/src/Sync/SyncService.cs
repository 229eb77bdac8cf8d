/*
 * Keeps devices, time records, absences and sync conflicts consistent between the desktop database
 * and the devices that feed it. Binding and handover keep at most one active device per person,
 * and one more for devices with no person, by checking GebundenesGeraetAsync before a new binding.
 * ApplyAsync loads the stored records plus the employee and project ids, lets the sync engine
 * decide, then adds the accepted records and one open conflict per engine decision in a single
 * save. The file exchange sends master data to a device with BuildDevicePackageAsync and reads it
 * back with ApplyPackageAsync, which vets the file before it calls ApplyAsync.
 * ResolveConflictAsync applies one strategy to an open conflict and writes an audit entry in the
 * same save.
 */
using Oblevan.Core.Constants;
using Oblevan.Core.Entities;
using Oblevan.Core.Exceptions;
using Oblevan.Core.Interfaces;
using Oblevan.Core.Services;
using Oblevan.Core.Sync;
using Oblevan.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;
using System.Text.Json;

namespace Oblevan.Infrastructure.Sync;

/// <summary>EF-Abgleich gegen die Engine, Geraete- und Besitzverwaltung sowie das Entscheiden von Konflikten.</summary>
public sealed class SyncService : ISyncService
{
    /// <summary>
    /// Every query and write goes through this context, and its CurrentTenantId stamps new devices
    /// and absences and is the tenant an incoming file must name.
    /// </summary>
    private readonly AppDbContext _context;
    private readonly ISyncEngine _engine;
    private readonly IIntegrityService _integrity;
    /// <summary>
    /// Used only by NachweisAsync, to turn a device's records into net working minutes.
    /// </summary>
    private readonly TimeCalculationService _berechnung;
    /// <summary>
    /// Supplies the EmployeeId recorded as the decider of a conflict resolution; it may be null.
    /// </summary>
    private readonly ICurrentUserService _benutzer;

    public SyncService(AppDbContext context, ISyncEngine engine, IIntegrityService integrity, TimeCalculationService berechnung, ICurrentUserService benutzer)
    {
        // Each dependency is required; a null one throws ArgumentNullException before any field is
        // set.
        ArgumentNullException.ThrowIfNull(context);
        ArgumentNullException.ThrowIfNull(engine);
        ArgumentNullException.ThrowIfNull(integrity);
        ArgumentNullException.ThrowIfNull(berechnung);
        ArgumentNullException.ThrowIfNull(benutzer);
        _context = context;
        _engine = engine;
        _integrity = integrity;
        _berechnung = berechnung;
        _benutzer = benutzer;
    }

    // =====================================================================
    //  Geraete und Bindung
    // =====================================================================

    public async Task<IReadOnlyList<Device>> ListDevicesAsync(bool includeInactive, CancellationToken cancellationToken = default) =>
        await _context.Devices
            .Where(geraet => includeInactive || geraet.IsActive)
            .OrderByDescending(geraet => geraet.IsActive)
            .ThenBy(geraet => geraet.Name)
            .ToListAsync(cancellationToken);

    /// <summary>
    /// Normalizes the key before comparing, so callers may pass the raw key a device reports. It
    /// returns the first device with that key, whether active or inactive.
    /// </summary>
    public Task<Device?> FindDeviceAsync(string deviceKey, CancellationToken cancellationToken = default)
    {
        var schluessel = Device.NormalizeKey(deviceKey);
        return _context.Devices.FirstOrDefaultAsync(geraet => geraet.DeviceKey == schluessel, cancellationToken);
    }

    /// <inheritdoc />
    public Task<Device?> FindBoundDeviceAsync(CancellationToken cancellationToken = default) =>
        GebundenesGeraetAsync(null, cancellationToken);

    /// <summary>
    /// Three cases are handled. An unknown key creates a device, unless the person already has an
    /// active one. A known inactive key is rebound, but only to the person it had before and only
    /// if that person has no other active device. A known active key is returned as it is, with no
    /// further checks.
    /// </summary>
    public async Task<Device> BindDeviceAsync(
        string deviceKey, string name, string platform, DateTimeOffset? ownedFrom = null, Guid? employeeId = null, CancellationToken cancellationToken = default)
    {
        // Bezugspunkt: die Uhr des Servers.
        var jetzt = DateTimeOffset.UtcNow;
        var schluessel = Device.NormalizeKey(deviceKey);
        // A missing id or Guid.Empty comes back as null, so the binding then targets the slot for
        // devices without a person.
        var person = await PruefeGeraetepersonAsync(employeeId, cancellationToken);

        var vorhanden = await FindDeviceAsync(schluessel, cancellationToken);
        if (vorhanden is null)
        {
            // With person null this finds the active device that has no person, so a device
            // without a person also blocks a second one.
            var altesGeraet = await GebundenesGeraetAsync(person, cancellationToken);
            if (altesGeraet is not null)
            {
                throw new ConflictException(
                    $"Es ist bereits ein Geraet gebunden ({altesGeraet.Name}). Erst uebergeben, dann binden.");
            }

            vorhanden = Device.Create(_context.CurrentTenantId, schluessel, name, platform, jetzt, ownedFrom, person);
            _context.Devices.Add(vorhanden);
        }
        else if (!vorhanden.IsActive)
        {
            // EmployeeId and person are both nullable here, so a device last bound without a
            // person can only be rebound without one.
            if (vorhanden.EmployeeId != person)
            {
                throw new ConflictException("Diese Geraetekennung ist schon gebunden. Erst entbinden, dann neu binden.");
            }

            // Dasselbe Geraet darf nach einem Entbinden wieder angemeldet werden.
            var gebunden = await GebundenesGeraetAsync(person, cancellationToken);
            if (gebunden is not null && gebunden.Id != vorhanden.Id)
            {
                throw new ConflictException($"Es ist bereits ein Geraet gebunden ({gebunden.Name}). Erst uebergeben, dann binden.");
            }

            // Reactivates the existing device row and keeps its Id, so records and conflicts that
            // name its key still belong to it.
            vorhanden.Bind(jetzt, person, ownedFrom);
        }

        // All changes are saved in one call, so a ConflictException thrown above leaves nothing
        // stored.
        await _context.SaveChangesAsync(cancellationToken);
        return vorhanden;
    }

    /// <summary>
    /// An unknown id throws a ValidationException, and a device that is already inactive throws a
    /// ConflictException; otherwise the reason and the server time are passed to Unbind.
    /// </summary>
    public async Task<Device> UnbindDeviceAsync(Guid deviceId, string reason, CancellationToken cancellationToken = default)
    {
        var geraet = await GeraetOderFehlerAsync(deviceId, cancellationToken);
        if (!geraet.IsActive)
        {
            throw new ConflictException("Dieses Geraet ist schon entbunden.");
        }

        geraet.Unbind(reason, DateTimeOffset.UtcNow);
        await _context.SaveChangesAsync(cancellationToken);
        return geraet;
    }

    /// <summary>
    /// Moves a person's binding from the currently active device to the given key, but only after
    /// the server holds at least as many records and net minutes from the old device as the client
    /// states. For example, a claim of 40 records and 1200 minutes against 40 stored records worth
    /// 1185 minutes is rejected. Without an old device, the claimed figures are recorded as they
    /// are.
    /// </summary>
    public async Task<Device> HandoverDeviceAsync(
        string deviceKey, string name, string platform, int takenOverRecords, long takenOverMinutes, Guid? employeeId = null, CancellationToken cancellationToken = default)
    {
        var jetzt = DateTimeOffset.UtcNow;
        var schluessel = Device.NormalizeKey(deviceKey);
        var person = await PruefeGeraetepersonAsync(employeeId, cancellationToken);
        var alt = await GebundenesGeraetAsync(person, cancellationToken);

        if (alt is not null)
        {
            // The stored key is compared with the normalized new key ordinally, so a handover to
            // the device that is already bound is refused.
            if (string.Equals(alt.DeviceKey, schluessel, StringComparison.Ordinal))
            {
                throw new ConflictException("Das ist dasselbe Geraet. Binden genuegt.");
            }

            // Erst beweisen, dass der Bestand angekommen ist, dann geben. Die Versicherung des Klienten
            // allein waere leichtfertig: bleibt dabei etwas im Kurzzeitspeicher, verschwindet es still
            // mit dem alten Geraet.
            var nachweis = await NachweisAsync(alt.DeviceKey, cancellationToken);
            // Either shortfall is enough to refuse. Having more stored than claimed passes.
            if (nachweis.Records < takenOverRecords || nachweis.Minutes < takenOverMinutes)
            {
                throw new ConflictException(
                    $"Der Bestand ist noch nicht uebernommen: vorhanden sind {nachweis.Records} Eintraege " +
                    $"mit {nachweis.Minutes} Minuten, angegeben waren {takenOverRecords} mit {takenOverMinutes} Minuten. " +
                    "Erst die Datei des Geraets einlesen, dann uebergeben.");
            }

            // The old device is only marked unbound in the tracked context, and nothing is stored
            // until the save at the end.
            alt.Unbind($"Uebergabe an {name}", jetzt);
        }

        // An existing device with this key, active or inactive, is rebound to the person. A new
        // one is created with ownership starting now.
        var neu = await FindDeviceAsync(schluessel, cancellationToken);
        if (neu is null)
        {
            neu = Device.Create(_context.CurrentTenantId, schluessel, name, platform, jetzt, jetzt, person);
            _context.Devices.Add(neu);
        }
        else
        {
            neu.Bind(jetzt, person, jetzt);
        }

        // With an old device, the figures written to the takeover are recomputed from stored data
        // rather than taken from the client's claim, which served only as a lower bound. The
        // unbinding is not yet saved, so the second count sees the same records as the first.
        var uebernommen = alt is null
            ? new Nachweis(takenOverRecords, takenOverMinutes)
            : await NachweisAsync(alt.DeviceKey, cancellationToken);
        // The previous device id is null when the person had no device before.
        neu.RecordTakeover(alt?.Id, uebernommen.Records, uebernommen.Minutes, jetzt);
        await _context.SaveChangesAsync(cancellationToken);
        return neu;
    }

    // =====================================================================
    //  Abgleich
    // =====================================================================

    public async Task<SyncOutcome> ApplyAsync(
        Device device, IReadOnlyList<IncomingTimeRecord> changes, CancellationToken cancellationToken = default)
    {
        // Both arguments must be non-null; an empty change list still records a sync on the
        // device.
        ArgumentNullException.ThrowIfNull(device);
        ArgumentNullException.ThrowIfNull(changes);

        var jetzt = DateTimeOffset.UtcNow;
        // The engine works on in-memory snapshots: all time records, plus only the ids of
        // employees and projects, which it needs just to check references.
        var bestand = await _context.TimeRecords.ToListAsync(cancellationToken);
        var mitarbeiter = await _context.Employees.Select(person => person.Id).ToListAsync(cancellationToken);
        var projekte = await _context.Projects.Select(projekt => projekt.Id).ToListAsync(cancellationToken);
        var context = new SyncContext(device, bestand, mitarbeiter, projekte, jetzt);

        // The engine decides what is accepted and what conflicts; this method only persists its
        // result.
        var ergebnis = _engine.Apply(context, changes);

        foreach (var record in ergebnis.AcceptedRecords)
        {
            _context.TimeRecords.Add(record);
        }

        foreach (var decision in ergebnis.Conflicts)
        {
            // Each decision becomes an open SyncConflict that carries both states as JSON, which
            // the resolution methods later read back.
            _context.SyncConflicts.Add(Konflikt(decision, device, jetzt));
        }

        // The sync time is noted even when nothing was accepted, and it is stored in the same save
        // as the records and conflicts.
        device.NoteSync(jetzt);
        await _context.SaveChangesAsync(cancellationToken);
        return ergebnis;
    }

    /// <summary>
    /// Without includeResolved, only rows whose Status is the literal "Open" are returned. Sorting,
    /// newest first, happens in memory after loading.
    /// </summary>
    public async Task<IReadOnlyList<SyncConflict>> ListConflictsAsync(bool includeResolved, CancellationToken cancellationToken = default)
    {
        var eintraege = await _context.SyncConflicts
            .Where(konflikt => includeResolved || konflikt.Status == "Open")
            .ToListAsync(cancellationToken);

        return [.. eintraege.OrderByDescending(konflikt => konflikt.CreatedAt)];
    }

    // =====================================================================
    //  Geraetebindung ueber den Dateizug
    // =====================================================================

    /// <inheritdoc />
    public async Task<ExchangePackage> BuildDevicePackageAsync(string deviceKey, CancellationToken cancellationToken = default)
    {
        // FindDeviceAsync does not check IsActive, so this error is raised only for an unknown
        // key. An inactive device still gets a package.
        var geraet = await FindDeviceAsync(deviceKey, cancellationToken)
            ?? throw new ValidationException("deviceKey", "Dieses Geraet ist nicht gebunden.");

        // If no tenant row is found, the package carries an empty company name instead of failing.
        var betrieb = await _context.Tenants.FirstOrDefaultAsync(eintrag => eintrag.Id == _context.CurrentTenantId, cancellationToken);
        var mitarbeiter = await _context.Employees.ToListAsync(cancellationToken);
        var kunden = await _context.Customers.ToListAsync(cancellationToken);
        var projekte = await _context.Projects.ToListAsync(cancellationToken);
        var signale = await _context.ProjectSiteSignals.ToListAsync(cancellationToken);

        // Counts in the summary come from the same lists that are written, and time records are
        // always zero. The ownership period is cut to microseconds so that a file sent back passes
        // PruefeZeitraum.
        return new ExchangePackage(
            FormatVersion: ExchangePackage.CurrentFormatVersion,
            Direction: "to_device",
            TenantId: geraet.TenantId,
            DeviceKey: geraet.DeviceKey,
            CompanyName: betrieb?.Name ?? string.Empty,
            GeneratedAt: AufMikrosekunden(DateTimeOffset.UtcNow),
            Period: new ExchangePeriod(AufMikrosekunden(geraet.OwnedFrom), geraet.OwnedTo is { } ende ? AufMikrosekunden(ende) : null),
            Employees: new List<ExchangeEmployee>(mitarbeiter.Select(person =>
                new ExchangeEmployee(person.Id, person.Name, person.Email, person.Role, person.IsActive))),
            Customers: new List<ExchangeCustomer>(kunden.Select(kunde =>
                new ExchangeCustomer(kunde.Id, kunde.Name, kunde.Number, kunde.Email, kunde.Phone, kunde.IsActive))),
            Projects: new List<ExchangeProject>(projekte.Select(projekt =>
                new ExchangeProject(projekt.Id, projekt.Name, projekt.Code, projekt.CustomerId, projekt.IsActive))),
            // Das Geraet bekommt keine Zeitdaten mit.
            TimeRecords: Array.Empty<IncomingTimeRecord>(),
            Summary: new ExchangeSummary(
                Employees: mitarbeiter.Count,
                Customers: kunden.Count,
                Projects: projekte.Count,
                TimeRecords: 0,
                Minutes: 0L),
            new List<ExchangeSiteSignal>(signale.Select(signal =>
                new ExchangeSiteSignal(signal.Id, signal.ProjectId, signal.Kind, signal.Ssid, signal.Bssid, signal.Latitude, signal.Longitude, signal.RadiusMeters, signal.Origin, signal.IsActive))),
            Absences: Array.Empty<ExchangeAbsence>());
    }

    /// <summary>
    /// Drops the ticks below one microsecond and keeps the offset. A tick is 100 ns, so a value
    /// whose ticks end in 1237 becomes one ending in 1230. PruefeZeitraum compares a returned
    /// period with the device's stored values cut the same way.
    /// </summary>
    private static DateTimeOffset AufMikrosekunden(DateTimeOffset wert) => new(wert.Ticks - (wert.Ticks % TimeSpan.TicksPerMicrosecond), wert.Offset);

    /// <inheritdoc />
    public async Task<SyncOutcome> ApplyPackageAsync(ExchangePackage package, CancellationToken cancellationToken = default)
    {
        // Validate runs before any of the checks below. Direction, tenant, device and period are
        // then all checked before anything is read from or written to the time data.
        ArgumentNullException.ThrowIfNull(package);
        package.Validate();

        // Packages built by this class carry "to_device", so feeding one of them back in is
        // refused here.
        if (!string.Equals(package.Direction, "to_desktop", StringComparison.Ordinal))
        {
            throw new ValidationException("direction", "Diese Datei ist fuer das Geraet bestimmt und wird hier nicht eingelesen.");
        }

        // The file must name the current tenant exactly. A file belonging to another tenant is
        // rejected before its device key is looked up.
        if (package.TenantId != _context.CurrentTenantId)
        {
            throw new ValidationException("tenantId", "Die Datei gehoert zu einem anderen Betrieb.");
        }

        // The device must be known here and still active. The data of an unbound device can only
        // arrive through a handover.
        var geraet = await FindDeviceAsync(package.DeviceKey, cancellationToken)
            ?? throw new ValidationException("deviceKey", "Dieses Geraet ist hier nicht gebunden.");
        if (!geraet.IsActive)
        {
            throw new ValidationException("deviceKey", "Dieses Geraet ist entbunden; sein Bestand muss uebergeben worden sein.");
        }

        // Runs before any write, so a file from another ownership period changes nothing.
        PruefeZeitraum(package.Period, geraet);

        // Abwesenheiten vor dem Abgleich pruefen, damit eine Ueberschneidung nichts speichert.
        var neueAbwesenheiten = await NeueAbwesenheitenAsync(package.Absences ?? Array.Empty<ExchangeAbsence>(), cancellationToken);
        // ApplyAsync saves records and conflicts itself, and the absences follow in a second,
        // separate save.
        var ergebnis = await ApplyAsync(geraet, package.TimeRecords, cancellationToken);
        // If the file brings no new absences, the second save is skipped.
        if (neueAbwesenheiten.Count > 0)
        {
            foreach (var abwesenheit in neueAbwesenheiten)
            {
                _context.Absences.Add(abwesenheit);
            }

            await _context.SaveChangesAsync(cancellationToken);
        }

        return ergebnis;
    }

    /// <summary>Die Abwesenheiten der Datei, die hier noch fehlen; mit Plausibilitaetssicherung gegen Ueberschneidung je Person.</summary>
    private async Task<IReadOnlyList<Absence>> NeueAbwesenheitenAsync(IReadOnlyList<ExchangeAbsence> eingang, CancellationToken cancellationToken)
    {
        // An empty list returns at once, without any query.
        if (eingang.Count == 0)
        {
            return Array.Empty<Absence>();
        }

        // File rows whose Id is already stored are skipped, so reading the same file twice adds no
        // absence twice.
        var bekannt = await _context.Absences.Select(abwesenheit => abwesenheit.Id).ToListAsync(cancellationToken);
        var neu = new List<Absence>();
        foreach (var zeile in eingang)
        {
            if (!bekannt.Contains(zeile.Id))
            {
                neu.Add(Absence.Import(zeile.Id, _context.CurrentTenantId, zeile.EmployeeId, zeile.Kind, zeile.FirstDay, zeile.LastDay, zeile.Note, zeile.Status, zeile.DecidedBy, zeile.DecidedAt, zeile.CreatedAt));
            }
        }

        // One query per new absence loads that person's stored absences. The check then also
        // includes every other new absence from the file.
        foreach (var abwesenheit in neu)
        {
            // Gegen den ganzen Bestand der Person und die anderen neuen der Datei: zwei Unterlagen fuer
            // denselben Tag waeren widerspruechlich.
            var bestand = await _context.Absences.Where(vorhanden => vorhanden.EmployeeId == abwesenheit.EmployeeId).ToListAsync(cancellationToken);
            AbsenceRules.EnsureNoOverlap(bestand.Concat(neu), abwesenheit);
        }

        return neu;
    }

    /// <summary>Anzahl und Minuten der Zeitdatensaetze, die ein Geraet den Netto-Zeiten beisteuert.</summary>
    private async Task<Nachweis> NachweisAsync(string deviceKey, CancellationToken cancellationToken)
    {
        // Only records carrying exactly this device key count, and the calculation service derives
        // the net time from them.
        var eintraege = await _context.TimeRecords.Where(eintrag => eintrag.DeviceKey == deviceKey).ToListAsync(cancellationToken);
        var netto = _berechnung.CalculateWorkHours(eintraege).Net.TotalMinutes;
        // Net minutes are floored, so 1185.7 becomes 1185. Handover compares against this
        // whole-minute figure.
        return new Nachweis(eintraege.Count, (long)Math.Floor(netto));
    }

    // =====================================================================
    //  Konflikte
    // =====================================================================

    /// <inheritdoc />
    public async Task<IReadOnlyList<SyncConflict>> FindConflictsAsync(IReadOnlyCollection<Guid> entityIds, CancellationToken cancellationToken = default)
    {
        // A null collection throws. An empty one returns an empty list without a query; otherwise
        // the ids are matched against each conflict's EntityId, newest first.
        ArgumentNullException.ThrowIfNull(entityIds);
        if (entityIds.Count == 0)
        {
            return Array.Empty<SyncConflict>();
        }

        var eintraege = await _context.SyncConflicts.Where(konflikt => entityIds.Contains(konflikt.EntityId)).ToListAsync(cancellationToken);
        return [.. eintraege.OrderByDescending(konflikt => konflikt.CreatedAt)];
    }

    public async Task<SyncConflict> ResolveConflictAsync(
        Guid conflictId, string resolution, string? reason = null, CancellationToken cancellationToken = default)
    {
        // An unknown conflict id and an unknown strategy both throw before anything is changed.
        var konflikt = await _context.SyncConflicts.FirstOrDefaultAsync(eintrag => eintrag.Id == conflictId, cancellationToken)
            ?? throw new ValidationException("conflictId", "Diesen Konflikt gibt es nicht.");

        if (!ResolutionTypes.IsKnown(resolution))
        {
            throw new ValidationException("resolution", $"Unbekannte Strategie '{resolution}'.");
        }

        var wer = _benutzer.EmployeeId;
        var jetzt = DateTimeOffset.UtcNow;

        switch (resolution)
        {
            // ClientWins always applies the incoming state, whether or not a stored record exists.
            case "ClientWins":
                await UebernehmenAsync(konflikt, "ClientWins", reason, wer, jetzt, cancellationToken);
                break;

            // This branch compares write times first and may keep the stored record.
            case "LastWriteWins":
                await NachSchreibZeitAsync(konflikt, reason, wer, jetzt, cancellationToken);
                break;

            // Merge fills gaps in the stored record and never replaces a value it already has.
            case "Merge":
                await ZusammenfuehrenAsync(konflikt, reason, wer, jetzt, cancellationToken);
                break;

            case "Discard":
                // Discard is the only branch that never reads the stored incoming JSON, so it also
                // works when that state is missing.
                konflikt.Discard(wer, reason, jetzt);
                break;

            // Any other known strategy leaves the time record untouched and only marks the
            // conflict as resolved.
            default:
                // Uebrige Strategien: der vorhandene Stand bleibt, das Ergebnis wird vermerkt.
                konflikt.Resolve(resolution, wer, reason, jetzt);
                break;
        }

        // One audit entry is added for every strategy, and it is saved together with the record
        // and conflict changes in one SaveChanges.
        Protokolliere(konflikt, resolution, wer, reason);
        await _context.SaveChangesAsync(cancellationToken);
        return konflikt;
    }

    /// <summary>Haelt die Entscheidung im Protokoll fest.</summary>
    private void Protokolliere(SyncConflict konflikt, string resolution, Guid? wer, string? reason)
    {
        // The old value is passed as null and the new value is the strategy name. The reason is
        // stored as given, even if it is empty.
        _context.AuditLog.Add(AuditLogEntry.Create(
            "SyncConflict", konflikt.Id, "ConflictResolved", null, resolution, konflikt.TenantId, wer, reason));
    }

    // =====================================================================

    /// <summary>
    /// Der eingegangene Stand; fehlt er, laesst der Konflikt sich nicht mehr entscheiden, sondern nur
    /// verwerfen.
    /// </summary>
    private static IncomingTimeRecord Eingang(SyncConflict konflikt) =>
        SyncJsonContext.Read(konflikt.LocalValues)
        ?? throw new ValidationException("conflictId", "Zum Konflikt fehlt der eingegangene Stand; er laesst sich so nicht entscheiden.");

    /// <summary>
    /// Looks up the record with the conflict's EntityId. It returns null when no such record is
    /// stored, for example when the incoming record was new.
    /// </summary>
    private Task<TimeRecord?> VorhandenAsync(SyncConflict konflikt, CancellationToken cancellationToken) =>
        _context.TimeRecords.FirstOrDefaultAsync(datensatz => datensatz.Id == konflikt.EntityId, cancellationToken);

    /// <summary>
    /// Applies the incoming state. Without a stored record it creates one at version 1 under the
    /// conflict's tenant and device key. Otherwise it overwrites type, time, source, note and
    /// project and raises the version by one, for example from 3 to 4. The checksum is computed
    /// last, after every field change.
    /// </summary>
    private async Task UebernehmenAsync(
        SyncConflict konflikt, string resolution, string? reason, Guid? wer, DateTimeOffset jetzt, CancellationToken cancellationToken)
    {
        // Reading the incoming state first means a missing one throws before any record is
        // touched.
        var eintrag = Eingang(konflikt);
        // A reason given at the console is trimmed and used; otherwise the default text names the
        // strategy.
        var begruendung = Begruendung(reason, $"Konflikt uebernommen ({resolution}).");

        var vorhanden = await VorhandenAsync(konflikt, cancellationToken);
        if (vorhanden is null)
        {
            var datensatz = eintrag.ToRecord(konflikt.TenantId, konflikt.DeviceKey);
            datensatz.MarkAsSynced(1);
            datensatz.SetChecksum(_integrity.ComputeChecksum(datensatz));
            _context.TimeRecords.Add(datensatz);
        }
        else
        {
            vorhanden.TakeOver(
                eintrag.EventType, eintrag.EventTimestamp, eintrag.TimeSource, eintrag.Note, eintrag.ProjectId,
                wer, begruendung);
            vorhanden.MarkAsSynced(vorhanden.Version + 1);
            vorhanden.SetChecksum(_integrity.ComputeChecksum(vorhanden));
        }

        konflikt.Resolve(resolution, wer, begruendung, jetzt);
    }

    /// <summary>
    /// Der letzte Schreibvorgang gewinnt: ist der vorhandene Stand gleich alt oder juenger, bleibt er,
    /// sonst wird der Eingang uebernommen.
    /// </summary>
    private async Task NachSchreibZeitAsync(SyncConflict konflikt, string? reason, Guid? wer, DateTimeOffset jetzt, CancellationToken cancellationToken)
    {
        // The stored record's last write time, in UTC, is compared with the incoming CreatedAt, in
        // UTC, and a tie keeps the stored record. For example, stored at 10:00:00Z against
        // incoming at 10:00:00Z keeps it, while incoming at 10:00:01Z replaces it. With no stored
        // record, the incoming state is always taken.
        var eintrag = Eingang(konflikt);
        var vorhanden = await VorhandenAsync(konflikt, cancellationToken);

        if (vorhanden is not null && SchreibZeit(vorhanden) >= eintrag.CreatedAt.ToUniversalTime())
        {
            konflikt.Resolve("LastWriteWins", wer, Begruendung(reason,
                "Der vorhandene Stand ist gleich alt oder juenger und bleibt."), jetzt);
            return;
        }

        await UebernehmenAsync(konflikt, "LastWriteWins", reason, wer, jetzt, cancellationToken);
    }

    /// <summary>
    /// Fuehrt von beiden Staenden zusammen: zaehlt der vorhandene Satz, bleibt er; kommt vom Eingang
    /// etwas, das vorne fehlt (wie der Auftrag), ergaenzt es ihn. Ohne vorhandenen Datensatz billigt
    /// es den Eingang als Ganzes.
    /// </summary>
    private async Task ZusammenfuehrenAsync(SyncConflict konflikt, string? reason, Guid? wer, DateTimeOffset jetzt, CancellationToken cancellationToken)
    {
        var eintrag = Eingang(konflikt);
        var vorhanden = await VorhandenAsync(konflikt, cancellationToken);

        // With nothing stored there is nothing to merge, so the incoming record is taken as a
        // whole, under the name Merge.
        if (vorhanden is null)
        {
            await UebernehmenAsync(konflikt, "Merge", reason, wer, jetzt, cancellationToken);
            return;
        }

        // A non-null stored note wins, even an empty one. An incoming note is trimmed, and a blank
        // one counts as absent. For example, stored note null and project P, with incoming "
        // Keller " and project Q, gives note "Keller" and project P.
        var notiz = vorhanden.Note ?? Wert(eintrag.Note);
        var auftrag = vorhanden.ProjectId ?? eintrag.ProjectId;
        // If neither field changes, the conflict is closed without touching the record, so its
        // version and checksum stay as they are.
        if (string.Equals(notiz, vorhanden.Note, StringComparison.Ordinal) && auftrag == vorhanden.ProjectId)
        {
            konflikt.Resolve("Merge", wer, Begruendung(reason,
                "Zusammengefuehrt: der Eingang ergaenzt nichts."), jetzt);
            return;
        }

        var begruendung = Begruendung(reason, "Zusammengefuehrt: fehlende Angaben des Eingangs ergaenzt.");
        // Type, time and source are passed back from the stored record, so only the note and the
        // project can change.
        vorhanden.TakeOver(vorhanden.EventType, vorhanden.EventTimestamp, vorhanden.TimeSource, notiz, auftrag, wer, begruendung);
        vorhanden.MarkAsSynced(vorhanden.Version + 1);
        vorhanden.SetChecksum(_integrity.ComputeChecksum(vorhanden));
        konflikt.Resolve("Merge", wer, begruendung, jetzt);
    }

    /// <summary>
    /// Returns null for null, empty or whitespace text, and the trimmed text otherwise.
    /// </summary>
    private static string? Wert(string? text) => string.IsNullOrWhiteSpace(text) ? null : text.Trim();

    /// <summary>Begruendung des Bedienpults, sonst die sprechende Vorgabe.</summary>
    private static string Begruendung(string? reason, string vorgabe) => string.IsNullOrWhiteSpace(reason) ? vorgabe : reason.Trim();

    /// <summary>Nennt die Datei einen Besitzzeitraum, muss es der laufende des Geraets sein.</summary>
    private static void PruefeZeitraum(ExchangePeriod period, Device device)
    {
        // A file without From or To skips that half of the check. Both sides are compared in UTC
        // and must match to the microsecond, the precision the desktop writes into the file.
        if (period.From is { } von && von.ToUniversalTime() != AufMikrosekunden(device.OwnedFrom))
        {
            // The file's From is only converted to UTC, not cut, so a From with ticks below a
            // microsecond never matches the cut stored value.
            throw new ValidationException("period", "Die Datei nennt einen anderen Besitzzeitraum als das gebundene Geraet.");
        }

        // A file naming an end also requires the device to have an end. While the ownership is
        // still open, any file that names a To is rejected.
        if (period.To is { } bis && (device.OwnedTo is not { } ende || bis.ToUniversalTime() != AufMikrosekunden(ende)))
        {
            throw new ValidationException("period", "Die Datei stammt aus einem anderen Besitzzeitraum als dem laufenden des Geraets.");
        }
    }

    /// <summary>
    /// Der letzte Schreibzeitpunkt eines Datensatzes: der der letzten Aenderung, sonst der der Anlage.
    /// </summary>
    private static DateTimeOffset SchreibZeit(TimeRecord record) =>
        (record.UpdatedAt ?? record.CreatedAt).ToUniversalTime();

    /// <summary>Der Konflikt mit beiden vollstaendigen Staenden und der Entscheidung, die gelten soll.</summary>
    private static SyncConflict Konflikt(SyncDecision entscheidung, Device device, DateTimeOffset jetzt) =>
        SyncConflict.Open(
            device.TenantId,
            entscheidung.Id,
            entscheidung.Kind ?? "Version",
            entscheidung.Message ?? "Abweichung erkannt.",
            device.DeviceKey,
            entscheidung.Incoming is { } eingang ? SyncJsonContext.Write(eingang) : null,
            entscheidung.Existing is { } vorhanden ? SyncJsonContext.Write(IncomingTimeRecord.From(vorhanden)) : null,
            entscheidung.Incoming?.Version ?? 0L,
            entscheidung.Existing?.Version ?? 0L,
            jetzt);

    /// <summary>Das gerade gebundene Geraet einer Person; <paramref name="employeeId"/> auf <see langword="null"/> sucht das Geraet ohne Person.</summary>
    private Task<Device?> GebundenesGeraetAsync(Guid? employeeId, CancellationToken cancellationToken) =>
        _context.Devices.FirstOrDefaultAsync(geraet => geraet.IsActive && geraet.EmployeeId == employeeId, cancellationToken);

    /// <summary>Prueft eine Geraeteperson: sie muss in diesem Betrieb sein und noch arbeiten.</summary>
    private async Task<Guid?> PruefeGeraetepersonAsync(Guid? employeeId, CancellationToken cancellationToken)
    {
        // Null and Guid.Empty both mean "no person" and are not looked up.
        if (employeeId is null || employeeId == Guid.Empty)
        {
            return null;
        }

        // An id that is not found throws a ValidationException, and so does a person who is no
        // longer active.
        var person = await _context.Employees.FirstOrDefaultAsync(eintrag => eintrag.Id == employeeId, cancellationToken)
            ?? throw new ValidationException("employeeId", "Diesen Mitarbeiter gibt es in diesem Betrieb nicht.");
        if (!person.IsActive)
        {
            throw new ValidationException("employeeId", $"{person.Name} ist stillgelegt und kann kein Geraet mehr bekommen.");
        }

        // Returns the stored person's id, which the callers then compare against EmployeeId on
        // devices.
        return person.Id;
    }

    /// <summary>
    /// Finds a device by Id whether it is active or not. An unknown id throws a
    /// ValidationException.
    /// </summary>
    private async Task<Device> GeraetOderFehlerAsync(Guid deviceId, CancellationToken cancellationToken) =>
        await _context.Devices.FirstOrDefaultAsync(geraet => geraet.Id == deviceId, cancellationToken)
        ?? throw new ValidationException("deviceId", "Dieses Geraet gibt es nicht.");

    /// <summary>Was ein Geraet an Zeitdaten einbrachte: Anzahl und Nettozeit in ganzen Minuten.</summary>
    private readonly record struct Nachweis(int Records, long Minutes);
}
