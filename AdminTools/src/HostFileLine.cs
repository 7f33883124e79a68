/*
 * Parses one hosts-file line into its number, a leading dotted IPv4-style address, the host text
 * and a trailing remark, keeping the raw text. The two-argument LoadRawLine clears the fields,
 * then treats the line as blank, as a whole-line remark starting with '#', or as an address entry.
 */
using System;
using System.Text.RegularExpressions;

namespace AdminTools
{
    public class HostFileLine
    {
        public int LineNr { get; set; }
        public string IPAddr { get; set; }
        public string DomainName { get; set; }
        public string Remarks { get; set; }
        public string RawLine { get; set; }
        public bool BlankLine { get; set; }
        public bool HaveIP { get; set; }
        /// <summary>
        /// Stores the text only; every parsed field keeps its earlier value.
        /// </summary>
        public void LoadRawLine(string RawLineText)
        {
            RawLine = RawLineText;
        }
        public void LoadRawLine(string RawLineText, int LineNo)
        {
            RawLine = "";
            IPAddr = "";
            // With null input RawLine stays empty, and BlankLine and HaveIP keep their earlier
            // values.
            if (RawLineText == null)
            {
                LineNr = LineNo;
                Remarks = "";
                DomainName = "";
            }
            else
            {
                LineNr = LineNo;
                Remarks = "";
                RawLine = RawLineText;
                DomainName = "";
                string Remainder;

                // if RawLine is Blank
                if (RawLineText.Length == 0)
                {
                    BlankLine = true;
                    HaveIP = false;
                    DomainName = "";
                }
                else
                {
                    // Check to see if RawLine contains a remark
                    if (RawLineText.Substring(0, 1) == "#")
                    {
                        BlankLine = false;
                        HaveIP = false;
                        DomainName = "";
                        Remarks = RawLineText;
                    }
                    else
                    {
                        Regex regex = new Regex(@"^(?:[0-9]{1,3}\.){3}[0-9]{1,3}\b");
                        MatchCollection IPs = regex.Matches(RawLineText);
                        if (IPs.Count > 0 && IPs[0].Value.Length > 0)
                        {
                            IPAddr = IPs[0].Value;
                            // Only the leading address is cut off, so a host name or remark that
                            // contains the same text stays whole.
                            Remainder = RawLineText.Substring(IPAddr.Length).Trim();
                            if (Remainder.IndexOf("#") != -1)
                            {
                                DomainName = Remainder.Substring(0,Remainder.IndexOf("#")).Trim();
                                Remarks = Remainder.Substring(Remainder.IndexOf("#"), Remainder.Length - Remainder.IndexOf("#"));
                            }
                            else
                            {
                                DomainName = Remainder;
                            }
                            HaveIP = true;
                        }
                    }

                }
            }
        }
    }
}
