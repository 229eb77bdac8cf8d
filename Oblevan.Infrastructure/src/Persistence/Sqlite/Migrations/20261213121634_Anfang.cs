/*
 * Up creates thirteen SQLite tables, from absences to time_records, and Down drops the same
 * thirteen, so the two must stay mirror images when a table is added or removed. Column types
 * follow the EF Core SQLite mapping: Guid, string, DateOnly, DateTimeOffset and decimal become
 * TEXT; bool, int and long become INTEGER; double becomes REAL. The only constraint on each table
 * is its primary key on id. Columns such as tenant_id, employee_id or project_id are plain values,
 * and the database does not check them against other tables.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Oblevan.Infrastructure.Persistence.Sqlite.Migrations
{
    /// <inheritdoc />
    public partial class Anfang : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // first_day and last_day are DateOnly values stored as TEXT in EF Core's
            // year-month-day form, so comparing them as text in SQL gives the same order as
            // comparing the dates. The DateTimeOffset columns do not share this property. kind and
            // status are required strings. decided_by and decided_at are nullable, so a row can be
            // stored without any decision data.
            migrationBuilder.CreateTable(
                name: "absences",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "TEXT", nullable: false),
                    tenant_id = table.Column<Guid>(type: "TEXT", nullable: false),
                    employee_id = table.Column<Guid>(type: "TEXT", nullable: false),
                    kind = table.Column<string>(type: "TEXT", nullable: false),
                    first_day = table.Column<DateOnly>(type: "TEXT", nullable: false),
                    last_day = table.Column<DateOnly>(type: "TEXT", nullable: false),
                    note = table.Column<string>(type: "TEXT", nullable: true),
                    status = table.Column<string>(type: "TEXT", nullable: false),
                    decided_by = table.Column<Guid>(type: "TEXT", nullable: true),
                    decided_at = table.Column<DateTimeOffset>(type: "TEXT", nullable: true),
                    created_at = table.Column<DateTimeOffset>(type: "TEXT", nullable: false),
                    updated_at = table.Column<DateTimeOffset>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_absences", x => x.id);
                });

            // user_name and password_hash are required, while email and locked_until may be empty.
            // is_active is a bool stored as INTEGER 0 or 1. failed_login_count is a required
            // INTEGER, so every insert must carry a number, which for a new entity is whatever the
            // CLR property holds. Nothing in this table makes user_name unique.
            migrationBuilder.CreateTable(
                name: "app_users",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "TEXT", nullable: false),
                    tenant_id = table.Column<Guid>(type: "TEXT", nullable: false),
                    employee_id = table.Column<Guid>(type: "TEXT", nullable: false),
                    user_name = table.Column<string>(type: "TEXT", nullable: false),
                    password_hash = table.Column<string>(type: "TEXT", nullable: false),
                    email = table.Column<string>(type: "TEXT", nullable: true),
                    is_active = table.Column<bool>(type: "INTEGER", nullable: false),
                    failed_login_count = table.Column<int>(type: "INTEGER", nullable: false),
                    locked_until = table.Column<DateTimeOffset>(type: "TEXT", nullable: true),
                    created_at = table.Column<DateTimeOffset>(type: "TEXT", nullable: false),
                    updated_at = table.Column<DateTimeOffset>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_app_users", x => x.id);
                });

            // This table receives the rows AuditInterceptor adds. entity_type takes the CLR type
            // name, action takes Created, Updated or Deleted, and old_values and new_values take
            // the JSON objects. Both value columns are nullable because a Created row has no old
            // values and a Deleted row has no new ones. tenant_id is nullable for entities that
            // are not ITenantScoped. performed_by and ip_address are nullable for saves without a
            // known user or address. The table has a timestamp column but no created_at or
            // updated_at.
            migrationBuilder.CreateTable(
                name: "audit_log",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "TEXT", nullable: false),
                    tenant_id = table.Column<Guid>(type: "TEXT", nullable: true),
                    entity_type = table.Column<string>(type: "TEXT", nullable: false),
                    entity_id = table.Column<Guid>(type: "TEXT", nullable: false),
                    action = table.Column<string>(type: "TEXT", nullable: false),
                    old_values = table.Column<string>(type: "TEXT", nullable: true),
                    new_values = table.Column<string>(type: "TEXT", nullable: true),
                    performed_by = table.Column<Guid>(type: "TEXT", nullable: true),
                    reason = table.Column<string>(type: "TEXT", nullable: true),
                    ip_address = table.Column<string>(type: "TEXT", nullable: true),
                    timestamp = table.Column<DateTimeOffset>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_audit_log", x => x.id);
                });

            // The last five columns, city, latitude, longitude, postal_code and street, hold the
            // Address complex property mapped in CustomerConfiguration. They live in the customers
            // row itself, with no separate address table, and all are nullable, so a customer can
            // be stored without an address. latitude and longitude are doubles stored as REAL.
            // name is required and number is optional.
            migrationBuilder.CreateTable(
                name: "customers",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "TEXT", nullable: false),
                    tenant_id = table.Column<Guid>(type: "TEXT", nullable: false),
                    number = table.Column<string>(type: "TEXT", nullable: true),
                    name = table.Column<string>(type: "TEXT", nullable: false),
                    email = table.Column<string>(type: "TEXT", nullable: true),
                    phone = table.Column<string>(type: "TEXT", nullable: true),
                    note = table.Column<string>(type: "TEXT", nullable: true),
                    is_active = table.Column<bool>(type: "INTEGER", nullable: false),
                    created_at = table.Column<DateTimeOffset>(type: "TEXT", nullable: false),
                    updated_at = table.Column<DateTimeOffset>(type: "TEXT", nullable: true),
                    city = table.Column<string>(type: "TEXT", nullable: true),
                    latitude = table.Column<double>(type: "REAL", nullable: true),
                    longitude = table.Column<double>(type: "REAL", nullable: true),
                    postal_code = table.Column<string>(type: "TEXT", nullable: true),
                    street = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_customers", x => x.id);
                });

            // device_key, name and platform are required. employee_id is nullable, so a device row
            // can exist without an employee. taken_over_records is an int and taken_over_minutes a
            // long; SQLite stores both as INTEGER of up to eight bytes, and both are required, so
            // an insert must always supply a number. owned_from is required, while owned_to,
            // bound_at, unbound_at, last_seen_at, last_sync_at and taken_over_at are nullable
            // DateTimeOffset text.
            migrationBuilder.CreateTable(
                name: "devices",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "TEXT", nullable: false),
                    tenant_id = table.Column<Guid>(type: "TEXT", nullable: false),
                    device_key = table.Column<string>(type: "TEXT", nullable: false),
                    name = table.Column<string>(type: "TEXT", nullable: false),
                    platform = table.Column<string>(type: "TEXT", nullable: false),
                    employee_id = table.Column<Guid>(type: "TEXT", nullable: true),
                    is_active = table.Column<bool>(type: "INTEGER", nullable: false),
                    owned_from = table.Column<DateTimeOffset>(type: "TEXT", nullable: false),
                    owned_to = table.Column<DateTimeOffset>(type: "TEXT", nullable: true),
                    bound_at = table.Column<DateTimeOffset>(type: "TEXT", nullable: true),
                    unbound_at = table.Column<DateTimeOffset>(type: "TEXT", nullable: true),
                    unbind_reason = table.Column<string>(type: "TEXT", nullable: true),
                    last_seen_at = table.Column<DateTimeOffset>(type: "TEXT", nullable: true),
                    last_sync_at = table.Column<DateTimeOffset>(type: "TEXT", nullable: true),
                    taken_over_records = table.Column<int>(type: "INTEGER", nullable: false),
                    taken_over_minutes = table.Column<long>(type: "INTEGER", nullable: false),
                    taken_over_from_device_id = table.Column<Guid>(type: "TEXT", nullable: true),
                    taken_over_at = table.Column<DateTimeOffset>(type: "TEXT", nullable: true),
                    created_at = table.Column<DateTimeOffset>(type: "TEXT", nullable: false),
                    updated_at = table.Column<DateTimeOffset>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_devices", x => x.id);
                });

            // weekly_hours and vacation_days are nullable decimals here, whereas the columns with
            // the same names in tenants are required. Decimals are kept as TEXT because SQLite has
            // no decimal type and REAL would round binary fractions, whereas text such as 38.5
            // keeps its exact digits. role is a required string and email an optional one.
            migrationBuilder.CreateTable(
                name: "employees",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "TEXT", nullable: false),
                    tenant_id = table.Column<Guid>(type: "TEXT", nullable: false),
                    name = table.Column<string>(type: "TEXT", nullable: false),
                    role = table.Column<string>(type: "TEXT", nullable: false),
                    email = table.Column<string>(type: "TEXT", nullable: true),
                    is_active = table.Column<bool>(type: "INTEGER", nullable: false),
                    weekly_hours = table.Column<decimal>(type: "TEXT", nullable: true),
                    vacation_days = table.Column<decimal>(type: "TEXT", nullable: true),
                    created_at = table.Column<DateTimeOffset>(type: "TEXT", nullable: false),
                    updated_at = table.Column<DateTimeOffset>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_employees", x => x.id);
                });

            // Every location field (ssid, bssid, latitude, longitude, radius_meters) is nullable,
            // so one row can hold network identifiers, a position with a radius, both, or neither.
            // kind and origin are required strings. radius_meters is an int stored as INTEGER.
            // confirmed_by_employee_id and confirmed_at are separately nullable, and nothing in
            // the schema requires them to be set together.
            migrationBuilder.CreateTable(
                name: "project_site_signals",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "TEXT", nullable: false),
                    kind = table.Column<string>(type: "TEXT", nullable: false),
                    origin = table.Column<string>(type: "TEXT", nullable: false),
                    tenant_id = table.Column<Guid>(type: "TEXT", nullable: false),
                    project_id = table.Column<Guid>(type: "TEXT", nullable: false),
                    ssid = table.Column<string>(type: "TEXT", nullable: true),
                    bssid = table.Column<string>(type: "TEXT", nullable: true),
                    latitude = table.Column<double>(type: "REAL", nullable: true),
                    longitude = table.Column<double>(type: "REAL", nullable: true),
                    radius_meters = table.Column<int>(type: "INTEGER", nullable: true),
                    confirmed_by_employee_id = table.Column<Guid>(type: "TEXT", nullable: true),
                    confirmed_at = table.Column<DateTimeOffset>(type: "TEXT", nullable: true),
                    is_active = table.Column<bool>(type: "INTEGER", nullable: false),
                    created_at = table.Column<DateTimeOffset>(type: "TEXT", nullable: false),
                    updated_at = table.Column<DateTimeOffset>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_project_site_signals", x => x.id);
                });

            // As in customers, the address columns at the end come from the Address complex
            // property mapped in ProjectConfiguration. customer_id is nullable and unconstrained:
            // a project may have no customer, and a customer id stored here is not checked against
            // the customers table. code is optional. at_customer and is_active are required bools
            // stored as INTEGER.
            migrationBuilder.CreateTable(
                name: "projects",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "TEXT", nullable: false),
                    tenant_id = table.Column<Guid>(type: "TEXT", nullable: false),
                    name = table.Column<string>(type: "TEXT", nullable: false),
                    code = table.Column<string>(type: "TEXT", nullable: true),
                    customer_id = table.Column<Guid>(type: "TEXT", nullable: true),
                    at_customer = table.Column<bool>(type: "INTEGER", nullable: false),
                    is_active = table.Column<bool>(type: "INTEGER", nullable: false),
                    created_at = table.Column<DateTimeOffset>(type: "TEXT", nullable: false),
                    updated_at = table.Column<DateTimeOffset>(type: "TEXT", nullable: true),
                    city = table.Column<string>(type: "TEXT", nullable: true),
                    latitude = table.Column<double>(type: "REAL", nullable: true),
                    longitude = table.Column<double>(type: "REAL", nullable: true),
                    postal_code = table.Column<string>(type: "TEXT", nullable: true),
                    street = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_projects", x => x.id);
                });

            // The table keeps token_hash, not a token column. expires_at is required, while
            // revoked_at and revoked_reason are nullable, so a row can be stored without
            // revocation data. There is a created_at but no updated_at. created_from_ip is
            // optional text. app_user_id and tenant_id are required Guids stored as TEXT.
            migrationBuilder.CreateTable(
                name: "refresh_tokens",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "TEXT", nullable: false),
                    token_hash = table.Column<string>(type: "TEXT", nullable: false),
                    tenant_id = table.Column<Guid>(type: "TEXT", nullable: false),
                    app_user_id = table.Column<Guid>(type: "TEXT", nullable: false),
                    created_at = table.Column<DateTimeOffset>(type: "TEXT", nullable: false),
                    expires_at = table.Column<DateTimeOffset>(type: "TEXT", nullable: false),
                    revoked_at = table.Column<DateTimeOffset>(type: "TEXT", nullable: true),
                    revoked_reason = table.Column<string>(type: "TEXT", nullable: true),
                    created_from_ip = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_refresh_tokens", x => x.id);
                });

            // local_values and remote_values are nullable text columns. local_version and
            // remote_version are required long values stored as INTEGER, the same type as the
            // version column of time_records. entity_type, kind, status and message are required.
            // resolved_at, resolved_by, resolution and reason are nullable, so a row can be stored
            // without any of them.
            migrationBuilder.CreateTable(
                name: "sync_conflicts",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "TEXT", nullable: false),
                    entity_type = table.Column<string>(type: "TEXT", nullable: false),
                    kind = table.Column<string>(type: "TEXT", nullable: false),
                    status = table.Column<string>(type: "TEXT", nullable: false),
                    message = table.Column<string>(type: "TEXT", nullable: false),
                    tenant_id = table.Column<Guid>(type: "TEXT", nullable: false),
                    entity_id = table.Column<Guid>(type: "TEXT", nullable: false),
                    device_key = table.Column<string>(type: "TEXT", nullable: true),
                    local_values = table.Column<string>(type: "TEXT", nullable: true),
                    remote_values = table.Column<string>(type: "TEXT", nullable: true),
                    local_version = table.Column<long>(type: "INTEGER", nullable: false),
                    remote_version = table.Column<long>(type: "INTEGER", nullable: false),
                    created_at = table.Column<DateTimeOffset>(type: "TEXT", nullable: false),
                    resolved_at = table.Column<DateTimeOffset>(type: "TEXT", nullable: true),
                    resolved_by = table.Column<Guid>(type: "TEXT", nullable: true),
                    resolution = table.Column<string>(type: "TEXT", nullable: true),
                    reason = table.Column<string>(type: "TEXT", nullable: true),
                    updated_at = table.Column<DateTimeOffset>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_sync_conflicts", x => x.id);
                });

            // day is a DateOnly stored as TEXT, so it compares correctly in SQL. name is required.
            // Nothing here makes day unique per tenant, so two rows with the same tenant_id and
            // day can both be stored.
            migrationBuilder.CreateTable(
                name: "tenant_holidays",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "TEXT", nullable: false),
                    name = table.Column<string>(type: "TEXT", nullable: false),
                    tenant_id = table.Column<Guid>(type: "TEXT", nullable: false),
                    day = table.Column<DateOnly>(type: "TEXT", nullable: false),
                    created_at = table.Column<DateTimeOffset>(type: "TEXT", nullable: false),
                    updated_at = table.Column<DateTimeOffset>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_tenant_holidays", x => x.id);
                });

            // The address columns come from Tenant.Address, and vacation_days and weekly_hours
            // come from Tenant.WorkRules; these are the two complex properties mapped in
            // TenantConfiguration. The WorkRules columns are required decimals stored as TEXT,
            // while the address columns are nullable. holiday_region is required and
            // connection_string optional. The table has created_at but no updated_at.
            migrationBuilder.CreateTable(
                name: "tenants",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "TEXT", nullable: false),
                    name = table.Column<string>(type: "TEXT", nullable: false),
                    holiday_region = table.Column<string>(type: "TEXT", nullable: false),
                    connection_string = table.Column<string>(type: "TEXT", nullable: true),
                    created_at = table.Column<DateTimeOffset>(type: "TEXT", nullable: false),
                    city = table.Column<string>(type: "TEXT", nullable: true),
                    latitude = table.Column<double>(type: "REAL", nullable: true),
                    longitude = table.Column<double>(type: "REAL", nullable: true),
                    postal_code = table.Column<string>(type: "TEXT", nullable: true),
                    street = table.Column<string>(type: "TEXT", nullable: true),
                    vacation_days = table.Column<decimal>(type: "TEXT", nullable: false),
                    weekly_hours = table.Column<decimal>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_tenants", x => x.id);
                });

            // event_timestamp is a DateTimeOffset stored as TEXT together with its offset, so
            // ordering or range tests in SQL compare strings. For example, 10:00+02:00 sorts after
            // 09:00+00:00 even though it is the earlier instant. TimeRecordStore therefore sorts
            // and cuts the period after loading. version is a required long stored as INTEGER.
            // project_id, device_key, checksum, corrected_by and correction_reason are nullable.
            migrationBuilder.CreateTable(
                name: "time_records",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "TEXT", nullable: false),
                    event_type = table.Column<string>(type: "TEXT", nullable: false),
                    time_source = table.Column<string>(type: "TEXT", nullable: false),
                    sync_status = table.Column<string>(type: "TEXT", nullable: false),
                    tenant_id = table.Column<Guid>(type: "TEXT", nullable: false),
                    employee_id = table.Column<Guid>(type: "TEXT", nullable: false),
                    event_timestamp = table.Column<DateTimeOffset>(type: "TEXT", nullable: false),
                    note = table.Column<string>(type: "TEXT", nullable: true),
                    project_id = table.Column<Guid>(type: "TEXT", nullable: true),
                    device_key = table.Column<string>(type: "TEXT", nullable: true),
                    checksum = table.Column<string>(type: "TEXT", nullable: true),
                    version = table.Column<long>(type: "INTEGER", nullable: false),
                    created_at = table.Column<DateTimeOffset>(type: "TEXT", nullable: false),
                    updated_at = table.Column<DateTimeOffset>(type: "TEXT", nullable: true),
                    corrected_by = table.Column<Guid>(type: "TEXT", nullable: true),
                    correction_reason = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_time_records", x => x.id);
                });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down drops the same thirteen tables that Up creates, in the same alphabetical order.
            // No table references another, so the drop order does not matter. Rolling back through
            // Down deletes every row in them, audit_log included.
            migrationBuilder.DropTable(
                name: "absences");

            migrationBuilder.DropTable(
                name: "app_users");

            migrationBuilder.DropTable(
                name: "audit_log");

            migrationBuilder.DropTable(
                name: "customers");

            migrationBuilder.DropTable(
                name: "devices");

            migrationBuilder.DropTable(
                name: "employees");

            migrationBuilder.DropTable(
                name: "project_site_signals");

            migrationBuilder.DropTable(
                name: "projects");

            migrationBuilder.DropTable(
                name: "refresh_tokens");

            migrationBuilder.DropTable(
                name: "sync_conflicts");

            migrationBuilder.DropTable(
                name: "tenant_holidays");

            migrationBuilder.DropTable(
                name: "tenants");

            migrationBuilder.DropTable(
                name: "time_records");
        }
    }
}
