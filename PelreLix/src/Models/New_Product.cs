/*
 * Holds subscription product details: name, product and service ids, billing cycle, registration
 * date, status, suspension date, pro flag and identifier, with string fields defaulting to empty.
 */
using System;

namespace PelreLix.Models
{
    [Serializable]
    public class New_Product
    {
        public string ProductName = "";
        public int ProductId;
        public int ServiceId;
        public string BillingCycle = "";
        public string regDate = "";
        public string Status = "";
        public string SuspendUntil = "";
        public bool is_pro;
        public string Identifier="";
    }
}
