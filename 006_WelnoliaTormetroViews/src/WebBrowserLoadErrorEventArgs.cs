/*
 * Carries the details of a failed browser page load: its numeric error code, message text and URL,
 * which are fixed once constructed.
 */
using System;

namespace Welnolia.Tormetro.Views
{
    class WebBrowserLoadErrorEventArgs : EventArgs
    {
        public long ErrorCode { get; private set; }
        public string ErrorText { get; private set; }
        public string ErrorUrl { get; private set; }

        public WebBrowserLoadErrorEventArgs(long errorCode, string errorText, string errorUrl)
        {
            ErrorCode = errorCode;
            ErrorText = errorText;
            ErrorUrl = errorUrl;
        }
    }
}
