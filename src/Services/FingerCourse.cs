/*
 * Builds a fixed, ordered typing course for English and Urdu, records each student's progress per
 * stage, and decides whether a finished session passes its stage. Both stage lists are built once
 * by Build, which adds stages in teaching order and grows a shared set of learned keys, so later
 * stages reuse earlier keys. Each stage's practice text comes from KeyOutput, through Coverage and
 * Drill. BuildSpec turns a stage into a session spec, and Record later updates the profile and
 * calls Passed, which re-finds the stage from the spec's id and checks the result against it.
 * Recommend then returns the first stage whose test has not been passed.
 */
using VelreRa.Models;

namespace VelreRa.Services;

public static class FingerCourse
{
    /// <summary>
    /// Static field initializers run in declaration order, and Build reads Home and AllPrintable,
    /// so these two fields must stay above English and Urdu or Build would see null arrays.
    /// </summary>
    private static readonly string[] Home = Keys("A S D F J K L Oem1");
    /// <summary>
    /// Ids of the catalog's printable keys, in catalog order; the later review, Shift and AltGr
    /// stages draw their keys from this list.
    /// </summary>
    private static readonly string[] AllPrintable = KeyboardCatalog.Printable.Select(key => key.Id).ToArray();
    private static readonly IReadOnlyList<FingerCourseStage> English = Build("English");
    private static readonly IReadOnlyList<FingerCourseStage> Urdu = Build("Urdu");

    /// <summary>
    /// Splits on single spaces and drops empty entries, so "F  J" still yields just F and J.
    /// </summary>
    private static string[] Keys(string value) => value.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    /// <summary>
    /// Any value other than exactly "Urdu", including null or "urdu", is treated as English.
    /// </summary>
    private static string Language(string value) => value == "Urdu" ? "Urdu" : "English";
    /// <summary>
    /// Joins language and id, e.g. "Urdu:home-eight", so the same stage id is tracked separately
    /// for each language.
    /// </summary>
    private static string ProgressKey(FingerCourseStage stage) => stage.Language + ":" + stage.Id;
    /// <summary>
    /// Returns the cached list, so every call for a language gets the same stage objects.
    /// </summary>
    public static IReadOnlyList<FingerCourseStage> Stages(string language) => Language(language) == "Urdu" ? Urdu : English;

    /// <summary>
    /// Returns the stored record, or a new unsaved record when the dictionary is null, the key is
    /// absent or its value is null; changing that new record does not change the profile.
    /// </summary>
    public static FingerCourseRecord Progress(StudentProfile profile, FingerCourseStage stage) =>
        profile.FingerCourseProgress is not null && profile.FingerCourseProgress.TryGetValue(ProgressKey(stage), out var record) && record is not null
            ? record
            : new FingerCourseRecord();

    /// <summary>
    /// Picks the earliest stage in course order whose test has not been passed; practice completion
    /// is ignored. When every test is passed it returns the last stage.
    /// </summary>
    public static FingerCourseStage Recommend(StudentProfile profile, string language)
    {
        var stages = Stages(language);
        return stages.FirstOrDefault(stage => !Progress(profile, stage).TestPassed) ?? stages[^1];
    }

    public static int MinimumTestCharacters(FingerCourseStage stage) => stage.MinimumTestCharacters;

    /// <summary>
    /// Finds which key and finger produce a character within this stage. Space, Return and Tab are
    /// matched by id with fixed finger names, but only when the stage teaches them. Otherwise the
    /// key's layers give the modifier flags: bit 0 means Shift and 2 or more means AltGr, so layer
    /// 3 yields Shift true and AltGr true.
    /// </summary>
    public static KeyHint HintForStage(FingerCourseStage stage, char character)
    {
        var lookup = character switch { ' ' => "Space", '\n' => "Return", '\t' => "Tab", _ => "" };
        if (lookup.Length > 0 && stage.KeyIds.Contains(lookup))
        {
            var finger = lookup == "Space" ? "Thumb" : lookup == "Tab" ? "Left pinky" : "Right pinky";
            return new KeyHint(lookup, finger, false, false);
        }
        // Demo keys are searched before the stage's other keys, so a focus key wins when two keys
        // give the same character. Within a key, layers are tried in the stage's order.
        foreach (var physicalId in stage.DemoKeys.Concat(stage.KeyIds).Distinct(StringComparer.Ordinal))
        {
            foreach (var layer in stage.Layers)
            {
                var output = KeyOutput(stage.Language, physicalId, layer);
                if (output.Length == 1 && output[0] == character)
                {
                    // The finger comes from the catalog rows. A matching id with no row entry is
                    // skipped, and the search goes on to later layers and keys.
                    var key = KeyboardCatalog.Rows.SelectMany(row => row).FirstOrDefault(key => key.Id == physicalId);
                    if (key is not null) return new KeyHint(physicalId, key.Finger, (layer & 1) != 0, layer >= 2);
                }
            }
        }
        // Placeholder hint with an empty key id, returned when nothing in the stage produces the
        // character.
        return new KeyHint("", "Unknown course target", false, false);
    }

    /// <summary>
    /// Layer 0 is the base output, 1 is Shift, 2 is AltGr and 3 is AltGr with Shift. An empty
    /// string means the key gives no usable output on that layer, and callers filter on that.
    /// </summary>
    public static string KeyOutput(string language, string id, int layer = 0)
    {
        if (layer is < 0 or > 3) throw new ArgumentOutOfRangeException(nameof(layer));
        // Space, Return and Tab give the same whitespace on every layer and in both languages.
        if (id == "Space") return " ";
        if (id == "Return") return "\n";
        if (id == "Tab") return "\t";
        if (Language(language) == "Urdu")
            return KeyboardCatalog.Translate(id, (layer & 1) != 0, layer >= 2, false) ?? "";
        // English has no AltGr layers, so layers 2 and 3 are always empty here.
        if (layer >= 2) return "";
        var key = KeyboardCatalog.Rows.SelectMany(row => row).FirstOrDefault(key => key.Id == id);
        // Only keys whose base output is one character count; for them layer 0 gives Normal and
        // layer 1 gives Shift.
        return key is null || key.Normal.Length != 1 ? "" : layer == 0 ? key.Normal : key.Shift;
    }

    /// <summary>
    /// Shows fixed names for whitespace and modifier keys, with Space and Enter localized for Urdu.
    /// Any other key shows what it types on the stage's first layer. Control stages have no layers,
    /// so FirstOrDefault falls back to layer 0, and an empty result falls back to the raw id.
    /// </summary>
    public static string KeyLabel(FingerCourseStage stage, string physicalId)
    {
        var label = physicalId switch
        {
            "Space" => stage.Language == "Urdu" ? "اسپیس" : "Space", "Return" => stage.Language == "Urdu" ? "انٹر" : "Enter",
            "Tab" => "Tab", "LeftShift" => "Left Shift", "RightShift" => "Right Shift", "RightAlt" => "AltGr",
            _ => KeyOutput(stage.Language, physicalId, stage.Layers.FirstOrDefault())
        };
        return label.Length == 0 ? physicalId : label;
    }

