/*
 * Creates the first company, its owner employee and, optionally, a login account through the
 * master-data store. Both public methods ask the store whether it is still empty. CreateAsync
 * validates the input, refuses once data exists, and refuses an account request when no password
 * hasher was supplied. The entities are added in the order company, owner, account, all tied to
 * the new company's id, and then saved with one SaveChangesAsync call.
 */
using Oblevan.Core.Entities;
using Oblevan.Core.Exceptions;
using Oblevan.Core.Interfaces;
using Oblevan.Core.Setup;

namespace Oblevan.Infrastructure.Setup;

/// <summary>
/// Legt die Ersteinrichtung an: die Firma, ihren Eigentuemer und den
/// Zugang zur Anmeldung — in einem einzigen Arbeitsgang.
/// </summary>
public sealed class SetupService : ISetupService
{
    private readonly IMasterDataStore _stammdaten;
    /// <summary>
    /// Optional: without a hasher, setup still works, but only when no account is requested.
    /// </summary>
    private readonly IPasswordHasher? _hasher;

    public SetupService(
        IMasterDataStore stammdaten,
        IPasswordHasher? hasher = null)
    {
        ArgumentNullException.ThrowIfNull(stammdaten);
        _stammdaten = stammdaten;
        _hasher = hasher;
    }

    public Task<bool> IsRequiredAsync(CancellationToken cancellationToken = default) =>
        _stammdaten.IsEmptyAsync(cancellationToken);

    public async Task<SetupOutcome> CreateAsync(
        CompanySetup setup,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(setup);
        setup.Validate();

        // Die Ersteinrichtung gibt es nur, solange die Stammdaten leer sind.
        if (!await _stammdaten.IsEmptyAsync(cancellationToken))
        {
            throw new ConflictException(
                "Es gibt schon eine Firma. Neue Zugaenge legt die Firma selbst an.");
        }

        // Ein Zugang braucht einen Kennwortdienst.
        if (setup.WantsAccount && _hasher is null)
        {
            throw new ValidationException(nameof(setup.UserName), "Ohne Kennwortdienst laesst sich kein Zugang anlegen.");
        }

        var firma = Tenant.Create(setup.CompanyName);
        // The owner takes the new company's id, so the company has to be created first.
        var eigentuemer = Employee.Create(
            firma.Id, setup.OwnerName, "Owner", setup.Email);

        _stammdaten.AddCompany(firma);
        _stammdaten.AddEmployee(eigentuemer);

        AppUser? konto = null;
        // Because of the earlier throw, a missing hasher can only reach this point when no account
        // is wanted; konto then stays null in the outcome.
        if (setup.WantsAccount && _hasher is not null)
        {
            konto = AppUser.Create(firma.Id, eigentuemer.Id, setup.UserName,
                 _hasher.Hash(setup.Password), setup.Email);
            _stammdaten.AddUser(konto);
        }

        await _stammdaten.SaveChangesAsync(cancellationToken);

        return new SetupOutcome(firma, eigentuemer, konto);
    }
}
