/*
 * Event arguments carrying one settable boolean flag named IsSuccessfull.
 */
using System;

namespace PelsaRex.UI.Helpers
{

    public class UpdateCompleteEventArgs : EventArgs
    {
        public bool IsSuccessfull { get; set; } 
    }
}