    /// <summary>
    /// Stages are numbered by the order of the Add calls below, so moving a call renumbers every
    /// later stage. The same ids are used in both languages, but the Urdu-only stages shift the
    /// numbers of later Urdu stages.
    /// </summary>
    private static IReadOnlyList<FingerCourseStage> Build(string language)
    {
        var urdu = language == "Urdu";
        var stages = new List<FingerCourseStage>();
        // Holds every key already allowed by an earlier stage, so each stage's NewKeys lists only
        // the keys that first appear in it.
        var introduced = new HashSet<string>(StringComparer.Ordinal);
        // Cumulative key list that Pair extends. It starts with the home keys, and Space is added
        // after the first five stages.
        var learned = Keys("A S D F J K L Oem1").ToList();
        // Local helper that builds one stage. By default it uses layer 0 only, a 5 WPM target and
        // 90% accuracy. Allowed and focus keys are deduplicated in first-seen order.
        void Add(string id, string title, string urduTitle, string group, string urduGroup, IEnumerable<string> allowed, IEnumerable<string> focus,
            int[]? layers = null, double wpm = 5, double accuracy = 90, string? englishInstruction = null, string? urduInstruction = null,
            string? explicitText = null, IReadOnlyList<string>? sequence = null, bool numeric = false, bool simulated = false)
        {
            var allowedArray = allowed.Distinct(StringComparer.Ordinal).ToArray();
            var focusArray = focus.Distinct(StringComparer.Ordinal).ToArray();
            var layerArray = layers ?? [0];
            var sequenceArray = sequence?.ToArray() ?? [];
            // The Where has a side effect that marks keys as introduced. ToArray runs it exactly
            // once, so the order of Add calls decides which stage is credited with a key.
            var newKeys = allowedArray.Where(key => introduced.Add(key)).ToArray();
            var single = Coverage(language, focusArray, layerArray);
            // The test minimum is the typed length of one pass over the focus keys on every layer,
            // but never below 20 characters. Control stages have no layers, so their minimum is
            // 20.
            var minimum = Math.Max(20, single.Length);
            // The test length is 120 seconds when the minimum exceeds the characters of one minute
            // at the target speed, counting five characters per word; e.g. a minimum of 47 at 8
            // WPM is more than 40, so 120. Practice text uses one 'x' per target for key-sequence
            // stages, Drill when there is no explicit text, the explicit text as is for
            // home-eight, and otherwise the coverage string, a space when Space is taught, and
            // then the explicit text.
            stages.Add(new FingerCourseStage
            {
                Id = id, Number = stages.Count + 1, Language = language,
                Title = urdu ? urduTitle : title, Group = urdu ? urduGroup : group,
                Instruction = urdu
                    ? urduInstruction ?? "نمایاں حرف کی درست انگلی استعمال کریں۔ ہاتھ کو ہوم پوزیشن پر رکھیں، صرف مطلوبہ انگلی سے بٹن دبائیں، پھر اسے واپس اپنی جگہ لائیں۔ پہلے درستگی کی مشق کریں؛ رفتار کا ٹیسٹ الگ ہے۔"
                    : englishInstruction ?? "Keep the other fingers at home. Move only the indicated finger to its key, press lightly, then return home. Learn the motion accurately before taking the separate speed test.",
                KeyIds = Array.AsReadOnly(allowedArray), NewKeys = Array.AsReadOnly(newKeys), DemoKeys = Array.AsReadOnly(focusArray),
                Layers = Array.AsReadOnly(layerArray), KeySequence = Array.AsReadOnly(sequenceArray),
                Numeric = numeric, Simulated = simulated, RequiredAccuracy = accuracy, RequiredWpm = wpm,
                MinimumTestCharacters = minimum, RecommendedTestSeconds = minimum > wpm * 5 ? 120 : 60,
                PracticeText = sequenceArray.Length > 0 ? new string('x', sequenceArray.Length)
                    : explicitText is null ? Drill(language, allowedArray, focusArray, layerArray)
                    : id == "home-eight" ? explicitText
                    : single + (allowedArray.Contains("Space") ? " " : "") + explicitText
            });
        }
        // Adds the pair's keys to the learned list without duplicates, then adds a stage that
        // allows every learned key and focuses on the pair, at 8 WPM and 92%. Add copies the list
        // at once, so later growth of the list does not change earlier stages.
        void Pair(string id, string title, string urduTitle, string pair, string group, string urduGroup)
        {
            var keys = Keys(pair);
            foreach (var key in keys) if (!learned.Contains(key)) learned.Add(key);
            Add(id, title, urduTitle, group, urduGroup, learned, keys, null, 8, 92);
        }
        // Base outputs of the eight home keys, joined with no separator and repeated eight times,
        // because Space is not yet taught in this first stage.
        var homeText = string.Concat(Enumerable.Repeat(string.Concat(Home.Select(id => KeyOutput(language, id))), 8));
        Add("home-eight", "Start here: ASDF + JKL;", "یہاں سے شروع کریں: ہوم رو کی آٹھ انگلیاں", "1 · Home row", "۱ · ہوم رو", Home, Home,
            null, 5, 90, "Place the left little, ring, middle and index fingers on A S D F. Place the right index, middle, ring and little fingers on J K L ;. Feel the raised marks on F and J. Keep both thumbs relaxed near Space. This first drill uses only those eight keys.",
            "بائیں ہاتھ کی چھوٹی، انگوٹھی والی، درمیانی اور شہادت کی انگلی A S D F پر رکھیں۔ دائیں ہاتھ کی شہادت، درمیانی، انگوٹھی والی اور چھوٹی انگلی J K L ; پر رکھیں۔ F اور J کے ابھار محسوس کریں۔ یہ پہلی مشق صرف ان آٹھ بٹنوں کی ہے؛ اردو حروف فونیٹک ترتیب سے لکھیں۔", homeText);
        Add("anchors-space", "F + J anchors, then Space", "F اور J کی شہادت کی انگلیاں، پھر اسپیس", "1 · Home row", "۱ · ہوم رو", Keys("F J Space"), Keys("F J Space"),
            null, 5, 90, "Find F and J without looking. Press F with the left index finger and J with the right index finger. Press Space with a relaxed thumb; keep the other fingers parked on their home keys.",
            "کی بورڈ دیکھے بغیر F اور J کے ابھار تلاش کریں۔ F بائیں اور J دائیں شہادت کی انگلی سے دبائیں۔ اسپیس انگوٹھے سے دبائیں؛ باقی انگلیاں اپنی جگہ پر رکھیں۔");
        Add("middle-dk", "D + K: middle fingers", "D اور K: درمیانی انگلیاں", "1 · Home row", "۱ · ہوم رو", Keys("F J D K Space"), Keys("D K"));
        Add("ring-sl", "S + L: ring fingers", "S اور L: انگوٹھی والی انگلیاں", "1 · Home row", "۱ · ہوم رو", Keys("F J D K S L Space"), Keys("S L"));
        // Home.Append("Space") lets this stage use Space while the learned list does not include
        // it yet.
        Add("pinkies-a-semicolon", "A + ;: little fingers", "A اور ;: چھوٹی انگلیاں", "1 · Home row", "۱ · ہوم رو", Home.Append("Space"), Keys("A Oem1"));
        // From here on every Pair and review stage includes Space.
        learned.Add("Space");
        Add("home-eight-review", "Eight-key rhythm and hand changes", "آٹھ بٹنوں کی روانی اور ہاتھ بدلنا", "1 · Home row", "۱ · ہوم رو", learned, Home, null, 6, 92);

        Pair("home-centre", "G + H: index-finger side reach", "G اور H: شہادت کی انگلیوں کی سائیڈ حرکت", "G H", "1 · Home row", "۱ · ہوم رو");
        var homeWordSource = urdu ? "اس کا دل صاف اس کا گھر صاف اس کا کام سادہ" : "sad dad add all ask fall hall glad glass salad flask dash";
        // SelectMany over the output strings collects single characters, including ' ' from Space,
        // so this is the set of characters the learned keys type on layer 0.
        var homeOutputs = learned.SelectMany(key => KeyOutput(language, key)).ToHashSet();
        // Keeps only the words whose every character can be typed with learned keys. If none
        // qualify, the joined text is "", which is not null, so the practice text becomes the
        // coverage string plus a space.
        var homeWords = homeWordSource.Split(' ').Where(word => word.All(homeOutputs.Contains)).ToArray();
        Add("home-words", "Home-row words and accuracy", "ہوم رو کے الفاظ اور درستگی", "1 · Home row", "۱ · ہوم رو", learned, Keys("A S D F G H J K L Oem1"), null, 8, 94,
            null, null, string.Join(" ", Enumerable.Range(0, 4).SelectMany(_ => homeWords)));

        Pair("upper-ru", "R + U: index fingers reach up", "R اور U: شہادت کی انگلیاں اوپر", "R U", "2 · Upper row", "۲ · اوپر والی قطار");
        Pair("upper-ei", "E + I: middle fingers reach up", "E اور I: درمیانی انگلیاں اوپر", "E I", "2 · Upper row", "۲ · اوپر والی قطار");
        Pair("upper-wo", "W + O: ring fingers reach up", "W اور O: انگوٹھی والی انگلیاں اوپر", "W O", "2 · Upper row", "۲ · اوپر والی قطار");
        Pair("upper-qp", "Q + P: little fingers reach up", "Q اور P: چھوٹی انگلیاں اوپر", "Q P", "2 · Upper row", "۲ · اوپر والی قطار");
        Pair("upper-ty", "T + Y: index fingers reach inward", "T اور Y: شہادت کی انگلیاں اندر کی طرف", "T Y", "2 · Upper row", "۲ · اوپر والی قطار");
        // Upper-row review: every learned key is allowed, and the demo keys are the full top row,
        // at 10 WPM and 94%.
        Add("upper-review", "Home + upper-row speed check", "ہوم اور اوپر والی قطار کی روانی", "2 · Upper row", "۲ · اوپر والی قطار", learned, Keys("Q W E R T Y U I O P"), null, 10, 94);

        Pair("lower-c-comma", "C + comma: middle finger and comma reach", "C اور کوما کی نیچے کی حرکت", "C OemComma", "3 · Lower row", "۳ · نیچے والی قطار");
        Pair("lower-vm", "V + M: index fingers reach down", "V اور M: شہادت کی انگلیاں نیچے", "V M", "3 · Lower row", "۳ · نیچے والی قطار");
        Pair("lower-x-period", "X + full stop: ring finger and full-stop reach", "X اور فل اسٹاپ کی نیچے کی حرکت", "X OemPeriod", "3 · Lower row", "۳ · نیچے والی قطار");
        Pair("lower-z-slash", "Z + slash: little fingers reach down", "Z اور سلیش: چھوٹی انگلیاں نیچے", "Z OemQuestion", "3 · Lower row", "۳ · نیچے والی قطار");
        Pair("lower-bn", "B + N: index fingers reach inward", "B اور N: شہادت کی انگلیاں اندر کی طرف", "B N", "3 · Lower row", "۳ · نیچے والی قطار");
        // The learned list now holds every letter plus the comma, full-stop and slash ids, so this
        // review covers the whole alphabet.
        Add("alphabet-review", "All letters: smooth reaches and returns", "تمام حروف: حرکت اور ہوم پوزیشن پر واپسی", "3 · Lower row", "۳ · نیچے والی قطار", learned,
            Keys("Z X C V B N M OemComma OemPeriod OemQuestion"), null, 12, 94);

        // The number row is taught five keys at a time, and each key joins the learned list like a
        // letter pair.
        Pair("number-left", "1–5: left-hand number reaches", "۱ تا ۵: بائیں ہاتھ کی نمبر رو", "D1 D2 D3 D4 D5", "4 · Numbers & punctuation", "۴ · اعداد اور رموز");
        Pair("number-right", "6–0: right-hand number reaches", "۶ تا ۰: دائیں ہاتھ کی نمبر رو", "D6 D7 D8 D9 D0", "4 · Numbers & punctuation", "۴ · اعداد اور رموز");
        Pair("apostrophe", "Apostrophe: right little finger", "اپاسٹراف: دائیں چھوٹی انگلی", "OemQuotes", "4 · Numbers & punctuation", "۴ · اعداد اور رموز");
        Pair("minus-equals", "Minus and equals: right little finger", "مائنس اور برابر کے بٹن", "OemMinus OemPlus", "4 · Numbers & punctuation", "۴ · اعداد اور رموز");
        Pair("brackets", "Square brackets: right little finger", "بریکٹ: دائیں چھوٹی انگلی کی حرکت", "OemOpenBrackets OemCloseBrackets", "4 · Numbers & punctuation", "۴ · اعداد اور رموز");
        Pair("backslash-grave", "Backslash and grave: outer-key reaches", "بیک سلیش اور گریو: بیرونی بٹنوں کی حرکت", "Oem5 Oem3", "4 · Numbers & punctuation", "۴ · اعداد اور رموز");
        // Only an Urdu instruction is given, so the English stage uses the default instruction.
        Add("all-base-keys", "Every printable key: base-layer review", "ہر قابل تحریر بٹن: بنیادی سطح کا جائزہ", "4 · Numbers & punctuation", "۴ · اعداد اور رموز", AllPrintable.Append("Space"), AllPrintable, null, 12, 95,
            null, "اردو کے اس جائزے میں حروف، اعداد، رموز اور اعراب کے تمام بنیادی بٹن شامل ہیں۔ کچھ اعراب اکیلے دکھائی دیتے ہیں؛ نمایاں بٹن کی انگلی استعمال کریں اور ہوم پوزیشن پر واپس آئیں۔");

        const string shiftEnglish = "Hold Shift with the opposite hand's little finger while the indicated finger presses the character. Release Shift, return both hands home, and repeat. Avoid Caps Lock for this drill.";
        const string shiftUrdu = "مطلوبہ حرف کی انگلی کے مخالف ہاتھ کی چھوٹی انگلی سے شفٹ دبائیں۔ حرف لکھ کر شفٹ چھوڑیں اور دونوں ہاتھ ہوم پوزیشن پر واپس لائیں۔ اس مشق میں کیپس لاک استعمال نہ کریں۔";
        // Layer 1 alone, so coverage and drills contain only the Shift outputs of these keys.
        Add("shift-left-letters", "Right Shift + left-hand letters", "دائیں شفٹ کے ساتھ بائیں ہاتھ کے حروف", "5 · Shift & symbols", "۵ · شفٹ اور علامات",
            Keys("Q W E R T A S D F G Z X C V B Space"), Keys("A S D F G Q W E R T Z X C V B"), [1], 8, 92, shiftEnglish, shiftUrdu);
        Add("shift-right-letters", "Left Shift + right-hand letters", "بائیں شفٹ کے ساتھ دائیں ہاتھ کے حروف", "5 · Shift & symbols", "۵ · شفٹ اور علامات",
            Keys("Y U I O P H J K L N M Space"), Keys("J K L U I O P Y H N M"), [1], 8, 92, shiftEnglish, shiftUrdu);
        Add("shift-number-symbols", "Shift + number-row symbols", "شفٹ کے ساتھ نمبر رو کی علامات", "5 · Shift & symbols", "۵ · شفٹ اور علامات",
            Keys("D1 D2 D3 D4 D5 D6 D7 D8 D9 D0 Space"), Keys("D1 D2 D3 D4 D5 D6 D7 D8 D9 D0"), [1], 8, 92, shiftEnglish, shiftUrdu);
        // Every printable id with the Oem prefix, in catalog order.
        var punctuation = AllPrintable.Where(id => id.StartsWith("Oem", StringComparison.Ordinal)).ToArray();
        Add("shift-punctuation", "Shift + punctuation and brackets", "شفٹ کے ساتھ رموز اور بریکٹ", "5 · Shift & symbols", "۵ · شفٹ اور علامات", punctuation.Append("Space"), punctuation, [1], 8, 92, shiftEnglish, shiftUrdu);
        Add("all-shift-keys", "Every printable key with Shift", "شفٹ کے ساتھ ہر قابل تحریر بٹن", "5 · Shift & symbols", "۵ · شفٹ اور علامات", AllPrintable.Append("Space"), AllPrintable, [1], 10, 94, shiftEnglish, shiftUrdu);
        // With layers 0 and 1, Coverage lists all base outputs first and then all Shift outputs,
        // so the test minimum covers both.
        Add("mixed-layer-review", "Normal and Shift: full keyboard", "بنیادی سطح اور شفٹ: پورا کی بورڈ", "5 · Shift & symbols", "۵ · شفٹ اور علامات", AllPrintable.Append("Space"), AllPrintable, [0, 1], 12, 95, shiftEnglish, shiftUrdu);

        // These stages exist only in the Urdu course, on the AltGr layers that KeyOutput leaves
        // empty for English.
        if (urdu)
        {
            Add("urdu-altgr-numbers", "Urdu numerals with AltGr", "AltGr کے ساتھ اردو اعداد", "6 · Urdu extra layers", "۶ · اردو کی اضافی سطحیں",
                Keys("D1 D2 D3 D4 D5 D6 D7 D8 D9 D0 Space"), Keys("D1 D2 D3 D4 D5 D6 D7 D8 D9 D0"), [2], 6, 92, null,
                "دائیں آلٹ (AltGr) کو دائیں انگوٹھے سے دبائیں، پھر مطلوبہ نمبر کی درست انگلی استعمال کریں۔ اردو اعداد لکھیں، AltGr چھوڑیں اور ہوم پوزیشن پر واپس آئیں۔");
            // Drops keys whose AltGr output contains a zero-width non-joiner (U+200C) or joiner
            // (U+200D); those are taught as chords in a later control stage. Keys with empty AltGr
            // output stay in the list, and Drill filters out their empty text.
            var altLetters = AllPrintable.Where(id => !KeyOutput(language, id, 2).Any(c => c is '\u200C' or '\u200D')).ToArray();
            Add("urdu-altgr-letters", "Urdu AltGr characters", "AltGr کے ساتھ اردو کے اضافی حروف و اعراب", "6 · Urdu extra layers", "۶ · اردو کی اضافی سطحیں",
                altLetters.Append("Space"), altLetters, [2], 6, 92, null,
                "یہ فونیٹک کی بورڈ کی اضافی AltGr سطح ہے۔ دائیں آلٹ کے ساتھ نمایاں حرف یا اعراب لکھیں۔ نظر نہ آنے والے جوڑنے کے کریکٹر اس الگ مشق میں شامل نہیں ہیں۔");
            // Keeps only single-character AltGr+Shift outputs; multi-character outputs are
            // practised as chords in the phrase-key stage.
            var altShiftText = AllPrintable.Where(id => KeyOutput(language, id, 3).Length == 1).ToArray();
            Add("urdu-altgr-shift", "Urdu AltGr + Shift characters", "AltGr اور شفٹ کے ساتھ اردو کی اضافی سطح", "6 · Urdu extra layers", "۶ · اردو کی اضافی سطحیں",
                altShiftText.Append("Space"), altShiftText, [3], 6, 92, null,
                "دائیں آلٹ (AltGr) اور مطلوبہ حرف کے مخالف ہاتھ کا شفٹ دبائیں، پھر نمایاں حرف لکھیں۔ اس سبق میں صرف ایک کریکٹر والے نتائج ہیں؛ خودکار مکمل فقروں کے شارٹ کٹ شامل نہیں ہیں۔");
        }

        // Every printable key plus Space, Tab and Return is allowed, but only Tab and Return are
        // demonstrated, on the base layer.
        Add("tab-enter", "Tab and Enter: document spacing", "Tab اور Enter: دستاویز کی ترتیب", "7 · Document skills", "۷ · دستاویز کی مہارت",
            AllPrintable.Concat(Keys("Space Tab Return")), Keys("Tab Return"), [0], 8, 94,
            "Press Tab with the left little finger and Enter with the right little finger. The practice field accepts both; each displayed arrow is one physical key press. Keep the remaining fingers at home.",
            "Tab بائیں چھوٹی انگلی اور Enter دائیں چھوٹی انگلی سے دبائیں۔ مشق کے خانے میں دونوں بٹن کام کرتے ہیں۔ ہر نمایاں تیر ایک بٹن کا اشارہ ہے؛ باقی انگلیاں ہوم پوزیشن پر رکھیں۔");
        // Final main-keyboard stage: every printable key plus Space, Tab and Return on the base
        // and Shift layers, at 15 WPM and 95%.
        Add("whole-keyboard-test", "Whole keyboard: final finger and speed review", "پورا کی بورڈ: انگلیوں اور رفتار کا آخری جائزہ", "7 · Document skills", "۷ · دستاویز کی مہارت",
            AllPrintable.Concat(Keys("Space Tab Return")), AllPrintable.Concat(Keys("Space Tab Return")), [0, 1], 15, 95);

        // The keypad stages set Numeric and build their own cumulative arrays. They do not use the
        // learned list, so letter keys are never allowed in them.
        var numpadHome = Keys("NumPad4 NumPad5 NumPad6");
        Add("numpad-home", "NumPad 4 5 6: find the raised 5", "نمبر پیڈ ۴ ۵ ۶: پانچ کا ابھار تلاش کریں", "8 · Numeric keypad", "۸ · نمبر پیڈ", numpadHome, numpadHome,
            null, 5, 92, "Place your right index, middle and ring fingers on NumPad 4, 5 and 6. Feel the raised mark on 5. Use the separate keypad, with Num Lock on, and return each finger to 4 5 6.",
            "دائیں ہاتھ کی شہادت، درمیانی اور انگوٹھی والی انگلی نمبر پیڈ کے ۴، ۵ اور ۶ پر رکھیں۔ پانچ کا ابھار محسوس کریں۔ نم لاک آن رکھیں اور ہر حرکت کے بعد انگلی ۴ ۵ ۶ پر واپس لائیں۔", null, null, true);
        var numpadLower = numpadHome.Concat(Keys("NumPad1 NumPad2 NumPad3")).ToArray();
        Add("numpad-lower", "NumPad 1 2 3: reach down and return", "نمبر پیڈ ۱ ۲ ۳: نیچے جا کر واپس آئیں", "8 · Numeric keypad", "۸ · نمبر پیڈ", numpadLower, Keys("NumPad1 NumPad2 NumPad3"),
            null, 6, 94, null, null, null, null, true);
        var numpadUpper = numpadLower.Concat(Keys("NumPad7 NumPad8 NumPad9")).ToArray();
        Add("numpad-upper", "NumPad 7 8 9: reach up and return", "نمبر پیڈ ۷ ۸ ۹: اوپر جا کر واپس آئیں", "8 · Numeric keypad", "۸ · نمبر پیڈ", numpadUpper, Keys("NumPad7 NumPad8 NumPad9"),
            null, 6, 94, null, null, null, null, true);
        // Adds NumPad0 and Decimal to the earlier keypad keys; this stage and the operator stage
        // replace the default instruction with their own text.
        var numpadZero = numpadUpper.Concat(Keys("NumPad0 Decimal")).ToArray();
        Add("numpad-zero-decimal", "NumPad zero and decimal amounts", "نمبر پیڈ صفر اور اعشاریہ", "8 · Numeric keypad", "۸ · نمبر پیڈ", numpadZero, Keys("NumPad0 Decimal"),
            null, 7, 95, "Use the right thumb for NumPad 0 and the right ring finger for Decimal. Keep the index, middle and ring fingers returning to 4 5 6. Practise amounts with a decimal point.",
            "نمبر پیڈ کا صفر دائیں انگوٹھے اور اعشاریہ دائیں انگوٹھی والی انگلی سے دبائیں۔ باقی انگلیاں ۴ ۵ ۶ پر واپس لائیں۔ اعشاریہ والی رقوم کی مشق کریں۔", null, null, true);
        // Return here is the same id as the main Enter key, so KeyOutput maps it to a newline like
        // any other Return.
        var numpadAll = numpadZero.Concat(Keys("Divide Multiply Subtract Add Return")).ToArray();
        Add("numpad-operators", "NumPad arithmetic and keypad Enter", "نمبر پیڈ حساب اور انٹر", "8 · Numeric keypad", "۸ · نمبر پیڈ", numpadAll, Keys("Divide Multiply Subtract Add Return"),
            null, 7, 95, "Use the right middle finger for Divide, the right ring finger for Multiply, and the right little finger for plus, minus and keypad Enter. Keep returning to 4 5 6; use the thumb for zero.",
            "تقسیم دائیں درمیانی انگلی، ضرب دائیں انگوٹھی والی انگلی، جمع، تفریق اور نمبر پیڈ انٹر دائیں چھوٹی انگلی سے دبائیں۔ انگلیاں ۴ ۵ ۶ پر واپس رکھیں اور صفر انگوٹھے سے دبائیں۔", null, null, true);
        Add("numpad-review", "Complete NumPad speed and accuracy", "مکمل نمبر پیڈ کی رفتار اور درستگی", "8 · Numeric keypad", "۸ · نمبر پیڈ", numpadAll, numpadAll,
            null, 10, 95, null, null, null, null, true);

        // Builds a stage from physical key actions instead of text. Chords such as "Ctrl+A" are
        // split on '+', and the shorthand modifier names become left-side ids; AltGr becomes
        // RightAlt and Win becomes LWin. The deduplicated parts become the stage's KeyIds.
        void AddControl(string id, string title, string urduTitle, string group, string urduGroup, string[] targets, string englishInstruction,
            string urduInstruction, bool simulated = false)
        {
            var parts = targets.SelectMany(action => action.Split('+')).Select(part => part switch
            {
                "Ctrl" => "LeftCtrl", "Shift" => "LeftShift", "Alt" => "LeftAlt", "AltGr" => "RightAlt", "Win" => "LWin", _ => part
            }).Distinct(StringComparer.Ordinal).ToArray();
            // Repeats the target list until there are at least 40 presses, with at least four
            // rounds: 6 targets give ceil(6.67) = 7 rounds, or 42 presses; 2 targets give 20
            // rounds, or 40 presses.
            var repeats = Math.Max(4, (int)Math.Ceiling(40d / targets.Length));
            var sequence = Enumerable.Range(0, repeats).SelectMany(_ => targets).ToArray();
            // Empty layers make the coverage string empty, so the minimum is 20 characters, and 20
            // is more than 2 WPM × 5, so the test length is 120 seconds. The practice text is one
            // 'x' per sequence entry.
            Add(id, title, urduTitle, group, urduGroup, parts, targets, [], 2, 95, englishInstruction, urduInstruction, null, sequence, false, simulated);
        }

        AddControl("editing-controls", "Backspace, Delete, Insert, Escape, Tab and Enter",
            "بیک اسپیس، ڈیلیٹ، انسرٹ، ایسکیپ، ٹیب اور انٹر", "9 · Editing & navigation", "۹ · ترمیم اور نیویگیشن",
            Keys("Tab Return Back Delete Insert Escape Space"),
            "Press each named physical key in the practice field. These drills record the key safely instead of editing a real document. Backspace is a target here; it does not undo the previous attempt.",
            "مشق کے خانے میں نمایاں بٹن دبائیں۔ یہ مشق اصل دستاویز بدلنے کے بجائے بٹن ریکارڈ کرتی ہے۔ یہاں بیک اسپیس خود ایک ہدف ہے؛ یہ پچھلی کوشش نہیں مٹاتا۔");
        AddControl("navigation-arrows", "Arrow keys: left, right, up and down",
            "تیر والے بٹن: بائیں، دائیں، اوپر اور نیچے", "9 · Editing & navigation", "۹ · ترمیم اور نیویگیشن",
            Keys("Left Right Up Down"), "Move the right hand to the arrow cluster. Press the displayed arrow and return to the home position after the group.",
            "دائیں ہاتھ کو تیر والے بٹنوں پر لے جائیں۔ دکھایا گیا تیر دبائیں اور گروپ کے بعد ہاتھ بنیادی جگہ پر واپس لائیں۔");
        AddControl("navigation-pages", "Home, End, Page Up and Page Down",
            "ہوم، اینڈ، پیج اپ اور پیج ڈاؤن", "9 · Editing & navigation", "۹ · ترمیم اور نیویگیشن",
            Keys("Home End Prior Next"), "Find the navigation cluster without stretching your wrist. Practise the named keys; Page Up is Prior and Page Down is Next in the physical-key labels.",
            "کلائی کھینچے بغیر نیویگیشن بٹن تلاش کریں۔ پیج اپ کا فزیکل نام Prior اور پیج ڈاؤن کا Next ہے۔ نمایاں بٹن دبائیں اور ہاتھ واپس لائیں۔");
        AddControl("modifier-keys", "Both Shift, Ctrl and Alt keys",
            "دونوں شفٹ، کنٹرول اور آلٹ بٹن", "10 · Modifiers & locks", "۱۰ · موڈیفائر اور لاک",
            Keys("LeftShift RightShift LeftCtrl RightCtrl LeftAlt RightAlt"),
            "Learn the left and right modifier positions separately. Press and release the named modifier by itself. Right Alt is also AltGr for the Urdu extra layers.",
            "بائیں اور دائیں موڈیفائر کی جگہ الگ سیکھیں۔ نمایاں شفٹ، کنٹرول یا آلٹ اکیلا دبا کر چھوڑیں۔ دائیں آلٹ اردو کی اضافی سطح کے لیے AltGr بھی ہے۔");
        AddControl("lock-menu-keys", "Caps Lock, Num Lock, Scroll Lock, Pause and Menu",
            "کیپس لاک، نم لاک، سکرول لاک، پاز اور مینو", "10 · Modifiers & locks", "۱۰ · موڈیفائر اور لاک",
            Keys("Capital NumLock Scroll Pause Apps"), "Practise these less frequent keyboard positions. The app consumes their practice actions. Set Num Lock on again before your next numeric keypad lesson.",
            "کم استعمال ہونے والے بٹنوں کی جگہ کی مشق کریں۔ ایپ ان کے دبانے کو مشق میں ریکارڈ کرتی ہے۔ اگلے نمبر پیڈ سبق سے پہلے نم لاک دوبارہ آن کریں۔");
        AddControl("function-left", "Function keys F1 to F6", "فنکشن بٹن F1 سے F6", "11 · Function keys & shortcuts", "۱۱ · فنکشن بٹن اور شارٹ کٹ",
            Keys("F1 F2 F3 F4 F5 F6"), "Move the hand toward the function row and press the named key. These keys are captured inside this exercise, so they do not invoke document commands.",
            "ہاتھ فنکشن رو کی طرف لے جا کر نمایاں بٹن دبائیں۔ اس مشق میں یہ بٹن ریکارڈ ہوتے ہیں، دستاویز کی کمانڈ نہیں چلاتے۔");
        AddControl("function-right", "Function keys F7 to F12", "فنکشن بٹن F7 سے F12", "11 · Function keys & shortcuts", "۱۱ · فنکشن بٹن اور شارٹ کٹ",
            Keys("F7 F8 F9 F10 F11 F12"), "Practise the right side of the function row, using a comfortable hand reach. Return to the normal typing position after each group.",
            "فنکشن رو کے دائیں حصے کی مشق کریں۔ آرام دہ طریقے سے ہاتھ لے جائیں اور ہر گروپ کے بعد معمول کی ٹائپنگ پوزیشن پر واپس آئیں۔");
        AddControl("document-shortcuts", "Safe document shortcuts: select, copy, paste, save",
            "دستاویز شارٹ کٹ: منتخب، کاپی، پیسٹ اور محفوظ", "11 · Function keys & shortcuts", "۱۱ · فنکشن بٹن اور شارٹ کٹ",
            Keys("Ctrl+A Ctrl+C Ctrl+V Ctrl+X Ctrl+Z Ctrl+S Ctrl+F Ctrl+P"),
            "Hold Ctrl while pressing the indicated letter, then release both. This simulator records each chord: it does not use the clipboard, save, print or open dialogs.",
            "کنٹرول دبا کر نمایاں حرف دبائیں، پھر دونوں چھوڑیں۔ یہ مشق صرف شارٹ کٹ ریکارڈ کرتی ہے؛ کلپ بورڈ، محفوظ کرنے، پرنٹ یا ڈائیلاگ کی کمانڈ نہیں چلاتی۔");
        AddControl("selection-shortcuts", "Selection and word-navigation shortcuts",
            "انتخاب اور لفظوں میں حرکت کے شارٹ کٹ", "11 · Function keys & shortcuts", "۱۱ · فنکشن بٹن اور شارٹ کٹ",
            Keys("Shift+Left Shift+Right Ctrl+Left Ctrl+Right Ctrl+Home Ctrl+End"),
            "Practise holding Shift for selection and Ctrl for word or document navigation. Read the entire chord before pressing it; the action stays within this exercise.",
            "انتخاب کے لیے شفٹ اور لفظ یا دستاویز میں حرکت کے لیے کنٹرول کے ساتھ مشق کریں۔ بٹن دبانے سے پہلے مکمل شارٹ کٹ پڑھیں۔ کارروائی اسی مشق تک محدود رہتی ہے۔");
        // Urdu-only chord stages, placed between the shortcut stages and the final system-key
        // stage.
        if (urdu)
        {
            AddControl("urdu-joining-controls", "Urdu joining controls", "اردو کے جوڑنے اور الگ رکھنے والے کریکٹر", "12 · Complete keyboard", "۱۲ · مکمل کی بورڈ",
                Keys("AltGr+W AltGr+T"), "Practise the phonetic layout joining controls with AltGr. The physical action is recorded without displaying an invisible character alone.",
                "AltGr کے ساتھ W جوڑنے اور T الگ رکھنے والا کریکٹر بناتا ہے۔ یہ نظر نہ آنے والے کریکٹر ہیں؛ اس مشق میں مکمل بٹنوں کی کارروائی دکھائی اور ریکارڈ کی جاتی ہے۔");
            AddControl("urdu-phrase-keys", "Urdu phrase keys with AltGr and Shift", "AltGr اور شفٹ کے ساتھ اردو فقروں کے بٹن", "12 · Complete keyboard", "۱۲ · مکمل کی بورڈ",
                Keys("AltGr+Shift+R AltGr+Shift+L"), "Practise the phrase-output chords. A phrase is one physical key action in this exercise, rather than separate guessed letter targets.",
                "AltGr اور شفٹ کے ساتھ R اور L مکمل دعائیہ فقرے لکھتے ہیں۔ اس مشق میں پورا شارٹ کٹ ایک کارروائی ہے؛ فقرے کے حروف الگ الگ ہدف نہیں بنتے۔");
        }
        // The only stage that sets Simulated, so Passed requires the "Simulated system keys" flag
        // on its results.
        AddControl("system-keys", "Windows and Print Screen: safe on-screen simulation",
            "ونڈوز اور پرنٹ اسکرین: محفوظ سکرین مشق", "12 · Complete keyboard", "۱۲ · مکمل کی بورڈ",
            Keys("LWin RWin Snapshot"),
            "Study the finger direction, then choose the named on-screen key. Windows and Print Screen can invoke system features, so this stage simulates them safely inside the app; it is not a physical key test.",
            "انگلی کی سمت دیکھیں، پھر سکرین پر مطلوبہ بٹن منتخب کریں۔ ونڈوز اور پرنٹ اسکرین سسٹم کی کارروائی چلا سکتے ہیں؛ اس مرحلے میں ان کی محفوظ سکرین مشق ہے، فزیکل بٹن کا ٹیسٹ نہیں۔",
            simulated: true);

        return stages.AsReadOnly();
    }

