using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Conventions;

namespace Oblevan.Infrastructure.Persistence;

/// <summary>
/// Schreibt die Namen von Tabellen, Spalten und Indizes in Kleinbuchstaben
/// mit Unterstrichen.
/// </summary>
internal static class NamingConvention
{
    /// <summary>
    /// Traegt die Schreibweise in das Modell ein.
    /// </summary>
    public static void ApplySnakeCase(ModelBuilder modelBuilder)
    {
        ArgumentNullException.ThrowIfNull(modelBuilder);

        foreach (var entityType in modelBuilder.Model.GetEntityTypes())
        {
            // GetTableName is null for types without a table of their own; those types are
            // skipped.
            var table = entityType.GetTableName();
            if (table is not null)
            {
                entityType.SetTableName(ToSnakeCase(table));
            }

            foreach (var property in entityType.GetProperties())
            {
                var column = property.GetColumnName();
                if (column is not null)
                {
                    // This renames whatever name the configurations set, explicit column names
                    // included: "StartTime" becomes "start_time", and "start_time" stays as it is.
                    property.SetColumnName(ToSnakeCase(column));
                }
            }

            // Die Spalten von Wertobjekten gehoeren ebenfalls umbenannt.
            foreach (var property in entityType.GetComplexProperties())
            {
                // RenameComplexType recurses, so value objects nested at any depth are renamed
                // too.
                RenameComplexType(property.ComplexType);
            }

            foreach (var index in entityType.GetIndexes())
            {
                var name = index.GetDatabaseName();
                if (name is not null)
                {
                    // Index names follow the same rule as the columns.
                    index.SetDatabaseName(ToSnakeCase(name));
                }
            }
        }
    }

    /// <summary>
    /// Benennt die Spalten eines Wertobjekts und seiner verschachtelten
    /// Wertobjekte um.
    /// </summary>
    /// <param name="complexType">Das Wertobjekt.</param>
    private static void RenameComplexType(IMutableComplexType complexType)
    {
        foreach (var property in complexType.GetProperties())
        {
            var column = property.GetColumnName();
            if (column is not null)
            {
                property.SetColumnName(ToSnakeCase(column));
            }
        }

        foreach (var nested in complexType.GetComplexProperties())
        {
            RenameComplexType(nested.ComplexType);
        }
    }

    /// <summary>
    /// Wandelt einen Namen in Kleinbuchstaben mit Unterstrichen.
    /// </summary>
    /// <param name="name">Der Name.</param>
    public static string ToSnakeCase(string name)
    {
        // An empty name gives an empty result.
        ArgumentNullException.ThrowIfNull(name);

        var sb = new System.Text.StringBuilder(name.Length + 8);
        for (var i = 0; i < name.Length; i++)
        {
            var c = name[i];
            // Lowercase letters, digits and underscores pass through unchanged; only uppercase
            // letters can add a separator.
            if (!char.IsUpper(c))
            {
                sb.Append(c);
                continue;
            }

            // Ein Unterstrich kommt vor einen Grossbuchstaben, der auf einen
            // Kleinbuchstaben oder eine Ziffer folgt (TenantId -> tenant_id),
            // und vor den letzten Grossbuchstaben einer Folge, dem ein
            // Kleinbuchstabe folgt (PDFOut -> pdf_out).
            bool previousIsLowerOrDigit =
                i > 0 && (char.IsLower(name[i - 1]) || char.IsDigit(name[i - 1]));
            bool nextIsLower = i + 1 < name.Length && char.IsLower(name[i + 1]);

            if (i > 0 && (previousIsLowerOrDigit || nextIsLower))
            {
                sb.Append('_');
            }

            sb.Append(char.ToLowerInvariant(c));
        }

        return sb.ToString();
    }
}
