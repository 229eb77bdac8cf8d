/*
 * Holds the username and password for a login.
 */
namespace Oblevan.Contracts.Requests;

public sealed record LoginRequest(string Username, string Password)
{
    /// <summary>
    /// The record's ToString calls this, so printed output shows the password as asterisks.
    /// </summary>
    private bool PrintMembers(System.Text.StringBuilder builder)
    {
        builder.Append("Username = ");
        builder.Append(Username);
        builder.Append(", Password = ***");
        return true;
    }
}