    /// <summary>
    /// Concatenates each focus key's output in layer-major order: with focus D, K and layers 0 and
    /// 1 you get D0, K0, D1, K1. Empty outputs add nothing.
    /// </summary>
    private static string Coverage(string language, string[] focus, int[] layers) =>
        string.Concat(layers.SelectMany(layer => focus.Select(id => KeyOutput(language, id, layer))));

    /// <summary>
    /// Builds a drill from fragments: one pass over all focus outputs, then for each layer every
    /// focus output tripled, consecutive focus outputs alternated in pairs, and every allowed
    /// non-Space output in a row.
    /// </summary>
    private static string Drill(string language, string[] allowed, string[] focus, int[] layers)
    {
        var allowsSpace = allowed.Contains("Space", StringComparer.Ordinal);
        var fragments = new List<string> { Coverage(language, focus, layers) };
        foreach (var layer in layers)
        {
            var texts = focus.Select(id => KeyOutput(language, id, layer)).Where(text => text.Length > 0).ToArray();
            foreach (var text in texts)
            {
                // Tab and newline are added once instead of three times. A Space output is skipped
                // here; when Space is taught, the separators already supply it.
                if (text is "\t" or "\n") fragments.Add(text);
                else if (text != " ") fragments.Add(string.Concat(Enumerable.Repeat(text, 3)));
            }
            // Steps through the outputs two at a time: a and b give "abab". An odd last output has
            // no partner and gets no pair fragment.
            for (var index = 0; index + 1 < texts.Length; index += 2)
                fragments.Add(texts[index] + texts[index + 1] + texts[index] + texts[index + 1]);
            var normals = allowed.Where(id => id != "Space").Select(id => KeyOutput(language, id, layer)).Where(text => text.Length > 0).ToArray();
            fragments.Add(string.Concat(normals));
        }
        // Fragments are space-separated just when Space is taught and run together otherwise, so
        // the drill never needs an untaught key.
        var drill = string.Join(allowsSpace ? " " : "", fragments);
        // Throws only when every fragment is empty and no separator was added, for example when no
        // allowed key types anything on the chosen layers.
        if (drill.Length == 0) throw new InvalidOperationException("A finger lesson must contain taught targets.");
        while (drill.Length < 80) drill += (allowsSpace ? " " : "") + drill;
        return drill;
    }

