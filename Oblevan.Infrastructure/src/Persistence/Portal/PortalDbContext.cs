/*
 * Maps the portal's six entity types onto their tables, keys, column lengths, indexes and foreign
 * keys, and exposes one set per type for queries and saves. Every dependent table points back to
 * portal_users with cascade delete, while requests and events point to portal_licences with
 * restrict. The model is built in OnModelCreating, and the snake_case step runs after all six
 * entities are configured. Instances come from PortalDbContextFactory at runtime and from the
 * design-time factory for migrations.
 */
using Microsoft.EntityFrameworkCore;
using Oblevan.Core.Accounts;

namespace Oblevan.Infrastructure.Persistence.Portal;

/// <summary>
/// Datenbankkontext des Portals. Bewohnt eine eigene Datenbank neben der der Anwendung.
///
/// Dieser Kontext haelt die Konten, ihre Tokens, Lizenzen, Lizenzwuensche, Lizenzereignisse und
/// die Releases. Die Daten von Kanzleien liegen dort nicht.
/// </summary>
public sealed class PortalDbContext : DbContext
{
    /// <summary>
    /// The provider and connection come entirely from the options, so the same class serves both
    /// SQLite and SQL Server.
    /// </summary>
    public PortalDbContext(DbContextOptions<PortalDbContext> options)
        : base(options)
    {
    }

    public DbSet<PortalUser> Users => Set<PortalUser>();

    public DbSet<PortalRefreshToken> RefreshTokens => Set<PortalRefreshToken>();

    public DbSet<PortalLicence> Licences => Set<PortalLicence>();

    public DbSet<PortalLicenceRequest> LicenceRequests => Set<PortalLicenceRequest>();

    public DbSet<PortalLicenceEvent> LicenceEvents => Set<PortalLicenceEvent>();

    public DbSet<PortalRelease> Releases => Set<PortalRelease>();

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        ArgumentNullException.ThrowIfNull(modelBuilder);
        // Base configuration runs first, so the explicit mapping below is applied on top of it.
        base.OnModelCreating(modelBuilder);

        modelBuilder.Entity<PortalUser>(bau =>
        {
            bau.ToTable("portal_users");
            bau.HasKey(konto => konto.Id);

            bau.Property(konto => konto.Email)
                .HasMaxLength(EmailAddress.MaximumLength)
                .IsRequired();
            // With this unique index, the database rejects a second account with the same email on
            // save, whatever the application checked beforehand.
            bau.HasIndex(konto => konto.Email)
                .IsUnique()
                .HasDatabaseName("ix_portal_users_email");

            bau.Property(konto => konto.PasswordHash)
                .HasMaxLength(512)
                .IsRequired();

            bau.Property(konto => konto.IsActive).IsRequired();
        });

        modelBuilder.Entity<PortalRefreshToken>(bau =>
        {
            bau.ToTable("portal_refresh_tokens");
            bau.HasKey(token => token.Id);

            bau.Property(token => token.TokenHash)
                .HasMaxLength(128)
                .IsRequired();
            bau.Property(token => token.RevokedReason)
                .HasMaxLength(64);

            // Unique, so a duplicate token hash is refused on save, and lookups by hash use this
            // index.
            bau.HasIndex(token => token.TokenHash)
                .IsUnique()
                .HasDatabaseName("ix_portal_refresh_tokens_hash");
            bau.HasIndex(token => token.PortalUserId)
                .HasDatabaseName("ix_portal_refresh_tokens_user");

            // Neither side has a navigation property, so the link exists only through
            // PortalUserId. Deleting an account deletes its refresh tokens.
            bau.HasOne<PortalUser>()
                .WithMany()
                .HasForeignKey(token => token.PortalUserId)
                .OnDelete(DeleteBehavior.Cascade);
        });

