/*
 * xUnit checks for the game course and word game: a built course stage can be typed through to a
 * completed result, the first and last campaign levels have a target, an Urdu Space / Enter / Tab
 * word survives a snapshot and resume, and the language filter and white-space display work.
 */
using VelreRa.Models;
using VelreRa.Services;
using Xunit;

namespace VelreRa.Tests;

public class GameLearningTests
{
    [Theory]
    [InlineData("English", "Home row")]
    [InlineData("Urdu", "Function keys")]
    public void GameCourseStageCompletesWhenTypedRight(string language, string track)
    {
        var spec = GameLearning.Build("Car Race", language, track, 1);
        var engine = new SessionEngine(spec);
        // A key-sequence stage holds one 'x' per key, which is what MainWindow types for a correct key.
        for (int i = 0; !engine.Finished; i++) Assert.True(engine.Insert(engine.TargetAt(i), i * .3));
        var result = engine.Result();
        Assert.True(result.Completed);
        Assert.Equal(GameLearning.Title("Car Race", track, 1), result.Mode);
        // The Function keys track starts with F1, while the English Home row stage has no key
        // sequence, so FirstOrDefault gives null.
        Assert.Equal(track == "Function keys" ? "F1" : null, spec.KeySequence.FirstOrDefault());
    }

    [Theory]
    [InlineData("English")]
    [InlineData("Urdu")]
    [InlineData("Numeric")]
    public void JourneyFirstAndLastLevelsStart(string language)
    {
        foreach (var level in new[] { 1, 100 }) Assert.True(new SessionEngine(Curriculum.Campaign(level, language)).HasTarget);
    }

    [Fact]
    public void WordGameClearsTypedTargetCountsErrorsAndResumes()
    {
        var game = new ArcadeEngine(new ArcadeSpec { Language = "Urdu", Scope = "Space / Enter / Tab", Seconds = 60, Seed = 7 });
        var word = game.Current!.Word;
        // The Urdu A key gives ا, so the target holds only that letter joined by Space, Enter or
        // Tab.
        Assert.All(word, c => Assert.Contains(c, "ا \n\t"));
        Assert.True(game.Insert(word[0], 1));
        // A wrong character is refused and counted as one error.
        Assert.False(game.Insert('x', 1.5));
        Assert.Equal(1, game.Errors);
        // The resumed game keeps the first typed letter, so the rest of the word alone clears it.
        var resumed = ArcadeEngine.Resume(game.Snapshot());
        foreach (var c in word[1..]) Assert.True(resumed.Insert(c, 2));
        Assert.Equal(1, resumed.Cleared);
    }

    [Theory]
    [InlineData("practice", "English", true)]
    [InlineData("مشق", "English", false)]
    [InlineData("مشق", "Urdu", true)]
    [InlineData("practice", "Urdu", false)]
    [InlineData("12.50+3", "Numeric", true)]
    [InlineData("12a", "Numeric", false)]
    public void InLanguageSeparatesTheLanguages(string text, string language, bool expected) =>
        Assert.Equal(expected, GameLearning.InLanguage(text, language));

    [Fact]
    public void DisplayShowsSpaceEnterAndTab() => Assert.Equal("a␣b↵c⇥", GameLearning.Display("a b\nc\t"));
}
