/*
 * Models upgrade-offer content, where data splits into protocol, free and server sections, each
 * created eagerly. The free, server and protocol wg entries share a title, text, url and features
 * shape, and features holds a title plus a list of strings.
 */
namespace PelreLix.Models
{
    public class New_UpgradeData
    {
        public New_UpgradeProtocol protocol = new New_UpgradeProtocol();
        public New_UpgradeFree free = new New_UpgradeFree();
        public New_UpgradeServer server = new New_UpgradeServer();
    }
    public class New_UpgradeFree {
        public string title;
        public string text;
        public string url;
        public New_UpgradeFeatures features = new New_UpgradeFeatures();
    }
    public class New_UpgradeServer
    {
        public string title;
        public string text;
        public string url;
        public New_UpgradeFeatures features = new New_UpgradeFeatures();
    }
    public class New_UpgradeFeatures
    {
        public string title;
        /// <summary>
        /// list has no initial value and stays null unless filled.
        /// </summary>
        public string[] list;
    }

    public class New_UpgradeProtocol
    {
        public New_UpgradeWG wg = new New_UpgradeWG();
    }
    public class New_UpgradeWG
    {
        public string title;
        public string text;
        public string url;
        public New_UpgradeFeatures features = new New_UpgradeFeatures();
    }
}
