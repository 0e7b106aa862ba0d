/*
 * Describes one uploaded document: its ID, name, size, upload time and uploader, transaction type,
 * an optional linked transaction ID, and the file content itself.
 */
using System;

namespace Q6AndroidXamarinClient.Models
{
    public class UploadedDocuments
    {
        public Guid UploadedDocumentsID { get; set; }
        public string FileName { get; set; }
        public decimal FileSize { get; set; }
        public DateTime UploadedDate { get; set; }
        public string UploadedBy { get; set; }
        public string TransactionType { get; set; }
        public bool HasLinkedTransaction { get; set; }
        /// <summary>
        /// Nullable, so a document with no linked transaction can hold null.
        /// </summary>
        public Guid? LinkedTransactionID { get; set; }
        public byte[] File { get; set; }
    }
}