        modelBuilder.Entity<PortalLicence>(bau =>
        {
            bau.ToTable("portal_licences");
            bau.HasKey(lizenz => lizenz.Id);

            bau.Property(lizenz => lizenz.Edition)
                .HasMaxLength(32)
                .IsRequired();
            bau.Property(lizenz => lizenz.Installation)
                .HasMaxLength(64);
            // No maximum length is set, so the key JSON goes into an unbounded text column.
            bau.Property(lizenz => lizenz.KeyJson).IsRequired();
            bau.Property(lizenz => lizenz.KeyFingerprint)
                .HasMaxLength(64)
                .IsRequired();
            bau.Property(lizenz => lizenz.State)
                .HasMaxLength(32)
                .IsRequired();

            bau.HasIndex(lizenz => lizenz.PortalUserId)
                .HasDatabaseName("ix_portal_licences_user");
            // This index is not unique, so two licence rows may share a fingerprint.
            bau.HasIndex(lizenz => lizenz.KeyFingerprint)
                .HasDatabaseName("ix_portal_licences_fingerprint");

            bau.HasOne<PortalUser>()
                .WithMany()
                .HasForeignKey(lizenz => lizenz.PortalUserId)
                .OnDelete(DeleteBehavior.Cascade);
        });

        modelBuilder.Entity<PortalLicenceRequest>(bau =>
        {
            bau.ToTable("portal_licence_requests");
            bau.HasKey(anfrage => anfrage.Id);

            bau.Property(anfrage => anfrage.Kind)
                .HasMaxLength(32)
                .IsRequired();
            // The length comes from the entity's constant, so the column matches NormalizeNote,
            // which rejects notes longer than 500 characters.
            bau.Property(anfrage => anfrage.Note)
                .HasMaxLength(PortalLicenceRequest.MaximumNoteLength);
            bau.Property(anfrage => anfrage.State)
                .HasMaxLength(32)
                .IsRequired();

            bau.HasIndex(anfrage => anfrage.State)
                .HasDatabaseName("ix_portal_licence_requests_state");

            bau.HasOne<PortalUser>()
                .WithMany()
                .HasForeignKey(anfrage => anfrage.PortalUserId)
                .OnDelete(DeleteBehavior.Cascade);
            // PortalLicenceId is nullable, so this link is optional. Restrict means a licence
            // still referenced by a request cannot be deleted until that request is removed or
            // unlinked.
            bau.HasOne<PortalLicence>()
                .WithMany()
                .HasForeignKey(anfrage => anfrage.PortalLicenceId)
                .OnDelete(DeleteBehavior.Restrict);
        });

        modelBuilder.Entity<PortalLicenceEvent>(bau =>
        {
            bau.ToTable("portal_licence_events");
            bau.HasKey(ereignis => ereignis.Id);

            bau.Property(ereignis => ereignis.Kind)
                .HasMaxLength(32)
                .IsRequired();
            // This matches PortalLicenceEvent.Create, which cuts details to this length, so any
            // detail it produced fits the column.
            bau.Property(ereignis => ereignis.Detail)
                .HasMaxLength(PortalLicenceEvent.MaximumDetailLength);

            bau.HasIndex(ereignis => ereignis.PortalUserId)
                .HasDatabaseName("ix_portal_licence_events_user");
            bau.HasIndex(ereignis => ereignis.PortalLicenceId)
                .HasDatabaseName("ix_portal_licence_events_licence");

            bau.HasOne<PortalUser>()
                .WithMany()
                .HasForeignKey(ereignis => ereignis.PortalUserId)
                .OnDelete(DeleteBehavior.Cascade);
            // The same restrict rule as for requests applies here: a licence with events cannot be
            // deleted while those rows point at it.
            bau.HasOne<PortalLicence>()
                .WithMany()
                .HasForeignKey(ereignis => ereignis.PortalLicenceId)
                .OnDelete(DeleteBehavior.Restrict);
        });

        modelBuilder.Entity<PortalRelease>(bau =>
        {
            bau.ToTable("portal_releases");
            bau.HasKey(fassung => fassung.Id);

            bau.Property(fassung => fassung.Version)
                .HasMaxLength(32)
                .IsRequired();
            bau.Property(fassung => fassung.FileName)
                .HasMaxLength(200)
                .IsRequired();
            bau.Property(fassung => fassung.Sha256)
                .HasMaxLength(PortalRelease.Sha256Length)
                .IsRequired();
            bau.Property(fassung => fassung.Notes)
                .HasMaxLength(PortalRelease.MaximumNotesLength);

            // This index is not unique, so the same version string may be stored more than once.
            bau.HasIndex(fassung => fassung.Version)
                .HasDatabaseName("ix_portal_releases_version");
        });

        // Spaltennamen folgen dem snake_case-Muster der Mandanten-Datenbank.
        NamingConvention.ApplySnakeCase(modelBuilder);
    }
}
