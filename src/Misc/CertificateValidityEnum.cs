/*
 * Certificate check outcomes with fixed int values; unknown is zero, the default.
 */
namespace Quaretix.InShop.Misc
{
	public enum CertificateValidityEnum : int
	{
		unknown = 0,
		certificate_missing = 1,
		certificate_invalid = 2,
		certificate_error = 3,
		certificate_untrusted = 4,
		certificate_trusted = 5,
	}
}
