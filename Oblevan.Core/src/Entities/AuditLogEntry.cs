/*
 * Creates audit log entries that no shown method can change after creation. Create checks the
 * entity type, the entity id and the action, then cleans the optional values: an empty Guid for
 * tenant or performer becomes null, a blank reason or IP address becomes null and any other is
 * trimmed, and a missing timestamp becomes the current UTC time. Old and new values are stored
 * exactly as given.
 */
using Oblevan.Core.Exceptions;
using Oblevan.Core.Interfaces;

namespace Oblevan.Core.Entities;

    /// <summary>
    /// Ein Eintrag im Protokoll.
    /// </summary>
    public class AuditLogEntry : IAuditable
    {
        private AuditLogEntry() { } // Für EF Core

        private AuditLogEntry(
            Guid id,
            Guid? tenantId,
            string entityType,
            Guid entityId,
            string action,
            string? oldValues,
            string? newValues,
            Guid? performedBy,
            string? reason,
            string? ipAddress,
            DateTimeOffset timestamp)
        {
            Id = id;
            TenantId = tenantId;
            EntityType = entityType;
            EntityId = entityId;
            Action = action;
            OldValues = oldValues;
            NewValues = newValues;
            PerformedBy = performedBy;
            Reason = reason;
            IpAddress = ipAddress;
            Timestamp = timestamp;
        }

        /// <summary>
        /// Always assigned from Guid.NewGuid in Create, so callers cannot choose the id of an
        /// entry.
        /// </summary>
        public Guid Id { get; private set; }
        /// <summary>
        /// Null is the only "no tenant" value, because Create turns a passed Guid.Empty into null.
        /// </summary>
        public Guid? TenantId { get; private set; }
        public string EntityType { get; private set; } = string.Empty;
        public Guid EntityId { get; private set; }
        public string Action { get; private set; } = string.Empty;
        /// <summary>
        /// Unlike Reason, OldValues and NewValues are neither trimmed nor turned from blank into
        /// null, so whitespace-only text is kept.
        /// </summary>
        public string? OldValues { get; private set; }
        public string? NewValues { get; private set; }
        public Guid? PerformedBy { get; private set; }
        public string? Reason { get; private set; }
        public string? IpAddress { get; private set; }
        public DateTimeOffset Timestamp { get; private set; }

        public static AuditLogEntry Create(
            string entityType,
            Guid entityId,
            string action,
            string? oldValues = null,
            string? newValues = null,
            Guid? tenantId = null,
            Guid? performedBy = null,
            string? reason = null,
            string? ipAddress = null,
            DateTimeOffset? timestamp = null)
        {
            // The checks run in this order and the first failure throws, so a call with a blank
            // entity type and an empty id reports only entityType.
            if (string.IsNullOrWhiteSpace(entityType))
                throw new ValidationException(nameof(entityType), "EntityType ist erforderlich.");

            if (entityId == Guid.Empty)
                throw new ValidationException(nameof(entityId), "EntityId ist erforderlich.");

            // The action is not trimmed; once IsKnown accepts it, it is stored exactly as passed.
            if (!Constants.AuditActions.IsKnown(action))
                throw new ValidationException(nameof(action), $"Unbekannte Aktion '{action}'.");

            // EntityType is trimmed here, so " Customer " is stored as "Customer"; a timestamp of
            // null becomes DateTimeOffset.UtcNow.
            return new AuditLogEntry(
                Guid.NewGuid(),
                LeereAlsNull(tenantId),
                entityType.Trim(),
                entityId,
                action,
                oldValues,
                newValues,
                LeereAlsNull(performedBy),
                TextOderNull(reason),
                TextOderNull(ipAddress),
                timestamp ?? DateTimeOffset.UtcNow);
        }

        /// <summary>
        /// Guid.Empty gives null, null stays null, and any other Guid is returned unchanged.
        /// </summary>
        private static Guid? LeereAlsNull(Guid? wert) => wert is { } g && g == Guid.Empty ? null : wert;

        /// <summary>
        /// "   " gives null and " note " gives "note".
        /// </summary>
        private static string? TextOderNull(string? wert) =>
            string.IsNullOrWhiteSpace(wert) ? null : wert.Trim();
    }
