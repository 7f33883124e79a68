/*
 * Holds account holder details as strings with no defaults: names, email, postal address, country,
 * phone number and a unique id.
 */
namespace PelreLix.Models
{
    public class New_UserInfo
    {
        public string FirstName;
        public string LastName;
        public string Email;
        public string Address;

        public string City;
        public string State;

        public string CountryCode;
        public string PhoneNumber;
        public string CountryName;
        public string UniqueId;
    }
}
