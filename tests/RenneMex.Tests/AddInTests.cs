/*
 * Tests the add-in: the module starting unlicensed, the offline token manager giving a reason for
 * each bad token file, and the verifier still decoding claims of a token it refuses. It also
 * covers a stable machine id, the native bridge flag and expiry getters, and a toolbar click.
 * Python output must be read even while standard error is flooded, and the online sign-in, refused
 * checkout and sign-out cycle runs against a local licensing service. Test tokens carry the
 * expected issuer and audience but are signed with a fresh RSA key.
 */
using System.Reflection;
using System.Security.Cryptography;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using Cyvelio.Licensing;
using Cyvelio.Licensing.CyvelioJwt;
using Dorsavia.Tests.Shared;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;
using RenneMex;
using RenneMex.UI.Toolbar;
using Xunit;

public class AddInTests
{
    // A token signed by a key of its own: the product's key never signed it.
    static string ThrowawayToken()
    {
        using var rsa = RSA.Create(2048);
        return new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
        {
            Issuer = CyvelioJwtVerifier.ExpectedIssuer,
            Audience = CyvelioJwtVerifier.ExpectedAudience,
            Claims = new Dictionary<string, object> { ["sub"] = "c-7", ["client_name"] = "Acme", ["machine_id"] = "*", ["seats"] = "3" },
            SigningCredentials = new SigningCredentials(new RsaSecurityKey(rsa), SecurityAlgorithms.RsaSha256),
        });
    }

    /// <summary>
    /// Runs the offline manager on one path and requires LicenseStateChanged to have fired with
    /// false. A null state, when the event never fired, also fails Assert.False. Returns the
    /// failure text for the caller to match.
    /// </summary>
    static async Task<string?> Verify(string? path)
    {
        var manager = new CyvelioJwtLicenseManager(NullLogger.Instance, path!);
        bool? state = null;
        manager.LicenseStateChanged += (_, s) => state = s;
        await manager.VerifyAsync();
        Assert.False(state);
        return manager.LastFailureReason;
    }

    static string TempFile(string text)
    {
        var path = Path.GetTempFileName();
        System.IO.File.WriteAllText(path, text);
        return path;
    }

    [Fact]
    public void AddInStartsUnlicensed()
    {
        // The host creates the module declared in Config.daml and initializes it once.
        var module = MLBModule.Current;
        Assert.Same(module, FrameworkApplication.FindModule("MLBAddin_Module"));
        Assert.Equal((ExtensionState.Disabled, "Sign-in"),
            (module.State, FrameworkApplication.GetPlugInWrapper("RenneMex_ConsumeLicenseButton", false).Caption));
    }

    [Fact]
    public async Task OfflineLicenceRefusesEachFault()
    {
        // Four faults in turn: no path, a missing file, text that is not a token, and a
        // well-formed token whose signature the embedded key cannot verify.
        Assert.Contains("no token file is selected", await Verify(null));
        Assert.Contains("not found", await Verify(Path.Combine(Path.GetTempPath(), "absent.jwt")));
        Assert.Contains("rejected", await Verify(TempFile("not.a.token")));
        Assert.Contains("Invalid signature", await Verify(TempFile(ThrowawayToken())));
    }

    [Fact]
    public async Task VerifierDecodesClaimsOfRefusedToken()
    {
        // Even with a machine id provider returning null and a refused signature, the result still
        // carries the parsed claims, including the extra seats claim.
        var result = await new CyvelioJwtVerifier(EmbeddedPublicKey.LoadPem(), new DelegateMachineIdProvider(() => null))
            .VerifyAsync(ThrowawayToken());
        Assert.False(result.IsValid);
        Assert.Equal(("Acme", "c-7", "*", "3"), (result.Claims!.ClientName, result.Claims.Sub, result.Claims.MachineId, result.Claims.Extra["seats"]));
    }

    [Fact]
    public void MachineIdIsStable()
    {
        var id = MachineFingerprint.GetMachineId();
        Assert.False(string.IsNullOrEmpty(id));
        Assert.Equal(id, MachineFingerprint.GetMachineId());
    }

    [Fact]
    public void NativeBridgeKeepsFlagAndExpiry()
    {
        MLBInterface.setDorsaViaLicenseCheckedOut(true);
        Assert.True(NativeMethods.LicenseCheckedOut);
        // A flag set through the bridge must be visible through NativeMethods, and the four expiry
        // getters return fixed values.
        Assert.Equal((2027, 12, 31, 23), (MLBInterface.gethardCodedExpiryYear(), MLBInterface.gethardCodedExpiryMonth(),
            MLBInterface.gethardCodedExpiryDayOfMonth(), MLBInterface.gethardCodedExpiryHour()));
    }

    [Fact]
    public void CalculateButtonOpensItsTool()
    {
        var output = new StringWriter();
        var console = Console.Out;
        // Console output is redirected to a buffer and restored in finally, so a failing click
        // cannot leave later tests writing into it.
        Console.SetOut(output);
        try
        {
            // OnClick is non-public, so it is invoked through reflection on a new button.
            typeof(CalculateMidLineBtn).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic)!
                .Invoke(new CalculateMidLineBtn(), null);
        }
        finally
        {
            Console.SetOut(console);
        }
        Assert.Contains("MaritimeLimitsAndBoundaries.CalculateMidline", output.ToString());
    }

    [Fact]
    public void PythonOutputIsReadWhateverStandardErrorHolds()
    {
        // The host's Python environment, beside the entry executable, runs the python3 found here.
        var env = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly()!.Location)!, "Python\\envs\\arcgispro-py3");
        // A shell script named python.exe that execs python3 is placed in the host environment
        // folder and made executable for the user.
        var python = Path.Combine(Directory.CreateDirectory(env).FullName, "python.exe");
        File.WriteAllText(python, "#!/bin/sh\nexec python3 \"$@\"\n");
        File.SetUnixFileMode(python, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);

        // Twenty thousand stderr lines would fill the pipe of a reader that drains only stdout, so
        // the 30-second wait turns a hang into a failure.
        var run = Task.Run(() => pyUtils.runPythonCode("import sys; sys.stderr.write('warning\\n' * 20000); print('done')"));

        Assert.True(run.Wait(TimeSpan.FromSeconds(30)));
        Assert.StartsWith("done", run.Result);
        // The output starts with stdout, and the stderr lines appear in it after an " Error:"
        // prefix.
        Assert.Contains(" Error: warning", run.Result);
    }

    [Fact]
    public async Task OnlineSignInIsRefusedCheckoutAndSignsOut()
    {
        // The service named in config.json, with the user's token stored under a folder of the test's own.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory().FullName);
        var server = new DorsaviaServerFixture(5080, "--User:GivenName=Ann");
        await server.InitializeAsync();
        try
        {
            var manager = new DukeEntLicenseManager(NullLogger.Instance);
            var states = new List<bool>();
            manager.LicenseStateChanged += (_, granted) => states.Add(granted);

            // Before sign-in, checkout fails without raising LicenseStateChanged.
            Assert.False(await manager.CheckoutLicensesAsync(["MaritimeLimitsBoundaries"]));
            Assert.Empty(states);

            Assert.True(await manager.LoginAsync());
            Assert.Equal("Ann", manager.GivenName);
            Assert.True(manager.HasStoredToken());

            // After sign-in the service refuses the item, the error names it, and exactly one
            // false state change is raised.
            Assert.False(await manager.CheckoutLicensesAsync(["MaritimeLimitsBoundaries"]));
            Assert.Contains("MaritimeLimitsBoundaries", manager.LastCheckoutError);
            Assert.Equal([false], states);

            await manager.LogoutAsync();
            Assert.False(manager.HasStoredToken());
        }
        finally
        {
            // Disposal sits in finally, so the fixed port is freed even when an assertion fails.
            await server.DisposeAsync();
        }
    }
}
