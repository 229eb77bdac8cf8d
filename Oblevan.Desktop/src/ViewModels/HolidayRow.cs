using System.Globalization;

namespace Oblevan.Desktop.ViewModels;

/// One holiday in the page.
///
/// The day is shown as `dd.MM.yyyy`.
public sealed record HolidayRow(DateOnly Day, string Name)
{
    /// <summary>
    /// Invariant culture keeps the dots and the day-month-year order fixed whatever the UI culture.
    /// </summary>
    public string Tag => Day.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);
}
