/*
 * Holds basic user details: first and last name, email, city and state.
 */
namespace PelreLix
{
    public class UserInfo
    {
        public string firstname;
        public string lastname;
        public string email;
        public string city;
        
        public string state;
    }
}
