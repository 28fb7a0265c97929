/*
 * Points a web view at a tariff PDF whose address comes from the server setting's Rebase call. The
 * constructor starts the load. On Android the PDF is downloaded, saved to local disk and shown
 * through a viewer page in the app's Android assets. Other platforms get the remote address as the
 * web view source directly. A download or save failure ends with the loading indicator cleared and
 * an error alert instead of a source.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using DryIoc;
using NORVELOR.Helpers;
using NLog;
using Xamarin.Forms;

namespace NORVELOR.ViewModels
{
    public class TariffPageViewModel : LoadingViewModel
    {
        private static Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Computed once per instance, when the view model is created.
        /// </summary>
        private readonly string PDFUrlString = NORVELOR.BusinessLogic.SettingsAccess.ServerSetting.Rebase("https://forms.insurer.example/forms/form312.PDF");

        private WeakReference alertPresenter;
        private string webViewSource;

        public IAlertPresenter AlertPresenter
        {
            get { return (IAlertPresenter)alertPresenter.Target; }
            set { alertPresenter = new WeakReference(value); }
        }

        public string WebViewSource
        {
            get => webViewSource;
            set => SetProperty(ref webViewSource, value);
        }

        public TariffPageViewModel(IContainer diContainer)
        {
            IsContentVisible = true;
            IsLoadingIndicatorVisible = false;
            IsRetryButtonVisible = false;

            // Started without being awaited; a failed download is handled inside.
            LoadContentAsync();
        }

        private async Task LoadContentAsync()
        {
            // Stays empty unless the Android download and save both return a path, and only the
            // Android branch reads it.
            string saveFilePath = "";

            IsLoadingIndicatorVisible = true;
            if (Device.RuntimePlatform == Device.Android)
            {
                const string fileName = "TariffCached";

                try
                {
                    // The stream is saved before the using block ends, so the client is still
                    // alive while the response body is read.
                    using (var httpClient = new HttpClient())
                    {
                        // Task.Run with an async delegate awaits the inner download, so stream is
                        // the response stream itself, not a task.
                        var stream = await Task.Run(() => httpClient.GetStreamAsync(PDFUrlString));

                        saveFilePath = await Task.Run(() => LocalFileProvider.SaveFileToDisk(stream, $"{fileName}.pdf"));
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e, "Unable to download the tariff");
                }

                // A failed download leaves the save path empty, as a failed save does: the spinner
                // is cleared and the error shown instead of a source.
                if (string.IsNullOrWhiteSpace(saveFilePath))
                {
                    IsLoadingIndicatorVisible = false;
                    await AlertPresenter.ShowAlert(new AlertParameters("Error", "Unable to load the tariff, please try again later", "OK"));
                    return;
                }

                // The saved path is URL-encoded so it fits in the viewer's file query value. For
                // example, "/a/b.pdf" becomes "%2Fa%2Fb.pdf".
                WebViewSource = $"file:///android_asset/pdfjs/web/viewer.html?file=file://{WebUtility.UrlEncode(saveFilePath)}";
            }
            else
            {
                WebViewSource = PDFUrlString;
            }
            IsLoadingIndicatorVisible = false;
        }
    }
}
