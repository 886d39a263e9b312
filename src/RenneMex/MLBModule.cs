using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using Cyvelio.Licensing;
using Cyvelio.Licensing.CyvelioJwt;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using MessageBox = ArcGIS.Desktop.Framework.Dialogs.MessageBox;

namespace RenneMex
{
    /// <summary>
    /// Module class for MLB.
    /// </summary>
    public class MLBModule : Module, IExtensionConfig
    {
        /// <summary>
        /// Resolved once on first access. The id must match the module id declared for the add-in.
        /// </summary>
        private static MLBModule _this = null;
        private static string _extensionMessage;
        private static string productName = "RenneMex";
        /// <summary>
        /// Starts Disabled. Only EnableExtension assigns it, and it always sets Message alongside.
        /// </summary>
        private static ExtensionState _extensionState = ExtensionState.Disabled;

        /// <summary>
        /// Retrieve the singleton instance to this module here
        /// </summary>
        public static MLBModule Current
        {
            get
            {
                return _this ?? (_this = (MLBModule)FrameworkApplication.FindModule("MLBAddin_Module"));
            }
        }

        #region Duke10 Ent license managership

        /// <summary>
        /// Item names passed to CheckoutLicensesAsync.
        /// </summary>
        private static readonly List<string> Duke10LicensedItem = new List<string>()
        {
            "MaritimeLimitsBoundaries"
        };

        /// <summary>
        /// Initialize creates exactly one of the two managers, chosen by the UseCyvelioJwt
        /// setting. Methods below test jwtLicenseManager != null to tell the modes apart.
        /// </summary>
        private DukeEntLicenseManager dukeEntLicenseManager;

        // Set when JWT mode is active; guarantees we never also construct a DT client.
        private CyvelioJwtLicenseManager jwtLicenseManager;

        private ILogger logger;

        /// <summary>
        /// Called by the Framework when the module has been initialized.
        /// </summary>
        protected override bool Initialize()
        {
            using var loggerFactory = LoggerFactory.Create(builder => builder.SetMinimumLevel(LogLevel.Trace));
            this.logger = loggerFactory.CreateLogger<MLBModule>();
            // Starts disabled and unlicensed, so nothing is enabled until a license state change
            // grants it.
            this.EnableExtension(false);
            SetLicenseConsumedState(false);

            // The mode is read only here, which is why settings page changes need a restart.
            if (Properties.Settings.Default.UseCyvelioJwt)
            {
                FrameworkApplication.State.Activate("renneMex_jwt_mode");
                string path = Properties.Settings.Default.CyvelioJwtPath ?? string.Empty;
                this.jwtLicenseManager = new CyvelioJwtLicenseManager(this.logger, path);
                // Subscribed before verification starts so that a state change raised during it is
                // received.
                this.jwtLicenseManager.LicenseStateChanged += this.OnEntLicenseStateChanged;
                // Fire-and-forget so Initialize stays synchronous.
                _ = this.VerifyJwtAndReportAsync();
            }
            else
            {
                this.dukeEntLicenseManager = new DukeEntLicenseManager(logger);

                // Register the callback before the silent-login attempt so a success
                // still drives the OnEntLicenseStateChanged path.
                this.dukeEntLicenseManager.LicenseStateChanged += this.OnEntLicenseStateChanged;

                // Only sign in silently when a token from a prior sign-in is stored.
                if (this.dukeEntLicenseManager.HasStoredToken())
                    this.LoginAndCheckoutEntAsync();
            }

            return base.Initialize();
        }

        /// <summary>
        /// Called by Framework when ArcGIS Pro is closing
        /// </summary>
        /// <returns>False to prevent Pro from closing, otherwise True</returns>
        protected override bool CanUnload() => true;

        /// <summary>
        /// Called by the Framework when the module is unloaded (ArcGIS Pro is shutting down).
        /// </summary>
        protected override void Uninitialize()
        {
            // Uninitialize is synchronous, so the checkout release is started but not awaited.
            this.jwtLicenseManager?.Dispose();
            this.dukeEntLicenseManager?.ReleaseLicensesAsync();
            base.Uninitialize();
        }

        // Full sign-in and checkout flow - unlike ReleaseLicense(), which only releases the checkout.
        private async Task LoginAndCheckoutEntAsync()
        {
            // Null in JWT mode, where there is nothing to sign in to.
            if (this.dukeEntLicenseManager == null)
                return;

            bool loginOk = await this.dukeEntLicenseManager.LoginAsync();
            if (!loginOk)
            {
                _ = MessageBox.Show("Sign-in failed. Check the log for details.", "Cyvelio License");
                return;
            }

            // Checkout is attempted only after a successful sign-in.
            bool checkoutOk = await this.dukeEntLicenseManager.CheckoutLicensesAsync(Duke10LicensedItem);
            if (!checkoutOk)
            {
                // Shows the server's error text when present, and the generic message otherwise.
                string error = this.dukeEntLicenseManager.LastCheckoutError;
                _ = MessageBox.Show(
                    string.IsNullOrWhiteSpace(error)
                        ? "License checkout failed. Check the log for details."
                        : "License checkout failed: " + error,
                    "Cyvelio License");
            }
        }

