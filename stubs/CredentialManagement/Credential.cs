// Replacement for the CredentialManagement package (not served by any registry here): only the
// members the recorder calls. Credentials are kept per target in one JSON file in the user's
// local app-data folder instead of the Windows credential store.
using System.Text.Json;

namespace CredentialManagement;

public enum CredentialType { Generic = 1, DomainPassword, DomainCertificate, DomainVisiblePassword }

public enum PersistanceType { Session = 1, LocalComputer, Enterprise }

public class Credential : IDisposable
{
    private record Entry(string? Username, string? Password, CredentialType Type, PersistanceType PersistanceType);

    private static readonly object _fileLock = new();

    public string Target { get; set; } = "";
    public string? Username { get; set; }
    public string? Password { get; set; }
    public CredentialType Type { get; set; } = CredentialType.Generic;
    public PersistanceType PersistanceType { get; set; } = PersistanceType.Session;

    private static string StoreFile => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CredentialManagement", "credentials.json");

    /// <summary>
    /// Fills Username and Password from the stored entry; false when the target has none.
    /// </summary>
    public bool Load()
    {
        lock (_fileLock)
        {
            if (!ReadStore().TryGetValue(Target, out var entry))
                return false;
            Username = entry.Username;
            Password = entry.Password;
            Type = entry.Type;
            PersistanceType = entry.PersistanceType;
            return true;
        }
    }

    /// <summary>
    /// Stores the entry, replacing any earlier one of the same target.
    /// </summary>
    public bool Save()
    {
        if (string.IsNullOrEmpty(Target))
            return false;
        lock (_fileLock)
        {
            var store = ReadStore();
            store[Target] = new Entry(Username, Password, Type, PersistanceType);
            WriteStore(store);
            return true;
        }
    }

    public bool Delete()
    {
        lock (_fileLock)
        {
            var store = ReadStore();
            if (!store.Remove(Target))
                return false;
            WriteStore(store);
            return true;
        }
    }

    private static Dictionary<string, Entry> ReadStore()
    {
        if (!File.Exists(StoreFile))
            return new();
        return JsonSerializer.Deserialize<Dictionary<string, Entry>>(File.ReadAllText(StoreFile)) ?? new();
    }

    private static void WriteStore(Dictionary<string, Entry> store)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(StoreFile)!);
        File.WriteAllText(StoreFile, JsonSerializer.Serialize(store));
        if (!OperatingSystem.IsWindows())
            File.SetUnixFileMode(StoreFile, UnixFileMode.UserRead | UnixFileMode.UserWrite);
    }

    public void Dispose()
    {
        Password = null;
    }
}
