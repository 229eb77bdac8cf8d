using Oblevan.Core.Exceptions;
using Oblevan.Core.Interfaces;

namespace Oblevan.Core.Entities;

    /// <summary>
    /// Ein Geraet, das Eintraege in diesen Mandanten legen kann.
    /// Nicht der Mensch, der daran sitzt: eine Arbeitszeit gehoert immer noch der Person, nicht der
    /// Maschine.
    /// </summary>
    public class Device : IAuditable, ITenantScoped
    {
        private Device() { } // Für EF Core

        private Device(
            Guid id,
            Guid tenantId,
            string deviceKey,
            string name,
            string platform,
            DateTimeOffset ownedFrom,
            DateTimeOffset createdAt)
        {
            Id = id;
            TenantId = tenantId;
            DeviceKey = deviceKey;
            Name = name;
            Platform = platform;
            IsActive = true;
            OwnedFrom = ownedFrom;
            CreatedAt = createdAt;
            // UpdatedAt starts equal to CreatedAt, unlike the other entities, where it stays null
            // until the first change.
            UpdatedAt = createdAt;
        }

        public Guid Id { get; private set; }

        /// <summary>Der Mandant, in dem dieses Geraet schreiben darf.</summary>
        public Guid TenantId { get; private set; }

        /// <summary>Die bereinigte Geraetekennung (<see cref="NormalizeKey"/>).</summary>
        public string DeviceKey { get; private set; } = string.Empty;

        public string Name { get; private set; } = string.Empty;

        public string Platform { get; private set; } = string.Empty;

        /// <summary>
        /// Die Person, an die das Geraet gerade gebunden ist.
        /// Neu binden ist kein neues Geraet.
        /// </summary>
        public Guid? EmployeeId { get; private set; }

        /// <summary>
        /// Die Bindung dieses Geraets an seine Person gilt noch.
        /// </summary>
        public bool IsActive { get; private set; }

        /// <summary>
        /// Ab wann das Geraet seiner Person gehoert.
        /// </summary>
        public DateTimeOffset OwnedFrom { get; private set; }

        /// <summary>Bis wann; <see langword="null"/>, solange die Bindung laeuft.</summary>
        public DateTimeOffset? OwnedTo { get; private set; }

        /// <summary>Wann zuletzt an diese Person gebunden wurde.</summary>
        public DateTimeOffset? BoundAt { get; private set; }

        /// <summary>Wann zuletzt aufgehoben wurde; <see langword="null"/>, solange das Geraet gebunden
        /// ist oder niemals gebunden wurde.</summary>
        public DateTimeOffset? UnboundAt { get; private set; }

        /// <summary>Warum zuletzt aufgehoben wurde - Pflichtfeld, sobald <see cref="UnboundAt"/>
        /// gesetzt ist.</summary>
        public string? UnbindReason { get; private set; }

        /// <summary>Zuletzt erreicht - gleich, ob ein Abruf neue Stapel brachte oder nicht.</summary>
        public DateTimeOffset? LastSeenAt { get; private set; }

        /// <summary>Zuletzt einen Stapel geliefert.</summary>
        public DateTimeOffset? LastSyncAt { get; private set; }

        /// <summary>
        /// Wie viele Datensaetze das Geraet uebernommen hat.
        /// </summary>
        public int TakenOverRecords { get; private set; }

        /// <summary>Wie viele Minuten es uebernommen hat.</summary>
        public long TakenOverMinutes { get; private set; }

        /// <summary>Von welchem Geraet es uebernommen hat.</summary>
        public Guid? TakenOverFromDeviceId { get; private set; }

        public DateTimeOffset? TakenOverAt { get; private set; }

        public DateTimeOffset CreatedAt { get; private set; }
        public DateTimeOffset? UpdatedAt { get; private set; }

        public static Device Create(
            Guid tenantId,
            string deviceKey,
            string name,
            string platform,
            DateTimeOffset? at = null,
            DateTimeOffset? ownedFrom = null,
            Guid? employeeId = null)
        {
            if (tenantId == Guid.Empty)
                throw new ValidationException(nameof(tenantId), "TenantId ist erforderlich.");

            // The platform is checked and stored exactly as passed, without trimming.
            if (!Constants.DevicePlatforms.IsKnown(platform))
                throw new ValidationException(nameof(platform), $"Unbekanntes Betriebssystem '{platform}'.");

            // One UTC instant drives CreatedAt, UpdatedAt and BoundAt, so the three agree exactly.
            // ownedFrom defaults to it.
            var jetzt = (at ?? DateTimeOffset.UtcNow).ToUniversalTime();

            // A new device starts active and bound even without a person, so EmployeeId may be
            // null. Guid.Empty is turned into null.
            return new Device(
                Guid.NewGuid(),
                tenantId,
                NormalizeKey(deviceKey),
                PruefeName(name),
                platform,
                (ownedFrom ?? jetzt).ToUniversalTime(),
                jetzt)
            {
                BoundAt = jetzt,
                EmployeeId = employeeId == Guid.Empty ? null : employeeId,
            };
        }

        /// <summary>
        /// Bindet das Geraet an seine Person (neu).
        /// </summary>
        public void Bind(DateTimeOffset at, Guid? employeeId = null, DateTimeOffset? ownedFrom = null)
        {
            var jetzt = at.ToUniversalTime();

            IsActive = true;
            BoundAt = jetzt;
            // Clearing both fields keeps UnbindReason set only while UnboundAt is set.
            UnboundAt = null;
            UnbindReason = null;

            OwnedFrom = (ownedFrom ?? jetzt).ToUniversalTime();
            // Reopens the ownership span. The earlier OwnedFrom and OwnedTo are overwritten, not
            // kept.
            OwnedTo = null;

            // Replaces the person. Calling Bind without employeeId, or with Guid.Empty, leaves the
            // device bound to no one.
            EmployeeId = employeeId == Guid.Empty ? null : employeeId;

            UpdatedAt = jetzt;
        }

        /// <summary>
        /// Hebt die Bindung auf: das Geraet bleibt, es ist nur nicht mehr berechtigt.
        /// </summary>
        /// <param name="reason">Pflicht.</param>
        /// <param name="at">Wann.</param>
        public void Unbind(string reason, DateTimeOffset at)
        {
            // The reason is checked before any field changes, so a failed call leaves the device
            // as it was.
            if (string.IsNullOrWhiteSpace(reason))
                throw new ValidationException(nameof(reason), "Ein Entbinden erfordert einen Grund.");

            var jetzt = at.ToUniversalTime();

            IsActive = false;
            UnboundAt = jetzt;
            UnbindReason = reason.Trim();

            // EmployeeId is left in place. Only IsActive and OwnedTo mark the end of the binding.
            OwnedTo = jetzt;

            UpdatedAt = jetzt;
        }

        /// <summary>Das Geraet hat sich gemeldet.</summary>
        public void NoteSeen(DateTimeOffset at)
        {
            LastSeenAt = at.ToUniversalTime();
            UpdatedAt = LastSeenAt;
        }

        /// <summary>Ein neuer Stapel ist angekommen.</summary>
        public void NoteSync(DateTimeOffset at)
        {
            // NoteSeen runs first, so LastSyncAt, LastSeenAt and UpdatedAt end up as the same UTC
            // instant.
            NoteSeen(at);
            LastSyncAt = LastSeenAt;
        }

        /// <summary>
        /// Haelt den Nachweis einer Uebernahme fest.
        /// </summary>
        public void RecordTakeover(
            Guid? fromDeviceId,
            int takenOverRecords,
            long takenOverMinutes,
            DateTimeOffset at)
        {
            // Zero is allowed and only negatives are rejected. The error names takenOverRecords
            // even when only the minutes are negative.
            if (takenOverRecords < 0 || takenOverMinutes < 0)
                throw new ValidationException(
                    nameof(takenOverRecords),
                    "Der Nachweis darf nicht negativ sein.");

            // Each call overwrites the previous proof. Counts are not added up.
            TakenOverFromDeviceId = fromDeviceId;
            TakenOverRecords = takenOverRecords;
            TakenOverMinutes = takenOverMinutes;
            TakenOverAt = at.ToUniversalTime();
            UpdatedAt = TakenOverAt;
        }

        /// <summary>
        /// Ob ein Zeitstempel in die Besitzspanne dieses Geraets faellt.
        /// Offene Bindung: <see cref="OwnedTo"/> ist <see langword="null"/>.
        /// </summary>
        public bool Covers(DateTimeOffset timestamp)
        {
            var t = timestamp.ToUniversalTime();
            // Both ends are inclusive. Example: owned 08:00–12:00 UTC covers 08:00 and 12:00 but
            // not 12:00:01. With OwnedTo null, everything from 08:00 on is covered.
            return t >= OwnedFrom && (OwnedTo is null || t <= OwnedTo.Value);
        }

        /// <summary>
        /// Die Geraetekennung bereinigt.
        /// </summary>
        public static string NormalizeKey(string? deviceKey)
        {
            if (string.IsNullOrWhiteSpace(deviceKey))
                throw new ValidationException(nameof(deviceKey), "Die Geraetekennung ist erforderlich.");

            // Trimmed and uppercased, so "ab12 " and "AB12" are the same device.
            return deviceKey.Trim().ToUpperInvariant();
        }

        private static string PruefeName(string? name)
        {
            if (string.IsNullOrWhiteSpace(name))
                throw new ValidationException(nameof(name), "Der Geraetename ist erforderlich.");

            return name.Trim();
        }
    }