        private void OnEntLicenseStateChanged(object sender, bool granted)
        {
            // Apply the new license state on the UI thread.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.SetLicenseConsumedState(granted);
            }));
        }

        /// <summary>
        /// Verifies the JWT and reports a failure reason to the user.
        /// </summary>
        private async Task VerifyJwtAndReportAsync()
        {
            if (this.jwtLicenseManager == null)
                return;

            await this.jwtLicenseManager.VerifyAsync();

            // Report failures only.
            string reason = this.jwtLicenseManager.LastFailureReason;
            // A null reason means success, and no dialog is shown.
            if (reason != null)
            {
                Application.Current.Dispatcher.BeginInvoke(new Func<MessageBoxResult>(() =>
                {
                    return MessageBox.Show(reason, "RenneMex License");
                }));
            }
        }

        // Renew-by date of the active license, or empty if none.
        private string LicenseExpiryDateMessage()
        {
            // In JWT mode the sign-in manager is null, so the token's expiry is used.
            DateTimeOffset? expiry = this.dukeEntLicenseManager?.LicenseExpiry
                ?? this.jwtLicenseManager?.LicenseExpiry;
            if (expiry is not DateTimeOffset date)
                return string.Empty;
            return "License expires on " + date.LocalDateTime.ToShortDateString();
        }

        #endregion

        /// <summary>
        /// Signs in and checks out the license, unless JWT mode is active.
        /// </summary>
        internal void ConsumeLicense()
        {
            // No sign-in manager exists in JWT mode, so the request is refused with a message.
            if (this.jwtLicenseManager != null)
            {
                MessageBox.Show("JWT mode is active. Manage the license via Options → RenneMex.", "Cyvelio License");
                return;
            }
            LoginAndCheckoutEntAsync();
        }

        /// <summary>
        /// Invoked by the release-license button; signs the user out.
        /// </summary>
        internal void ReleaseLicenseButtonClicked()
        {
            if (this.jwtLicenseManager != null)
            {
                MessageBox.Show("JWT mode is active. Manage the license via Options → RenneMex.", "Cyvelio License");
                return;
            }
            // Full sign-out.
            this.dukeEntLicenseManager?.LogoutAsync();
        }

        // Releases the checked-out licenses without signing out.
        internal void ReleaseLicense()
        {
            // Silent no-op in JWT mode, unlike the button handlers, which show a message.
            if (this.jwtLicenseManager != null) return;
            this.dukeEntLicenseManager?.ReleaseLicensesAsync();
        }

        /// <summary>
        /// Shows the current license status.
        /// </summary>
        internal void CheckLicenseServerHeartBeat()
        {
            string info;
            if (this.jwtLicenseManager != null)
            {
                // JWT mode has no greeting name - show the client + expiry date instead.
                info = this.jwtLicenseManager.ClientName is { } org
                    ? "JWT licensed: " + org + ". " + this.LicenseExpiryDateMessage()
                    : "JWT mode — no valid token";
            }
            else
            {
                var givenName = this.dukeEntLicenseManager?.GivenName;
                info = givenName is not null ? "Signed in as " + givenName
                     : "Not signed in";
            }
            MessageBox.Show(info, "License Status");
        }

        /// <summary>
        /// Updates the licensed state, the extension state and the sign-in button.
        /// </summary>
        private void SetLicenseConsumedState(bool consumed)
        {
            MLBInterface.setDorsaViaLicenseCheckedOut(consumed);
            if (consumed)
            {
                // Activating the condition and enabling the extension always go together. The else
                // branch undoes both.
                FrameworkApplication.State.Activate("renneMex_module_licensed");
                EnableExtension(true);

                var wrapper = FrameworkApplication.GetPlugInWrapper("RenneMex_ConsumeLicenseButton", true);
                if (this.jwtLicenseManager != null)
                {
                    wrapper.Caption = "Licensed";
                    string dateString = this.LicenseExpiryDateMessage();
                    string client = this.jwtLicenseManager.ClientName;
                    string forClause = string.IsNullOrWhiteSpace(client) ? string.Empty : " for " + client;
                    string dateClause = string.IsNullOrEmpty(dateString) ? string.Empty : " " + dateString + ".";
                    // With client X and an expiry this reads "Cyvelio JWT license loaded for X.
                    // License expires on <date>." With neither it reads "Cyvelio JWT license
                    // loaded."
                    wrapper.Tooltip = "Cyvelio JWT license loaded" + forClause + "." + dateClause;
                }
                else
                {
                    // Shows the signed-in given name as the caption, and empty when there is none.
                    wrapper.Caption = this.dukeEntLicenseManager?.GivenName ?? string.Empty;
                    wrapper.Tooltip = this.LicenseExpiryDateMessage();
                }
            }
            else
            {
                FrameworkApplication.State.Deactivate("renneMex_module_licensed");
                EnableExtension(false);

                var wrapper = FrameworkApplication.GetPlugInWrapper("RenneMex_ConsumeLicenseButton", true);
                // The unlicensed state shows Sign-in in both modes, although the button refuses in
                // JWT mode.
                wrapper.Caption = "Sign-in";
                wrapper.Tooltip = "Click to sign in and consume license";
            }
        }

        // Sets the extension state and its status message.
        private void EnableExtension(bool enable)
        {
            if (enable)
            {
                _extensionState = ExtensionState.Enabled;
                this.Message = "Extension enabled";
            }
            else
            {
                _extensionState = ExtensionState.Disabled;
                this.Message = "Extension disabled";
            }
        }

        #region License details

        /// <summary>
        /// Backed by a static field, so every instance shares the value.
        /// </summary>
        public string Message { get => _extensionMessage; set => SetProperty(ref _extensionMessage, value, () => Message); }
        /// <summary>
        /// The setter discards the value, so the name is fixed.
        /// </summary>
        public string ProductName { get => productName; set { } }
        public ExtensionState State
        {
            get
            {
                return _extensionState;
            }
            set
            {
                // Equal values and Unavailable are ignored. Other values go through
                // EnableExtension so that Message follows.
                if (_extensionState == value)
                    return;
                else
                {
                    if (value == ExtensionState.Unavailable)
                        return;
                    else if (value == ExtensionState.Disabled)
                        EnableExtension(false);
                    else
                        EnableExtension(true);
                }
            }
        }
        #endregion
    }
}
