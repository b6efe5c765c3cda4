/*
 * Static helpers for enum text, quoting and blocking waits. Enum values map to text through their
 * DescriptionAttribute, with the member name as the fallback. GetEnumValueFromDescription reverses
 * that mapping by scanning every value of the type. Sleep blocks the calling thread until a
 * one-shot timer, firing on a thread-pool thread, signals a ManualResetEvent.
 */
using System;
using System.Threading;
using System.ComponentModel; // For Description Attributes

namespace Cyvavex.CAS.Common.Utilities
{
    public static class General
    {
        #region Delegates
        /// <summary>
        /// Delegate for doing key validation tests
        /// </summary>
        public delegate Boolean CharacterValidator(Char key);
        #endregion

        #region Public Methods
        /// <summary>
        /// Helpful function to retrieve the description of an Enum, if present, else the standard "ToString()"
        /// </summary>
        /// <param name="value">The value to retrieve and Enum</param>
        /// <returns>The Description (or ToString option) of the Enum</returns>
        public static string GetDescription(Enum value)
        {
            // Get member
            System.Reflection.FieldInfo fi = value.GetType().GetField(value.ToString());

            // fi is null when ToString does not name a single field, such as an undefined numeric
            // value or a combined flags value like "A, B"; the name text is then returned.
            if (fi != null)
            {
                // Get description attributes
                DescriptionAttribute[] attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);

                // Return the description if present
                if (attributes.Length > 0)
                {
                    return attributes[0].Description;
                }
            }

            // Otherwise return the standard ToString
            return value.ToString();
        }

        /// <summary>
        /// Converts an Enum string to the same Enum value
        /// </summary>
        /// <typeparam name="T">The Enum type to convert to</typeparam>
        /// <param name="name">The name of the Enum to convert</param>
        /// <returns></returns>
        /// From http://msdn.microsoft.com/msdnmag/issues/06/05/NETMatters/
        public static T StringToEnum<T>(string name)
        {
            // Name matching is case-sensitive; an unknown name throws ArgumentException, and T
            // must be an enum type.
            return (T)Enum.Parse(typeof(T), name);
        }

        /// <summary>
        /// Gets the enum value from a given description
        /// </summary>
        /// <param name="MyType">The enum type</param>
        /// <param name="Description">The description</param>
        /// <returns>The enum value</returns>
        public static Enum GetEnumValueFromDescription(Type MyType, string Description)
        {
            // Matching ignores case through ToLower, and the first value in GetValues order wins
            // when descriptions repeat. A null Description throws NullReferenceException, and no
            // match returns null.
            foreach (Enum e in Enum.GetValues(MyType)) // for each enum in type
            {
                // Found enum with matching description
                if (GetDescription(e).ToLower() == Description.ToLower())
                {
                    return e;
                }
            }
            return null; // Not found so null
        }

        /// <summary>
        /// Make sure text field has quotes around it
        /// </summary>
        /// <param name="text">Text to surround with quotes</param>
        /// <returns>String with quotes</returns>
        public static string SurroundWithQuotes(this string text)
        {
            string returnText = text;
            // Each end is checked on its own, so "\"abc" gains only a closing quote. A lone quote
            // counts as both ends and comes back unchanged.
            if (returnText.StartsWith("\"") == false)
            {
                returnText = "\"" + returnText;
            }
            if (returnText.EndsWith("\"") == false)
            {
                returnText += "\"";
            }
            return returnText;
        }

        /// <summary>
        /// The standard .NET Thread.Sleep(time) does not block the UI - this method does
        /// </summary>
        /// <param name="milliseconds">Amount of time to block for</param>
        public static void Sleep(int milliseconds)
        {
            ManualResetEvent mre = new ManualResetEvent(false);

            // A period of -1 makes the timer fire once after the delay, setting the event from a
            // thread-pool thread.
            System.Threading.Timer t = new System.Threading.Timer(new TimerCallback(SleepInterval), mre, milliseconds, -1);
            // The calling thread blocks here until that callback runs. A delay of -1 means the
            // timer never fires, so the wait never ends. Any other negative delay makes the Timer
            // constructor throw.
            mre.WaitOne();
            mre.Close();
            t.Dispose();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Helper method for the Sleep call
        /// </summary>
        /// <param name="data"></param>
        private static void SleepInterval(object data)
        {
            ((ManualResetEvent)data).Set();
        }
        #endregion
    }
}
