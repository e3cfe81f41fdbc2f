// WARNING
//
// This file has been generated automatically by Visual Studio for Mac from the outlets and
// actions declared in your storyboard file.
// Manual changes to this file will not be maintained.
//
using Foundation;
using System.CodeDom.Compiler;

namespace VD.Mac
{
    [Register ("ProfileChooserWindowController")]
    partial class ProfileChooserWindowController
    {
        void ReleaseDesignerOutlets ()
        {
        }
    }
}
