// Stand-in of the phone's camera: it hands frames (android.graphics.Bitmap) read from a plain image file, ASCII
// PBM (P1) or PGM (P2), one frame per image in the file, then none. The setting NORVELOR_CAMERA names the file;
// unset, it is the sample card camera/card.pbm beside this assembly (camera/card-luhn-fail.pbm shows a number
// that fails the Luhn check). Its frame reader is a Java object implementing the card-scan library's
// TestingImageReaderInternal, which the binding reads through ITestingImageReaderInternal.
using System;
using System.Collections.Generic;
using System.IO;
using Android.Runtime;

namespace StandIns
{
    /// <summary>
    /// The camera.
    /// </summary>
    public static class Camera
    {
        public const string Setting = "NORVELOR_CAMERA";
        private const string ReaderClass = "standin/camera/ImageFileReader";

        internal static void Define()
        {
            Vm.Define(ReaderClass, interfaces: "com/galritor/cardscan/base/TestingImageReaderInternal")
                .Method("nextImage.()Landroid/graphics/Bitmap;", (self, a) =>
                {
                    var frames = (Queue<JObject>)self!.Native!;
                    lock (frames)
                    {
                        return frames.Count == 0 ? null : frames.Dequeue();
                    }
                });
        }

        /// <summary>
        /// Opens the camera on the file at path (default: the setting, else the sample card) and gives its frame
        /// reader as T, the binding's ITestingImageReaderInternal.
        /// </summary>
        public static T? Open<T>(string? path = null) where T : class, IJavaObject
        {
            path = path ?? Environment.GetEnvironmentVariable(Setting);
            if (string.IsNullOrEmpty(path))
            {
                path = Path.Combine(AppContext.BaseDirectory, "camera", "card.pbm");
            }
            var reader = Vm.Allocate(Vm.FindClass(ReaderClass));
            reader.Native = new Queue<JObject>(ReadFrames(File.ReadAllText(path)));
            return Java.Lang.Object.GetObject<T>(Vm.NewLocal(reader), JniHandleOwnership.TransferLocalRef);
        }

        /// <summary>
        /// The images of a plain PBM/PGM file: black bits of P1 and grey levels of P2 become ARGB pixels.
        /// </summary>
        private static List<JObject> ReadFrames(string text)
        {
            var frames = new List<JObject>();
            var pos = 0;

            void SkipSpace()
            {
                while (pos < text.Length && (char.IsWhiteSpace(text[pos]) || text[pos] == '#'))
                {
                    if (text[pos] == '#')
                    {
                        pos = text.IndexOf('\n', pos) < 0 ? text.Length : text.IndexOf('\n', pos);
                    }
                    else
                    {
                        pos++;
                    }
                }
            }

            string Token(int length = int.MaxValue)
            {
                SkipSpace();
                var start = pos;
                while (pos < text.Length && pos - start < length && !char.IsWhiteSpace(text[pos]))
                {
                    pos++;
                }
                return pos > start ? text.Substring(start, pos - start) : throw new InvalidDataException("The image ends early.");
            }

            for (SkipSpace(); pos < text.Length; SkipSpace())
            {
                var magic = Token();
                if (magic != "P1" && magic != "P2")
                {
                    throw new InvalidDataException(magic + ": not a plain PBM (P1) or PGM (P2) image.");
                }
                var frame = new Pixels { Width = int.Parse(Token()), Height = int.Parse(Token()) };
                var max = magic == "P1" ? 1 : int.Parse(Token());
                frame.Argb = new int[frame.Width * frame.Height];
                for (var i = 0; i < frame.Argb.Length; i++)
                {
                    // P1 bits may be written without spaces between them; 1 is black.
                    var level = magic == "P1" ? (Token(1) == "1" ? 0 : 255) : int.Parse(Token()) * 255 / max;
                    frame.Argb[i] = unchecked((int)0xFF000000) | level << 16 | level << 8 | level;
                }
                frames.Add(Vm.NewBitmap(frame));
            }
            return frames;
        }
    }
}