    /// <summary>
    /// Looks the stage up again by id in the cached list, so the spec always uses cached data even
    /// when the caller passed another object. Tests must last 1, 2, 3 or 5 minutes. Practice has no
    /// time limit or speed target and allows Backspace, while a test repeats the text until time
    /// runs out and disallows it.
    /// </summary>
    public static SessionSpec BuildSpec(FingerCourseStage stage, bool test = false, int seconds = 60)
    {
        var selected = Stages(stage.Language).FirstOrDefault(item => item.Id == stage.Id) ?? throw new ArgumentException("Unknown finger course stage.", nameof(stage));
        if (test && seconds is not (60 or 120 or 180 or 300)) throw new ArgumentOutOfRangeException(nameof(seconds), "Choose a 1, 2, 3 or 5 minute finger test.");
        return new SessionSpec
        {
            FingerCourseStageId = selected.Id, FingerCourseTest = test, Language = selected.Language, Text = selected.PracticeText,
            KeySequence = [.. selected.KeySequence], Mode = (test ? "Finger speed test · " : "Finger practice · ") + selected.Number + " · " + selected.Title,
            LimitSeconds = test ? seconds : 0, RepeatUntilTime = test,
            RepeatSeparator = selected.KeySequence.Count == 0 && selected.KeyIds.Contains("Space") ? " " : "", RequiredWpm = test ? selected.RequiredWpm : 0,
            RequiredAccuracy = selected.RequiredAccuracy, BackspaceAllowed = !test, Blind = false, LessonId = 0
        };
    }

