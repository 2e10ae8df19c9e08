using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Xamarin.Forms;

namespace mtesting.Xamarin.Droid
{
    /// <summary>
    /// An image whose UrlSource is downloaded into the app's cache folder (ApplicationData/cache) under
    /// GetFilename, unless it is cached already; AfterLoading follows on the main thread.
    /// </summary>
    public class CachedImage : Image
    {
        readonly bool showImage;
        readonly bool useCache;
        string urlSource;

        /// <param name="showImage">The image shows the file once loaded.</param>
        /// <param name="useCache">A file already in the cache is not loaded again.</param>
        public CachedImage(bool showImage, bool useCache)
        {
            this.showImage = showImage;
            this.useCache = useCache;
        }

        public event EventHandler AfterLoading;

        /// <summary>The file's name in the cache: the URL's hash with its extension.</summary>
        public string GetFilename { get; private set; }

        public string UrlSource
        {
            get => urlSource;
            set
            {
                urlSource = value;
                Load(new Uri(value));
            }
        }

        async void Load(Uri uri)
        {
            GetFilename = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(uri.AbsoluteUri))).ToLowerInvariant() + Path.GetExtension(uri.AbsolutePath);
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "cache", GetFilename);
            try
            {
                if (!useCache || !File.Exists(path))
                {
                    var data = await new WebClient().DownloadDataTaskAsync(uri);
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    // Written aside and moved, so images loading the same file at once don't collide.
                    var part = path + Guid.NewGuid();
                    File.WriteAllBytes(part, data);
                    File.Move(part, path, true);
                }
            }
            catch (Exception)
            {
                return;
            }
            Device.BeginInvokeOnMainThread(() =>
            {
                if (showImage)
                {
                    Source = ImageSource.FromFile(path);
                }
                AfterLoading?.Invoke(this, EventArgs.Empty);
            });
        }
    }
}
