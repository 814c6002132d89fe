/*
 * Request body for submitting final counts for one location within a counting session. The C#
 * required modifier forces the four key members to be set at construction, and they are also
 * marked for validation. SubmittedBy, Source and Platform may be left unset.
 */
using Inventory.Core.Model;
using System;
using System.ComponentModel.DataAnnotations;

namespace Inventory.Core.Contracts
{
    public class SubmitFinalCountsRequest
    {
        [Required]
        public required string LocationFriendlyID { get; set; }

        [Required]
        public required Guid CountingSessionID { get; set; }

        [Required]
        public required CountItemModel[] Items { get; set; }

        [Required]
        public required DateTime DateOfSubmission { get; set; }

        public string SubmittedBy { get; set; }

        public string Source { get; set; }

        // Mobile, Web...
        public string Platform { get; set; }
    }
}
