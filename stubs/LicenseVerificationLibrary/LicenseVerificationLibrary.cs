// Stands in for Google Play licensing (LicenseVerificationLibrary): no licensing service answers here, so every check is refused.
using Android.Content;
using LicenseVerificationLibrary.Policy;

namespace LicenseVerificationLibrary
{
	public enum CallbackErrorCode
	{
		NotMarketManaged = 3,
	}

	public interface ILicenseCheckerCallback
	{
		void Allow(PolicyServerResponse response);

		void DontAllow(PolicyServerResponse response);

		void ApplicationError(CallbackErrorCode errorCode);
	}

	public class LicenseChecker
	{
		readonly IPolicy policy;

		public LicenseChecker(Context context, IPolicy policy, string encodedPublicKey)
		{
			this.policy = policy;
		}

		// The Play licensing service can't be reached: the policy records a retry and the callback is refused.
		public void CheckAccess(ILicenseCheckerCallback callback)
		{
			policy.ProcessServerResponse(PolicyServerResponse.Retry);
			callback.DontAllow(PolicyServerResponse.Retry);
		}
	}
}

namespace LicenseVerificationLibrary.Policy
{
	public enum PolicyServerResponse
	{
		Retry = 0x0123,
	}

	public enum ServerResponseCode
	{
		ErrorContactingServer = 0x101,
	}

	public interface IPolicy
	{
		void ProcessServerResponse(PolicyServerResponse response);
	}

	// Keeps the server's last answer (a retry, as no server answers here).
	public class StrictPolicy : IPolicy
	{
		public PolicyServerResponse LastResponse { get; private set; } = PolicyServerResponse.Retry;

		public void ProcessServerResponse(PolicyServerResponse response)
		{
			LastResponse = response;
		}
	}
}
