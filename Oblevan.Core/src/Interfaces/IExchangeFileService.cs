using Oblevan.Core.Sync;
using Oblevan.Core.Entities;

namespace Oblevan.Core.Interfaces;

/// <summary>
///     Schreibt ein <see cref="ExchangePackage" /> als Datei und liest es wieder ein.
/// </summary>
public interface IExchangeFileService
{
    /// <summary>Die Datei als Text, mit ihrer Prüfsumme.</summary>
    string Serialize(ExchangePackage package);

    /// <summary>Liest die Datei aus dem Text zurück.</summary>
    ExchangePackage Deserialize(string content);
}
