// Stand-in of the Java card-scan library that CardscanBase binds (com.galritor.cardscan.base, not served here): its
// classes as the runtime stand-in's VM runs them. Ocr.predict reads the card number from a frame's pixels with the models
// ModelFactory loads from the raw resources res/raw/find_four (how ink and glyph rows are found) and
// res/raw/recognize_digits (5x7 templates of 0-9 and '/'): threshold, cut lines and glyphs, match the templates,
// take the first 12-19 digit line that passes the Luhn check, and an MM/YY line as the expiry.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Android.Runtime
{
    internal static class CardscanLibrary
    {
        private const string Package = "com/galritor/cardscan/base/";
        private const string LoadModel = "loadModelFromResource.(Landroid/content/Context;I)Ljava/nio/MappedByteBuffer;";
        private const string LoadFindFour = "loadFindFourFile.(Landroid/content/Context;)Ljava/nio/MappedByteBuffer;";
        private const string LoadRecognizeDigits = "loadRecognizeDigitsFile.(Landroid/content/Context;)Ljava/nio/MappedByteBuffer;";
        private const string DigitBoxes = "digitBoxes.Ljava/util/List;";
        private const string ExpiryField = "expiry.Lcom/galritor/cardscan/base/Expiry;";
        private const string ExpiryBox = "expiryBox.Lcom/galritor/cardscan/base/DetectedBox;";

        // R.raw of the library.
        private const int FindFourResource = 0x7f0f0000;
        private const int RecognizeDigitsResource = 0x7f0f0001;

        private static readonly object Gate = new object();
        private static JObject? sharedInstance;
        private static Models? models;

        internal static void Define()
        {
            Vm.RawResources[FindFourResource] = "find_four";
            Vm.RawResources[RecognizeDigitsResource] = "recognize_digits";

            Vm.Define(Package + "ModelFactory", isAbstract: true)
                .StaticMethod("getSharedInstance.()Lcom/galritor/cardscan/base/ModelFactory;", (self, a) => SharedInstance())
                .Method(LoadModel, (self, a) => LoadModelFromResource((JObject?)a[0], (int)a[1]!))
                .Method(LoadFindFour, null)
                .Method(LoadRecognizeDigits, null);
            Vm.Define(Package + "ResourceModelFactory", Package + "ModelFactory")
                .Method(LoadFindFour, (self, a) => Vm.Call(self, LoadModel, a[0], FindFourResource))
                .Method(LoadRecognizeDigits, (self, a) => Vm.Call(self, LoadModel, a[0], RecognizeDigitsResource));
            Vm.Define(Package + "Expiry").Field("string.Ljava/lang/String;").Field("month.I").Field("year.I");
            Vm.Define(Package + "DetectedBox", interfaces: "java/lang/Comparable")
                .Field("left.I").Field("top.I").Field("right.I").Field("bottom.I")
                .Method("compareTo.(Ljava/lang/Object;)I", (self, a) => CompareBoxes(self!, (JObject?)a[0]));
            Vm.Define(Package + "Ocr")
                .StaticField("USE_GPU.Z", false)
                .Field(DigitBoxes).Field(ExpiryField).Field(ExpiryBox)
                .Method("<init>.()V", (self, a) => self!.Fields[DigitBoxes] = Vm.New("java/util/ArrayList"))
                .Method("predict.(Landroid/graphics/Bitmap;Landroid/content/Context;)Ljava/lang/String;", (self, a) => Predict(self!, (JObject?)a[0], (JObject?)a[1]));
            Vm.Define(Package + "TestingImageReaderInternal", null, isAbstract: true).Method("nextImage.()Landroid/graphics/Bitmap;", null);
        }

        private static JObject SharedInstance()
        {
            lock (Gate)
            {
                return sharedInstance ?? (sharedInstance = Vm.New(Package + "ResourceModelFactory"));
            }
        }

        private static JObject LoadModelFromResource(JObject? context, int resource)
        {
            var resources = (JObject)Vm.Call(context, "getResources.()Landroid/content/res/Resources;")!;
            return Vm.NewBuffer(Vm.ReadRawResource(resources, resource));
        }

        /// <summary>
        /// Ocr.predict: the card number read from the frame, or null; fills digitBoxes (one box per digit of that
        /// number), expiry and expiryBox.
        /// </summary>
        private static JObject? Predict(JObject self, JObject? image, JObject? context)
        {
            var pixels = (Pixels?)image?.Native ?? throw Vm.Throw("java/lang/NullPointerException", "image");
            var m = LoadModels(context);
            var ink = new bool[pixels.Width, pixels.Height];
            for (var y = 0; y < pixels.Height; y++)
            {
                for (var x = 0; x < pixels.Width; x++)
                {
                    var c = pixels.Argb[y * pixels.Width + x];
                    ink[x, y] = (((c >> 16) & 255) * 299 + ((c >> 8) & 255) * 587 + (c & 255) * 114) / 1000 < m.Ink;
                }
            }

            var boxes = Vm.New("java/util/ArrayList");
            self.Fields[DigitBoxes] = boxes;
            self.Fields[ExpiryField] = null;
            self.Fields[ExpiryBox] = null;
            string? number = null;
            foreach (var (top, bottom) in Runs(pixels.Height, y => Enumerable.Range(0, pixels.Width).Any(x => ink[x, y])))
            {
                var glyphs = Runs(pixels.Width, x => Enumerable.Range(top, bottom - top + 1).Any(y => ink[x, y])).ToList();
                var text = Read(m, ink, top, bottom, glyphs);
                var expiry = text == null ? null : Regex.Match(text, @"^(\d\d)/(\d\d)$");
                if (number == null && text != null && text.Length >= 12 && text.Length <= 19 && text.All(char.IsDigit) && Luhn(text))
                {
                    number = text;
                    Vm.Items(boxes).AddRange(glyphs.Select(g => NewBox(g.Start, top, g.End, bottom)));
                }
                else if (expiry != null && expiry.Success && self.Fields[ExpiryField] == null)
                {
                    var month = int.Parse(expiry.Groups[1].Value);
                    if (month >= 1 && month <= 12)
                    {
                        var found = Vm.New(Package + "Expiry");
                        found.Fields["string.Ljava/lang/String;"] = Vm.NewString(text!);
                        found.Fields["month.I"] = month;
                        found.Fields["year.I"] = 2000 + int.Parse(expiry.Groups[2].Value);
                        self.Fields[ExpiryField] = found;
                        self.Fields[ExpiryBox] = NewBox(glyphs[0].Start, top, glyphs[glyphs.Count - 1].End, bottom);
                    }
                }
            }
            return number == null ? null : Vm.NewString(number);
        }

        private static Models LoadModels(JObject? context)
        {
            lock (Gate)
            {
                if (models == null)
                {
                    var factory = SharedInstance();
                    var findFour = (JObject)Vm.Call(factory, LoadFindFour, context)!;
                    var recognizeDigits = (JObject)Vm.Call(factory, LoadRecognizeDigits, context)!;
                    models = new Models(Encoding.UTF8.GetString((byte[])findFour.Native!), Encoding.UTF8.GetString((byte[])recognizeDigits.Native!));
                }
                return models;
            }
        }

        /// <summary>
        /// The runs of consecutive indexes for which has is true.
        /// </summary>
        private static IEnumerable<(int Start, int End)> Runs(int count, Func<int, bool> has)
        {
            var start = -1;
            for (var i = 0; i <= count; i++)
            {
                if (i < count && has(i))
                {
                    start = start < 0 ? i : start;
                }
                else if (start >= 0)
                {
                    yield return (start, i - 1);
                    start = -1;
                }
            }
        }

        /// <summary>
        /// The text of a line when every glyph in it matches a template, else null. The line's height gives the
        /// scale of its cells; each glyph is sampled at the centre of its cells.
        /// </summary>
        private static string? Read(Models m, bool[,] ink, int top, int bottom, List<(int Start, int End)> glyphs)
        {
            var height = bottom - top + 1;
            if (height % m.Rows != 0)
            {
                return null;
            }
            var scale = height / m.Rows;
            var text = new StringBuilder();
            foreach (var (left, right) in glyphs)
            {
                var best = m.Templates
                    .Where(t => t.Width * scale == right - left + 1)
                    .Select(t => (t.Glyph, Misses: Enumerable.Range(0, m.Rows * t.Width).Count(i => t.Cells[i / t.Width, i % t.Width] != ink[left + i % t.Width * scale + scale / 2, top + i / t.Width * scale + scale / 2])))
                    .Where(t => t.Misses <= m.Mismatch)
                    .OrderBy(t => t.Misses)
                    .FirstOrDefault();
                if (best.Glyph == '\0')
                {
                    return null;
                }
                text.Append(best.Glyph);
            }
            return text.ToString();
        }

        private static bool Luhn(string number)
        {
            var sum = 0;
            for (var i = 0; i < number.Length; i++)
            {
                var digit = number[number.Length - 1 - i] - '0';
                if (i % 2 == 1)
                {
                    digit = digit * 2 > 9 ? digit * 2 - 9 : digit * 2;
                }
                sum += digit;
            }
            return sum % 10 == 0;
        }

        private static JObject NewBox(int left, int top, int right, int bottom)
        {
            var box = Vm.New(Package + "DetectedBox");
            box.Fields["left.I"] = left;
            box.Fields["top.I"] = top;
            box.Fields["right.I"] = right;
            box.Fields["bottom.I"] = bottom;
            return box;
        }

        /// <summary>
        /// DetectedBox.compareTo: boxes order left to right, then top to bottom.
        /// </summary>
        private static int CompareBoxes(JObject self, JObject? other)
        {
            if (other == null)
            {
                throw Vm.Throw("java/lang/NullPointerException", null);
            }
            if (other.Class != self.Class)
            {
                throw Vm.Throw("java/lang/ClassCastException", other.Class.Name.Replace('/', '.'));
            }
            var byLeft = ((int)self.Fields["left.I"]!).CompareTo((int)other.Fields["left.I"]!);
            return byLeft != 0 ? byLeft : ((int)self.Fields["top.I"]!).CompareTo((int)other.Fields["top.I"]!);
        }

        /// <summary>
        /// The loaded models: the ink threshold and glyph rows (find_four), the templates and the number of cells a
        /// glyph may differ from its template (recognize_digits).
        /// </summary>
        private sealed class Models
        {
            public readonly int Ink;
            public readonly int Rows;
            public readonly int Mismatch;
            public readonly List<Template> Templates = new List<Template>();

            public Models(string findFour, string recognizeDigits)
            {
                foreach (var setting in Lines(findFour + "\n" + recognizeDigits).Where(l => l.Contains(' ')).Select(l => l.Split(' ')))
                {
                    var value = int.Parse(setting[1]);
                    switch (setting[0])
                    {
                        case "ink":
                            Ink = value;
                            break;
                        case "rows":
                            Rows = value;
                            break;
                        case "mismatch":
                            Mismatch = value;
                            break;
                    }
                }
                var glyphs = Lines(recognizeDigits).Where(l => !l.Contains(' ')).ToList();
                for (var i = 0; i < glyphs.Count; i += Rows + 1)
                {
                    Templates.Add(new Template(glyphs[i][0], glyphs.Skip(i + 1).Take(Rows).ToList()));
                }
            }

            private static IEnumerable<string> Lines(string text)
            {
                return text.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0 && l[0] != '#');
            }
        }

        /// <summary>
        /// A glyph's template, cut to its inked columns: 'X' is ink, '.' is paper.
        /// </summary>
        private sealed class Template
        {
            public readonly char Glyph;
            public readonly int Width;
            public readonly bool[,] Cells;

            public Template(char glyph, List<string> rows)
            {
                Glyph = glyph;
                var first = rows.Min(r => r.IndexOf('X') < 0 ? int.MaxValue : r.IndexOf('X'));
                var last = rows.Max(r => r.LastIndexOf('X'));
                Width = last - first + 1;
                Cells = new bool[rows.Count, Width];
                for (var r = 0; r < rows.Count; r++)
                {
                    for (var c = 0; c < Width; c++)
                    {
                        Cells[r, c] = rows[r][first + c] == 'X';
                    }
                }
            }
        }
    }
}
