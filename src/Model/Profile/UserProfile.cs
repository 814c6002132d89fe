/*
 * A user account profile with name, contact details and their confirmation flags. ErrorMessage
 * travels in the same object, so one result can carry either profile data or a failure reason.
 */
namespace Inventory.Core.Model.Profile
{
    public class UserProfile
    {
        public string? ID { get; set; }
        public string? UserName { get; set; }
        public string? Email { get; set; }
        public string? FirstName { get; set; }
        public string? LastName { get; set; }
        public string? PhoneNumber { get; set; }
        public bool EmailConfirmed { get; set; }
        public bool PhoneNumberConfirmed { get; set; }
        public string? ErrorMessage { get; set; }
    }
}
