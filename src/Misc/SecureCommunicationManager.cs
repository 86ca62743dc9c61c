using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace Quaretix.InShop.Misc
{
	/// <summary>
	/// Static class for managing secure communication settings
	/// </summary>
	public static class SecureCommunicationManager
	{
		// Flag to ensure single initialization
		private static bool _initialized = false;
		private static ConcurrentDictionary<string, CertificateValidityEnum> _tableCertValid;
		public static void Init()
		{
			if (!_initialized)
			{
				_initialized = true;
				// Configure supported encryption protocols
				SetupSecurityProtocols();
				ServicePointManager.ServerCertificateValidationCallback += OnValidateCertificate;
			}
		}

		/// <summary>
		/// Configures the secure communication settings for the application
		/// </summary>
		public static void SetupSecurityProtocols()
		{
			try
			{
				// 12288 = TLS 1.3, not named in the enum of older frameworks
				ServicePointManager.SecurityProtocol = (SecurityProtocolType)12288 | SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls;
			}
			catch (NotSupportedException)
			{
				// .NET 4.0 and lower don't support setting this enum via code.
				try
				{
					ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
				}
				catch (NotSupportedException)
				{
					try
					{
						ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11;
					}
					catch (NotSupportedException)
					{
						// If server is out of date, fall back on TLS1.0, most weak
						ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls;
					}
				}
			}
		}

		/// <summary>
		/// Returns the recorded certificate state for the given domain or URL
		/// </summary>
		public static CertificateValidityEnum IsValidCertificate(string domain)
		{
			var d = getDomain(domain);
			if (string.IsNullOrEmpty(domain)) return CertificateValidityEnum.unknown;
			if (_tableCertValid == null) return CertificateValidityEnum.unknown;
			if (_tableCertValid.ContainsKey(d))
				return _tableCertValid[d];
			else
				return CertificateValidityEnum.unknown;
		}

		private static string getDomain(string url)
		{
			try
			{
				if (!url.StartsWith("http:") && !url.StartsWith("https:") && !url.StartsWith("ftp:"))
				{
					if (!url.StartsWith("//"))
						url = "//" + url; // better to create valid http, to make system detection work
					url = "http:" + url;
				}
				var uri = new Uri(url);
				return uri.Host;
			}
			catch (Exception)
			{
				return url;
			}
		}

		private static bool OnValidateCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
		{
			// FTP connections are not recorded
			if (sender is FtpWebRequest) return sslPolicyErrors == SslPolicyErrors.None;

			// Create the table on first use
			if (_tableCertValid == null) _tableCertValid = new ConcurrentDictionary<string, CertificateValidityEnum>();

			if (sender is HttpWebRequest httpWebRequest)
			{
				string host = httpWebRequest.RequestUri.Host;
				if (!string.IsNullOrEmpty(host))
				{
					var val = CertificateValidityEnum.unknown;
					if (sslPolicyErrors == SslPolicyErrors.None)
					{
						val = CertificateValidityEnum.certificate_trusted;
					}
					else if (sslPolicyErrors == SslPolicyErrors.RemoteCertificateNotAvailable)
					{
						// cannot find certificate - it is ok
						val = CertificateValidityEnum.certificate_missing;
					}
					else if (sslPolicyErrors == SslPolicyErrors.RemoteCertificateNameMismatch)
						val = CertificateValidityEnum.certificate_invalid;
					else if (sslPolicyErrors == SslPolicyErrors.RemoteCertificateChainErrors)
						val = CertificateValidityEnum.certificate_untrusted;

					if (_tableCertValid.ContainsKey(host))
						_tableCertValid[host] = val;
					else
						_tableCertValid.AddOrUpdate(host, val, updateCertValue);
				}
			}

			return sslPolicyErrors == SslPolicyErrors.None;
		}

		private static CertificateValidityEnum updateCertValue(string key, CertificateValidityEnum oldValue)
		{
			// no new value
			return oldValue;
		}
	}
}
