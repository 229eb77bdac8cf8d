/*
 * Holds a tenant's customer with its name, optional number, contact data, note and address. Create
 * requires a tenant and a non-blank name. Optional text passes through Wert, which turns blank
 * input into null and trims the rest, while the number passes through NormalizeNumber. Each change
 * method stamps UpdatedAt with the current UTC time, and CreatedAt is set once, in the
 * constructor.
 */
using Oblevan.Core.Exceptions;
using Oblevan.Core.Interfaces;

namespace Oblevan.Core.Entities;

    /// <summary>Ein Kunde des Mandanten (Auftraggeber, für den Projekte laufen).</summary>
    public class Customer : IAuditable, ITenantScoped
    {
        private Customer() { } // Für EF Core

        private Customer(
            Guid id,
            Guid tenantId,
            string name,
            string? number,
            string? email,
            string? phone,
            DateTimeOffset createdAt)
        {
            Id = id;
            TenantId = tenantId;
            Name = name;
            Number = number;
            Email = email;
            Phone = phone;
            // A new customer always starts active.
            IsActive = true;
            CreatedAt = createdAt;
        }

        public Guid Id { get; private set; }
        public Guid TenantId { get; private set; }
        /// <summary>
        /// Either null or trimmed upper-case text, never an empty string, because both Create and
        /// SetNumber go through NormalizeNumber.
        /// </summary>
        public string? Number { get; private set; }
        public string Name { get; private set; } = string.Empty;
        public string? Email { get; private set; }
        public string? Phone { get; private set; }
        /// <summary>
        /// Create never sets a note; only SetNote does.
        /// </summary>
        public string? Note { get; private set; }
        /// <summary>
        /// Starts as a fresh instance, so SetAddress can call Set on it without a null check;
        /// Create leaves it unfilled.
        /// </summary>
        public Address Address { get; private set; } = new();
        public bool IsActive { get; private set; }
        public DateTimeOffset CreatedAt { get; private set; }
        /// <summary>
        /// Stays null until the first change method runs.
        /// </summary>
        public DateTimeOffset? UpdatedAt { get; private set; }

        /// <summary>
        /// Legt einen Kunden an. Die Nummer wird wie sein Schluessel bereinigt
        /// (<see cref="NormalizeNumber"/>).
        /// </summary>
        public static Customer Create(
            Guid tenantId,
            string name,
            string? number = null,
            string? email = null,
            string? phone = null)
        {
            // The tenant is checked before the name, so a call with both missing reports tenantId.
            if (tenantId == Guid.Empty)
                throw new ValidationException(nameof(tenantId), "TenantId ist erforderlich.");

            if (string.IsNullOrWhiteSpace(name))
                throw new ValidationException(nameof(name), "Name ist erforderlich.");

            // The only email check is for an '@' after trimming: "a@b" passes, "ab" throws, and "
            // " becomes null and passes.
            var bereinigteEmail = Wert(email);
            if (bereinigteEmail is not null && !bereinigteEmail.Contains('@'))
                throw new ValidationException(nameof(email), "E-Mail ist ungueltig.");

            return new Customer(
                Guid.NewGuid(),
                tenantId,
                name.Trim(),
                NormalizeNumber(number),
                bereinigteEmail,
                Wert(phone),
                DateTimeOffset.UtcNow);
        }

        /// <summary>
        /// Null or blank input clears the number. Nothing here checks whether another customer
        /// already uses it.
        /// </summary>
        public void SetNumber(string? number)
        {
            Number = NormalizeNumber(number);
            UpdatedAt = DateTimeOffset.UtcNow;
        }

        /// <summary>
        /// Die Kundennummer bereinigt: gekuerzt und GROSSGESCHRIEBEN. "k-12" und "K-12" sind dieselbe
        /// Nummer.
        /// </summary>
        public static string? NormalizeNumber(string? number) =>
            string.IsNullOrWhiteSpace(number) ? null : number.Trim().ToUpperInvariant();

        /// <summary>
        /// The check comes before the assignment, so a rejected name leaves both Name and UpdatedAt
        /// unchanged.
        /// </summary>
        public void Rename(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                throw new ValidationException(nameof(name), "Name ist erforderlich.");

            Name = name.Trim();
            UpdatedAt = DateTimeOffset.UtcNow;
        }

        /// <summary>
        /// The email is checked before either field is written, so an invalid email also leaves the
        /// phone unchanged. The phone gets no format check.
        /// </summary>
        public void SetContact(string? email, string? phone)
        {
            var bereinigteEmail = Wert(email);
            if (bereinigteEmail is not null && !bereinigteEmail.Contains('@'))
                throw new ValidationException(nameof(email), "E-Mail ist ungueltig.");

            Email = bereinigteEmail;
            Phone = Wert(phone);
            UpdatedAt = DateTimeOffset.UtcNow;
        }

        /// <summary>
        /// Checking and storing the address fields is left to Address.Set, and UpdatedAt is stamped
        /// only after Set returns.
        /// </summary>
        public void SetAddress(string? street, string? postalCode, string? city, double? latitude = null, double? longitude = null)
        {
            Address.Set(street, postalCode, city, latitude, longitude);
            UpdatedAt = DateTimeOffset.UtcNow;
        }

        /// <summary>
        /// A blank note clears the existing one.
        /// </summary>
        public void SetNote(string? note)
        {
            Note = Wert(note);
            UpdatedAt = DateTimeOffset.UtcNow;
        }

        /// <summary>
        /// UpdatedAt is stamped even when the customer is already inactive.
        /// </summary>
        public void Deactivate()
        {
            IsActive = false;
            UpdatedAt = DateTimeOffset.UtcNow;
        }

        /// <summary>
        /// UpdatedAt is stamped even when the customer is already active.
        /// </summary>
        public void Activate()
        {
            IsActive = true;
            UpdatedAt = DateTimeOffset.UtcNow;
        }

        /// <summary>
        /// "  " gives null and " Max " gives "Max".
        /// </summary>
        private static string? Wert(string? eingabe) =>
            string.IsNullOrWhiteSpace(eingabe) ? null : eingabe.Trim();
    }
