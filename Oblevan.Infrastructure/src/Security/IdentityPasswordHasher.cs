using Oblevan.Core.Entities;
using Oblevan.Core.Exceptions;
using Oblevan.Core.Interfaces;
using Microsoft.AspNetCore.Identity;

namespace Oblevan.Infrastructure.Security;

/// <summary>
/// Speichert und prueft Anmeldekennwoerter mit dem Algorithmus von ASP.NET
/// Core Identity.
/// </summary>
public sealed class IdentityPasswordHasher : IPasswordHasher
{
    // Der Algorithmus ist zustandslos; der Benutzer wird nicht gebraucht.
    // Geteilt darf er sein.
    private readonly PasswordHasher<AppUser> _hasher = new();

    /// <summary>
    /// Berechnet den Hash eines Kennworts.
    /// </summary>
    /// <param name="password">Das Kennwort.</param>
    /// <returns>Der Hash des Kennworts.</returns>
    public string Hash(string password)
    {
        Pruefe(password);
        // PasswordHasher<T> does not read the user in this method, so null is passed. Each call
        // uses a fresh salt, so two hashes of the same password differ; compare them only through
        // Verify.
        return _hasher.HashPassword(null!, password);
    }

    /// <summary>
    /// Prueft ein Kennwort gegen einen gespeicherten Hash.
    /// </summary>
    /// <param name="password">Das Kennwort.</param>
    /// <param name="passwordHash">Der gespeicherte Hash.</param>
    /// <returns>True, wenn beide Fassungen übereinstimmen.</returns>
    public bool Verify(string password, string passwordHash)
    {
        // An empty password throws here instead of returning false. A blank stored hash throws as
        // well.
        Pruefe(password);

        if (string.IsNullOrWhiteSpace(passwordHash))
        {
            throw new ValidationException(nameof(passwordHash), "PasswordHash ist erforderlich.");
        }

        try
        {
            // Success UND SuccessRehashNeeded gelten beide als gepasst: ein
            // Kennwort ist mit einem veralteten Parameterstand trotzdem richtig.
            return _hasher.VerifyHashedPassword(null!, passwordHash, password) !=
                   PasswordVerificationResult.Failed;
        }
        catch (FormatException)
        {
            // Ein verstuemmelter Hash ist schlicht kein gueltiger Nachweis.
            return false;
        }
    }

    private static void Pruefe(string password)
    {
        if (string.IsNullOrEmpty(password))
        {
            throw new ValidationException(nameof(password), "Kennwort ist erforderlich.");
        }
    }
}