    /// <summary>
    /// Returns false as soon as any field the checks need is null, and never throws for those
    /// fields. It compares the result with the spec and both with the cached stage: mode, text
    /// hash, digest, separator, key sequence and session options must all agree. The spec must also
    /// have no game, lesson id 0, a completed result and at least 20 attempts.
    /// </summary>
    public static bool Passed(SessionSpec spec, TestResult? result)
    {
        if (spec is null || result is null || spec.Text is null || spec.KeySequence is null || spec.Game is null || string.IsNullOrEmpty(spec.FingerCourseStageId) || result.Flags is null || result.Timeline is null || result.MissedWords is null)
            return false;
        var stage = Stages(spec.Language).FirstOrDefault(item => item.Id == spec.FingerCourseStageId);
        if (stage is null || result is not { Completed: true } || result.Attempts < 20 || !SessionEngine.CheckDigest(result) || result.Language != stage.Language || result.Mode != spec.Mode
            || result.TextHash != SessionEngine.Hash(stage.PracticeText) || SessionEngine.Normalize(spec.Text) != stage.PracticeText || result.Accuracy < stage.RequiredAccuracy
            || !double.IsFinite(result.Wpm) || !double.IsFinite(result.Accuracy) || result.Wpm < 0 || result.Accuracy > 100
            || result.BackspaceAllowed != spec.BackspaceAllowed || result.LimitSeconds != spec.LimitSeconds || result.RepeatSeparator != spec.RepeatSeparator
            || spec.RepeatSeparator != (stage.KeySequence.Count == 0 && stage.KeyIds.Contains("Space") ? " " : "") || result.RepeatUntilTime != spec.RepeatUntilTime || result.Exam != spec.Exam
            || result.SuddenDeath != spec.SuddenDeath || !spec.KeySequence.SequenceEqual(stage.KeySequence) || spec.Game.Length != 0 || spec.LessonId != 0)
            return false;
        // Key-sequence stages are recorded as physical key presses, so they may carry the
        // "Physical-key practice" flag.
        var physical = stage.KeySequence.Count > 0;
        if (stage.Simulated && !result.Flags.Contains("Simulated system keys")) return false;
        // A test passes only if the spec's duration is one of the allowed values, the result ran
        // for exactly that duration and reached the stage's WPM and minimum correct characters.
        // Text stages also need result.Eligible. Since && binds tighter than ||, each flag must be
        // the physical flag on a physical stage or the simulated flag on a simulated stage; a
        // result with no flags passes this check.
        if (spec.FingerCourseTest)
            return spec.LimitSeconds is 60 or 120 or 180 or 300 && spec.RepeatUntilTime && (physical || result.Eligible)
                   && result.DurationSeconds == spec.LimitSeconds
                   && result.Flags.All(flag => physical && flag == "Physical-key practice" || stage.Simulated && flag == "Simulated system keys")
                   && result.Wpm >= stage.RequiredWpm && result.CorrectCharacters >= stage.MinimumTestCharacters;
        // Practice must be untimed and needs correct characters of at least the text length times
        // the required accuracy, rounded up: 120 characters at 94% need ceil(112.8) = 113.
        // Attempts must be at least the text length. A "Recovered session" flag is accepted here
        // but not in tests.
        return spec.LimitSeconds == 0 && !spec.RepeatUntilTime && result.CorrectCharacters >= Math.Ceiling(stage.PracticeText.Length * stage.RequiredAccuracy / 100d)
               && result.Attempts >= stage.PracticeText.Length
               && result.Flags.All(flag => flag == "Recovered session" || physical && flag == "Physical-key practice" || stage.Simulated && flag == "Simulated system keys");
    }

