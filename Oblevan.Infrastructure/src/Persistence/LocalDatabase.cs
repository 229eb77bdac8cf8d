namespace Oblevan.Infrastructure.Persistence;

/// <summary>
/// Die eine SQLite-Datei auf diesem Rechner.
///
/// Die Datei liegt unter dem benutzerbezogenen Anwendungsordner in einem
/// eigenen Ordner. SQLite legt die Datei an, aber nicht den Ordner, in dem
/// sie liegt; diese Klasse sorgt dafuer, dass der Ordner vor der ersten
/// Verbindung da ist.
/// </summary>
public static class LocalDatabase
{
    /// <summary>
    /// Der feste Name der Datei.
    /// </summary>
    public const string FileName = "oblevan.db";

    /// <summary>
    /// Der Name des Ordners unter dem Anwendungsordner.
    /// </summary>
    public const string FolderName = "Oblevan";

    /// <summary>
    /// Liefert den Ordner der Datenbank.
    /// </summary>
    /// <param name="baseFolder">Ein abweichender Basisordner oder null.</param>
    /// <returns>Der Pfad des Ordners.</returns>
    public static string Folder(string? baseFolder = null)
    {
        var root = baseFolder;
        // A base folder of only whitespace counts as absent.
        if (string.IsNullOrWhiteSpace(root))
        {
            // Ohne eigenen Basisordner gilt der lokale Anwendungsordner.
            root = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        }

        // GetFolderPath returns an empty string when the platform has no such folder; this check
        // catches that case.
        if (string.IsNullOrWhiteSpace(root))
        {
            throw new InvalidOperationException(
                "Der Ordner fuer Anwendungsdaten liess sich nicht ermitteln. Ohne ihn ist nicht klar, wo die Datenbank liegen soll.");
        }

        // For example, the base "/srv/data" gives "/srv/data/Oblevan" on Unix.
        return Path.Combine(root, FolderName);
    }

    /// <summary>
    /// Legt den Ordner an, sofern er noch fehlt.
    /// </summary>
    /// <param name="baseFolder">Ein abweichender Basisordner oder null.</param>
    /// <returns>Der Pfad des Ordners.</returns>
    public static string EnsureFolder(string? baseFolder = null)
    {
        var directory = Folder(baseFolder);

        // Idempotent: besteht der Ordner schon, tut dieser Vorgang nichts.
        Directory.CreateDirectory(directory);
        return directory;
    }

    /// <summary>
    /// Die Datenbankwahl fuer die lokale Datei; die Migrationen werden beim
    /// Start angewendet.
    /// </summary>
    /// <param name="baseFolder">Ein abweichender Basisordner oder null.</param>
    /// <returns>Die Datenbankwahl.</returns>
    public static DatabaseOptions Options(string? baseFolder = null)
    {
        // The folder is created first, because SQLite creates the file but not its folder.
        // Migrations are always on here, whereas DatabaseOptions.Read leaves them off unless they
        // are set.
        var directory = EnsureFolder(baseFolder);
        return new DatabaseOptions
        {
            Provider = DatabaseProviders.Sqlite,
            ConnectionString = $"Data Source={Path.Combine(directory, FileName)}",
            ApplyMigrationsOnStartup = true,
        };
    }
}
