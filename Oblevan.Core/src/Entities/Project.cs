/*
 * Holds a tenant's project with name, optional code, optional customer, address and an at-customer
 * flag. Create checks the tenant and the name, and PruefeKunde rejects Guid.Empty as a customer
 * but allows null. The code is stored through NormalizeCode as trimmed upper-case text or null.
 * Each change method stamps UpdatedAt with the current UTC time. The customer id is not checked
 * here for existence or tenant.
 */
using Oblevan.Core.Exceptions;
using Oblevan.Core.Interfaces;

namespace Oblevan.Core.Entities;

    /// <summary>Ein Projekt (Baustelle, Auftrag, Kostenträger) des Mandanten.</summary>
    public class Project : IAuditable, ITenantScoped
    {
        private Project() { } // Für EF Core

        private Project(
            Guid id,
            Guid tenantId,
            string name,
            string? code,
            Guid? customerId,
            DateTimeOffset createdAt)
        {
            Id = id;
            TenantId = tenantId;
            Name = name;
            Code = code;
            CustomerId = customerId;
            // A new project always starts active, with AtCustomer false and an unfilled address.
            IsActive = true;
            CreatedAt = createdAt;
        }

        public Guid Id { get; private set; }
        public Guid TenantId { get; private set; }
        public string Name { get; private set; } = string.Empty;
        public string? Code { get; private set; }
        /// <summary>
        /// Null means no customer. Create and AssignCustomer never store Guid.Empty, because
        /// PruefeKunde rejects it.
        /// </summary>
        public Guid? CustomerId { get; private set; }
        /// <summary>
        /// Starts as a fresh instance, so SetAddress can call Set on it without a null check.
        /// </summary>
        public Address Address { get; private set; } = new();

        /// <summary>Ist dieses Projekt eine Servicereise: die Person arbeitet beim Kunden.</summary>
        public bool AtCustomer { get; private set; }

        /// <summary>
        /// Das Projekt ist aktiv.
        /// </summary>
        public bool IsActive { get; private set; }

        public DateTimeOffset CreatedAt { get; private set; }
        /// <summary>
        /// Stays null until the first change method runs.
        /// </summary>
        public DateTimeOffset? UpdatedAt { get; private set; }

        /// <summary>
        /// Legt ein Projekt an. Der Kunde ist frei; <see cref="Guid.Empty"/> ist kein Kunde.
        /// </summary>
        public static Project Create(
            Guid tenantId,
            string name,
            Guid? customerId = null,
            string? code = null)
        {
            // The checks run in order (tenant, name, customer) and the first failure throws before
            // anything is built.
            if (tenantId == Guid.Empty)
                throw new ValidationException(nameof(tenantId), "TenantId ist erforderlich.");

            if (string.IsNullOrWhiteSpace(name))
                throw new ValidationException(nameof(name), "Name ist erforderlich.");

            PruefeKunde(customerId);

            // The code goes through NormalizeCode: " ob-001 " becomes "OB-001", and blank becomes
            // null.
            return new Project(Guid.NewGuid(), tenantId, name.Trim(), NormalizeCode(code),
                customerId, DateTimeOffset.UtcNow);
        }

        /// <summary>
        /// Null or blank input clears the code. Nothing here checks whether another project already
        /// uses it.
        /// </summary>
        public void SetCode(string? code)
        {
            Code = NormalizeCode(code);
            UpdatedAt = DateTimeOffset.UtcNow;
        }

        /// <summary>
        /// Der Projektschluessel bereinigt: gekuerzt und GROSSGESCHRIEBEN. "ob-001" und "OB-001" sind
        /// dasselbe Projekt.
        /// </summary>
        public static string? NormalizeCode(string? code) =>
            string.IsNullOrWhiteSpace(code) ? null : code.Trim().ToUpperInvariant();

        public void Rename(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                throw new ValidationException(nameof(name), "Name ist erforderlich.");

            // The name is trimmed after the blank check, so " Halle 3 " becomes "Halle 3".
            Name = name.Trim();
            UpdatedAt = DateTimeOffset.UtcNow;
        }

        /// <summary>Der Kunde ist spaeter vervollstaendigbar.</summary>
        public void AssignCustomer(Guid? customerId)
        {
            // Null clears the customer. Guid.Empty throws before the assignment, so the previous
            // customer is kept.
            PruefeKunde(customerId);

            CustomerId = customerId;
            UpdatedAt = DateTimeOffset.UtcNow;
        }

        public void Deactivate()
        {
            IsActive = false;
            UpdatedAt = DateTimeOffset.UtcNow;
        }

        public void Activate()
        {
            IsActive = true;
            UpdatedAt = DateTimeOffset.UtcNow;
        }

        public void SetAddress(string? street, string? postalCode, string? city, double? latitude = null, double? longitude = null)
        {
            // Checking and storing the address fields is left to Address.Set, and UpdatedAt is
            // stamped only after Set returns.
            Address.Set(street, postalCode, city, latitude, longitude);
            UpdatedAt = DateTimeOffset.UtcNow;
        }

        /// <summary>
        /// Stamps UpdatedAt even when the flag does not change.
        /// </summary>
        public void SetAtCustomer(bool atCustomer)
        {
            AtCustomer = atCustomer;
            UpdatedAt = DateTimeOffset.UtcNow;
        }

        private static void PruefeKunde(Guid? customerId)
        {
            // Comparing a Guid? with a Guid is lifted, so null compares unequal and passes, and
            // only an actual Guid.Empty throws.
            if (customerId == Guid.Empty)
                throw new ValidationException(
                    nameof(customerId),
                    "Guid.Empty ist kein Kunde. Ohne Kunde bleibt die Zuordnung leer.");
        }
    }
