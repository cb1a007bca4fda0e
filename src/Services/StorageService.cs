using System.IO;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using VelreRa.Models;

namespace VelreRa.Services;

public static class StorageService
{
    /// <summary>
    /// Read on every access, so RENVIRIO_TYPING_DATA counts from the moment it is set.
    /// </summary>
    public static string DataFolder => Environment.GetEnvironmentVariable("RENVIRIO_TYPING_DATA") is { Length: > 0 } folder
        ? folder : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "VelreRa");
    static string DataFile => Path.Combine(DataFolder, "academy.json");
    static string SafeFile => Path.Combine(DataFolder, "academy.previous.json");
    /// <summary>
    /// Set by Load when it had to recover from a damaged data file, otherwise null.
    /// </summary>
    public static string? LoadNotice { get; private set; }
    // A JSON null leaves the member at its default, so collections and Settings are never null;
    // the members that may be null already default to null. Writing is unchanged.
    static readonly JsonSerializerOptions Options = new() { TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { SkipNulls } } };
    static void SkipNulls(JsonTypeInfo type)
    {
        foreach (var p in type.Properties)
            if (p.Set is { } set) p.Set = (o, v) => { if (v is not null) set(o, v); };
    }

    /// <summary>
    /// The lock is a separate file, so Load and Save still work while it is held. A second
    /// acquire, from this process too, throws IOException.
    /// </summary>
    public static IDisposable AcquireDataLock()
    {
        Directory.CreateDirectory(DataFolder);
        return new FileStream(Path.Combine(DataFolder, "academy.lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
    }

    /// <summary>
    /// A damaged data file gives the previous safe version, or a fresh start if that is damaged
    /// or missing too; either way LoadNotice says so. Other IO errors reach the caller.
    /// </summary>
    public static AcademyData Load()
    {
        LoadNotice = null;
        if (!File.Exists(DataFile)) return Normalise(new AcademyData { Students = { new StudentProfile() } });
        try { return Read(DataFile); }
        catch (Exception e) when (e is JsonException or InvalidDataException) { }
        try
        {
            var safe = Read(SafeFile);
            LoadNotice = "The data file was damaged, so the previous safe version was loaded.";
            return safe;
        }
        catch (Exception e) when (e is JsonException or InvalidDataException or FileNotFoundException) { }
        LoadNotice = "The data file was damaged and no safe version was found, so the academy starts afresh.";
        return Normalise(new AcademyData { Students = { new StudentProfile() } });
    }

    /// <summary>
    /// Writes a temporary file first, then swaps it in and keeps the old data file as the previous
    /// safe version.
    /// </summary>
    public static void Save(AcademyData data)
    {
        Directory.CreateDirectory(DataFolder);
        string temp = DataFile + ".tmp";
        Backup(data, temp);
        if (File.Exists(DataFile)) File.Replace(temp, DataFile, SafeFile);
        else File.Move(temp, DataFile);
    }

    public static void Backup(AcademyData data, string path) => File.WriteAllText(path, JsonSerializer.Serialize(data, Options));

    /// <summary>
    /// Throws JsonException or InvalidDataException for a file that is not a backup.
    /// </summary>
    public static AcademyData ReadBackup(string path) => Read(path);

    static AcademyData Read(string path) => Normalise(JsonSerializer.Deserialize<AcademyData>(File.ReadAllText(path), Options));

    /// <summary>
    /// Guarantees at least one student and an ActiveStudentId that matches one.
    /// </summary>
    static AcademyData Normalise(AcademyData? data)
    {
        if (data is null) throw new InvalidDataException("The file holds no academy data.");
        data.Students.RemoveAll(s => s is null);
        if (data.Students.Count == 0) throw new InvalidDataException("The file holds no student profiles.");
        if (!data.Students.Any(s => s.Id == data.ActiveStudentId)) data.ActiveStudentId = data.Students[0].Id;
        return data;
    }

    /// <summary>
    /// TeacherPinHash holds a random 16-byte salt followed by the PBKDF2 hash, in hex.
    /// </summary>
    public static void SetPin(AcademyData data, string pin)
    {
        byte[] salt = RandomNumberGenerator.GetBytes(16);
        data.TeacherPinHash = Convert.ToHexString([.. salt, .. PinHash(salt, pin)]);
    }

    public static bool CheckPin(AcademyData data, string pin)
    {
        byte[] stored = Convert.FromHexString(data.TeacherPinHash);
        return CryptographicOperations.FixedTimeEquals(PinHash(stored[..16], pin), stored[16..]);
    }

    static byte[] PinHash(byte[] salt, string pin) => Rfc2898DeriveBytes.Pbkdf2(pin, salt, 100_000, HashAlgorithmName.SHA256, 32);
}
