/*
 * Declares social account linking by friend code; isFacebook and remoteAccountSelected both
 * default to false.
 */
namespace Shell
{
	public interface ISocialService : IService
	{
		void HandleCheckSocial (bool isFacebook = false);
		void AssociateSocialID (long friendCode, bool remoteAccountSelected = false);
		void DisassociateSocialID (long friendCode);
		SocialData[] GetSocialData ();
	}
}
