namespace Oblevan.Core.Interfaces;

/// <summary>Hasht Kennwörter und prüft Eingaben gegen sie.</summary>
public interface IPasswordHasher
{
    /// <summary>Der Hash des Kennworts.</summary>
    string Hash(string password);

    /// <summary>Ob das Kennwort zu diesem Hash passt.</summary>
    bool Verify(string password, string passwordHash);
}
