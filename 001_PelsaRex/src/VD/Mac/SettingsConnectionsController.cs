/*
 * Runs the connection settings pane, where the user edits HTTP proxy settings, saves them to the
 * shared ApplicationSettings instance and tests them. On load the view localizes its labels, fills
 * the fields from settings and then wires the button handlers. Two password fields mirror each
 * other's text, so Save and Test can always read txtPassword whichever field is showing. A proxy
 * test runs on a background task and sends every UI change back to the main thread. Close and Go
 * Back use the window controller captured in ViewDidAppear, so they need the view to have appeared
 * first.
 */
using System;
using System.Threading.Tasks;
using Foundation;
using AppKit;
using CoreGraphics;
using VD.Core.Helpers;
using VD.Core.Localization;
using VD.Core.Models;
using VD.Core.Settings;
using VD.Mac.Common;
using VD.Mac.SubclassedControls;
using TelmeLin.Common;

namespace VD.Mac
{
    public partial class SettingsConnectionsController : NSViewController
    {
        /// <summary>
        /// Null until ViewDidAppear runs, and also null if the window controller is not a
        /// VDSettingsWindow, because the cast uses "as".
        /// </summary>
        VDSettingsWindow myWindow;

        public SettingsConnectionsController(IntPtr handle) : base(handle)
        {
        }

        public override void ViewDidAppear()
        {
            myWindow = View.Window.WindowController as VDSettingsWindow;
            base.ViewDidAppear();
        }

        public override void ViewDidLoad()
        {
            // The show-password button changes its Layer.Opacity, which needs a backing layer.
            btnShowPassword.WantsLayer = true;
            txtPort.Formatter = new IntegerFormatter();

            // Each password field copies its text into the other, so both hold the same value
            // whichever one the user types into.
            txtPassword.TextChanged += (object sender, EventArgs e) =>
            {
                txtPasswordPlain.StringValue = txtPassword.StringValue;
            };
            txtPasswordPlain.TextChanged += (object sender, EventArgs e) =>
            {
                txtPassword.StringValue = txtPasswordPlain.StringValue;
            };

            // Any edit hides the last test result, because that result no longer describes the
            // values on screen.
            txtProxy.TextChanged += (object sender, EventArgs e) =>
            {
                imgStatus.Hidden = lblStatus.Hidden = true;
            };
            txtPort.TextChanged += (object sender, EventArgs e) =>
            {
                imgStatus.Hidden = lblStatus.Hidden = true;
            };
            txtUser.TextChanged += (object sender, EventArgs e) =>
            {
                imgStatus.Hidden = lblStatus.Hidden = true;
            };
            txtPassword.TextChanged += (object sender, EventArgs e) =>
            {
                imgStatus.Hidden = lblStatus.Hidden = true;
            };

            // Labels are localized before the fields are filled and the handlers attached.
            Localize();
            LoadSettings();
            SetButtonActions();

            base.ViewDidLoad();
        }

        /// <summary>
        /// A shared singleton; changes last only after Save is called.
        /// </summary>
        ApplicationSettings settings = ApplicationSettings.Instance;
        void LoadSettings()
        {
            chkUseProxy.State = settings.HttpProxyUse ? NSCellStateValue.On : NSCellStateValue.Off;
            txtProxy.StringValue = settings.HttpProxy;
            txtPort.StringValue = settings.HttpPort;
            txtUser.StringValue = settings.ProxyUser;
            txtPassword.StringValue = txtPasswordPlain.StringValue = settings.ProxyPassword;
            // Fields start disabled when the proxy is not in use.
            ToggleEditing(settings.HttpProxyUse);
        }

        void ToggleEditing(bool enable)
        {
            // The proxy checkbox is left out of this list, so the user can always turn editing
            // back on.
            txtProxy.Enabled = txtPort.Enabled = txtUser.Enabled = txtPassword.Enabled = txtPasswordPlain.Enabled = btnTest.Enabled = btnSave.Enabled = btnShowPassword.Enabled = enable;
        }

