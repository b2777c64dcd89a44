/*
 * Keeps an RSA public key as two Base64 constants, the modulus and the public exponent. Decoded,
 * they give the big-endian byte arrays that RSAParameters uses for a key import.
 */
namespace CaptionRefAssist.VstoLicensing
{
    /// <summary>
    /// The vendored RSA public key, as its Base64 modulus and exponent.
    /// </summary>
    internal static class UpdateConfig
    {
        internal const string PublicModulus =
            "vrUw8AhhPGjg/TuYw4uYhCNaVs4l9PFkMQp3hAr6tyEkZn7C0cerySfG70nhO6LDzeu82n3o9Cqn3YWbGNnYEVIQlFe5n29wYVNov+ze8eFProIN4nm8uzvbvww23ftq5qF6PuN0CacOWGGIMCrEluLu2Fd2nXS+v+oChYr2utmyneJsL56MoawOizeL01+0ycE3DKyS4U0GSeMm728wlB9oVG45LBU+Ugcyys98qUuDEQTuQDCBnTss2XCjtAUVdTpfCobhwe/I6vVLqxexmk4wDUFhPW32IC9iZI8VGTqYSSd7JKBqNjPbTFgdZt361srYEs64BRLvk3EWroiRvQ==";

        internal const string PublicExponent = "AQAB";
    }
}
