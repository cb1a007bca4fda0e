/*
 * Tests StorageService against a fresh temporary folder for each test, set through an environment
 * variable in the constructor and deleted in Dispose. A shared helper builds data holding one
 * named student with one recorded session result. The tests save, load, back up and damage that
 * data to check round trips, the data lock, falling back to the previous save, rejecting bad
 * backups, repairing JSON nulls and checking PINs.
 */
using System.Text.Json;
using VelreRa.Models;
using VelreRa.Services;
using Xunit;

namespace VelreRa.Tests;

/// <summary>
/// Each test points RENVIRIO_TYPING_DATA at its own folder. The variable is process-wide, so every
/// StorageService test stays in this class, whose tests run one at a time.
/// </summary>
public sealed class StorageServiceTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new class instance per test, so each test gets its own uniquely named folder.
    /// </summary>
    readonly string folder = Directory.CreateTempSubdirectory("velrera-").FullName;
    public StorageServiceTests() => Environment.SetEnvironmentVariable("RENVIRIO_TYPING_DATA", folder);
    public void Dispose() => Directory.Delete(folder, true);

    static AcademyData WithResult(string name)
    {
        var engine = new SessionEngine(new SessionSpec { Text = "ab cd" });
        // The text is "ab cd" but 'x' is typed where it has a space, so the stored result includes
        // an error, and each keystroke carries an increasing time.
        foreach (var (c, at) in new[] { ('a', 0.0), ('b', 1.5), ('x', 2.5), ('c', 3.5), ('d', 4.5) }) engine.Insert(c, at);
        var student = new StudentProfile { Name = name };
        student.History.Add(engine.Result());
        return new AcademyData { Students = { student }, ActiveStudentId = student.Id };
    }

    [Fact]
    public void SavedProfileAndResultDigestSurviveLoad()
    {
        var fresh = StorageService.Load();
        // Even an empty folder loads as exactly one student, who is also the active one.
        Assert.Equal(fresh.ActiveStudentId, Assert.Single(fresh.Students).Id);
        StorageService.Save(WithResult("Ayesha"));
        var student = Assert.Single(StorageService.Load().Students);
        Assert.Null(StorageService.LoadNotice);
        Assert.Equal("Ayesha", student.Name);
        Assert.True(SessionEngine.CheckDigest(Assert.Single(student.History)));
    }

    [Fact]
    public void SecondDataLockThrowsWhileTheFirstIsHeldButSaveAndLoadWork()
    {
        using (StorageService.AcquireDataLock())
        {
            Assert.Throws<IOException>(() => StorageService.AcquireDataLock());
            StorageService.Save(WithResult("Ali"));
            Assert.Equal("Ali", StorageService.Load().Students[0].Name);
        }
        // Once the first lock is disposed, a new lock can be taken and released, so disposal frees
        // it.
        StorageService.AcquireDataLock().Dispose();
    }

    [Fact]
    public void DamagedDataFileGivesPreviousSafeVersionOrAFreshStartWithNotice()
    {
        StorageService.Save(WithResult("First"));
        // After one save the folder holds exactly one file, taken to be the main data file that
        // the second save then replaces.
        string dataFile = Assert.Single(Directory.GetFiles(folder));
        StorageService.Save(WithResult("Second"));
        // Truncated JSON makes the main file unreadable, so Load must return the earlier "First"
        // save and set a notice.
        File.WriteAllText(dataFile, "{\"Students\":[");
        Assert.Equal("First", StorageService.Load().Students[0].Name);
        Assert.NotNull(StorageService.LoadNotice);
        // With every file reading as JSON null, nothing is usable and Load starts fresh with one
        // empty student.
        foreach (var file in Directory.GetFiles(folder)) File.WriteAllText(file, "null");
        Assert.Empty(Assert.Single(StorageService.Load().Students).History);
        Assert.NotNull(StorageService.LoadNotice);
    }

    [Fact]
    public void BackupReadsBackTheSameStudentsAndOtherFilesAreRejected()
    {
        var data = WithResult("Ayesha");
        data.Students.Add(new StudentProfile { Name = "Ali" });
        string path = Path.Combine(folder, "backup.json");
        StorageService.Backup(data, path);
        var restored = StorageService.ReadBackup(path);
        Assert.Equal(data.Students.Select(s => (s.Id, s.Name)), restored.Students.Select(s => (s.Id, s.Name)));
        Assert.Equal(data.ActiveStudentId, restored.ActiveStudentId);
        File.WriteAllText(path, "not a backup");
        // ThrowsAny also accepts types derived from JsonException.
        Assert.ThrowsAny<JsonException>(() => StorageService.ReadBackup(path));
        // These parse as valid JSON but hold no usable student, so they fail with
        // InvalidDataException instead.
        foreach (var empty in new[] { "null", "{\"Students\":[null]}" })
        {
            File.WriteAllText(path, empty);
            Assert.Throws<InvalidDataException>(() => StorageService.ReadBackup(path));
        }
    }

    [Fact]
    public void JsonNullsAreRepairedAndActiveStudentPointsAtAStudent()
    {
        string path = Path.Combine(folder, "backup.json");
        // "gone" matches no student, so the active id is expected to move to Ali, and each null is
        // expected to come back as a default.
        File.WriteAllText(path, "{\"Students\":[{\"Name\":\"Ali\",\"Settings\":null,\"History\":null}],\"ActiveStudentId\":\"gone\",\"Classes\":null,\"TeacherPinHash\":null}");
        var data = StorageService.ReadBackup(path);
        var ali = Assert.Single(data.Students);
        Assert.Equal(ali.Id, data.ActiveStudentId);
        Assert.Equal("Rose", ali.Settings.Theme);
        Assert.Empty(ali.History);
        Assert.Empty(data.Classes);
        Assert.Equal("", data.TeacherPinHash);
    }

    [Fact]
    public void PinThatWasSetChecksAndAWrongOneDoesNot()
    {
        var data = new AcademyData();
        StorageService.SetPin(data, "2468");
        Assert.True(StorageService.CheckPin(data, "2468"));
        Assert.False(StorageService.CheckPin(data, "2469"));
    }
}
