/*
 * Compares two version strings after turning commas into dots, so "1,2,10" against "1.2.9" gives a
 * positive result; a string that Version cannot parse throws.
 */
using System;

namespace ConsoleAdministratorService.Utilities
{
    internal class StringUtility
    {
        public static int CompareVersions(string strA, string strB)
        {
            System.Version csoftTest = new Version(strA.Replace(",", "."));
            System.Version comp = new Version(strB.Replace(",", "."));
            return csoftTest.CompareTo(comp);
        }
    }
}
