/*
 * Callback that reports a download start as a success flag and an exception.
 */
using System;

namespace PelsaRex.UI.Helpers
{
    public delegate void DownloadStartNotification(bool successful, Exception e);
}
