/*
 * Upgrade-offer response: status, message and a data object that starts non-null.
 */
namespace PelreLix.Models
{
    public class New_Upgrade
    {
        public bool status;
        public string message="";
        public New_UpgradeData data = new New_UpgradeData();
    }
}
