/*
 * Serves Explorer thumbnails as a COM thumbnail provider. The shell first calls Initialize with
 * the item, which stores its file-system path. It then calls GetThumbnail, which asks
 * ThumbnailProviderConnector for an image stream for that path, decodes it into a GDI bitmap and
 * reports the bitmap's alpha type. A semaphore sized to the processor count caps how many
 * GetThumbnail calls on one instance run at once.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using NLog.Fluent;
using Welletec.Cloud.CloudSyncEngine;
using Splat;

namespace Welletec.Cloud.UI.Models
{    /// <summary>
     /// An implementation of IThumbnailProvider
     /// </summary>
    [ComVisible(true)]
    [ProgId("PelneVio.ThumbnailProvider")]
    [Guid("05CF065E-E135-4B2B-9D4D-CFB3FBAC73A4")]
    public class ThumbnailProvider : CseShell32.IInitializeWithItem, IThumbnailProvider, IEnableLogger
    {
        private readonly SemaphoreSlim _semaphore;

        protected string FilePath { get; private set; }

        protected ThumbnailProviderConnector _providerHandler { get; }
        public ThumbnailProvider()
        {
            _providerHandler = ThumbnailProviderConnector.Instance;
            int processorCount = Environment.ProcessorCount;
            // Initial and maximum count are both the processor count; on an eight-core machine,
            // for example, a ninth concurrent call blocks in Wait.
            _semaphore = new SemaphoreSlim(processorCount, processorCount);
        }

        public CloudSyncEngine.HRESULT Initialize(CseShell32.IShellItem item, CseApi.STGM mode)
        {
            try
            {
#pragma warning disable CA1806
                CseShell32.IShellItem2 item2 = (CseShell32.IShellItem2)item;
#pragma warning restore CA1806
                FilePath = item2.GetDisplayName(CseShell32.SIGDN.SIGDN_FILESYSPATH);
            }
            catch (Exception ex)
            {
                Log.Error().Message("Exception in Initialize method while fetching path of the item. " + ex.Message).Write();
                // A failed cast or name lookup hands that exception's HResult back to the shell
                // instead of throwing across the COM boundary.
                return (CloudSyncEngine.HRESULT)ex.HResult;
            }
            return (CloudSyncEngine.HRESULT)0;

        }

        public CloudSyncEngine.HRESULT GetThumbnail(uint cx, out IntPtr phbmp, out CseShell32.WTS_ALPHATYPE pdwAlpha)
        {
            phbmp = IntPtr.Zero;
            pdwAlpha = CseShell32.WTS_ALPHATYPE.WTSAT_UNKNOWN;
            _semaphore.Wait();
            try
            {
                Stream streamResult = null;
                try
                {
                    // Result blocks until the async download finishes on a thread-pool task; an
                    // exception inside that task arrives wrapped in an AggregateException, and its
                    // HResult is what gets returned.
                    streamResult = Task.Run(async () => await _providerHandler.GetThumbnailsAsync(cx, FilePath)).Result;
                    // A null stream leaves phbmp at zero and still returns 0.
                    if (streamResult != null)
                    {
                        using (Bitmap bitmap = new Bitmap(streamResult))
                        {
                            if (bitmap == null)
                            {
                                return (CloudSyncEngine.HRESULT)unchecked((int)0x80004005);
                            }

                            // GetHbitmap creates a separate GDI bitmap that outlives the disposed
                            // Bitmap, and that handle is passed to the caller.
                            phbmp = bitmap.GetHbitmap();
                            pdwAlpha = GetAlphaType(bitmap);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error().Message("Exception in getting thumbnail " + ex.Message).Write();
                    return (CloudSyncEngine.HRESULT)ex.HResult;
                }
                finally
                {
                    streamResult?.Dispose();
                }
            }
            finally
            {
                _semaphore.Release();
            }
            return (CloudSyncEngine.HRESULT)0;
        }

        /// <summary>
        /// Formats with an alpha channel, and canonical formats, report ARGB; DontCare reports
        /// unknown; every other format reports RGB.
        /// </summary>
        private CseShell32.WTS_ALPHATYPE GetAlphaType(Bitmap image)
        {
            PixelFormat pixelFormat = image.PixelFormat;
            if (Image.IsAlphaPixelFormat(pixelFormat) || Image.IsCanonicalPixelFormat(pixelFormat))
            {
                return CseShell32.WTS_ALPHATYPE.WTSAT_ARGB;
            }

            if (pixelFormat == PixelFormat.DontCare)
            {
                return CseShell32.WTS_ALPHATYPE.WTSAT_UNKNOWN;
            }

            return CseShell32.WTS_ALPHATYPE.WTSAT_RGB;
        }
    }

}
