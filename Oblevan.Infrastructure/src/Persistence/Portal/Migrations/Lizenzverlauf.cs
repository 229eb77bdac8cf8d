/*
 * Records a licence's history in the portal database. Up adds a nullable last-checked timestamp to
 * portal_licences and creates an event table linked to a portal user and, optionally, to a
 * licence. It indexes both links, then backfills one 'issued' event per existing licence, dated at
 * that licence's issued_at. The backfill runs last because it needs the new table. Down drops the
 * table, and with it every event including the backfilled ones, then drops the column.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Oblevan.Infrastructure.Persistence.Portal.Migrations
{
    /// <summary>
    /// Zeitliche Spur der Lizenz. Die Lizenz bekommt einen Zeitstempel für
    /// den letzten Abruf; er ist nullable, «noch nie nachgesehen» bleibt
    /// leer. Dazu kommt ein Ereignislauf je Lizenz und Portalnutzer. Jede
    /// vorhandene Lizenz liegt darin einmal als «issued» (an ihrem
    /// `issued_at`).
    /// </summary>
    public partial class Lizenzverlauf : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing rows get NULL and need no default value.
            migrationBuilder.AddColumn<DateTimeOffset>(
                name: "last_checked_at",
                table: "portal_licences",
                type: "datetimeoffset",
                nullable: true);

            // portal_licence_id is nullable, so an event may belong to a user without pointing at
            // a licence; kind holds at most 32 characters, detail at most 500.
            migrationBuilder.CreateTable(
                name: "portal_licence_events",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    portal_user_id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    portal_licence_id = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    kind = table.Column<string>(type: "nvarchar(32)", maxLength: 32, nullable: false),
                    detail = table.Column<string>(type: "nvarchar(500)", maxLength: 500, nullable: true),
                    at = table.Column<DateTimeOffset>(type: "datetimeoffset", nullable: false),
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_portal_licence_events", x => x.id);
                    // Restrict means a licence that events still reference cannot be deleted.
                    table.ForeignKey(
                        name: "FK_portal_licence_events_portal_licences_portal_licence_id",
                        column: x => x.portal_licence_id,
                        principalTable: "portal_licences",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Restrict);
                    // Cascade means deleting a portal user also deletes all of that user's events.
                    table.ForeignKey(
                        name: "FK_portal_licence_events_portal_users_portal_user_id",
                        column: x => x.portal_user_id,
                        principalTable: "portal_users",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Each foreign-key column gets its own index so events can be looked up by licence or
            // by user.
            migrationBuilder.CreateIndex(
                name: "ix_portal_licence_events_licence",
                table: "portal_licence_events",
                column: "portal_licence_id");

            migrationBuilder.CreateIndex(
                name: "ix_portal_licence_events_user",
                table: "portal_licence_events",
                column: "portal_user_id");

            // Jede vorhandene Lizenz hatte einmal ihr «Issued».
            migrationBuilder.Sql("""
                INSERT INTO portal_licence_events (id, portal_user_id, portal_licence_id, kind, detail, at)
                SELECT NEWID(), portal_user_id, id, 'issued', NULL, issued_at
                FROM portal_licences;
                """);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table also removes its foreign keys onto portal_licences and
            // portal_users.
            migrationBuilder.DropTable(
                name: "portal_licence_events");

            migrationBuilder.DropColumn(
                name: "last_checked_at",
                table: "portal_licences");
        }
    }
}
