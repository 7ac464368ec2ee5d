/*
 * Streams downloaded file content into the cloud filter for a hydration request and logs progress
 * as metrics events. InitializeResources must run first: it copies the shared callback info from
 * CloudSyncCallbackCenter into a field. ProcessData then uses that field for the target path and
 * for every transfer it confirms. ProcessData reads the HTTP body in GetChunkSize blocks and hands
 * each block to PlaceHolderExtended.ConfirmTransferOperation at the current offset. On any
 * exception it logs the error and tells the filter the transfer failed from the offset reached.
 * Because the callback info lives in an instance field, each ProcessData call works on whatever
 * callback InitializeResources last copied.
 */
using Newtonsoft.Json;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.CloudSyncEngine;
using Welletec.CrossCutting;
using System;
using System.IO;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using static Welletec.Cloud.Abstractions.MetricsEventManagerMixins;
using static Welletec.Cloud.CloudSyncEngine.CseApi;
using static Welletec.Cloud.CloudSyncEngine.CseApi.WIN32_FIND_DATA;

namespace Welletec.Cloud.UI.Models
{
    public class HydrationProgressService : IEnableMetricsEventManager, IHydrationProgressService
    {
        private CF_CALLBACK_INFO cF_CALLBACK_INFO;
        private CF_OPERATION_INFO opInfo;
        /// <summary>
        /// StructSize is set from the marshalled size of the finished struct, and the request key
        /// is left at its default.
        /// </summary>
        private CF_OPERATION_INFO CreateOperationInfo(CF_CALLBACK_INFO info)
        {
            var opInfo = new CF_OPERATION_INFO()
            {
                Type = CF_OPERATION_TYPE.CF_OPERATION_TYPE_TRANSFER_DATA,
                ConnectionKey = info.ConnectionKey,
                TransferKey = info.TransferKey,
                RequestKey = new CF_REQUEST_KEY()
            };

            opInfo.StructSize = (uint)Marshal.SizeOf(opInfo);

            return opInfo;
        }
        /// <summary>
        /// Reports a failed data transfer to the filter through CfExecute, with status
        /// STATUS_UNSUCCESSFUL at hydOffset.
        /// </summary>
        private void SendErrorMessageToCSE(CF_CALLBACK_INFO callBackInfo, long hydOffset)
        {
            var opInfo = PlaceHolderExtended.CreateOperationInfo(callBackInfo, CF_OPERATION_TYPE.CF_OPERATION_TYPE_TRANSFER_DATA);
            var opParams = PlaceHolderExtended.CreateErrorTransferParameters(hydOffset, CloudError.STATUS_UNSUCCESSFUL);
            CfExecute(opInfo, ref opParams);
        }
        private void LogFailedMessage(string clientPath, string message, CancellationToken cancellationToken)
        {
            // Cancelled operations are not logged as hydration errors.
            if (cancellationToken.IsCancellationRequested)
                return;            
            this.GetStartEventInfo(clientPath).Error(MetricsEventOperationResult.FileHydrationError,(MetricsEventProperties.RESULT_MSG, "Error while hydration."),
                (MetricsEventProperties.ERROR_MSG, $"Error while hydration in the method: DoBufferedFileHydration {message}"),
                (MetricsEventProperties.FILE, $"{clientPath}"),
                (MetricsEventProperties.CULPRIT, $"{MetricsEventOperationResult.FileHydrationError.Name}"));
            return;
        }
        public void InitializeResources()
        {
            cF_CALLBACK_INFO = CloudSyncCallbackCenter.f_CALLBACK_INFO;
            opInfo = CreateOperationInfo(cF_CALLBACK_INFO);
        }
        public async Task<long> ProcessData(HttpContent httpContent, long rangeStart, long endRange, CancellationToken ct)
        {
            string clientPath = "";
            long fileBlobLength = 0;
            long _firstRangeStart = 0;
            int readLength;
            int lastReadLength = 0;
            byte[] transferData;            
            Stream contentStream = null;            
            try
            {
                // The full client path is the volume DOS name followed by the callback's
                // normalized path, resolved by GetFullPath.
                clientPath = System.IO.Path.GetFullPath(cF_CALLBACK_INFO.VolumeDosName.ToString() + cF_CALLBACK_INFO.NormalizedPath.ToString());

                contentStream = await httpContent.ReadAsStreamAsync(ct).ConfigureAwait(false);
                transferData = new byte[DataInfo.GetChunkSize()];

                while (true)
                {
                    readLength = await contentStream.ReadAsync(transferData, 0, transferData.Length, ct).ConfigureAwait(false);
                    if (readLength > 0)
                    {
                        // Each non-empty block is confirmed at the current rangeStart with the
                        // number of bytes actually read, so a short read sends only those bytes.
                        PlaceHolderExtended.ConfirmTransferOperation(cF_CALLBACK_INFO, rangeStart, readLength, transferData);
                    }
                    // fileBlobLength stays 0 until it is set, so this block normally runs once, on
                    // the first non-empty read. If Seek throws, it stays 0 and the block runs
                    // again on the next non-empty read.
                    if (fileBlobLength == 0 && readLength > 0)
                    {                        
                        try
                        {
                            // Leaves the stream where the read ended; a stream that cannot seek
                            // is reported below.
                            contentStream.Seek(0, SeekOrigin.Current);
                            // _firstRangeStart is 0, so this is endRange minus the offset of the
                            // first block: rangeStart 4096 and endRange 10000 give 5904.
                            fileBlobLength = (_firstRangeStart + endRange) - rangeStart;
                                                                                    
                            
                        }
                        catch (Exception seekException) when (seekException is NotSupportedException || seekException is IOException)
                        {                            
                            this.GetStartEventInfo(clientPath).Error(MetricsEventOperationResult.FileHydrationError,
                                (MetricsEventProperties.RESULT_MSG, "Error while seeking the stream position."),
                                (MetricsEventProperties.ERROR_MSG, $"Exception caught is: {seekException.Message}"),
                                (MetricsEventProperties.FILE, $"{clientPath}"),
                                (MetricsEventProperties.CULPRIT, $"{MetricsEventOperationResult.FileHydrationError.Name}"));
                        }
                        var progressMessage = new ProgressMessage();
                        progressMessage.ActiveFilePath = clientPath;
                        // Transferred is the start offset plus the bytes of this read: 4096 + 2000
                        // gives 6096.
                        progressMessage.Transferred = rangeStart - _firstRangeStart + readLength;
                        progressMessage.Total = fileBlobLength;
                        

                        this.GetStartEventInfo(clientPath).Information(MetricsEventOperationResult.Success, MetricsEventProperties.FILE,
                            $"{clientPath}", MetricsEventProperties.TRANSFERRED,
                            progressMessage.Transferred, MetricsEventProperties.TOTAL,
                            progressMessage.Total, MetricsEventProperties.CULPRIT,
                            $"{MetricsEventOperationResult.Success.Name}");

                    }
                    rangeStart += readLength;
                    // Only an empty read marks the end of the stream; partial reads keep the loop going.
                    if (readLength == 0)
                    {
                        // The method returns the size of the last non-empty read, not the total.
                        // Reads of 2097152, 512000 and 0 bytes return 512000, and an empty stream
                        // returns 0.
                        readLength = lastReadLength;
                        break;
                    }
                    lastReadLength = readLength;
                }

                return readLength;
            }
            catch (Exception ex)
            {
                this.GetStartEventInfo(clientPath).Error(MetricsEventOperationResult.FileHydrationError, 
                    (MetricsEventProperties.RESULT_MSG, "Error while hydration."),
                    (MetricsEventProperties.ERROR_MSG, $"Exception caught is: {ex.Message}"),
                    (MetricsEventProperties.FILE, $"{clientPath}"),
                    (MetricsEventProperties.CULPRIT, $"{MetricsEventOperationResult.FileHydrationError.Name}"));
                // Any exception, cancellation included, is logged and reported to the filter at
                // the offset reached, and the method then returns 0.
                SendErrorMessageToCSE(cF_CALLBACK_INFO, rangeStart);
            }
            finally {                            
                if (contentStream != null)
                {
                    // The stream is closed and disposed whether the loop ended normally or by an
                    // exception.
                    contentStream.Close();
                    await contentStream.DisposeAsync();
                }
            }            
            return 0;
        }
    }
}
