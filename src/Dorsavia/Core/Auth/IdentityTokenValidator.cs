/*
 * Checks an OpenID Connect identity token in stages and stops at the first failure: parse it,
 * reject unsigned tokens and algorithms outside the policy, check the signature and standard
 * claims against the provider's issuer, the client id and the key set, then require five
 * registered claims. Each expected failure comes back as an error string in the result and not as
 * an exception. The one exception to this is a signature check failure of an unexpected type,
 * which is rethrown.
 */
using Duende.IdentityModel.OidcClient;
using Duende.IdentityModel.OidcClient.Results;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using Dorsavia.Core.Jwt;

namespace Dorsavia.Core.Auth
{
    /// <summary>
    /// Identity token validator based on the implementation in <a href="https://github.com/DuendeSoftware/IdentityModel.OidcClient]"/>.
    /// </summary>
    internal class IdentityTokenValidator : IIdentityTokenValidator
    {
        /// <inheritdoc />
        public async Task<IdentityTokenValidationResult> ValidateAsync(string identityToken, OidcClientOptions options, CancellationToken cancellationToken = default)
        {
            // The issuer, the audience and the clock skew come from the client options. The "name"
            // and "role" claim types decide what the resulting principal treats as its name and
            // roles.
            var validationParameters = new TokenValidationParameters
            {
                ValidIssuer = options.ProviderInformation.IssuerName,
                ValidAudience = options.ClientId,
                ValidateIssuer = options.Policy.ValidateTokenIssuerName,
                NameClaimType = "name",
                RoleClaimType = "role",
                ClockSkew = options.ClockSkew
            };

            var handler = new JsonWebTokenHandler();

            JsonWebToken jwt;
            try
            {
                // A malformed token raises an ArgumentException, which becomes an error result
                // that includes the exception text. Other exception types go up to the caller.
                jwt = handler.ReadJsonWebToken(identityToken);
            }
            catch (ArgumentException ex)
            {
                return new IdentityTokenValidationResult { Error = "Error validating identity token: " + ex.ToString() };
            }

            string algorithm = jwt.Alg;
            // The comparison ignores case, so "NONE" is rejected here as well, before the
            // allow-list is checked.
            if (string.Equals(algorithm, "none", StringComparison.OrdinalIgnoreCase))
            {
                return new IdentityTokenValidationResult { Error = "Identity token is not signed. Signatures are required by policy" };
            }

            // The allow-list check uses the list's own Contains, so the header value must match an
            // entry exactly.
            if (!options.Policy.ValidSignatureAlgorithms.Contains(algorithm))
            {
                return new IdentityTokenValidationResult { Error = "Identity token uses invalid algorithm: " + algorithm };
            }

            var tokenValidationResult = await ValidateSignatureAsync(identityToken, handler, validationParameters, options).ConfigureAwait(false);

            if (!tokenValidationResult.IsValid)
            {
                // The key-not-found type is checked first because it is a more specific kind of
                // SecurityTokenValidationException. If the two branches swapped places, a missing
                // key would be reported as unable_to_validate_token.
                if (tokenValidationResult.Exception is SecurityTokenSignatureKeyNotFoundException)
                {
                    return new IdentityTokenValidationResult { Error = "invalid_signature" };
                }
                else if (tokenValidationResult.Exception is SecurityTokenValidationException)
                {
                    return new IdentityTokenValidationResult { Error = "unable_to_validate_token" };
                }
                else
                {
                    throw tokenValidationResult.Exception;
                }
            }

            var user = new ClaimsPrincipal(tokenValidationResult.ClaimsIdentity);

            // This runs only after the signature has been validated, so the claims it checks come
            // from a token that passed the issuer and audience checks.
            var requiredClaimMissing = CheckRequiredClaim(user);
            if (!String.IsNullOrWhiteSpace(requiredClaimMissing))
            {
                return new IdentityTokenValidationResult { Error = requiredClaimMissing };
            }

            return new IdentityTokenValidationResult
            {
                User = user,
                SignatureAlgorithm = algorithm
            };
        }

        private static async Task<TokenValidationResult> ValidateSignatureAsync(string identityToken, TokenHandler handler, TokenValidationParameters parameters, OidcClientOptions options)
        {
            if (parameters.RequireSignedTokens)
            {
                // Signing keys are loaded from the provider's key set just before validation, so a
                // refreshed key set is picked up on the next call.
                parameters.IssuerSigningKeys = JwksService.GetKeys(options.ProviderInformation.KeySet);
            }

            return await handler.ValidateTokenAsync(identityToken, parameters).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns an error message for the first missing claim, or null when all five are present.
        /// For example, a token that lacks both "sub" and "exp" yields "sub claim is missing",
        /// because the claims are checked in list order.
        /// </summary>
        private static string CheckRequiredClaim(ClaimsPrincipal user)
        {
            var requiredClaims = new List<string> {
                "iss",
                "sub",
                "iat",
                "aud",
                "exp"
            };

            foreach (var c in requiredClaims)
            {
                if (user.FindFirst(c) == null)
                {
                    return $"{c} claim is missing";
                }
            }

            return null;
        }
    }
}
