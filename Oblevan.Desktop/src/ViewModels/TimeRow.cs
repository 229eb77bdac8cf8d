/*
 * Sealed records carry time entries and per-person sums as preformatted strings, plus named filter
 * options.
 */
namespace Oblevan.Desktop.ViewModels;

public sealed record TimeRow(string Day, string Time, string Employee, string Project, string Kind, string Source, string Note, string Status);
public sealed record TimeSumRow(string Name, string Soll, string Gross, string Break, string Net, string Saldo, string Vacation);
/// <summary>
/// Id is nullable, so an option can exist without a Guid.
/// </summary>
public sealed record FilterOption(Guid? Id, string Name);
