/*
 * Turns an address expression into inclusive start and end byte arrays. It handles a CIDR prefix,
 * a single IPv6 address, a dashed IPv4 range, an IPv4 pattern with '*' octets, or a single IPv4
 * address. Parse picks the form by checking for '/', then ':', then '-', then '*'. ToBytes
 * converts the text, and prefix bounds come from MinValue and MaxValue, which share Mask.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Obrotro.GroupPolicy.Utilities
{
    /// <summary>
    /// Generates the minimum and maximum ipv4 address for a range or wildcard expression.
    /// </summary>
    public static class IPRange
    {
        public static void Parse(string range, out byte[] start, out byte[] end)
        {
            Log.Tracer.TraceEntry(range??"");
            if (string.IsNullOrEmpty(range))
            {
                throw new ArgumentException(Properties.Resources.ClientIPErrorEmptyString);
            }

            int i = range.IndexOf('/');
            if (i != -1)
            {
                int mask = int.Parse(range.Substring(i+1), CultureInfo.CurrentCulture);
                start = ToBytes(range.Substring(0, i));
                start = MinValue(start, mask);
                end = MaxValue(start, mask);

                Log.Tracer.TraceExit(string.Format("{0}", i));
                return;
            }

            // Any colon makes the text one IPv6 address, so start and end are the same array.
            if (range.Contains(':'))
            {
                start = ToBytes(range);
                end = start;

                Log.Tracer.TraceExit("IPv6");
                return;
            }

            i = range.IndexOf('-');
            if (i != -1)
            {
                string first = range.Substring(0, i);
                string second = range.Substring(i + 1);
                
                ValidateIPv4(first, false);
                ValidateIPv4(second, false);

                start = ToBytes(first);
                end = ToBytes(second);

                // Compares octets left to right and stops at the first difference, so the range is
                // rejected only when start sorts after end.
                for (int j = 0; j < 4; j++)
                {
                    if (start[j] > end[j])
                    {
                        Log.Tracer.TraceExit(string.Format("{0} > {1}", start[j], end[j]));
                        throw new ArgumentException(Properties.Resources.ClientIPErrorBadRange);
                    }

                    if (start[j] < end[j])
                        break;
                }

                for (int j = 0; j < 3; j++)
                {
                    if (start[j] < end[j])
                    {
                        Log.Tracer.TraceExit(string.Format("{0} < {1}", start[j], end[j]));
                        throw new ArgumentException(Properties.Resources.ClientIPWarning);
                    }
                }

                Log.Tracer.TraceExit(string.Format("{0}", i));
                return;
            }

            ValidateIPv4(range, true);
            if (range.Contains('*'))
            {
                // Digits after the first '*' send the text to the address parser, which rejects
                // the wildcard, so a form like 10.*.0.1 fails.
                if (range.SkipWhile(c => c != '*').Any(char.IsDigit))
                {
                    System.Net.IPAddress.Parse(range);
                }
                start = ToBytes(range.Replace('*', '0'));
                end = ToBytes(range.Replace("*", "255"));
                Log.Tracer.TraceExit("wildcard");
                return;
            }

            // Plain ip address
            start = ToBytes(range);
            end = start;
            Log.Tracer.TraceExit("IPv4");
        }

        private static void ValidateIPv4(string ip, bool allowWildcard)
        {
            // Checks only the shape, four dot-separated groups of one to three digits; values
            // above 255 are left for ToBytes to reject.
            string regex = allowWildcard
                ? @"^([0-9]{1,3}|\*)\.([0-9]{1,3}|\*)\.([0-9]{1,3}|\*)\.([0-9]{1,3}|\*)$"
                : @"^([0-9]{1,3})\.([0-9]{1,3})\.([0-9]{1,3})\.([0-9]{1,3})$";

            if(Regex.IsMatch(ip,regex))
                return;

            Log.Tracer.TraceError(string.Format("{0} {1}", ip, allowWildcard));
            throw new ArgumentException(Properties.Resources.ClientIPErrorInvalid);
        }

        private static byte[] ToBytes(string address)
        {
            Log.Tracer.TraceExit(address??"");
            // Gives 4 bytes for IPv4 and 16 for IPv6, most significant first.
            return System.Net.IPAddress.Parse(address)
                .GetAddressBytes()
                .ToArray();
        }

        private static byte[] MinValue(byte[] address, int mask)
        {
            // With mask%8 zero the shift is 8, which clears the whole middle byte.
            return Mask(address, mask / 8, b => b & (0xff << (8-mask%8)), 0);
        }

        private static byte[] MaxValue(byte[] address, int mask)
        {
            return Mask(address, mask / 8, b => b | (0xff >> (mask%8)), 0xff);
        }

        private static byte[] Mask(byte[] address, int wholeBytes, Func<byte, int> maskMiddle, byte fill)
        {
            var result = new byte[address.Length];
            // Keeps the leading wholeBytes bytes, rewrites the next one with maskMiddle and sets
            // the rest to fill; a mask of 32 on IPv4 returns an unchanged copy.
            Array.Copy(address, result, wholeBytes);
            if (wholeBytes >= result.Length)
                return result;

            result[wholeBytes] = (byte)maskMiddle(address[wholeBytes]);
            for (int i = wholeBytes+1; i < result.Length; i++)
            {
                result[i] = fill;
            }
            return result;
        }
    }
}
