/*
 * Builds a licence with a single grant from an order for Write to sign. Maintenance runs from
 * IssuedAt for MaintenanceMonths but never past ValidUntil, and both dates are stored in UTC. Zero
 * months means no maintenance at all; negative months throw.
 */
using Oblevan.Core.Exceptions;

namespace Oblevan.Core.Licensing;

/// <summary>
/// Baut die von <see cref="LicenceCodec.Write"/> zu signierende Lizenz aus einem Auftrag.
/// </summary>
public static class LicenceFactory
{
    public static Licence Issue(LicenceOrder order)
    {
        ArgumentNullException.ThrowIfNull(order);

        if (order.MaintenanceMonths < 0)
        {
            throw new ValidationException("maintenanceUntil",
                "Die Wartung kann nicht in der Vergangenheit beginnen.");
        }

        DateTimeOffset? wartung = order.MaintenanceMonths == 0
            ? null
            : Begrenzt(order.IssuedAt.AddMonths(order.MaintenanceMonths), order.ValidUntil);

        return new Licence([
            new LicenceGrant(
                Edition: order.Edition,
                Seats: order.Seats,
                ValidUntil: order.ValidUntil?.ToUniversalTime(),
                MaintenanceUntil: wartung,
                Installation: order.Installation)
        ]);
    }

    /// <summary>
    /// Caps the end of maintenance at the licence's end date. With 12 months of maintenance and
    /// validity ending 6 months after issue, the result is ValidUntil in UTC.
    /// </summary>
    private static DateTimeOffset Begrenzt(DateTimeOffset wartung, DateTimeOffset? bis)
        => bis is not null && bis.Value < wartung
            ? bis.Value.ToUniversalTime()
            : wartung.ToUniversalTime();
}
