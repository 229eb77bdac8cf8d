using System.Collections.Frozen;

namespace Oblevan.Core.Constants;

/// <summary>
///     <b>Wo diese Instanz steht</b> – wie Oblevan hier betrieben wird:
///     allein auf einem Gerät, im Haus, bei uns oder als Dienst für andere.
/// </summary>
public static class DeploymentModes
{
    /// <summary>Auf einem Gerät für eine Person.</summary>
    public const string SingleUser = "SingleUser";

    /// <summary>Im Haus – der Betrieb im eigenen Netz.</summary>
    public const string OnPremises = "OnPremises";

    /// <summary>Bei Oblevan – der Betrieb im öffentlichen Netz.</summary>
    public const string Cloud = "Cloud";

    /// <summary>Als Dienst für andere – der Mandantenbetrieb im öffentlichen Netz.</summary>
    public const string Saas = "Saas";

    /// <summary>Der Wert ohne Eintrag.</summary>
    public const string Default = SingleUser;

    /// <summary>Ob der Betrieb einen Server verlangt: in der Cloud oder als Dienst.</summary>
    public static bool RequiresServer(string mode) => mode is Cloud or Saas;

    /// <summary>Ob ein Betrieb viele Kunden hat.</summary>
    public static bool IsMultiTenant(string mode) => string.Equals(mode, Saas, StringComparison.Ordinal);

    /// <summary>Jeder bekannte Betrieb.</summary>
    public static FrozenSet<string> All { get; } = FrozenSet.ToFrozenSet(
        [SingleUser, OnPremises, Cloud, Saas], StringComparer.Ordinal);

    /// <summary>Ob der Wert ein bekannter ist.</summary>
    public static bool IsKnown(string? value) => value is not null && All.Contains(value);
}
