/*
 * Backs an ArcGIS Pro options page that switches JWT licensing on or off and points it at a token
 * file. InitializeAsync loads the saved settings and snapshots them along with the file's
 * last-write time. CommitAsync compares against that snapshot, and only on a difference saves and
 * asks for a restart. Changing the toggle or the path re-runs RefreshExpiryWarning, which verifies
 * the token in the background and sets a short warning text. Browse and View both go through
 * VerifyFileAsync, which reads the file, decodes its payload separately and hands the verifier's
 * result to JwtViewDialog; a separate pair of commands fills and copies a machine identifier.
 */
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;
using Cyvelio.Licensing.CyvelioJwt;
using Cyvelio.UI.Licensing;
using Microsoft.Win32;
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using MessageBox = ArcGIS.Desktop.Framework.Dialogs.MessageBox;

namespace RenneMex
{
    internal class ApplicationSettingsViewModel : ArcGIS.Desktop.Framework.Contracts.Page
    {
        private bool _useCyvelioJwt;
        private string _cyvelioJwtPath = string.Empty;
        private string _expiryWarningText = string.Empty;

        // Values at the time InitializeAsync() ran, used by CommitAsync() to
        // decide whether a restart is actually warranted.
        private bool _origUseCyvelioJwt;
        private string _origCyvelioJwtPath = string.Empty;
        /// <summary>
        /// Null when the path is empty, the file is missing or its timestamp can't be read, as
        /// produced by SafeGetMtime.
        /// </summary>
        private DateTime? _origJwtFileMtimeUtc;

        public ApplicationSettingsViewModel()
        {
            // The async lambda becomes an async void delegate, so the command returns before the
            // file dialog and verification flow has finished.
            BrowseJwtCmd = new RelayCommand(async () => await BrowseJwtAsync(), () => true);
            // View is enabled only while a path is set, and Copy below only once an identifier has
            // been produced.
            ViewJwtCmd   = new RelayCommand(async () => await ViewJwtAsync(),
                                             () => !string.IsNullOrEmpty(_cyvelioJwtPath));
            GenerateMachineIdCmd = new RelayCommand(ExecutedGenerateMachineIdCmd, () => true);
            CopyMachineIdCmd = new RelayCommand(ExecutedCopyMachineIdCmd,
                                                () => !string.IsNullOrEmpty(_machineId));
        }

        /// <summary>
        /// Field initializers run before the constructor body, so the CanExecute lambdas above see
        /// an empty string rather than null even though this field is declared after the
        /// constructor.
        /// </summary>
        private string _machineId = string.Empty;

        // ---- Bindings ---------------------------------------------------------

        public bool UseCyvelioJwt
        {
            get => _useCyvelioJwt;
            set
            {
                // Every assignment, even of an unchanged value, marks the page modified and
                // re-runs the expiry check.
                SetProperty(ref _useCyvelioJwt, value, () => UseCyvelioJwt);
                IsModified = true;
                RefreshExpiryWarning();
            }
        }

        public string CyvelioJwtPath
        {
            get => _cyvelioJwtPath;
            set
            {
                // Null is normalised to empty so IsNullOrEmpty checks and the comparison with the
                // snapshot, which is normalised the same way, treat both alike.
                SetProperty(ref _cyvelioJwtPath, value ?? string.Empty, () => CyvelioJwtPath);
                IsModified = true;
                RefreshExpiryWarning();
            }
        }

        public string ExpiryWarningText
        {
            get => _expiryWarningText;
            private set
            {
                SetProperty(ref _expiryWarningText, value, () => ExpiryWarningText);
                // ExpiryWarningVisible is computed from the text, so its change notification has
                // to be raised here by hand.
                NotifyPropertyChanged(nameof(ExpiryWarningVisible));
            }
        }

        public bool ExpiryWarningVisible => !string.IsNullOrEmpty(_expiryWarningText);

        public System.Windows.Input.ICommand BrowseJwtCmd { get; }
        public System.Windows.Input.ICommand ViewJwtCmd { get; }
        public System.Windows.Input.ICommand GenerateMachineIdCmd { get; }
        public System.Windows.Input.ICommand CopyMachineIdCmd { get; }

        public string MachineId
        {
            get => _machineId;
            private set => SetProperty(ref _machineId, value ?? string.Empty, () => MachineId);
        }

        private void ExecutedGenerateMachineIdCmd()
        {
            try
            {
                // A null identifier shows as a placeholder and an exception shows its message, so
                // the bound text always has a value; these strings are non-empty, so Copy becomes
                // enabled for them too.
                MachineId = MachineFingerprint.GetMachineId() ?? "(unavailable)";
            }
            catch (Exception ex)
            {
                MachineId = "(error: " + ex.Message + ")";
            }
        }

