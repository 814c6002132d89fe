/*
 * The outcome of a profile image upload: the blob URI and file name, or error text.
 */
namespace Inventory.Core.Model.Profile
{
    public class ProfileImageUploadResponse
    {
        public string? BlobUri { get; set; }
        public string? FileName { get; set; }
        public bool IsSuccess { get; set; }
        public string? ErrorMessage { get; set; }
    }
}