    /// <summary>
    /// Counts every session that passes the first checks, even when it fails the stage, and returns
    /// true only when Passed accepts it. If those first checks fail, it returns false without
    /// touching the profile.
    /// </summary>
    public static bool Record(StudentProfile profile, SessionSpec spec, TestResult result)
    {
        if (profile is null || spec is null || result is null || result.Flags is null || result.Timeline is null || result.MissedWords is null || string.IsNullOrEmpty(spec.FingerCourseStageId)) return false;
        var stage = Stages(spec.Language).FirstOrDefault(item => item.Id == spec.FingerCourseStageId);
        if (stage is null || result is null || result.Attempts <= 0 || !SessionEngine.CheckDigest(result) || result.Language != stage.Language || result.Mode != spec.Mode
            || result.TextHash != SessionEngine.Hash(stage.PracticeText)) return false;
        // Creates the progress dictionary with an ordinal comparer on first use, matching the
        // exact keys from ProgressKey.
        profile.FingerCourseProgress ??= new(StringComparer.Ordinal);
        var key = ProgressKey(stage);
        // A missing or null entry is replaced with a new record stored in the dictionary, so the
        // updates below persist.
        if (!profile.FingerCourseProgress.TryGetValue(key, out var record) || record is null) profile.FingerCourseProgress[key] = record = new();
        // Increments while capping the count: the minimum keeps it from overflowing, so a count
        // already at int.MaxValue stays there.
        record.Attempts = Math.Min(int.MaxValue - 1, record.Attempts) + 1;
        // Set for tests as well as practice, before the pass check, so failed sessions also update
        // it.
        record.LastPracticeUtc = DateTime.UtcNow;
        if (spec.FingerCourseTest) record.TestAttempts = Math.Min(int.MaxValue - 1, record.TestAttempts) + 1;
        else record.PracticeAttempts = Math.Min(int.MaxValue - 1, record.PracticeAttempts) + 1;
        // Passed repeats several of the checks above and adds the pass thresholds; a failed
        // session keeps the counters already updated.
        if (!Passed(spec, result)) return false;
        if (spec.FingerCourseTest)
        {
            // Only ever set to true here, so a later failed test does not undo a pass that
            // Recommend relies on.
            record.TestPassed = true;
            // Best test seconds follows the test that gave the best WPM. Best accuracy is tracked
            // on its own and may come from a different test.
            if (result.Wpm > record.BestWpm) { record.BestWpm = result.Wpm; record.BestTestSeconds = spec.LimitSeconds; }
            record.BestAccuracy = Math.Max(record.BestAccuracy, result.Accuracy);
        }
        else
        {
            // Practice results update their own flag and best values and leave the test fields
            // unchanged.
            record.PracticeCompleted = true;
            record.BestPracticeWpm = Math.Max(record.BestPracticeWpm, result.Wpm);
            record.BestPracticeAccuracy = Math.Max(record.BestPracticeAccuracy, result.Accuracy);
        }
        return true;
    }
}