        private void ExecutedCopyMachineIdCmd()
        {
            if (string.IsNullOrEmpty(_machineId)) return;
            // Clipboard failures are swallowed and nothing is shown to the user.
            try { Clipboard.SetText(_machineId); } catch { /* best effort */ }
        }

        // ---- Lifecycle --------------------------------------------------------

        protected override Task CommitAsync()
        {
            // Skip the restart prompt when nothing changed since InitializeAsync.
            bool settingsChanged = JwtSettingsChanged();
            // Returning early skips both the save and the restart message; Task.FromResult(0) only
            // supplies a completed task.
            if (!settingsChanged) return Task.FromResult(0);

            // Both values are written together and persisted with Save; the module reads them in
            // its Initialize, which is why a restart is requested.
            var s = Properties.Settings.Default;
            s.UseCyvelioJwt  = _useCyvelioJwt;
            s.CyvelioJwtPath = _cyvelioJwtPath;
            s.Save();

            MessageBox.Show(
                "Cyvelio licensing settings have changed. Restart ArcGIS Pro for the changes to take effect.",
                "Restart required");
            return Task.FromResult(0);
        }

        protected override Task InitializeAsync()
        {
            var s = Properties.Settings.Default;
            // Fields are set directly instead of through the properties so loading does not mark
            // the page modified; the notifications then refresh the bound controls.
            _useCyvelioJwt   = s.UseCyvelioJwt;
            _cyvelioJwtPath  = s.CyvelioJwtPath ?? string.Empty;
            NotifyPropertyChanged(nameof(UseCyvelioJwt));
            NotifyPropertyChanged(nameof(CyvelioJwtPath));

            // Snapshot baseline so CommitAsync can skip the restart prompt when there's
            // nothing new to commit.
            _origUseCyvelioJwt     = _useCyvelioJwt;
            _origCyvelioJwtPath    = _cyvelioJwtPath;
            // Recording the file's timestamp lets a new token written to the same path still count
            // as a change on commit.
            _origJwtFileMtimeUtc  = SafeGetMtime(_cyvelioJwtPath);

            // Reset after loading so the page starts out unmodified.
            IsModified = false;

            RefreshExpiryWarning();
            return Task.FromResult(true);
        }

        /// <summary>
        /// An empty path, a missing file and any IO error all yield null, so a file that has
        /// vanished compares equal to one that never existed.
        /// </summary>
        private static DateTime? SafeGetMtime(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            try { return File.Exists(path) ? (DateTime?)File.GetLastWriteTimeUtc(path) : null; }
            catch { return null; }
        }

        private bool JwtSettingsChanged()
        {
            if (_useCyvelioJwt != _origUseCyvelioJwt) return true;
            if (_cyvelioJwtPath != _origCyvelioJwtPath) return true;

            // Path is same but the file's mtime moved (a new token written to the same path).
            DateTime? currentMtime = SafeGetMtime(_cyvelioJwtPath);
            // Null against a time counts as a change, so creating or deleting the file at the same
            // path also triggers the prompt. Example: path unchanged, snapshot 10:00, file
            // rewritten at 10:05, result true.
            if (currentMtime != _origJwtFileMtimeUtc) return true;

            return false;
        }

        // ---- Helpers ----------------------------------------------------------

        // Reads and verifies the token at the current path off the UI thread and shows
        // a warning when it has expired or expires within a week.
        private async void RefreshExpiryWarning()
        {
            // Clearing first means an early return or an exception leaves no stale warning from an
            // earlier path.
            ExpiryWarningText = string.Empty;

            // Nothing is checked unless JWT mode is on, a path is set and the file exists.
            if (!_useCyvelioJwt || string.IsNullOrEmpty(_cyvelioJwtPath)) return;
            if (!File.Exists(_cyvelioJwtPath)) return;

            try
            {
                // Trimming drops surrounding whitespace or a trailing newline so they don't end up
                // in the token passed to the verifier.
                string token = (await File.ReadAllTextAsync(_cyvelioJwtPath).ConfigureAwait(false)).Trim();
                // The verifier is given the embedded public key and a provider that reads the
                // current machine's identifier.
                var verifier = new CyvelioJwtVerifier(
                    EmbeddedPublicKey.LoadPem(),
                    new DelegateMachineIdProvider(MachineFingerprint.GetMachineId));
                var result = await verifier.VerifyAsync(token).ConfigureAwait(false);

                // Surface "Token expired on {date}" when verification failed and the
                // token's expiry has passed.
                if (!result.IsValid &&
                    result.Claims?.Expiry is { } expiry &&
                    DateTimeOffset.UtcNow >= expiry)
                {
                    ExpiryWarningText = $"Token expired on {expiry.LocalDateTime:yyyy-MM-dd}";
                }
                else if (result.IsValid &&
                         result.Claims?.Expiry is { } validExpiry)
                {
                    // The cast truncates toward zero: 7.9 days left gives 7 and a warning, 8.2
                    // gives 8 and none. Math.Max turns -1.2, which truncates to -1, into 0, and
                    // exactly 1 selects the singular "day".
                    var timeLeft = validExpiry - DateTimeOffset.UtcNow;
                    var daysLeft = (int)timeLeft.TotalDays;
                    if (daysLeft <= 7)
                        ExpiryWarningText = $"Token expires in {Math.Max(daysLeft, 0)} day{(daysLeft == 1 ? "" : "s")}";
                }
            }
            catch { /* leave warning blank */ }
        }

