/*
 * A flat user profile data transfer object in which every field, including the image, is an
 * optional string.
 */
namespace Inventory.Core.Model.Profile
{
    public class ProfileDto
    {
        public string? ID { get; set; }
        public string? Name { get; set; }
        public string? Phone { get; set; }
        public string? Email { get; set; }
        public string? Image { get; set; }
    }
}
