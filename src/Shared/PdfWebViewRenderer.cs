/*
 * Shows a remote PDF inside a Forms web view on Android. When an element attaches, its Uri is
 * downloaded asynchronously into a PDF folder under the personal folder, which is emptied first.
 * On completion the bytes are written to a file, and the web view loads the local viewer page on
 * the main thread. A failed download or write shows an error message box.
 */
using System;
using System.IO;
using System.Net;
using Android.Content;
using Android.Webkit;
using ZenteRo.views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using static ZenteRo.App;
[assembly: ExportRenderer(typeof(ZenteRo.Shared.PdfWebViewRender), typeof(ZenteRo.Shared.PdfWebViewRenderer))]

namespace ZenteRo.Shared
{
	internal class PdfWebViewRenderer : WebViewRenderer, IValueCallback
	{
		private string _pdfPath;
		private string _pdfFilePath;
		private string _pdfURL;
		/// <summary>
		/// Base folder for downloads; every file in it is deleted before each new download.
		/// </summary>
		private string _documentsPath = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "/PDF";
		
		private string _pdfFileName = "thePDFDocument.pdf";

		/// <summary>
		/// One client per renderer, hooked to OnPDFDownloadCompleted once in the constructor, so
		/// every download this instance starts reports to that handler.
		/// </summary>
		private WebClient _webClient = new WebClient();
		public PdfWebViewRenderer(Context context) : base(context)
		{
			_webClient.DownloadDataCompleted += OnPDFDownloadCompleted;
		}

		protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
		{
			base.OnElementChanged(e);
			if (e.NewElement != null)
			{
				_pdfURL = (Element as PdfWebViewRender).Uri;
				DownloadPDFDocument();
				Control.Settings.AllowFileAccessFromFileURLs = true;

			}
		}

		private void DownloadPDFDocument()
		{
			_pdfPath = _documentsPath;
			// Appending DateTime.Now.Ticks gives each download a distinct name: the fixed name
			// followed by the tick count.
			_pdfFileName = "thePDFDocument.pdf" + System.DateTime.Now.Ticks;
			_pdfFilePath = Path.Combine(_pdfPath, _pdfFileName);
			if (!Directory.Exists(_pdfPath))
			{
				Directory.CreateDirectory(_pdfPath);
			}
			else
			{
				foreach (string file in Directory.GetFiles(_pdfPath))
				{
					File.Delete(file);
				}
			}
			// Returns at once; the bytes arrive later in OnPDFDownloadCompleted.
			_webClient.DownloadDataAsync(new Uri(_pdfURL));
		}

		private void OnPDFDownloadCompleted(object sender, DownloadDataCompletedEventArgs e)
		{
			try
			{
				// Reading Result rethrows the download's error if it failed or was cancelled,
				// which sends control to the outer catch and the error dialog.
				File.WriteAllBytes(_pdfFilePath, e.Result);
				if (File.Exists(_pdfFilePath))
				{
					// The web view must be touched on the UI thread, so the load is posted there.
					Device.BeginInvokeOnMainThread(() => {
						try{
							// Opens the file in the bundled pdf.js viewer;
							// AllowFileAccessFromFileURLs lets that page read the local file.
							Control.LoadUrl(string.Format("file:///android_asset/pdfjs/web/viewer.html?file={0}", _pdfFilePath));
						}catch(Exception){
							
					  }
					});
				}
			}
			catch (Exception)
			{
				GetMessageBoxDialog(AppResourceTexts.dlgTitleError, AppResourceTexts.dlgErrCouldNotLoadData, MessageBoxButtons.Ok, null);
			}
		}

		/// <summary>
		/// Required by IValueCallback; the received value is not used.
		/// </summary>
		public void OnReceiveValue(Java.Lang.Object value)
		{
		}
	}
}
