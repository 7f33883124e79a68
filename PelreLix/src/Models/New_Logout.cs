/*
 * Result of a logout call: a status flag and a message that defaults to empty.
 */
namespace PelreLix.Models
{
    public class New_Logout
    {
        public bool status;
        public string message="";
    }
}
