/*
 * An account that SettingsManager.SaveUsers stores and AppUserManager.Login gives back on a
 * matching password.
 */
namespace DbDoc.BusinessObjects
{
	public class AppUser
	{
		public int Id { get; set; }

		public string Username { get; set; }

		public string Password { get; set; }

		public bool IsAdmin { get; set; }
	}
}
