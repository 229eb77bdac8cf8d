using Oblevan.Core.Accounts;
using Oblevan.Core.Entities;
using Oblevan.Core.Exceptions;

namespace Oblevan.Core.Setup;

/// <summary>
/// Die Eckdaten für die Ersteinrichtung eines neuen Mandanten: die Firma, der Eigentümer als erster
/// Mitarbeiter und – auf Wunsch – ein Anmeldekonto dazu.
/// </summary>
public sealed record CompanySetup(
    string CompanyName,
    string OwnerName,
    string? UserName = null,
    string? Password = null,
    string? Email = null)
{
    /// <summary>Die kleinste Kennwortlänge der eigenen Anmeldeverwaltung.</summary>
    public const int MinimumPasswordLength = 8;

    /// <summary>Ob ein Anmeldekonto eingerichtet werden soll.</summary>
    public bool WantsAccount => !string.IsNullOrWhiteSpace(UserName);

    /// <summary>Prüft die Eckdaten – eine Verletzung ist eine Eingabe, die die Anwendung zeigt.</summary>
    public void Validate()
    {
        // The first violated rule throws, so only one message is reported at a time, in this
        // order.
        if (string.IsNullOrWhiteSpace(CompanyName))
            throw new ValidationException(nameof(CompanyName), "Der Name der Firma ist erforderlich.");

        if (string.IsNullOrWhiteSpace(OwnerName))
            throw new ValidationException(nameof(OwnerName), "Der Name des Eigentümers ist erforderlich.");

        // An e-mail address is optional, but when given it must pass the check even if no account
        // is wanted.
        if (!string.IsNullOrWhiteSpace(Email) && !EmailAddress.LooksValid(Email))
            throw new ValidationException(nameof(Email), "Die E-Mail-Adresse ist ungültig.");

        // Without a user name the password is neither required nor checked.
        if (!WantsAccount)
            return;

        // Only the length is checked, counted in UTF-16 characters.
        if (Password is null || Password.Length < MinimumPasswordLength)
            throw new ValidationException(
                nameof(Password),
                $"Das Kennwort braucht mindestens {MinimumPasswordLength} Zeichen.");
    }
}

/// <summary>Was die Ersteinrichtung hinterließ – der neue Mandant, der Eigentümer, das Konto.</summary>
public sealed record SetupOutcome(Tenant Company, Employee Owner, AppUser? Account);
