using Oblevan.Core.Exceptions;

namespace Oblevan.Core.Accounts;

/// <summary>
///     <b>Was für Anmeldename und Kennwort eines Portalkontos gilt</b>.
/// </summary>
/// <remarks>
///     Ein neues Konto und ein neues Kennwort werden auf Länge geprüft; eine Anmeldung nur darauf, dass die Adresse
///     gestaltet und das Kennwort nicht leer ist. Was als Anmeldename taugt, entscheidet <see cref="EmailAddress" />.
/// </remarks>
public static class PortalCredentials
{
    /// <summary>
    ///     Wie viele Zeichen ein <b>neues</b> Kennwort mindestens hat (NIST SP 800-63B).
    /// </summary>
    public const int MinimumPasswordLength = 8;

    /// <summary>
    ///     Wie viele Zeichen ein Kennwort höchstens hat.
    /// </summary>
    public const int MaximumPasswordLength = 256;

    /// <summary>
    ///     Prüft Anmeldename und Kennwort eines neuen Kontos.
    /// </summary>
    public static void EnsureNewAccount(string email, string password)
    {
        // The address is checked first, so when both are bad only the address error is reported.
        EnsureEmail(email);
        EnsureNewPassword(password);
    }

    /// <summary>
    ///     Prüft ein neues Kennwort allein.
    /// </summary>
    public static void EnsureNewPassword(string password)
    {
        // Only an empty value is rejected; eight spaces count as a valid new password.
        if (string.IsNullOrEmpty(password))
        {
            throw new ValidationException(nameof(password), "Das Kennwort ist erforderlich.");
        }

        // Length counts UTF-16 code units, so a character outside the BMP counts as two.
        if (password.Length < MinimumPasswordLength)
        {
            throw new ValidationException(nameof(password),
                $"Das Kennwort braucht mindestens {MinimumPasswordLength} Zeichen.");
        }

        if (password.Length > MaximumPasswordLength)
        {
            throw new ValidationException(nameof(password),
                $"Das Kennwort darf hoechstens {MaximumPasswordLength} Zeichen haben.");
        }
    }

    /// <summary>
    ///     Prüft eine Anmeldung: eine gestaltete Adresse und ein nicht leeres Kennwort.
    /// </summary>
    /// <remarks>
    ///     Die Länge eines bestehenden Kennworts wird hier nicht geprüft.
    /// </remarks>
    public static void EnsureLogin(string? email, string? password)
    {
        EnsureEmail(email);
        // Any non-empty password is accepted here, whatever its length.
        if (string.IsNullOrEmpty(password))
        {
            throw new ValidationException(nameof(password), "Das Kennwort ist erforderlich.");
        }
    }

    private static void EnsureEmail(string? email)
    {
        // The address is trimmed only for the check, so surrounding spaces pass. The address
        // itself is not changed or normalized here.
        if (!EmailAddress.LooksValid(email?.Trim()))
        {
            throw new ValidationException(nameof(email), "Bitte eine gueltige E-Mail-Adresse angeben.");
        }
    }
}