        void SetButtonActions()
        {
            // Unchecking the box saves HttpProxyUse = false at once. Checking it only enables the
            // fields; true is written only by the Save button.
            chkUseProxy.Activated += (object sender, EventArgs e) => 
            {
                ToggleEditing(chkUseProxy.State == NSCellStateValue.On);
                if (chkUseProxy.State == NSCellStateValue.Off)
                {
                    lblStatus.Hidden = imgStatus.Hidden = true;
                    settings.HttpProxyUse = false;
                    settings.Save();
                }
            };

            // Swaps which password field is visible and dims the button to 0.55 while
            // txtPasswordPlain is shown.
            btnShowPassword.Activated += (object sender, EventArgs e) => 
            {
                if (txtPassword.Hidden)
                {
                    txtPasswordPlain.Hidden = true;
                    txtPassword.Hidden = false;
                    btnShowPassword.Layer.Opacity = 1f;
                }
                else
                {
                    txtPassword.Hidden = true;
                    txtPasswordPlain.Hidden = false;
                    btnShowPassword.Layer.Opacity = 0.55f;
                }
            };

            btnSave.Activated += (object sender, EventArgs e) => 
            {
                // Validate has already shown an alert and focused the bad field.
                if (!Validate())
                    return;
                
                settings.HttpProxyUse = true;
                settings.HttpProxy = txtProxy.StringValue;
                settings.HttpPort = txtPort.StringValue;
                settings.ProxyUser = txtUser.StringValue;
                // Reads txtPassword even when the other field is visible; this relies on the
                // mirroring handlers.
                settings.ProxyPassword = txtPassword.StringValue;
                settings.Save();
            };
            
            btnTest.Activated += (object sender, EventArgs e) => 
            {
                if (!Validate())
                    return;
                
                var http = new HttpHelper();
                var parameters = new ProxyParameters();
                parameters.Address = txtProxy.StringValue;
                // Validate checks only that the port is not empty, so this parse depends on the
                // text being an Int32, as "8080" gives 8080.
                parameters.Port = Convert.ToInt32(txtPort.StringValue);
                parameters.Username = txtUser.StringValue;
                parameters.Password = txtPassword.StringValue;

                // The busy state is queued on the main thread, then TestProxy blocks on the worker
                // thread. Editing stays off until ContinueWith re-enables it, so the values cannot
                // change during the test.
                Task.Run(() => {
                    InvokeOnMainThread(() => 
                    {
                        imgStatus.Hidden = true;
                        lblStatus.Hidden = progressProxy.Hidden = false;
                        progressProxy.StartAnimation(this);
                        ToggleEditing(false);
                    });

                    var result = http.TestProxy(parameters);
                    return result;
                }).ContinueWith((obj) =>
                {
                    InvokeOnMainThread(() => 
                    {
                        progressProxy.StopAnimation(this);
                        progressProxy.Hidden = true;
                        // Any truthy result shows success with the available icon; otherwise the
                        // pane shows failure.
                        var value = Convert.ToBoolean(obj.Result);
                        imgStatus.Hidden = false;
                        if (value)
                        {
                            lblStatus.StringValue = LocExtension.GetString("ProxyTestSuccess");
                            imgStatus.Image = NSImage.ImageNamed("NSStatusAvailable");
                        }
                        else
                        {
                            lblStatus.StringValue = LocExtension.GetString("ProxyTestFailed");
                            imgStatus.Image = NSImage.ImageNamed("NSStatusUnavailable");
                        }
                        ToggleEditing(true);
                    });
                });
            };
        }

        bool Validate(bool notify = true)
        {
            // Lowercasing cannot change whether the text is empty; only empty or null text fails.
            if (string.IsNullOrEmpty(txtProxy.StringValue.ToLower().ToString()))
            {
                if (notify)
                    Helper.ShowAlert("Invalid proxy server");
                // The field gets focus even when notify is false and no alert is shown.
                txtProxy.BecomeFirstResponder();
                return false;
            }

            if (string.IsNullOrEmpty(txtPort.StringValue))
            {
                if (notify)
                    Helper.ShowAlert("Invalid proxy port");
                txtPort.BecomeFirstResponder();
                return false;
            }

            return true;
        }

        void Localize()
        {
            lblHeader.StringValue = LocExtension.GetString("ConnectionSettings");
            lblHeader.Font = NSFont.TitleBarFontOfSize(13);

            chkUseProxy.Title = chkUseProxy.ToolTip = LocExtension.GetString("UseProxy");
            lblProxy.StringValue = lblProxy.ToolTip = LocExtension.GetString("HTTPProxy");
            lblPort.StringValue = lblPort.ToolTip = LocExtension.GetString("Port");
            lblUser.StringValue = lblUser.ToolTip = LocExtension.GetString("ProxyUser");
            lblPassword.StringValue = lblPassword.ToolTip = LocExtension.GetString("Password");

            btnSave.Title = LocExtension.GetString("Save");
            btnTest.Title = LocExtension.GetString("TestProxySettings");
        }

        partial void CloseWindowCommand(NSObject sender)
        {
            // A null sender skips the close.
            if (sender == null)
                return;
            
            myWindow.Window.Close();
        }

        partial void GoBackCommand(NSObject sender)
        {
            if (sender == null)
                return;

			// AppKit puts the origin at the bottom-left, so Y + Height is the top edge. For
			// example, Y 100 and height 400 give a new Y of 266.
			myWindow.MainController.ForwardController = myWindow.ConnectionsController;
			myWindow.WindowPosition = new CGPoint(myWindow.Window.Frame.X, myWindow.Window.Frame.Y + myWindow.Window.Frame.Height - 234);
            myWindow.Window.ContentViewController = myWindow.MainController;
        }
    }
}
