/*
 * The game show profile as it is deserialized in GameShowRegisterUpdateViewModel, which reads only
 * GameShowProfileID from it.
 */
namespace ME.APP.Model
{
    /// <summary>A game show registration. Gender is true for Male.</summary>
    public class GameUserProfile
    {
        /// <summary>
        /// Once this id is known, the view model passes it to later submits, which then go as
        /// updates.
        /// </summary>
        public int GameShowProfileID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
        public bool Gender { get; set; }
        public string Grade { get; set; }
        public string AddressLineOne { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        public string Pincode { get; set; }
    }
}
