/*
 * Carries a load error's code, text and URL as event data; all three are set once in the
 * constructor and are read-only afterwards.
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
