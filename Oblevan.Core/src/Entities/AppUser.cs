using Oblevan.Core.Exceptions;
using Oblevan.Core.Interfaces;

namespace Oblevan.Core.Entities;

    /// <summary>
    /// Eine Anmeldung an Oblevan.
    /// </summary>
    /// <remarks>
    /// Anmeldung und Person bekommen je eine eigene Nummer. Derselbe Mensch kann Mitglied mehrerer
    /// Mandanten sein, mit ebenso vielen Anmeldungen wie Mitgliedschaften.
    /// </remarks>
    public class AppUser : IAuditable
    {
        /// <summary>
        /// Wie lange ein Konto nach zu vielen falschen Passwoertern aussetzt.
        /// </summary>
        public static readonly TimeSpan DefaultLockoutDuration = TimeSpan.FromMinutes(15);

        /// <summary>Nach so vielen falschen Passwoertern.</summary>
        public const int DefaultMaxFailedAttempts = 5;

        /// <summary>
        /// Upper bound on the stored hash length, checked on create and on every change. An empty
        /// or whitespace hash is rejected as well.
        /// </summary>
        private const int MaxHashLength = 512;

        private AppUser() { } // Für EF Core

        private AppUser(
            Guid id,
            Guid tenantId,
            Guid employeeId,
            string userName,
            string passwordHash,
            string? email,
            DateTimeOffset createdAt)
        {
            Id = id;
            TenantId = tenantId;
            EmployeeId = employeeId;
            // The name is always stored normalized, so lookups must compare against
            // Normalize(input), not against the raw input.
            UserName = Normalize(userName);
            PasswordHash = passwordHash;
            Email = email;
            IsActive = true;
            CreatedAt = createdAt;
        }

        public Guid Id { get; private set; }

        /// <summary>Der Mandant dieser Anmeldung. Eine Anmeldung gehoert zu genau einem Mandanten.</summary>
        public Guid TenantId { get; private set; }

        /// <summary>Das Mitglied, das sich hiermit anmeldet. Im Mandanten <see cref="TenantId"/>.</summary>
        public Guid EmployeeId { get; private set; }
        public string UserName { get; private set; } = string.Empty;
        public string PasswordHash { get; private set; } = string.Empty;
        public string? Email { get; private set; }
        public bool IsActive { get; private set; }

        /// <summary>Die Zahl der falschen Anmeldungen in Folge.</summary>
        public int FailedLoginCount { get; private set; }

        /// <summary>Gesetzt, solange die Anmeldung ausgesetzt ist.</summary>
        public DateTimeOffset? LockedUntil { get; private set; }

        public DateTimeOffset CreatedAt { get; private set; }
        public DateTimeOffset? UpdatedAt { get; private set; }

        public static AppUser Create(
            Guid tenantId,
            Guid employeeId,
            string userName,
            string passwordHash,
            string? email = null)
        {
            if (tenantId == Guid.Empty)
                throw new ValidationException(nameof(tenantId), "TenantId ist erforderlich.");

            if (employeeId == Guid.Empty)
                throw new ValidationException(nameof(employeeId), "EmployeeId ist erforderlich.");

            if (string.IsNullOrWhiteSpace(userName))
                throw new ValidationException(nameof(userName), "UserName ist erforderlich.");

            PruefeHash(passwordHash);

            // Whitespace-only email becomes null. A non-empty value is kept trimmed and must
            // contain '@'.
            var bereinigteEmail = TextOderNull(email);
            if (bereinigteEmail is not null && !bereinigteEmail.Contains('@'))
                throw new ValidationException(nameof(email), "E-Mail ist ungueltig.");

            return new AppUser(Guid.NewGuid(), tenantId, employeeId, userName, passwordHash, bereinigteEmail, DateTimeOffset.UtcNow);
        }

        /// <summary>Bereinigt den Benutzernamen: gekuerzt und kleingeschrieben.</summary>
        public static string Normalize(string userName)
        {
            // Null throws ArgumentNullException here, not ValidationException. Create rejects
            // empty names before this is reached.
            ArgumentNullException.ThrowIfNull(userName);
            // Invariant lowercasing makes " Anna" and "anna" one login whatever the server culture
            // is.
            return userName.Trim().ToLowerInvariant();
        }

        public void SetPasswordHash(string passwordHash)
        {
            PruefeHash(passwordHash);
            PasswordHash = passwordHash;
            // A new hash lifts an active lockout but leaves FailedLoginCount as it is. If the
            // count had reached the limit, the next wrong password locks again at once.
            LockedUntil = null;
            UpdatedAt = DateTimeOffset.UtcNow;
        }

        public void SetEmail(string? email)
        {
            var bereinigt = TextOderNull(email);
            if (bereinigt is not null && !bereinigt.Contains('@'))
                throw new ValidationException(nameof(email), "E-Mail ist ungueltig.");

            Email = bereinigt;
            UpdatedAt = DateTimeOffset.UtcNow;
        }

        public void Deactivate()
        {
            IsActive = false;
            UpdatedAt = DateTimeOffset.UtcNow;
        }

        /// <summary>
        /// Eine freigeschaltete Anmeldung beginnt neu.
        /// </summary>
        public void Activate()
        {
            IsActive = true;
            FailedLoginCount = 0;
            LockedUntil = null;
            UpdatedAt = DateTimeOffset.UtcNow;
        }

        /// <summary>
        /// The comparison is strict, so at exactly LockedUntil the login is usable again. Null
        /// means not locked.
        /// </summary>
        public bool IsLockedOut(DateTimeOffset now) => LockedUntil is { } bis && bis > now;

        /// <summary>
        /// Zaehlt einen falschen Anmeldeversuch und setzt die Anmeldung nach
        /// <paramref name="maxAttempts"/> Falschen fuer <paramref name="lockoutDuration"/> aus.
        /// </summary>
        public void RegisterFailedLogin(
            DateTimeOffset now,
            int maxAttempts = DefaultMaxFailedAttempts,
            TimeSpan? lockoutDuration = null)
        {
            // Counting goes on while locked, so each further failure at or above the limit moves
            // LockedUntil forward from that moment. Example with the defaults: the fifth failure
            // at 10:00 locks until 10:15, and a sixth at 10:05 extends it to 10:20.
            FailedLoginCount++;
            UpdatedAt = now;

            // A maxAttempts of 0 or less locks on the first failure.
            if (FailedLoginCount >= maxAttempts)
                LockedUntil = now + (lockoutDuration ?? DefaultLockoutDuration);
        }

        public void RegisterSuccessfulLogin(DateTimeOffset now)
        {
            FailedLoginCount = 0;
            LockedUntil = null;
            UpdatedAt = now;
        }

        private static void PruefeHash(string? passwordHash)
        {
            if (string.IsNullOrWhiteSpace(passwordHash))
                throw new ValidationException(nameof(passwordHash), "PasswordHash ist erforderlich.");

            if (passwordHash.Length > MaxHashLength)
                throw new ValidationException(nameof(passwordHash), "PasswordHash ist zu lang.");
        }

        private static string? TextOderNull(string? wert) =>
            string.IsNullOrWhiteSpace(wert) ? null : wert.Trim();
    }
