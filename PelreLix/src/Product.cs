/*
 * Holds product details with lower-case field names and no defaults, so unset strings stay null.
 */
using System;

namespace PelreLix
{
    [Serializable]
    public class Product
    {
        public string productName;
        public int productId;
        public int serviceId;
        public string billingCycle;
        public string regDate;
        public string status;
        public string suspenduntil;
    }
}
