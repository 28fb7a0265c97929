/*
 * Calls the card-scan binding directly on single frames decoded from sample files through
 * StandIns.Camera. It checks what Predict returns and what it leaves behind on the Ocr object. It
 * also checks the shared model factory against the model files under res/raw.
 */
using Android.App;
using Android.Graphics;
using Com.Galritor.Cardscan.Base;
using Java.Interop;
using Xunit;

namespace NORVELOR.Tests
{
    /// <summary>
    /// The card-scan library through its binding (CardscanBase), on frames of the camera stand-in's sample images.
    /// </summary>
    public class CardscanTests
    {
        private static Bitmap Frame(string sample)
        {
            // Opened with a path, the camera reads that file; NextImage gives its first frame as a
            // Bitmap.
            var camera = StandIns.Camera.Open<ITestingImageReaderInternal>(Path.Combine(AppContext.BaseDirectory, "camera", sample));
            return camera.NextImage();
        }

        [Fact]
        public void PredictReadsTheNumberExpiryAndDigitBoxesOfACard()
        {
            // The JNI local reference count is taken before and compared after, so a Predict or
            // field read that leaks local references fails the test.
            var locals = JniEnvironment.LocalReferenceCount;
            var ocr = new Ocr();
            using var frame = Frame("card.pbm");

            Assert.Equal("4556737586899855", ocr.Predict(frame, Application.Context));
            Assert.Equal("08/27", ocr.Expiry.String);
            Assert.Equal(8, ocr.Expiry.Month);
            Assert.Equal(2027, ocr.Expiry.Year);
            Assert.NotNull(ocr.ExpiryBox);
            var boxes = ocr.DigitBoxes;
            Assert.Equal(16, boxes.Count);
            // The digit boxes are in order: the first compares below the sixteenth.
            Assert.True(((DetectedBox)boxes[0]).CompareTo((DetectedBox)boxes[15]) < 0);
            Assert.Equal(locals, JniEnvironment.LocalReferenceCount);
        }

        [Fact]
        public void PredictGivesNullWhenTheNumberFailsTheLuhnCheck()
        {
            var ocr = new Ocr();

            Assert.Null(ocr.Predict(Frame("card-luhn-fail.pbm"), Application.Context));
            // A rejected number also leaves no digit boxes.
            Assert.Empty(ocr.DigitBoxes);
        }

        [Fact]
        public void SharedModelFactoryLoadsTheModelsFromTheAppResources()
        {
            var factory = ModelFactory.SharedInstance;
            var models = Path.Combine(AppContext.BaseDirectory, "res", "raw");

            // Reading SharedInstance twice gives the same object.
            Assert.Same(factory, ModelFactory.SharedInstance);
            // Each loaded buffer's capacity equals the size of its model file.
            Assert.Equal(new FileInfo(Path.Combine(models, "find_four")).Length, factory.LoadFindFourFile(Application.Context).Capacity());
            Assert.Equal(new FileInfo(Path.Combine(models, "recognize_digits")).Length, factory.LoadRecognizeDigitsFile(Application.Context).Capacity());
            // Resource ID 0 makes the Java side throw, and its exception type appears in the
            // message.
            var missing = Assert.Throws<Java.Lang.Throwable>(() => factory.LoadModelFromResource(Application.Context, 0));
            Assert.Contains("Resources$NotFoundException", missing.Message);
        }
    }
}
