using Oblevan.Core.Entities;

namespace Oblevan.Core.Interfaces;

/// <summary>
///     Nachweis, dass eine Erfassung seit ihrer Ausstellung nicht verändert worden ist.
/// </summary>
public interface IIntegrityService
{
    /// <summary>Die Prüfsumme über eine Erfassung.</summary>
    string ComputeChecksum(TimeRecord record);

    /// <summary>Ob die Erfassung noch zur Prüfsumme passt.</summary>
    bool VerifyChecksum(TimeRecord record, string checksum);

    /// <summary>Signiert eine Zeichenkette.</summary>
    string Sign(string payload);

    /// <summary>Ob die Signatur zu dieser Zeichenkette passt.</summary>
    bool Verify(string payload, string signature);
}
