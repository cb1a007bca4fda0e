/*
 * Describes a typing course stage and a learner's progress on it. FingerCourseStage is set once
 * through init accessors and carries the keys, keyboard layers, pass thresholds and practice text;
 * its Shift and AltGr flags are computed from Layers on each read rather than stored.
 * FingerCourseRecord is mutable and holds best scores, attempt counts and the last practice time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace VelreRa.Models;

public sealed class FingerCourseStage
{
    public string Id { get; init; } = "";
    public string Language { get; init; } = "English";
    public int Number { get; init; }
    public string Title { get; init; } = "";
    public string Group { get; init; } = "";
    public string Instruction { get; init; } = "";
    public IReadOnlyList<string> NewKeys { get; init; } = Array.Empty<string>();
    public IReadOnlyList<string> KeyIds { get; init; } = Array.Empty<string>();
    public IReadOnlyList<string> DemoKeys { get; init; } = Array.Empty<string>();
    public IReadOnlyList<int> Layers { get; init; } = Array.Empty<int>();
    public bool Numeric { get; init; }
    public IReadOnlyList<string> KeySequence { get; init; } = Array.Empty<string>();
    public bool Simulated { get; init; }
    public double RequiredAccuracy { get; init; } = 90;
    public double RequiredWpm { get; init; } = 5;
    public int MinimumTestCharacters { get; init; } = 20;
    public int RecommendedTestSeconds { get; init; } = 60;
    public string PracticeText { get; init; } = "";
    public bool Shift
    {
        get
        {
            // Layer values 1 and 3 both count as shifted, so Layers {0, 3} makes Shift true, while
            // an empty list gives false.
            return Layers.Any(layer => { return layer == 1 || layer == 3; });
        }
    }

    public bool AltGr
    {
        get
        {
            // Layer 3 also matches here, so it sets both Shift and AltGr.
            return Layers.Any(layer => { return layer == 2 || layer == 3; });
        }
    }
}

public sealed class FingerCourseRecord
{
    public bool PracticeCompleted { get; set; }
    public bool TestPassed { get; set; }
    public double BestPracticeWpm { get; set; }
    public double BestPracticeAccuracy { get; set; }
    public double BestWpm { get; set; }
    public double BestAccuracy { get; set; }
    public int BestTestSeconds { get; set; }
    public int Attempts { get; set; }
    public int PracticeAttempts { get; set; }
    public int TestAttempts { get; set; }
    public DateTime LastPracticeUtc { get; set; }
}
