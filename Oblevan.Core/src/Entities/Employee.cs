/*
 * Holds a tenant member with name, role, email, active flag and optional personal work rules.
 * Create requires a tenant, a non-blank name and a role that Constants.Roles.IsKnown accepts; the
 * email needs an '@' when it is given. WeeklyHours and VacationDays store only the member's own
 * values, where null means the company rule applies. SetWorkRules validates them through WorkRules
 * before writing either one, and EffectiveWorkRules merges them with a given company rule through
 * WorkRules.Effective.
 */
using Oblevan.Core.Exceptions;
using Oblevan.Core.Interfaces;

namespace Oblevan.Core.Entities;

    /// <summary>
    /// Ein Mitglied eines Mandanten.
    /// </summary>
    public class Employee : IAuditable, ITenantScoped
    {
        private Employee() { } // Für EF Core

        private Employee(
            Guid id,
            Guid tenantId,
            string name,
            string role,
            string? email,
            DateTimeOffset createdAt)
        {
            Id = id;
            TenantId = tenantId;
            Name = name;
            Role = role;
            Email = email;
            IsActive = true;
            CreatedAt = createdAt;
        }

        public Guid Id { get; private set; }
        public Guid TenantId { get; private set; }
        public string Name { get; private set; } = string.Empty;

        /// <summary>Rollen-Konstante aus Constants.Roles, z. B. "Member".</summary>
        public string Role { get; private set; } = "Member";

        public string? Email { get; private set; }
        public bool IsActive { get; private set; }

        /// <summary>
        /// Wochenstunden dieses Mitglieds.
        /// Ohne Wert gilt die Regel der Firma.
        /// </summary>
        public decimal? WeeklyHours { get; private set; }

        /// <summary>Urlaubsansprueche in Tagen.</summary>
        public decimal? VacationDays { get; private set; }

        public DateTimeOffset CreatedAt { get; private set; }
        public DateTimeOffset? UpdatedAt { get; private set; }

        public static Employee Create(
            Guid tenantId,
            string name,
            string role = "Member",
            string? email = null)
        {
            // The checks run in order (tenant, name, role, email) and the first failure throws.
            if (tenantId == Guid.Empty)
                throw new ValidationException(nameof(tenantId), "TenantId ist erforderlich.");

            if (string.IsNullOrWhiteSpace(name))
                throw new ValidationException(nameof(name), "Name ist erforderlich.");

            // The role is neither trimmed nor changed, so it is stored exactly as IsKnown accepted
            // it.
            if (!Constants.Roles.IsKnown(role))
                throw new ValidationException(nameof(role), $"Unbekannte Rolle '{role}'.");

            // "  " becomes null and is allowed; "x@y" passes; "xy" throws.
            var bereinigteEmail = Wert(email);
            if (bereinigteEmail is not null && !bereinigteEmail.Contains('@'))
                throw new ValidationException(nameof(email), "E-Mail ist ungueltig.");

            return new Employee(Guid.NewGuid(), tenantId, name.Trim(), role, bereinigteEmail, DateTimeOffset.UtcNow);
        }

        public void Rename(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                throw new ValidationException(nameof(name), "Name ist erforderlich.");

            Name = name.Trim();
            UpdatedAt = DateTimeOffset.UtcNow;
        }

        /// <summary>
        /// Uses the same check as Create; an unknown role leaves Role and UpdatedAt unchanged.
        /// </summary>
        public void AssignRole(string role)
        {
            if (!Constants.Roles.IsKnown(role))
                throw new ValidationException(nameof(role), $"Unbekannte Rolle '{role}'.");

            Role = role;
            UpdatedAt = DateTimeOffset.UtcNow;
        }

        /// <summary>
        /// Setzt die eigenen Werte dieses Mitglieds; ohne Wert gilt der der Firma, siehe <see cref="EffectiveWorkRules"/>.
        /// </summary>
        public void SetWorkRules(decimal? weeklyHours, decimal? vacationDays)
        {
            // Each given value is checked together with its partner, and a missing partner is
            // replaced by the WorkRules default for this check only. For example, (20, null) runs
            // EnsureValid(20, DefaultVacationDays), (40, 30) runs EnsureValid(40, 30) twice, and
            // (null, null) runs no check and clears both values.
            if (weeklyHours is { } stunden)
                WorkRules.EnsureValid(stunden, vacationDays ?? WorkRules.DefaultVacationDays);

            if (vacationDays is { } tage)
                WorkRules.EnsureValid(weeklyHours ?? WorkRules.DefaultWeeklyHours, tage);

            // Assignment comes only after both checks pass, so a rejected pair leaves the old
            // values and UpdatedAt unchanged.
            WeeklyHours = weeklyHours;
            VacationDays = vacationDays;
            UpdatedAt = DateTimeOffset.UtcNow;
        }

        /// <summary>Die Regel, die fuer dieses Mitglied wirklich gilt.</summary>
        public WorkRules EffectiveWorkRules(WorkRules company) =>
            WorkRules.Effective(company, WeeklyHours, VacationDays);

        /// <summary>
        /// The email is checked before it is assigned; blank input clears the email.
        /// </summary>
        public void SetEmail(string? email)
        {
            var bereinigt = Wert(email);
            if (bereinigt is not null && !bereinigt.Contains('@'))
                throw new ValidationException(nameof(email), "E-Mail ist ungueltig.");

            Email = bereinigt;
            UpdatedAt = DateTimeOffset.UtcNow;
        }

        /// <summary>
        /// Stamps UpdatedAt even when the member is already inactive.
        /// </summary>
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

        /// <summary>
        /// "  " gives null and " Anna " gives "Anna".
        /// </summary>
        private static string? Wert(string? eingabe) =>
            string.IsNullOrWhiteSpace(eingabe) ? null : eingabe.Trim();
    }
