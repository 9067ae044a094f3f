/*
 * Carries the login details for a site: a domain, a user name, a user password and a separate
 * Viewpassword value. The constructor sets all four to empty strings, so none of them starts as
 * null.
 */
namespace Zenvitor.Net.Video
{
	public class SpiderVideoAuthenticationInfo
	{
			private string _Domain;

			private string _UserName;

			private string _UserPassword;

			private string _Viewpassword;
			public SpiderVideoAuthenticationInfo()
		{
			Domain = string.Empty;
			UserName = string.Empty;
			UserPassword = string.Empty;
			Viewpassword = string.Empty;
		}

		public string Domain
		{
			get
			{
				return _Domain;
			}
			set
			{
				_Domain = value;
			}
		}

		public string UserName
		{
			get
			{
				return _UserName;
			}
			set
			{
				_UserName = value;
			}
		}

		public string UserPassword
		{
			get
			{
				return _UserPassword;
			}
			set
			{
				_UserPassword = value;
			}
		}

		public string Viewpassword
		{
			get
			{
				return _Viewpassword;
			}
			set
			{
				_Viewpassword = value;
			}
		}
	}
}
