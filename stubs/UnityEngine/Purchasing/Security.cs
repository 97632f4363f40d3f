// Stand-in for Unity IAP's receipt validation (UnityEngine.Purchasing.Security) and its generated tangle classes, which here hold no key.
using System;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace UnityEngine.Purchasing.Security
{
	public class IAPSecurityException : Exception
	{
		public IAPSecurityException(string message) : base(message) { }
	}

	public interface IPurchaseReceipt
	{
		string productID { get; }
		string transactionID { get; }
		DateTime purchaseDate { get; }
	}

	public sealed class GooglePlayReceipt : IPurchaseReceipt
	{
		public GooglePlayReceipt(string productID, string transactionID, string packageName, string purchaseToken, DateTime purchaseTime)
		{
			this.productID = productID; this.transactionID = transactionID; this.packageName = packageName;
			this.purchaseToken = purchaseToken; purchaseDate = purchaseTime;
		}
		public string productID { get; }
		public string transactionID { get; }
		public string packageName { get; }
		public string purchaseToken { get; }
		public DateTime purchaseDate { get; }
	}

	// The project's obfuscated store keys were not generated: no key.
	public static class GooglePlayTangle { public static byte[] Data() => new byte[0]; }
	public static class AppleTangle { public static byte[] Data() => new byte[0]; }

	// Checks a Google Play receipt's RSA signature against the app's public key; without a key every receipt is refused.
	public sealed class CrossPlatformValidator
	{
		readonly byte[] googleKey;
		readonly string bundleId;

		/// <summary>
		/// The Apple root certificate is ignored, and Validate refuses any store other than
		/// GooglePlay, whereas Unity's validator also checks App Store receipts.
		/// </summary>
		public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId)
		{
			googleKey = googlePublicKey ?? new byte[0];
			bundleId = appBundleId;
		}

		public IPurchaseReceipt[] Validate(string unityIAPReceipt)
		{
			JObject r;
			try { r = JObject.Parse(unityIAPReceipt ?? ""); }
			catch (Exception) { throw new IAPSecurityException("Malformed receipt"); }
			if ((string)r["Store"] != "GooglePlay") throw new IAPSecurityException("Store not supported: " + r["Store"]);
			if (googleKey.Length == 0) throw new IAPSecurityException("No Google Play public key to validate with");
			JObject payload = JObject.Parse((string)r["Payload"]);
			string json = (string)payload["json"], sig = (string)payload["signature"];
			using (RSA rsa = RSA.Create())
			{
				rsa.ImportSubjectPublicKeyInfo(googleKey, out _);
				byte[] s;
				try { s = Convert.FromBase64String(sig ?? ""); }
				catch (FormatException) { throw new IAPSecurityException("Invalid signature"); }
				if (!rsa.VerifyData(Encoding.UTF8.GetBytes(json), s, HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1))
					throw new IAPSecurityException("Invalid signature");
			}
			JObject j = JObject.Parse(json);
			if ((string)j["packageName"] != bundleId) throw new IAPSecurityException("Invalid bundle id");
			return new IPurchaseReceipt[] { new GooglePlayReceipt((string)j["productId"], (string)j["orderId"], (string)j["packageName"],
				(string)j["purchaseToken"], DateTimeOffset.FromUnixTimeMilliseconds((long)j["purchaseTime"]).UtcDateTime) };
		}
	}
}