        private async Task BrowseJwtAsync()
        {
            var dlg = new OpenFileDialog
            {
                Title = "Select Cyvelio JWT file",
                Filter = "JWT files (*.jwt;*.txt)|*.jwt;*.txt|All files (*.*)|*.*",
                CheckFileExists = true
            };
            // ShowDialog returns bool?, so cancelling or closing the dialog abandons the browse.
            if (dlg.ShowDialog() != true) return;

            string picked = dlg.FileName;

            // Verify against the *picked* path (not whatever's currently in the textbox)
            // and capture the raw payload JSON for the dialog.
            var (result, payloadJson) = await VerifyFileAsync(picked);

            var dlgWindow = new JwtViewDialog(result, JwtViewDialog.Mode.BrowseValidate, payloadJson)
            {
                Owner = Application.Current?.MainWindow
            };

            // The picked path is adopted only when the user accepts the dialog; the setter then
            // marks the page modified and refreshes the warning.
            if (dlgWindow.ShowDialog() == true)
                CyvelioJwtPath = picked;
        }

        private async Task ViewJwtAsync()
        {
            if (string.IsNullOrEmpty(_cyvelioJwtPath)) return;

            // The saved setting points at a file that no longer exists: show a friendly
            // message in the dialog rather than verifying an empty token.
            if (!File.Exists(_cyvelioJwtPath))
            {
                var missingFileResult = new VerificationResult(
                    false,
                    "File not found — the path is stale; please browse for a new token.",
                    null);
                new JwtViewDialog(missingFileResult, JwtViewDialog.Mode.View, null)
                {
                    Owner = Application.Current?.MainWindow
                }.ShowDialog();
                return;
            }

            // The same verification path as Browse, but in View mode nothing is adopted from the
            // dialog's result.
            var (result, payloadJson) = await VerifyFileAsync(_cyvelioJwtPath);
            var dlg = new JwtViewDialog(result, JwtViewDialog.Mode.View, payloadJson)
            {
                Owner = Application.Current?.MainWindow
            };
            dlg.ShowDialog();
        }

        private static async Task<(VerificationResult Result, string RawPayloadJson)>
            VerifyFileAsync(string path)
        {
            // Any read or verification exception becomes a failed VerificationResult carrying its
            // message and no payload, so callers always get a result to show.
            try
            {
                string token = (await File.ReadAllTextAsync(path).ConfigureAwait(false)).Trim();

                // Decode the payload segment independently of the verifier so the
                // dialog also gets the literal payload JSON.
                string rawPayloadJson = null;
                // Only a three-segment compact token yields payload JSON; otherwise the dialog
                // receives null while verification still runs.
                var segments = token.Split('.');
                if (segments.Length == 3)
                    rawPayloadJson = DecodeBase64UrlToJson(segments[1]);

                var verifier = new CyvelioJwtVerifier(
                    EmbeddedPublicKey.LoadPem(),
                    new DelegateMachineIdProvider(MachineFingerprint.GetMachineId));
                var result = await verifier.VerifyAsync(token).ConfigureAwait(false);
                return (result, rawPayloadJson);
            }
            catch (Exception ex)
            {
                return (new VerificationResult(false, "Could not read token: " + ex.Message, null), null);
            }
        }

        // Decodes a base64url segment (URL-safe alphabet, no padding) to its UTF-8
        // JSON literal. Returns null on any decode failure.
        private static string DecodeBase64UrlToJson(string segment)
        {
            try
            {
                string s = segment.Replace('-', '+').Replace('_', '/');
                // Padding is restored from length mod 4: a 22-character segment gets "==", 23 gets
                // "=", and multiples of four need none. A remainder of 1 is invalid, fails in
                // FromBase64String and returns null.
                switch (s.Length % 4)
                {
                    case 2: s += "=="; break;
                    case 3: s += "="; break;
                }
                var bytes = Convert.FromBase64String(s);
                // The decoded bytes are read as UTF-8 text and returned as-is, without checking
                // that they form JSON.
                return Encoding.UTF8.GetString(bytes);
            }
            catch
            {
                return null;
            }
        }

        protected override void Uninitialize()
        {
        }
    }
}
