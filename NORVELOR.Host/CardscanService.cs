using System.Globalization;
using System.Threading.Tasks;
using Com.Galritor.Cardscan.Base;
using NLog;
using NORVELOR.Services;
using Xamarin.Forms;

namespace NORVELOR.Host
{
    /// <summary>
    /// The head's card scanner: reads the camera's frames with the card-scan library (CardscanBase) until one gives a
    /// card number, and tells the delegate on the main thread.
    /// </summary>
    public class CardscanService : ICardscanService
    {
        private static Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The scan runs off the main thread; the delegate gets the card, or UserDidCancel when no frame gives a
        /// number.
        /// </summary>
        public async void ShowCardscanPicker(ICardscanServiceDelegate cardscanDelegate)
        {
            var creditCard = await Task.Run(() => ScanCard());

            Device.BeginInvokeOnMainThread(() =>
            {
                if (creditCard != null)
                {
                    cardscanDelegate.UserDidScanCard(creditCard);
                }
                else
                {
                    cardscanDelegate.UserDidCancel();
                }
            });
        }

        /// <summary>
        /// The card read from the first camera frame that gives a number; null when none does.
        /// </summary>
        private static CardscanCreditCard ScanCard()
        {
            var camera = StandIns.Camera.Open<ITestingImageReaderInternal>();
            var ocr = new Ocr();
            var context = Android.App.Application.Context;
            try
            {
                for (var frame = camera.NextImage(); frame != null; frame = camera.NextImage())
                {
                    using (frame)
                    {
                        var number = ocr.Predict(frame, context);
                        if (number != null)
                        {
                            var expiry = ocr.Expiry;
                            Log.Info($"Card scanned, expiry: {expiry?.String}");
                            return new CardscanCreditCard
                            {
                                Number = number,
                                ExpiryMonth = expiry?.Month.ToString(CultureInfo.InvariantCulture),
                                ExpiryYear = expiry?.Year.ToString(CultureInfo.InvariantCulture),
                            };
                        }
                    }
                }
            }
            finally
            {
                camera.Dispose();
            }

            Log.Info("No card number in the camera's frames");
            return null;
        }
    }
}
