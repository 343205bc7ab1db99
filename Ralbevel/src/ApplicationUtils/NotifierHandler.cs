using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Ralbevel.ApplicationUtils
{
    /// <summary>
    /// Handles a notifier answer of the licence server: a web address is shown in the internet
    /// dialog, anything else is traced.
    /// </summary>
    class NotifierHandler
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Handle(string answer)
        {
            if (answer.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || answer.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                new SyreFen.EMWpf().ShowInternetDialog(answer);
            }
            else
            {
                Trace.WriteLine(answer, "Ralbevel.ApplicationUtils.NotifierHandler");
            }
        }
    }
}
