/*
 * Makes a WebClient open FTP transfers in active mode rather than passive, and hands back an HTTP
 * request for addresses the base class does not create as FTP.
 */
using System;
using System.Net;
using System.Runtime.CompilerServices;

namespace Ralbevel.ApplicationAssembly.Internal
{
    internal class ActiveFtpWebClient : WebClient
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override WebRequest GetWebRequest(Uri address)
        {
            FtpWebRequest ftpRequest;
            HttpWebRequest httpRequest;

            try
            {
                ftpRequest = (FtpWebRequest)base.GetWebRequest(address);

                ftpRequest.UsePassive = false;

                return ftpRequest;
            }
            catch
            {
                // Reached when the cast to FtpWebRequest fails, e.g. for an http URI, so a fresh
                // request is created and cast instead.
                httpRequest = (HttpWebRequest)base.GetWebRequest(address);
                return httpRequest;
            }
        }
    }
}
