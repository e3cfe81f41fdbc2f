/*
 * Event payload that carries a list of URLs for a batch download together with the shared options
 * for them: conversion profile, default folder, start notification and silent flag.
 */
using System;
using System.Collections.Generic;
using VD.Core.Models;

namespace PelsaRex.UI.Helpers
{
    public class BatchDownloadEventArgs : EventArgs
    {
        public VideoConversionProfile ConversionProfile { get; set; }
        public string DefaultFolder { get; set; }
        public DownloadStartNotification DownloadStartNotification { get; set; }
        public bool SilentDownload { get; set; }
        public IList<string> Urls { get; set; }
    }
}
