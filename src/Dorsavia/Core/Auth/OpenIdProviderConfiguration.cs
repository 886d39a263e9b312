/*
 * Holds the endpoint URIs read from an OpenID provider's discovery document. Each property is
 * bound by System.Text.Json to the snake_case member name in its attribute. Other members of the
 * document are ignored during deserialization.
 */
using System;
using System.Text.Json.Serialization;
using Dorsavia.Core.Jwt;

namespace Dorsavia.Core.Auth
{
    public class OpenIdProviderConfiguration
    {
        [JsonPropertyName("authorization_endpoint")]
        public Uri AuthorizationEndpoint { get; set; }

        [JsonPropertyName("token_endpoint")]
        public Uri TokenEndpoint { get; set; }

        [JsonPropertyName("userinfo_endpoint")]
        public Uri UserinfoEndpoint { get; set; }

        [JsonPropertyName("jwks_uri")]
        public Uri JwksUri { get; set; }

        [JsonPropertyName("device_authorization_endpoint")]
        public Uri DeviceAuthorizationEndpoint { get; set; }

        [JsonPropertyName("end_session_endpoint")]
        public Uri EndSessionEndpoint { get; set; }
    }
}
