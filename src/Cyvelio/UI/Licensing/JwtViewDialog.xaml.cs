using System.Windows;
using Cyvelio.Licensing.CyvelioJwt;

namespace Cyvelio.UI.Licensing;

/// <summary>
/// Shows a verified token: valid or not with the reason, the decoded claims and the raw payload.
/// BrowseValidate offers to use a valid token (DialogResult true) or cancel; View only closes.
/// </summary>
public partial class JwtViewDialog : Window
{
    public enum Mode { BrowseValidate, View }

    public JwtViewDialog(VerificationResult result, Mode mode, string? rawPayloadJson)
    {
        InitializeComponent();

        // A null FailureReason concatenates as empty, leaving only the prefix.
        StatusText.Text = result.IsValid ? "Token is valid." : "Token is not valid: " + result.FailureReason;

        // Claims of a rejected token are listed as well. Only StatusText marks them as unverified.
        if (result.Claims is { } c)
        {
            var lines = new List<string>
            {
                "Client: " + c.ClientName,
                "Subject: " + c.Sub,
                "Machine id: " + c.MachineId,
                "Issued: " + Format(c.IssuedAt),
                "Not before: " + Format(c.NotBefore),
                "Expiry: " + Format(c.Expiry),
            };
            // Extra claims follow the known ones, in the dictionary's enumeration order.
            lines.AddRange(c.Extra.Select(e => e.Key + ": " + e.Value));
            ClaimsText.Text = string.Join(Environment.NewLine, lines);
        }
        else
        {
            ClaimsText.Text = "No claims could be decoded.";
        }

        PayloadText.Text = rawPayloadJson ?? string.Empty;
        // A null payload hides the box entirely instead of showing it empty.
        PayloadText.Visibility = rawPayloadJson is null ? Visibility.Collapsed : Visibility.Visible;

        // Use is shown only in BrowseValidate mode and only for a valid token, so DialogResult
        // true implies a valid token was chosen.
        UseButton.Visibility = mode == Mode.BrowseValidate && result.IsValid ? Visibility.Visible : Visibility.Collapsed;
        CloseButton.Content = mode == Mode.View ? "Close" : "Cancel";
    }

    /// <summary>
    /// Shown in UTC: 14:00 at +02:00 displays as 12:00:00 UTC. A missing instant shows "-".
    /// </summary>
    private static string Format(DateTimeOffset? instant)
        => instant is { } t ? t.UtcDateTime.ToString("yyyy-MM-dd HH:mm:ss") + " UTC" : "-";

    private void OnUseClick(object sender, RoutedEventArgs e) => DialogResult = true;
}
