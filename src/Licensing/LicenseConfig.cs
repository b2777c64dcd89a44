/*
 * The public key that licence codes are verified against. Only the public half exists in this
 * project; the private half that could sign a code is not kept anywhere here.
 */
namespace CaptionRefAssist.Licensing
{
    public static class LicenseConfig
    {
        /// <summary>The P-256 verification key, its X/Y coordinates in base64url.</summary>
        public static readonly LicensePublicKey PublicKey = new LicensePublicKey(
            LicenseCore.KeyId,
            "IfsGhmoSeLP1H5_gjyVhnEIm_hU6RzgkbwynAAYMBQQ",
            "ba16U5eplgTbsxoGLO76-U55tv2-qCPXr_Xsp_eOtKM");
    }
}
