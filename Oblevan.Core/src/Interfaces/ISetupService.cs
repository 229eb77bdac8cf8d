using Oblevan.Core.Setup;

namespace Oblevan.Core.Interfaces;

/// <summary>
///     <b>Die Ersteinrichtung: eine Firma und ihr Inhaber.</b>
/// </summary>
public interface ISetupService
{
    /// <summary>Ob die Einrichtung noch aussteht.</summary>
    Task<bool> IsRequiredAsync(CancellationToken cancellationToken = default);

    /// <summary>
    ///     Legt die Firma nach <see cref="CompanySetup" /> an.
    /// </summary>
    Task<SetupOutcome> CreateAsync(CompanySetup setup, CancellationToken cancellationToken = default);
}
