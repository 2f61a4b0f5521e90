using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Galsator.Common.Helpers;
using Galsator.Common.Rest.Service;
using FileObject = Galsator.Common.Rest.Model.FileObject;

namespace Galsator.Common.Utility
{
    /// <summary>
    /// Runs batches of uploads and downloads on a pool thread, one file after another, and reports
    /// back on the SynchronizationContext captured by Initialize: the global pre-transfer handlers
    /// before a batch, then the batch's callback and the global post-transfer handlers after it,
    /// whether or not the files went through.
    /// </summary>
    public class FileTransferManager
    {
        private static FileTransferManager local = null;

        private IOfficeService officeService;
        private SynchronizationContext context;
        private EventHandler preTransfer;
        private EventHandler<FileTransferCompleteEventArgs> postTransfer;

        /// <summary>
        /// The first call creates the manager; later calls keep it and its handlers, and take the
        /// new service and context. Without a context, events are raised on pool threads.
        /// </summary>
        public static void Initialize(IOfficeService officeService, SynchronizationContext context)
        {
            if (local == null) local = new FileTransferManager();
            local.officeService = officeService;
            local.context = context ?? new SynchronizationContext();
        }

        /// <summary>
        /// Null until Initialize has run.
        /// </summary>
        public static FileTransferManager GetInstance()
        {
            return local;
        }

        public void addGlobalPreTransferEventHandler(EventHandler handler)
        {
            preTransfer += handler;
        }

        public void addGlobalPostTransferEventHandler(EventHandler<FileTransferCompleteEventArgs> handler)
        {
            postTransfer += handler;
        }

        public void startBulkFileDownloads(List<FileDownloadInfo> files, EventHandler<FileDownloadEventArgs> callback, object callbackArguments)
        {
            start(files.Select(f => (Func<FileTransferResult>)(() => f.download(officeService))).ToList(), callback, callbackArguments);
        }

        public void startBulkFileUploads(List<IFileUploadInfo> files, EventHandler<FileUploadEventArgs> callback, object callbackArguments)
        {
            start(files.Select(f => (Func<FileTransferResult>)(() => f.upload(officeService))).ToList(), callback, callbackArguments);
        }

        private void start<T>(List<Func<FileTransferResult>> transfers, EventHandler<T> callback, object callbackArguments) where T : FileTransferCompleteEventArgs, new()
        {
            context.Send(s => preTransfer?.Invoke(this, EventArgs.Empty), null);
            ThreadPool.QueueUserWorkItem(s =>
            {
                T args = new T { transferResults = transfers.Select(t => t()).ToList(), callbackArguments = callbackArguments };
                context.Post(a =>
                {
                    try
                    {
                        callback?.Invoke(this, args);
                    }
                    finally
                    {
                        postTransfer?.Invoke(this, args);
                    }
                }, null);
            });
        }

        /// <summary>
        /// Runs one transfer; a failure is logged and kept as the result's message.
        /// </summary>
        private static FileTransferResult attempt(string fileName, Action transfer)
        {
            try
            {
                transfer();
                return new FileTransferResult { fileName = fileName, success = true };
            }
            catch (Exception e)
            {
                Global.HandleError(e);
                return new FileTransferResult { fileName = fileName, success = false, message = e.Message };
            }
        }

        public class FileTransferResult
        {
            public string fileName { get; set; }
            public bool success { get; set; }
            public string message { get; set; }
        }

        public class FileTransferCompleteEventArgs : EventArgs
        {
            public List<FileTransferResult> transferResults { get; set; }
            public object callbackArguments { get; set; }
        }

        public class FileDownloadEventArgs : FileTransferCompleteEventArgs { }

        public class FileUploadEventArgs : FileTransferCompleteEventArgs { }

        /// <summary>
        /// A document to fetch with its content and write into directory, which ends with a
        /// separator.
        /// </summary>
        public class FileDownloadInfo
        {
            private FileObject file;
            private string directory;

            public FileDownloadInfo(FileObject file, string directory)
            {
                this.file = file;
                this.directory = directory;
            }

            internal FileTransferResult download(IOfficeService officeService)
            {
                return attempt(file.Name, () =>
                {
                    FileObject stored = officeService.GetFile(file.Id, true);
                    if (stored?.Content?.Content == null) throw new IOException(file.Name + " could not be fetched from the server.");
                    File.WriteAllBytes(directory + file.Name, stored.Content.Content);
                });
            }
        }

        public interface IFileUploadInfo
        {
            FileTransferResult upload(IOfficeService officeService);
        }

        /// <summary>
        /// A new document whose Content is filled, with the stream of its local file, which is
        /// closed once the upload is done.
        /// </summary>
        public class CreateFileUploadInfo : IFileUploadInfo
        {
            private FileObject file;
            private FileStream stream;

            public CreateFileUploadInfo(FileObject file, FileStream stream)
            {
                this.file = file;
                this.stream = stream;
            }

            /// <summary>
            /// CreateFile reports failures only by an empty id.
            /// </summary>
            public FileTransferResult upload(IOfficeService officeService)
            {
                string name = file.Name;
                return attempt(name, () =>
                {
                    using (stream)
                    {
                        if (string.IsNullOrEmpty(officeService.CreateFile(file))) throw new IOException(name + " was not accepted by the server.");
                    }
                });
            }
        }
    }
}
