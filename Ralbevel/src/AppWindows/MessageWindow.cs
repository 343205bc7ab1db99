/*
 * Builds a window from a message string, runs two setup calls, then searches the message for a
 * digit from 0 to 5 and, when one is found, parses it as an integer. Each regex step goes through
 * a small static helper that takes and returns object and casts to the Regex type it expects, so a
 * wrong argument type shows up as an InvalidCastException inside that helper.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Text.RegularExpressions;

namespace AppWindows
{
    internal partial class MessageWindow : Window
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public MessageWindow(string message)
        {
            Match matchResult;

            InitializeRuntime();
            AENHFKOMDOELCJJKFJCDPBLMPIFDPLMEIOHL(this);

            // The pattern captures one digit from 0 to 5 as group 1, and Regex.Match returns the
            // first one found, so "a7x3" yields "3".
            matchResult = (Match)MatchPattern(message, "([0-5]{1})");

            // ReturnsTrue always yields true, so the branch rests on IsSuccess alone; passing the
            // Match works because Match derives from Group. For "abc" nothing matches and parsing
            // is skipped.
            if (!ReturnsTrue() || IsSuccess(matchResult))
            {
                // Group 1 holds exactly one character from 0 to 5, so Int32.Parse cannot fail
                // here.
                ParseNumber(GetValue(GetGroup(GetGroups(matchResult), 1)));
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool ReturnsTrue()
        {
            return true;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool ReturnsFalse()
        {
            return false;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void InitializeRuntime()
        {
            ACPPCMENJGPGCDHJKLNHLBELJIOBPHFGJPHM.ACOEDEPHFDOLCKBOMDBFLJMOHMAOLMDCGIFD.CFIGAIEBINAHOFFHLFLEAEINOJNCBKBDHCIG();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object MatchPattern(object objectValue, object objectExpression)
        {
            // A null message passes the cast, but Regex.Match then throws ArgumentNullException.
            return Regex.Match((string)objectValue, (string)objectExpression);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetGroup(object objectValue, int indexArgument)
        {
            // Index 0 is the whole match and index 1 is the first capture group.
            return ((GroupCollection)objectValue)[indexArgument];
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool IsSuccess(object objectValue)
        {
            return ((Group)objectValue).Success;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetGroups(object objectValue)
        {
            return ((Match)objectValue).Groups;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetValue(object objectValue)
        {
            return ((Capture)objectValue).Value;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static int ParseNumber(object objectValue)
        {
            // Throws FormatException on text that is not a number.
            return Int32.Parse((string)objectValue);
        }
    }
}
